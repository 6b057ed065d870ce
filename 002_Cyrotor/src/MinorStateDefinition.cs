/*
 * A data-table element describing one minor state. It holds the stress threshold at which the
 * state becomes eligible, prerequisites that must all pass, and simulation descriptors applied to
 * the empire while the state is active. It also holds a default fleet mission and a set of allowed
 * fleet missions. Descriptor and mission references are read from XML by name, then resolved on
 * first access and cached. DepartmentOfAutomation sorts states by MinimumStress and swaps their
 * descriptors on the empire when the state changes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class MinorStateDefinition : DatatableElement, IDescriptorEffectProvider
{
    Cyrotor.Unity.Simulation.SimulationDescriptor[] descriptors;

    [XmlIgnore]
    public StaticString DefaultClass { get { return new StaticString("ClassEmpire"); } }

    /// <summary>
    /// DepartmentOfAutomation asserts that at least one state is eligible, which needs some state
    /// whose minimum is at or below the current stress.
    /// </summary>
    [XmlAttribute(AttributeName = "MinimumStress")]
    public float MinimumStress { get; set; }

    /// <summary>
    /// Either prerequisite kind may appear in the XML any number of times, and
    /// DepartmentOfAutomation requires all of them to pass.
    /// </summary>
    [XmlElement(typeof(Cyrotor.Unity.Framework.InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(typeof(Cyrotor.Unity.Framework.PathPrerequisite), ElementName = "PathPrerequisite")]
    [DefaultValue(null)]
    public Cyrotor.Unity.Framework.Prerequisite[] Prerequisites { get; set; }

    [XmlIgnore]
    public Cyrotor.Unity.Simulation.SimulationDescriptor[] Descriptors
    {
        get
        {
            // Resolution writes into the descriptors field through ref, so later reads return the
            // cached array.
            return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableDescriptorReferences, ref this.descriptors);
        }
    }

    [XmlElement(typeof(XmlNamedReference), ElementName = "DefaultFleetMissionReference")]
    public XmlNamedReference XmlSerializableFleetMissionReference { get; set; }

    [XmlIgnore]
    FleetMissionDefinition cachedDefaultMissionDefinition;
    [XmlIgnore]
    public FleetMissionDefinition DefaultFleetMissionDefinition
    {
        get
        {
            if (cachedDefaultMissionDefinition == null)
            {
                // Cached once non-null; a reference that resolves to null is retried on every
                // access.
                cachedDefaultMissionDefinition = XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableFleetMissionReference, ref cachedDefaultMissionDefinition);
            }
            return cachedDefaultMissionDefinition;
        }
    }

    [XmlArray("FleetMissions")]
    [XmlArrayItem("FleetMission", typeof(MinorStateFleetMissionDefinition))]
    public MinorStateFleetMissionDefinition[] FleetMissionItems { get; set; }

    /// <summary>
    /// Compares each item's resolved mission by reference and returns false when no missions are
    /// listed.
    /// </summary>
    public bool AllowsMission(FleetMissionDefinition fleetMissionDefinition)
    {
        if (FleetMissionItems != null)
        {
            for (int i = 0; i < FleetMissionItems.Length; i++)
            {
                var fleetMissionItem = FleetMissionItems[i];
                if (fleetMissionItem.FleetMissionDefinition == fleetMissionDefinition)
                {
                    return true;
                }
            }
        }
        return false;
    }

    [XmlElement(typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableDescriptorReferences { get; set; }

    /// <summary>
    /// Returns the same array as Descriptors, exposed as an enumerable.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return Descriptors;
    }
}
