/*
 * Describes one happiness status loaded from XML: a name, an integer MinValue and MaxValue, and
 * the simulation descriptors the status applies. Name is exchanged with XML through a string
 * property. Descriptor references arrive as an XML element array and are turned into descriptors
 * by a shared helper that receives the private descriptors field by reference. Index is not
 * serialized; the owning HappinessStatusSetDefinition fills it in after loading.
 */
using System.Collections.Generic;

public class HappinessStatusDefinition : IDescriptorEffectProvider
{
	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.StaticString Name { get; private set; }

	[global::System.Xml.Serialization.XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.StaticString DefaultClass { get; private set; }

	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.Unity.Simulation.SimulationDescriptor[] Descriptors
	{
		get
		{
			// The private field is passed by ref, so the helper can write its result into it as
			// well as return it.
			return global::Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[global::System.Xml.Serialization.XmlIgnore]
	public int Index { get; set; }

	[global::System.Xml.Serialization.XmlAttribute("MinValue")]
	public int MinValue { get; set; }

	[global::System.Xml.Serialization.XmlAttribute("MaxValue")]
	public int MaxValue { get; set; }

	[global::System.Xml.Serialization.XmlElement(Type = typeof(global::Cyrotor.Unity.Simulation.SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public global::Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public IEnumerable<global::Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		int index = 0;
		// The Descriptors getter, and therefore the helper, is called on every loop test and every
		// element read; yield makes the walk run only as the caller enumerates.
		while (index < this.Descriptors.Length)
		{
			yield return this.Descriptors[index];
			index++;
		}
	}

	private global::Cyrotor.Unity.Simulation.SimulationDescriptor[] descriptors;
}
