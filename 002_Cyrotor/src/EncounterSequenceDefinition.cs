/*
 * XML-mapped description of an encounter as an ordered list of phases. Each phase has a name, a
 * duration, a flag that marks it as a battle phase, and descriptor references. The references are
 * resolved to simulation descriptors on first use and cached for later calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

public class EncounterPhaseDefinition : IDescriptorEffectProvider
{
	public EncounterPhaseDefinition()
	{
		// A phase without a Duration attribute lasts 30.
		this.Duration = 30.0;
		this.IsBattlePhase = false;
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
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

	public StaticString DefaultClass
	{
		get
		{
			return global::EncounterPhaseDefinition.descriptorsApplicationClass;
		}
	}

	[XmlAttribute("Duration")]
	public double Duration { get; set; }

	[XmlAttribute("IsBattlePhase")]
	[DefaultValue(false)]
	public bool IsBattlePhase { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// The reference array and the cache field are passed to the resolver, which returns
			// the descriptors.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Each step reads the Descriptors property again, so the resolver is called once per
		// element.
		for (int index = 0; index < this.Descriptors.Length; index++)
		{
			yield return this.Descriptors[index];
		}
	}

	private SimulationDescriptor[] descriptors;

	private static StaticString descriptorsApplicationClass = new StaticString("ClassGroup");
}

public class EncounterSequenceDefinition : DatatableElement
{
	public EncounterSequenceDefinition()
	{
	}

	/// <summary>
	/// Phases keep document order.
	/// </summary>
	[XmlElement(typeof(EncounterPhaseDefinition), ElementName = "Phase")]
	public EncounterPhaseDefinition[] Phases { get; set; }
}
