/*
 * Describes a support module that carries a second descriptor set, the system descriptors, read
 * from SystemDescriptor elements. After loading, a missing set is replaced by an empty reference
 * array, so SystemDescriptors always resolves from a non-null input. These descriptors are
 * separate from GetDescriptors and the display groups.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

[XmlRoot("MothershipModule"), XmlType("MothershipModule")]
public class MothershipModuleDefinition : SupportModuleDefinition
{
    private SimulationDescriptor[] systemDescriptors;

    public MothershipModuleDefinition()
    {
    }

    #region IXmlSerializable Members
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Runs after the base checks. It normalises only the reference array, leaving the
        // descriptor cache to fill lazily.
        if (this.XmlSerializableSystemSimulationDescriptorReferences == null)
        {
            this.XmlSerializableSystemSimulationDescriptorReferences = new SimulationDescriptorReference[0];
        }
    }
    #endregion

    #region xml properties
    [XmlIgnore]
    public SimulationDescriptor[] SystemDescriptors
    {
        get
        {
            // The cache field is passed by ref so the helper can fill or reuse it.
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSystemSimulationDescriptorReferences, ref this.systemDescriptors);
        }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SystemDescriptor")]
    public SimulationDescriptorReference[] XmlSerializableSystemSimulationDescriptorReferences { get; set; }
    #endregion
}
