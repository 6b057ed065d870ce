/*
 * Describes a hero skill tree as a list of stages and adds up per-stage figures: maximum level,
 * maximum mastery level and a hero's level in the tree. A missing Stages list gives 0. The
 * separate Specializations stage is not included in any of these sums.
 */
using System.Xml.Serialization;
using Cyrotor;

public class HeroSkillTreeDefinition : DatatableElement
{
	
	public HeroSkillTreeDefinition()
	{
	}

	
	public int GetMaximumMasteryLevel(StaticString masteryName)
	{
		int total = 0;
		if (this.Stages != null)
		{
			for (int i = 0; i < this.Stages.Length; i++)
			{
				total += this.Stages[i].GetMaximumMasteryLevel(masteryName);
			}
		}
		return total;
	}

	
	public int GetMaximumLevel()
	{
		int total = 0;
		if (this.Stages != null)
		{
			for (int i = 0; i < this.Stages.Length; i++)
			{
				total += this.Stages[i].GetMaximumLevel();
			}
		}
		return total;
	}

	
	/// <summary>
	/// The sum of GetHeroLevelInStage over all stages. For example, stages contributing 3 and 2
	/// give 5.
	/// </summary>
	public int GetHeroLevelInTree(Hero hero)
	{
		int total = 0;
		if (this.Stages != null)
		{
			for (int i = 0; i < this.Stages.Length; i++)
			{
				total += this.Stages[i].GetHeroLevelInStage(hero);
			}
		}
		return total;
	}

	
	[XmlElement("Stage")]
	public HeroSkillTreeStage[] Stages;

	
	[XmlElement("Specializations")]
	public HeroSkillTreeStage Specializations;
}
