/*
 * Describes a politics support tier as a datatable entry, with a MinValue and MaxValue read from
 * XML and simulation descriptors resolved from XML references.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;


public class PoliticsSupportStatusDefinition : DatatableElement, IDescriptorEffectProvider
{
    [XmlAttribute("MinValue")]
    public float MinValue { get; set; }

    [XmlAttribute("MaxValue")]
    public float MaxValue { get; set; }

    [XmlIgnore]
    public StaticString DefaultClass { get; private set; }

    /// <summary>
    /// Resolved on first read, with the descriptors field passed by ref so the helper can keep the
    /// resolved array there.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors { get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); } }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Deferred iterator over Descriptors: nothing is resolved until enumeration begins, and the
    /// array is read again on each step.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        for (var i = 0; i < this.Descriptors.Length; i++)
        {
            yield return this.Descriptors[i];
        }
    }

    private SimulationDescriptor[] descriptors;
}
