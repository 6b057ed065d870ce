/*
 * Abstract base for encounter entities read from XML under the EncounterEntity name. Subclasses
 * supply DefaultClass and override Type. This class holds the uniqueness flag, path and
 * interpreter prerequisites, and simulation descriptors resolved from references into a private
 * cache.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[XmlRoot("EncounterEntity"), XmlType("EncounterEntity")]
public abstract class EncounterEntityDefinition : DatatableElement, IPrerequisiteProvider, IDescriptorEffectProvider
{
    [XmlIgnore]
    public abstract Cyrotor.StaticString DefaultClass { get; }

    private SimulationDescriptor[] descriptors;

    public EncounterEntityDefinition()
        : base()
    {
        // Matches DefaultValue(false), so an absent IsUnique attribute means false.
        this.IsUnique = false;
    }

    /// <summary>
    /// Gets the type of the encounter entity.
    /// </summary>
    [XmlIgnore]
    public virtual EncounterEntityType Type
    {
        get
        {
            // Subclasses that do not override this report Undefined.
            return EncounterEntityType.Undefined;
        }
    }

    [XmlAttribute("IsUnique"), DefaultValue(false)]
    public bool IsUnique { get; set; }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // Calls the resolver on every read and passes the cache field by ref, rather than
            // returning the field directly when it is already set.
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Gets the simulation descriptors of this entity.
    /// </summary>
    public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }
}
