/*
 * One slot in a skill tree stage. It points to a default skill definition and may list
 * alternatives, each a nested slot with its own prerequisites. It also lists the skills it
 * requires and carries its own prerequisites. References are resolved lazily, and a result is kept
 * only if resolution produced a non-null value.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class HeroSkillTreeSkill : IPrerequisiteProvider
{
	
	public HeroSkillTreeSkill()
	{
	}

	
	/// <summary>
	/// Polymorphic XML list: each element name picks the prerequisite subclass that is created.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	
	/// <summary>
	/// Uses only the array the helper fills through ref and ignores its return value. While that
	/// array stays null, the property returns null and tries again on the next read.
	/// </summary>
	public HeroSkillDefinition[] RequiredSkills
	{
		get
		{
			if (this.requiredSkills == null)
			{
				HeroSkillDefinition[] array = null;
				XmlNamedReference.GetInstancesFromXmlReferences<HeroSkillDefinition>(this.RequiredSkillsReferences, ref array);
				if (array != null)
				{
					this.requiredSkills = array;
				}
			}
			return this.requiredSkills;
		}
	}

	
	[XmlIgnore]
	public HeroSkillDefinition SkillDefinition
	{
		// Cached only after the reference resolves to a definition, so a reference that cannot be
		// resolved is looked up again on every read.
		get
		{
			if (this.skillDefinition == null)
			{
				HeroSkillDefinition item = null;
				XmlNamedReference.GetInstanceFromXmlReference<HeroSkillDefinition>(this.SkillDefinitionReference, ref item);
				if (item != null)
				{
					this.skillDefinition = item;
				}
			}
			return this.skillDefinition;
		}
	}

	
	/// <summary>
	/// Tries alternatives in order and takes the first whose prerequisites the hero meets, then
	/// recurses so that alternatives can nest. For example, with alternatives [A, B], a hero who
	/// fails A and passes B gets B's resolved definition. If none match, the slot's own definition
	/// is used.
	/// </summary>
	public HeroSkillDefinition GetSkillDefinitionForHero(Hero hero)
	{
		if (this.Alternatives != null && this.Alternatives.Length > 0)
		{
			for (int i = 0; i < this.Alternatives.Length; i++)
			{
				if (PrerequisiteHelper.CheckPrerequisites(hero, this.Alternatives[i]))
				{
					return this.Alternatives[i].GetSkillDefinitionForHero(hero);
				}
			}
		}
		return this.SkillDefinition;
	}

	
	[XmlElement("SkillDefinition", typeof(XmlNamedReference))]
	public XmlNamedReference SkillDefinitionReference;

	
	[XmlElement("Alternative")]
	public HeroSkillTreeSkill[] Alternatives;

	
	[XmlElement("RequiredSkill")]
	public XmlNamedReference[] RequiredSkillsReferences;

	
	private HeroSkillDefinition skillDefinition;

	
	private HeroSkillDefinition[] requiredSkills;
}
