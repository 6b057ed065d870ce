/*
 * Lists the hero skills and simulation descriptors that one provider grants, both read from XML as
 * named references. Skill references are resolved once on first read and cached. ApplyDescriptors
 * pushes the provider's descriptors onto a simulation object.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class HeroSkillProviderDefinition : DatatableElement
{
	
	public HeroSkillProviderDefinition()
	{
	}

	
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Skill")]
	public XmlNamedReference[] SkillDefinitionReferences { get; set; }

	
	[XmlIgnore]
	public HeroSkillDefinition[] SkillDefinitions
	{
		// Returns null when the XML listed no skills. Otherwise the references are resolved once
		// and the returned array is cached. If resolution returns null, the next read tries again.
		get
		{
			if (this.SkillDefinitionReferences == null)
			{
				return null;
			}
			if (this.skillDefinitions == null)
			{
				HeroSkillDefinition[] array = null;
				this.skillDefinitions = XmlNamedReference.GetInstancesFromXmlReferences<HeroSkillDefinition>(this.SkillDefinitionReferences, ref array);
			}
			return this.skillDefinitions;
		}
	}

	
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		// There is no null check in front of the helper, so it runs on every read and uses the
		// descriptors field as its by-ref cache.
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	
	/// <summary>
	/// Adds every descriptor first and calls Refresh once at the end, so the object is recomputed a
	/// single time per call rather than once per descriptor.
	/// </summary>
	public void ApplyDescriptors(SimulationObjectWrapper context)
	{
		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			context.AddDescriptor(this.Descriptors[i], false);
		}
		context.Refresh(false);
	}

	
	protected HeroSkillDefinition[] skillDefinitions;

	
	private SimulationDescriptor[] descriptors;
}
