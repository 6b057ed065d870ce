/*
 * Empire event tied to one game node, used to award blockade war points. TryApplyWarPointsGain
 * loads the reward definition first. It then examines each colonized star system at the node's
 * position that another empire owns. Where this empire holds the guard-blockade ability toward
 * that owner and the two are at war, it credits points scaled by the owner's total colonized
 * systems. The method returns true if at least one transfer happened.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventBlockadeTick : EmpireEvent, IWarPointsProvider
{
	private static readonly StaticString ReadOnlyWarPointsRewardDefinitionName = "BlockadeTurnEnded";

	public GameNode GameNode { get; private set; }

	public EventBlockadeTick(Empire empire, GameNode gameNode)
		: base(empire, gameNode)
	{
		GameNode = gameNode;
	}

	public bool TryApplyWarPointsGain()
	{
		IDiplomaticWarRepositoryService warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		IDatabase<WarPointsRewardDefinition> database = Databases.GetDatabase<WarPointsRewardDefinition>();
		WarPointsRewardDefinition warPointsRewardDefinition = null;
		// A missing definition stops the award before any system is examined.
		if (!database.TryGetValue(ReadOnlyWarPointsRewardDefinitionName, out warPointsRewardDefinition))
		{
			Game.LogError("Could not retrieve '{0}' from database.", ReadOnlyWarPointsRewardDefinitionName);
			return false;
		}
		bool result = false;
		Empire empire = (Empire)base.Empire;
		foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(GameNode.NodePosition))
		{
			// The empire's own systems are skipped. Several systems of one opponent at this
			// position each cause a separate transfer.
			if (colonizedStarSystem.Empire != empire)
			{
				Empire opponentEmpire = colonizedStarSystem.Empire;
				if (DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, opponentEmpire, DiplomaticAbilityDefinition.Names.GuardBlockade))
				{
					WarInstance warInstance = null;
					if (warRepositoryService.TryGetWarInstanceOpposingEmpires(empire, opponentEmpire, out warInstance))
					{
						DepartmentOfTheInterior opponentInterior = opponentEmpire.GetAgency<DepartmentOfTheInterior>();
						Game.AssertNotNull(opponentInterior);
						// The amount depends only on how many systems the opponent has colonized,
						// not on the blockaded node. For example, an opponent with 5 systems gives
						// whatever the definition yields for OpponentTotalSystems = 5.
						float warPoints = warPointsRewardDefinition.ComputeValue("OpponentTotalSystems", opponentInterior.ColonizedStarSystems.Count);
						// A result whose magnitude is below float.Epsilon is dropped and does not
						// count toward the true result.
						if (!(Math.Abs(warPoints) < float.Epsilon))
						{
							warInstance.GetWarGroup(empire.Index).GetWarEmpire(empire.Index).TransferWarPoints(warPoints, WarEmpire.Sources.Blockade);
							result = true;
							if (GameManager.Preferences.DiplomacyCompleteLogs)
							{
								Game.Log("[IWarPointsProvider] Transfer {0:0.00} WP to {1} based on '{2}'.", warPoints, empire.Name, GetType());
							}
						}
					}
				}
			}
		}
		return result;
	}
}
