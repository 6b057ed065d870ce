/*
 * Visibility conditions for a special node, extended with a category and three lists read from XML
 * references. These are the descriptors given to the star system influencing the node, the
 * encounter entities and the encounter global-effect descriptors. Each list becomes instances
 * through its property, and three methods expose them as IEnumerables for SpecialNode and the
 * provider interfaces.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public class SpecialNodeDefinition : NodeVisibilityConditionsDefinition, IDescriptorEffectProvider, IEncounterEntityProvider, IEncounterGlobalEffectProvider
{
	private SimulationDescriptor[] simulationDescriptors;

	private EncounterEntityDefinition[] encounterEntities;

	private SimulationDescriptor[] encounterGlobalEffectDescriptors;

	/// <summary>
	/// Round-trips Category through a plain string attribute, converting to and from StaticString.
	/// </summary>
	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return Category;
		}
		set
		{
			Category = value;
		}
	}

	[XmlIgnore]
	public StaticString Category { get; private set; }

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get
		{
			// Constant class name for this definition's descriptors.
			return "ClassStarSystem";
		}
	}

	[XmlIgnore]
	public virtual SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			// Returns the cached array if set; otherwise resolution fills the field through ref
			// and its result is returned.
			return simulationDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref simulationDescriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "EncounterEntityReference")]
	public XmlNamedReference[] XmlSerializableEncounterEntityReferences { get; set; }

	[XmlIgnore]
	public EncounterEntityDefinition[] EncounterEntities
	{
		get
		{
			// Resolved on first read and cached in the field, as the descriptor arrays are.
			XmlNamedReference.GetInstancesFromXmlReferences(XmlSerializableEncounterEntityReferences, ref encounterEntities);
			return encounterEntities;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "EncounterGlobalEffectDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableEncounterGlobalEffectDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] EncounterGlobalEffectDescriptors
	{
		get
		{
			// Same lazy pattern as SimulationDescriptors, for the descriptors applied as encounter
			// global effects.
			return encounterGlobalEffectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableEncounterGlobalEffectDescriptorReferences, ref encounterGlobalEffectDescriptors);
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return SimulationDescriptors;
	}

	public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		return EncounterEntities;
	}

	public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		return EncounterGlobalEffectDescriptors;
	}

	public override string ToString()
	{
		// Removes every "SpecialNode" occurrence from the name, e.g. "SpecialNodeX" gives "X".
		return Name.ToString().Replace("SpecialNode", string.Empty);
	}
}
