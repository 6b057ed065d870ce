/*
 * Describes a ship construction effect loaded from XML as a set of prerequisites plus simulation
 * descriptors. Prerequisites are passed through unchanged from the XML array. Descriptors are
 * resolved from references through a private field. PostDeserialization logs an error when that
 * resolution yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class ShipConditionalConstructionEffectDefinition : DatatableElement, IDescriptorEffectProvider, IPrerequisiteProvider
{
    private static Cyrotor.StaticString defaultClass = "ClassShip";

    /// <summary>
    /// Filled through the ref argument in the Descriptors getter rather than assigned directly
    /// here.
    /// </summary>
    private SimulationDescriptor[] descriptors;

    public ShipConditionalConstructionEffectDefinition()
    {
    }

    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return defaultClass;
        } // get
    } // DefaultClass

    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return this.XmlSerializablePrerequisites;
        } // get
    } // Prerequisites

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The cache field is passed by ref, so the resolver helper can store its result there.
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        } // get
    } // Descriptors

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Descriptors is read on every step and only once enumeration starts, so a null result
        // throws NullReferenceException at the first MoveNext, not when GetDescriptors is called.
        for (int index = 0; index < this.Descriptors.Length; index++)
        {
            yield return this.Descriptors[index];
        }
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Runs after base deserialization, and an empty or unresolved descriptor list is only
        // logged, not thrown, so loading continues.
        if (Descriptors == null || Descriptors.Length == 0)
        {
            Data.LogError("{0} '{1}' has no Descriptors", this.GetType(), Name);
        }
    }

}
