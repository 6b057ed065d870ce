/*
 * Debug helper that spends one skill point on a random skill for a hero. UnlockRandomSkill looks
 * at every stage the hero's spent points reach and gathers each skill that still has a level to
 * unlock, together with that level. It then picks one from the randomized list and posts an unlock
 * order through the hero's empire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class _DebugHero
{
	public static void UnlockRandomSkill(Hero hero)
	{
		if (hero.AvailableSkillPoints == 0)
		{
			return;
		}

		var allSkills = new List<SkillUnlock>();

		foreach (HeroSkillTreeDefinition skillTreeDefinition in hero.SkillTrees)
		{
			foreach (HeroSkillTreeStage skillTreeStage in skillTreeDefinition.Stages)
			{
				// A stage counts once its RequiredLevel is at most the number of points already
				// spent.
				if (skillTreeStage.RequiredLevel > hero.SpentSkillPoints)
				{
					continue;
				}

				foreach (HeroSkillTreeSkill heroSkillTreeSkill in skillTreeStage.Skills)
				{
					HeroSkillDefinition definition = heroSkillTreeSkill.GetSkillDefinitionForHero(hero);

					int startLevel = 0;
					int levelsLeft = definition.SkillLevels.Length;
					
					foreach (HeroSkill heroSkill in hero.UnlockedSkills)
					{
						if (heroSkill.Definition.Name == definition.Name)
						{
							startLevel = heroSkill.Level + 1;
							// Example: a skill with 3 levels unlocked at level 1 gives start level
							// 2 and one level left; at level 2 no levels are left and the skill is
							// skipped.
							levelsLeft = definition.SkillLevels.Length - (heroSkill.Level + 1);
							break;
						}
					}

					if (levelsLeft > 0)
					{
						allSkills.Add(new SkillUnlock(definition, startLevel));
					}
				}
			}
		}

		if (allSkills.Count == 0)
		{
			return;
		}

		// Takes the first element of the Randomize result. A skill found in several trees or
		// stages has several entries.
		SkillUnlock skill = allSkills.Randomize(null)[0];
		Order order = new OrderUnlockHeroSkill(hero.Empire.Index, hero, skill.Definition, skill.Level, false, false);
		hero.Empire.PlayerControllers.Client.PostOrder(order);
	}

	/// <summary>
	/// Pairs a skill definition with the level to request for it.
	/// </summary>
	struct SkillUnlock
	{
		public readonly HeroSkillDefinition Definition;
		public readonly int Level;

		public SkillUnlock(HeroSkillDefinition definition, int level)
		{
			this.Definition = definition;
			this.Level = level;
		}
	}
}
