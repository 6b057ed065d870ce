/*
 * Declares the Support module kind, reporting ModuleCategory.Support and requiring a
 * "ClassModuleSupport" descriptor. Its logistics and mothership subclasses inherit that
 * requirement.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;

[XmlRoot("SupportModule"), XmlType("SupportModule")]
public class SupportModuleDefinition : ModuleDefinition
{
    public SupportModuleDefinition()
    {
    }

    #region ModuleDefinition Members
    [XmlIgnore]
    public override ModuleCategory Category
    {
        get { return ModuleCategory.Support; }
    }

    [XmlIgnore]
    public override StaticString RequestedSimulationClass
    {
        get { return requestedSimulationClass; }
    }
    #endregion
    /// <summary>
    /// ModuleDefinition.PostDeserialization throws when this name is absent, which also applies to
    /// those subclasses.
    /// </summary>
    private static StaticString requestedSimulationClass = "ClassModuleSupport";
}
