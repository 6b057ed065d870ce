/*
 * Locks a hero of the choosing empire out of assignments for a set time. FillAvailableParameters
 * offers the GUID of the active hero with the highest level, using experience to break ties, and
 * CheckParameter confirms that the GUID resolves to a hero owned by empireWithChoice. ApplyEffect
 * clears the hero's role and sets its assignment lockdown duration to Duration times game speed.
 * GetLocalizedTitle shows the hero's name and the duration rounded up.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ContextualDiplomaticTermDynamicEffect_HeroLock : ContextualDiplomaticTermSubDynamicEffect
{
	private StaticString effectDescription = "%ContextualDiplomacyHeroLockDynamicEffectTitle";

	[XmlAttribute]
	public int Duration { get; set; }

	public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
	{
		// The check is for the exact boxed GameEntityGUID type; null or any other type is logged
		// and rejected.
		if (parameter == null || parameter.GetType() != typeof(GameEntityGUID))
		{
			Game.LogError("Cannot execute a {0} without a GameEntityGUID as parameter", new object[]
			{
				base.GetType()
			});
			return false;
		}
		GameEntityGUID entityGUID = (GameEntityGUID)parameter;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		Hero hero;
		if (!gameEntityRepositoryService.TryGetValue<Hero>(entityGUID, out hero))
		{
			Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				entityGUID
			});
			return false;
		}
		// A hero owned by any empire other than empireWithChoice is rejected.
		if (hero.Empire != empireWithChoice)
		{
			Game.LogError("Hero #{0} must be owned by {1}", new object[]
			{
				entityGUID,
				empireWithChoice
			});
			return false;
		}
		return true;
	}

	public override void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters)
	{
		DepartmentOfEducation departmentOfEducation = empireWithChoice.GetAgency<DepartmentOfEducation>();
		Game.AssertNotNull(departmentOfEducation);
		Hero hero = null;
		for (int i = 0; i < departmentOfEducation.ActiveHeroes.Count; i++)
		{
			Hero candidate = departmentOfEducation.ActiveHeroes[i];
			// Prefers a higher level, then more experience at equal level; for example, among
			// level 3 with 50 experience, level 3 with 80 and level 2, the second is picked. On a
			// full tie the earlier hero is kept.
			if (hero == null || hero.Level < candidate.Level || (hero.Level == candidate.Level && hero.Experience < candidate.Experience))
			{
				hero = candidate;
			}
		}
		// With no active heroes, no parameter is offered.
		if (hero != null)
		{
			parameters.Add(hero.GUID);
		}
	}

	public override void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions)
	{
		effectDescriptions.Add(this.GetLocalizedTitle(empireWithChoice, otherEmpire, parameter, context));
	}

	public override void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter)
	{
		// Ownership is not checked again here; only the type and the lookup are.
		if (parameter == null || parameter.GetType() != typeof(GameEntityGUID))
		{
			Game.LogError("Cannot execute a {0} without a GameEntityGUID as parameter", new object[]
			{
				base.GetType()
			});
			return;
		}
		GameEntityGUID entityGUID = (GameEntityGUID)parameter;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		Hero hero;
		if (!gameEntityRepositoryService.TryGetValue<Hero>(entityGUID, out hero))
		{
			Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				entityGUID
			});
			return;
		}
		float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		// The duration is not rounded here, unlike in the title; for example, 5 × 1.5 stores 7.5
		// while the title shows 8.
		float lockdownDuration = this.Duration * gameSpeedMultiplier;
		Game.AssertNotNull(hero);
		// Any current role is cleared before the lockdown is set.
		if (hero.Role != null)
		{
			hero.SetRole(null, false);
		}
		hero.SetPropertyBaseValue(SimulationProperties.Hero.AssignmentLockdownDuration, lockdownDuration);
		// The hero is refreshed after its base value is changed.
		hero.Refresh(false);
	}

	public override string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context)
	{
		// Localized format whose {0} receives the hero's name and whose {1} receives the duration.
		string text = AgeLocalizer.Instance.LocalizeString(this.effectDescription, null);
		if (parameter == null || parameter.GetType() != typeof(GameEntityGUID))
		{
			Game.LogError("Cannot execute a {0} without a GameEntityGUID as parameter", new object[]
			{
				base.GetType()
			});
			return string.Empty;
		}
		GameEntityGUID entityGUID = (GameEntityGUID)parameter;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		Hero hero;
		if (!gameEntityRepositoryService.TryGetValue<Hero>(entityGUID, out hero))
		{
			Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				entityGUID
			});
			return string.Empty;
		}
		float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		int shownDuration = (int)Math.Ceiling((double)(this.Duration * gameSpeedMultiplier));
		return string.Format(text, Gui.HighlightText(hero.LocalizedName), Gui.HighlightText(shownDuration.ToString()));
	}
}
