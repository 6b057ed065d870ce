/*
 * A rank read from XML that covers a range of levels and grants descriptors resolved from
 * references. It works like the level-up rule, with an inclusive level range check.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

[XmlRoot("Rank")]
[XmlType("Rank")]
public class RankDefinition : DatatableElement, IDescriptorEffectProvider
{
	
	public RankDefinition()
	{
	}

	
	[XmlAttribute("LevelMin")]
	public int LevelMin { get; set; }

	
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
		// Fills the descriptors field through ref when enumeration starts; the loop then iterates
		// that field.
		SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		for (int i = 0; i < this.descriptors.Length; i++)
		{
			yield return this.descriptors[i];
		}
		yield break;
	}

	
	/// <summary>
	/// Both bounds are inclusive, and a negative bound is ignored. For example, with LevelMin 3 and
	/// LevelMax -1, level 2 is rejected and level 10 is accepted. With both bounds negative, every
	/// level is valid.
	/// </summary>
	public bool IsLevelValid(int level)
	{
		bool isValid = true;
		if (this.LevelMin >= 0)
		{
			isValid &= (level >= this.LevelMin);
		}
		if (this.LevelMax >= 0)
		{
			isValid &= (level <= this.LevelMax);
		}
		return isValid;
	}

	
	private SimulationDescriptor[] descriptors;
}
