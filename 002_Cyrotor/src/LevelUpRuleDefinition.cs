/*
 * A level-up rule read from XML: it caps the level through LevelMax and grants descriptors
 * resolved from references. GetDescriptors resolves the references when enumerated and yields the
 * cached array.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

[XmlType("LevelUpRule")]
[XmlRoot("LevelUpRule")]
public class LevelUpRuleDefinition : DatatableElement, IDescriptorEffectProvider
{
	
	public LevelUpRuleDefinition()
	{
	}

	
	[XmlAttribute("LevelMax")]
	public int LevelMax { get; set; }

	
	public StaticString DefaultClass
	{
		get
		{
			return null;
		}
	}

	
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Runs when the enumeration starts, using the descriptors field as the by-ref target. The
		// loop then reads that field, so it relies on the helper having filled it.
		SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		for (int i = 0; i < this.descriptors.Length; i++)
		{
			yield return this.descriptors[i];
		}
		yield break;
	}

	
	/// <summary>
	/// A negative LevelMax means there is no cap. Otherwise the check is strict: with LevelMax 5,
	/// level 4 can level up and level 5 cannot.
	/// </summary>
	public bool CanLevelUp(int currentLevel)
	{
		return this.LevelMax < 0 || currentLevel < this.LevelMax;
	}

	
	private SimulationDescriptor[] descriptors;
}
