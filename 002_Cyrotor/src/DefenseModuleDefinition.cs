/*
 * Declares the Defense module kind loaded from XML. It reports ModuleCategory.Defense and names
 * the class descriptor that the shared ModuleDefinition post-load check requires.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;

[XmlRoot("DefenseModule"), XmlType("DefenseModule")]
public class DefenseModuleDefinition : ModuleDefinition
{
    public DefenseModuleDefinition()
    {
    }

    #region ModuleDefinition Members
    [XmlIgnore]
    public override ModuleCategory Category
    {
        get { return ModuleCategory.Defense; }
    }

    [XmlIgnore]
    public override StaticString RequestedSimulationClass
    {
        get { return requestedSimulationClass; }
    }
    #endregion

    /// <summary>
    /// ModuleDefinition.PostDeserialization throws unless some descriptor reference, at top level
    /// or in a category group, carries this name.
    /// </summary>
    private static StaticString requestedSimulationClass = "ClassModuleDefense";
}
