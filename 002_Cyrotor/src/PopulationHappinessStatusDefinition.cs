/*
 * Describes one happiness status band loaded from XML: a MinValue to MaxValue range, a Class, and
 * the descriptors it applies. The descriptors are resolved lazily from the reference list into a
 * cached array. Index is not read from XML, so it stays 0 until code assigns it.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class PopulationHappinessStatusDefinition : IDescriptorEffectProvider
{
	private SimulationDescriptor[] descriptors;

	[XmlIgnore]
	public StaticString DefaultClass { get; private set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlIgnore]
	public int Index { get; set; }

	[XmlAttribute("MinValue")]
	public int MinValue { get; set; }

	[XmlAttribute("MaxValue")]
	public int MaxValue { get; set; }

	[XmlAttribute("Class")]
	public string XmlSerializableDefaultClass
	{
		get
		{
			return this.DefaultClass;
		}
		set
		{
			this.DefaultClass = value;
		}
	}

	[XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Each iteration reads the Descriptors property, which calls the reference resolver again
		// and passes the cached array by ref.
		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			yield return this.Descriptors[i];
		}
		yield break;
	}
}
