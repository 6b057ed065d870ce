using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

public class HeroSkillTreeStage
{
	
	public HeroSkillTreeStage()
	{
	}

	
	/// <summary>
	/// Yields one definition per slot, resolved for this hero. Yields nothing when Skills is null.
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

	
	public int GetMaximumLevel()
	{
		int num = 0;
		if (this.Skills != null)
		{
			for (int i = 0; i < this.Skills.Length; i++)
			{
				// Counts each slot's default SkillDefinition only; alternatives are not consulted.
				if (this.Skills[i].SkillDefinition.SkillLevels != null)
				{
					num += this.Skills[i].SkillDefinition.SkillLevels.Length;
				}
			}
		}
		return num;
	}

	
	public int GetHeroLevelInStage(Hero hero)
	{
		int num = 0;
		if (this.Skills != null)
		{
			for (int i = 0; i < this.Skills.Length; i++)
			{
				if (this.Skills[i].SkillDefinition.SkillLevels != null)
				{
					// Each slot adds GetSkillLevel + 1, so a level of 2 counts 3. This pairs with
					// GetMaximumLevel, which counts SkillLevels.Length per slot.
					num += hero.GetSkillLevel(this.Skills[i].SkillDefinition) + 1;
				}
			}
		}
		return num;
	}

	
	public int GetMaximumMasteryLevel(StaticString masteryName)
	{
		int num = 0;
		if (this.Skills != null)
		{
			for (int i = 0; i < this.Skills.Length; i++)
			{
				num += this.Skills[i].SkillDefinition.GetMaximumMasteryLevel(masteryName);
			}
		}
		return num;
	}

	
	[XmlAttribute("Level")]
	public int RequiredLevel;

	
	[XmlElement("Skill")]
	public HeroSkillTreeSkill[] Skills;
}
