/*
 * Declares the Destruction module kind on top of WeaponModuleDefinition, reporting
 * ModuleCategory.Destruction and the name of the simulation class descriptor it requests.
 */
using System.Xml.Serialization;

using Cyrotor;

[XmlRoot("DestructionModule"), XmlType("DestructionModule")]
public class DestructionModuleDefinition : WeaponModuleDefinition
{
    public DestructionModuleDefinition()
    {
    }

    #region ModuleDefinition Members
    [XmlIgnore]
    public override ModuleCategory Category
    {
        get { return ModuleCategory.Destruction; }
    }

    [XmlIgnore]
    public override StaticString RequestedSimulationClass
    {
        get { return requestedSimulationClass; }
    }
    #endregion

    /// <summary>
    /// One value shared by every instance. The RequestedSimulationClass override returns it
    /// unchanged.
    /// </summary>
    private static StaticString requestedSimulationClass = "ClassModuleDestruction";
}
