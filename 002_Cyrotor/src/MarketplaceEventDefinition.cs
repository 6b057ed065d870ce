/*
 * Defines a marketplace event type loaded from XML: its duration range, earliest turn, pass index,
 * target, prerequisites and the simulation descriptors it grants. Descriptors are resolved lazily
 * from the descriptor references and cached in a private field. GetDescriptors exposes them as a
 * sequence for the descriptor-effect interface. PostDeserialization checks the loaded values and
 * logs errors for bad durations, a negative pass index or missing descriptor references. It also
 * fills in an empty prerequisite array and an empty target when none were given.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class MarketplaceEventDefinition : DatatableElement, IDescriptorEffectProvider, IPrerequisiteProvider
{
    private SimulationDescriptor[] descriptors;

    public MarketplaceEventDefinition()
    {
    }

    [XmlAttribute]
    public int MinimumDuration { get; set; }

    [XmlAttribute]
    public int MaximumDuration { get; set; }

    [DefaultValue(0)]
    [XmlAttribute]
    public int MinimumTurn { get; set; }

    [DefaultValue(0)]
    [XmlAttribute]
    public int PassIndex { get; set; }

    [XmlIgnore]
    public StaticString Target { get; private set; }

    /// <summary>
    /// The XML attribute is a plain string: the setter converts it to StaticString, and the getter
    /// converts it back to string.
    /// </summary>
    [XmlAttribute("Target")]
    public string XmlSerializableTarget
    {
        get { return this.Target; }
        set { this.Target = (StaticString)value; }
    }

    [XmlIgnore]
    public StaticString DefaultClass
    {
        get { return ReadOnlyDefaultClass; }
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        // Passes the cache field by reference, so the helper can store the resolved descriptors
        // there.
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); }
    }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlElement("SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        for (int index = 0; index < this.Descriptors.Length; index++)
        {
            yield return this.Descriptors[index];
        }

        yield break;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // These two checks are logged separately, so a definition with a minimum of 3 and a
        // maximum of 0 logs two errors with the same text.
        if (this.MaximumDuration < this.MinimumDuration)
        {
            Data.LogError("{0} {1} has an invalid MaximumDuration", this.GetType(), this.Name);
        }

        if (this.MaximumDuration <= 0)
        {
            Data.LogError("{0} {1} has an invalid MaximumDuration", this.GetType(), this.Name);
        }

        if (this.PassIndex < 0)
        {
            Data.LogError("{0} {1} has an invalid PassIndex", this.GetType(), this.Name);
        }

        if (this.XmlSerializableSimulationDescriptorReferences == null)
        {
            Data.LogError("{0} {1} has no SimulationDescriptorReference", this.GetType(), this.Name);
        }

        // After this step, both Prerequisites and Target are non-null for the loaded definition.
        if (this.Prerequisites == null)
        {
            this.Prerequisites = new Prerequisite[0];
        }

        if (this.Target == null)
        {
            this.Target = StaticString.Empty;
        }
    }

    private static readonly StaticString ReadOnlyDefaultClass = "ClassMarketplace";
}
