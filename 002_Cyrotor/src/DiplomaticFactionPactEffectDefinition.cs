/*
 * XML-loaded definition of a faction pact effect: a population affinity name, plus the simulation
 * descriptors resolved from the SimulationDescriptorReference elements for the target.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class DiplomaticFactionPactEffectDefinition : DatatableElement
{
    SimulationDescriptor[] descriptorsOnTarget;

    public DiplomaticFactionPactEffectDefinition()
    {
    }

    [XmlIgnore]
    public StaticString PopulationAffinity { get; private set; }

    /// <summary>
    /// String property for the XmlIgnore'd StaticString, so XmlSerializer can read and write the
    /// attribute.
    /// </summary>
    [XmlAttribute(AttributeName = "PopulationAffinity")]
    public string XmlSerializableSimulationPopulationAffinity
    {
        get { return (string)this.PopulationAffinity; }
        set { this.PopulationAffinity = value; }
    }

    [XmlIgnore]
    public SimulationDescriptor[] DescriptorsOnTarget
    {
        // The ?? check returns the stored array once descriptorsOnTarget is non-null, so the
        // helper only runs while the field is still null.
        get { return this.descriptorsOnTarget ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferencesOnTarget, ref this.descriptorsOnTarget); }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferencesOnTarget { get; set; }
}
