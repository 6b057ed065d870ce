/*
 * A single stage of a hero skill tree: a list of skill slots and the hero level the stage is tied
 * to. Each query loops over the slots and sums a per-skill figure or yields per-hero definitions.
 * A missing Skills list behaves as empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

public class HeroSkillTreeStage
{
	
	public HeroSkillTreeStage()
	{
	}

	
	/// <summary>
	/// Lazily yields one definition per slot, in slot order, each chosen through the slot's
	/// alternatives for this hero.
	/// </summary>
	public IEnumerable<HeroSkillDefinition> GetSkillDefinitionsForHero(Hero hero)
	{
		if (this.Skills == null)
		{
			yield break;
		}
		int i = 0;
		while (i < this.Skills.Length)
		{
			yield return this.Skills[i].GetSkillDefinitionForHero(hero);
			i++;
		}
		yield break;
	}

	
	/// <summary>
	/// Counts the levels of each slot's default SkillDefinition, not of its alternatives. For
	/// example, skills with 3 and 2 levels give 5. Skills whose SkillLevels is null add nothing.
	/// </summary>
	public int GetMaximumLevel()
	{
		int maximumLevel = 0;
		if (this.Skills != null)
		{
			for (int i = 0; i < this.Skills.Length; i++)
			{
				if (this.Skills[i].SkillDefinition.SkillLevels != null)
				{
					maximumLevel += this.Skills[i].SkillDefinition.SkillLevels.Length;
				}
			}
		}
		return maximumLevel;
	}

	
	public int GetHeroLevelInStage(Hero hero)
	{
		int heroLevel = 0;
		if (this.Skills != null)
		{
			for (int i = 0; i < this.Skills.Length; i++)
			{
				if (this.Skills[i].SkillDefinition.SkillLevels != null)
				{
					// Adds one to each value from GetSkillLevel, so a returned 0 counts as 1 and a
					// returned 2 counts as 3.
					heroLevel += hero.GetSkillLevel(this.Skills[i].SkillDefinition) + 1;
				}
			}
		}
		return heroLevel;
	}

	
	public int GetMaximumMasteryLevel(StaticString masteryName)
	{
		int maximumMasteryLevel = 0;
		if (this.Skills != null)
		{
			for (int i = 0; i < this.Skills.Length; i++)
			{
				maximumMasteryLevel += this.Skills[i].SkillDefinition.GetMaximumMasteryLevel(masteryName);
			}
		}
		return maximumMasteryLevel;
	}

	
	[XmlAttribute("Level")]
	public int RequiredLevel;

	
	[XmlElement("Skill")]
	public HeroSkillTreeSkill[] Skills;
}
