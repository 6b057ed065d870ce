/*
 * Works with minor factions held under suzerainty by the choosing empire. CheckMinorEmpire is the
 * shared rule: the minor empire must be under Suzerainty, owned by empireWithChoice, and known to
 * otherEmpire. FillAvailableParameters offers every minor empire that passes this rule, and
 * CheckParameter applies the same rule to a GUID. ApplyEffect reads the minor empire's relation
 * points toward empireWithChoice and sets its points toward otherEmpire to that value plus one.
 * GetLocalizedTitle formats the minor empire's name into a localized string.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class ContextualDiplomaticTermDynamicEffect_MinorFactionTransfer : ContextualDiplomaticTermSubDynamicEffect
{
	/// <summary>
	/// Localized format whose {0} receives the minor empire's name.
	/// </summary>
	private StaticString effectDescription = "%ContextualDiplomacyMinorFactionTransferDynamicEffectTitle";

	public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
	{
		// A value that is not a GameEntityGUID is rejected silently, unlike the logged rejection
		// in ApplyEffect.
		if (!(parameter is GameEntityGUID))
		{
			return false;
		}
		GameEntityGUID entityGUID = (GameEntityGUID)parameter;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		MinorEmpire minorEmpire;
		if (!gameEntityRepositoryService.TryGetValue<MinorEmpire>(entityGUID, out minorEmpire))
		{
			Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				entityGUID
			});
			return false;
		}
		// A resolved minor empire must still pass the same rule used when offering parameters.
		return this.CheckMinorEmpire(empireWithChoice, otherEmpire, minorEmpire);
	}

	public override void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters)
	{
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// Every minor empire in the game is tested, and each one that passes adds its own GUID.
		foreach (MinorEmpire minorEmpire in game.EnumerableMinorEmpires)
		{
			if (this.CheckMinorEmpire(empireWithChoice, otherEmpire, minorEmpire))
			{
				parameters.Add(minorEmpire.GUID);
			}
		}
	}

	public override void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions)
	{
		effectDescriptions.Add(this.GetLocalizedTitle(empireWithChoice, otherEmpire, parameter, context));
	}

	public override void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter)
	{
		// ApplyEffect checks only the type and the lookup; it does not apply CheckMinorEmpire
		// again.
		if (!(parameter is GameEntityGUID))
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
		MinorEmpire minorEmpire;
		if (!gameEntityRepositoryService.TryGetValue<MinorEmpire>(entityGUID, out minorEmpire))
		{
			Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				entityGUID
			});
			return;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		// Both empires are cast to MajorEmpire, so each must be one, otherwise the cast throws.
		float minorRelationPoints = departmentOfForeignAffairs.GetMinorRelationPoints((MajorEmpire)empireWithChoice);
		// The other empire's points are set from the choosing empire's value plus one; for
		// example, 12 becomes 13. The choosing empire's own points are not changed here.
		departmentOfForeignAffairs.SetMinorRelationPoint(minorRelationPoints + 1f, (MajorEmpire)otherEmpire, true, null, null);
	}

	public override string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context)
	{
		// A value that is not a GameEntityGUID yields an empty title after logging.
		if (!(parameter is GameEntityGUID))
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
		MinorEmpire minorEmpire;
		if (!gameEntityRepositoryService.TryGetValue<MinorEmpire>(entityGUID, out minorEmpire))
		{
			Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				entityGUID
			});
			return string.Empty;
		}
		string text = AgeLocalizer.Instance.LocalizeString(this.effectDescription, null);
		return string.Format(text, Gui.HighlightText(minorEmpire.LocalizedName));
	}

	/// <summary>
	/// Shared rule for FillAvailableParameters and CheckParameter; the ownership type and owner
	/// checks run before the knowledge check.
	/// </summary>
	private bool CheckMinorEmpire(Empire empireWithChoice, Empire otherEmpire, MinorEmpire minorEmpire)
	{
		if (minorEmpire.OwnershipType != MinorEmpireOwnershipType.Suzerainty)
		{
			return false;
		}
		if (minorEmpire.Owner != empireWithChoice)
		{
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		// The knowledge check is made on the minor empire toward otherEmpire, through the static
		// helper.
		return DepartmentOfForeignAffairs.HasDiplomaticAbility(minorEmpire, otherEmpire, DiplomaticAbilityDefinition.Names.IsKnown);
	}
}
