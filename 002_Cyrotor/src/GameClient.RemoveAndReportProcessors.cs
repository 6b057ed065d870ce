/*
 * Order processors for GameClient that remove quest effects and markers, renounce alliances,
 * answer ground battle replays, and report and validate space encounters. Each is an iterator
 * returning IEnumerator. Most do their work at once and end with yield break.
 * RenounceAllianceProcessor instead yields the enumerator from LeaveAllianceProcessor. Every
 * processor fetches what it needs through Services.GetService. Encounter validation moves captured
 * ships into fleets that the order creates, using GetFleetForShip to choose the fleet, and then
 * destroys the ships that were lost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable {
	/// <summary>
	/// Looks the effect up before calling RemoveEffect, so a missing effect is logged instead of
	/// being passed on. An invalid GUID or an unknown effect logs an error and changes nothing.
	/// </summary>
	private System.Collections.IEnumerator RemoveQuestEffectProcessor(OrderRemoveQuestEffect order) {
		IQuestManagementService questManagementService;
		QuestEffect questEffect;
		if (order.GUID.IsValid) {
			questManagementService = Services.GetService<IQuestManagementService>();
			global::Game.AssertNotNull(questManagementService);
			questEffect = questManagementService.GetEffect(order.GUID);
			if (questEffect == null) {
				Diagnostics.LogError("Cannot remove effect #{0}, it does not exist", new object[]
				{
					order.GUID
				});
				yield break;
			}
			questManagementService.RemoveEffect(order.GUID);
			yield break;
		}
		Diagnostics.LogError("The GUID is not valid");
		yield break;
	}

	/// <summary>
	/// A null GUIDs array logs an error, and an empty array does nothing. The loop stops at the
	/// first invalid GUID, so GUIDs [valid, invalid, valid] unregisters only the first marker. A
	/// GUID that does not resolve to a QuestMarker in the entity repository is skipped without a
	/// log.
	/// </summary>
	private System.Collections.IEnumerator RemoveQuestMarkersProcessor(OrderRemoveQuestMarkers order) {
		IQuestManagementService questManagementService;
		IGameEntityRepositoryService gameEntityRepositoryService;
		QuestMarker item;
		if (order.GUIDs != null) {
			questManagementService = Services.GetService<IQuestManagementService>();
			global::Game.AssertNotNull(questManagementService);
			gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			global::Game.AssertNotNull(gameEntityRepositoryService);
			for (int i = 0; i < order.GUIDs.Length; i++) {
				if (!order.GUIDs[i].IsValid) {
					Diagnostics.LogError("The GUID is not valid");
					yield break;
				}
				if (gameEntityRepositoryService.TryGetValue<QuestMarker>(order.GUIDs[i], out item)) {
					questManagementService.Unregister(item);
				}
			}
			yield break;
		}
		Diagnostics.LogError("The GUID is not valid");
		yield break;
	}

	/// <summary>
	/// For each target GUID, unregisters every marker that GetMarkers returns for that target. As
	/// in the other overload, the first invalid GUID ends the loop, and targets before it stay
	/// processed. The service is fetched again on each iteration.
	/// </summary>
	private System.Collections.IEnumerator RemoveQuestMarkersProcessor(OrderRemoveQuestMarkersByTarget order) {
		IQuestManagementService questManagementService;
		IEnumerable<QuestMarker> markers;
		if (order.TargetGUIDs != null) {
			for (int i = 0; i < order.TargetGUIDs.Length; i++) {
				if (!order.TargetGUIDs[i].IsValid) {
					Diagnostics.LogError("The GUID is not valid");
					yield break;
				}
				questManagementService = Services.GetService<IQuestManagementService>();
				global::Game.AssertNotNull(questManagementService);
				markers = questManagementService.GetMarkers(order.TargetGUIDs[i]);
                foreach (QuestMarker item in markers)
                {
                    questManagementService.Unregister(item);
                }
			}
			yield break;
		}
		Diagnostics.LogError("The GUID is not valid");
		yield break;
	}

	/// <summary>
	/// Needs exactly one empire index. A null array, or one with zero or several entries, logs an
	/// error and stops.
	/// </summary>
	private System.Collections.IEnumerator RenounceAllianceProcessor(OrderRenounceAlliance order) {
		global::Game.AssertNotNull(order);
		if (order.EmpireIndices == null || order.EmpireIndices.Length != 1) {
			LogError("Order processor failed because no empire index have been passed through the order.", new object[0]);
			yield break;
		}
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		global::Game.AssertNotNull(allianceRepositoryService);
		Alliance baseAlliance = null;
		Empire empire = null;
		try {
			// Any exception from the lookup, such as an index outside Game.Empires, is caught and
			// logged, and the processor ends.
			empire = this.Game.Empires[order.EmpireIndices[0]];
		} catch {
			LogError("Order processor failed because the empire could not be retrieved.", new object[0]);
			yield break;
		}
		baseAlliance = allianceRepositoryService.FindAllianceOf(empire);
		// Only an empire that is in an alliance yields the leave processor, with the same order,
		// before the renounce. Otherwise it goes straight to OnAllianceRenounce with the order's
		// new relation state name.
		if (baseAlliance != null) {
			yield return this.LeaveAllianceProcessor(order);
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		departmentOfForeignAffairs.OnAllianceRenounce(order.NewRelationStateName);
		yield break;
	}

	/// <summary>
	/// An invalid GUID ends the processor silently. The TryGetValue result is not checked, so a
	/// GUID that is not found trips the null assert on the battle instead. IsReplayRefused chooses
	/// between OnReplayRefused and OnReplayAccepted.
	/// </summary>
	private System.Collections.IEnumerator ReplayGroundBattleProcessor(OrderReplayGroundBattle order) {
		if (!order.GroundBattleGUID.IsValid) {
			yield break;
		}
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		global::Game.AssertNotNull(groundBattleRepositoryService);
		GroundBattle groundBattle;
		groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
		global::Game.AssertNotNull(groundBattle);
		if (order.IsReplayRefused) {
			groundBattle.OnReplayRefused();
			yield break;
		}
		groundBattle.OnReplayAccepted();
		yield break;
	}

	/// <summary>
	/// A missing repository service, an invalid GUID or an unknown encounter ends the processor
	/// silently. Otherwise the encounter moves to the Report state.
	/// </summary>
	private System.Collections.IEnumerator ReportEncounterProcessor(OrderReportEncounter order) {
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null) {
			yield break;
		}
		if (!order.EncounterGUID.IsValid) {
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter)) {
			yield break;
		}
		encounter.SetState(EncounterState.Report);
		IEnumerable<EncounterContender> contenders = encounter.GetContenders();
		// When no replay is possible, every contender is marked ReportAknowledged at once, because
		// no replay choice will follow.
		if (!encounter.CanBeReplayed) {
			foreach (EncounterContender encounterContender in contenders) {
				encounterContender.SetState(EncounterContenderState.ReportAknowledged);
			}
		}
		IEventService eventService = Services.GetService<IEventService>();
		global::Game.AssertNotNull(eventService);
		// Sends one EventBattleReport per contender, addressed to that contender's own empire.
		foreach (EncounterContender reportedContender in contenders)
		{
			Empire empire = reportedContender.Empire;
			Empire opponentEmpire = reportedContender.Group.GetOpponentLeader().Empire;
			EventBattleReport gameEvent = new EventBattleReport(reportedContender.Empire, encounter);
			eventService.Notify(gameEvent);
		}
		yield break;
	}

	/// <summary>
	/// Applies a finished encounter on the client. First it pushes simulation changes and medals to
	/// ships and applies empire rewards. Then it creates the fleets listed in the order. For each
	/// group it resolves destroyed, captured, surviving and hero ships. Finally it marks
	/// contenders, fires the won, lost and ended events, and records the war points trend change
	/// those events caused. Missing service, invalid GUID or unknown encounter end it silently.
	/// </summary>
	private System.Collections.IEnumerator ReportValidatedEncounterProcessor(OrderReportValidatedEncounter order) {
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null) {
			yield break;
		}
		if (!order.EncounterGUID.IsValid) {
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter)) {
			yield break;
		}
		bool anyGroupRetreated = false;
		for (int i = 0; i < encounter.Groups.Length; i++) {
			EncounterGroup encounterGroup = encounter.Groups[i];
			foreach (EncounterShip encounterShip in encounterGroup.GetEncounterShips()) {
				encounterShip.ApplySimulationChanges(encounterShip.Ship);
				encounterShip.ApplyMedals(encounterShip.Ship.ShipDesign);
			}
			anyGroupRetreated |= encounterGroup.HasRetreated();
		}
		// The state changes to ReportValidated before rewards are applied.
		encounter.SetState(EncounterState.ReportValidated);
		foreach (IEncounterEmpireRewardHolder encounterEmpireRewardHolder in encounter.GetEmpireRewardHolders()) {
			encounterEmpireRewardHolder.ClientApplyRewards(encounter);
		}
		// list holds the destroyed ships waiting to be destroyed, and dictionary counts them per
		// garrison GUID. Both are emptied after each group, so the counts are per group.
		List<Ship> list = new List<Ship>();
		Dictionary<GameEntityGUID, int> dictionary = new Dictionary<GameEntityGUID, int>();
		Dictionary<int, List<Fleet>> createdFleetsByGroupIndex = new Dictionary<int, List<Fleet>>();
		// Each entry names a group index and the fleet GUIDs to create for that group's leader
		// empire at the orbit's node position. Entries that share a group index add to the same
		// list. An entry is skipped when its leader has no empire or no DepartmentOfDefense.
		// GroupIndex indexes Groups directly, so it must be in range.
		if (order.FleetsToCreate != null) {
			for (int j = 0; j < order.FleetsToCreate.Count; j++) {
				OrderReportValidatedEncounter.GroupFleetsGUID groupFleetsGUID = order.FleetsToCreate[j];
				EncounterGroup fleetGroup = encounter.Groups[groupFleetsGUID.GroupIndex];
				Empire empire = fleetGroup.Leader.Empire;
				if (empire == null) {
					continue;
				}
				DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense == null) {
					continue;
				}
				List<Fleet> groupFleets = null;
				if (!createdFleetsByGroupIndex.TryGetValue(groupFleetsGUID.GroupIndex, out groupFleets)) {
					groupFleets = new List<Fleet>(groupFleetsGUID.FleetGUIDs.Count);
					createdFleetsByGroupIndex.Add(groupFleetsGUID.GroupIndex, groupFleets);
				}
				for (int k = 0; k < groupFleetsGUID.FleetGUIDs.Count; k++) {
					Fleet item = departmentOfDefense.CreateFleet(groupFleetsGUID.FleetGUIDs[k], encounter.Orbit.NodePosition, false, null);
					groupFleets.Add(item);
				}
			}
		}
		IEventService eventService = Services.GetService<IEventService>();
		global::Game.AssertNotNull(eventService);
		for (int l = 0; l < encounter.Groups.Length; l++) {
			EncounterGroup currentGroup = encounter.Groups[l];
			DepartmentOfDefense leaderDefense = currentGroup.Leader.Empire.GetAgency<DepartmentOfDefense>();
			EncounterContender opponentLeader = currentGroup.GetOpponentLeader();
			EncounterGroup enemyGroup = encounter.GetEnemyGroup(currentGroup.Index);
			// Play selection is validated only for encounters that are not simple, and only when
			// both the leader's defense and an opposing leader exist.
			if (leaderDefense != null && opponentLeader != null && !encounter.IsSimpleEncounter) {
				leaderDefense.ValidatePlaySelectionAgainstEmpire(currentGroup.PlayDefinition.Name, opponentLeader.Empire.Index);
			}
			bool anyShipCaptured = false;
			foreach (EncounterShip nonHeroShip in currentGroup.GetNonHeroEncounterShips()) {
				// Destroyed ships are queued for destruction after the loop. Deactivated ships may
				// be captured. All other ships refresh their level and copy experience values back
				// onto the encounter ship.
				if (nonHeroShip.Status == EncounterEntityStatus.Destroyed) {
					if (nonHeroShip.Ship == null || nonHeroShip.Empire == null) {
						continue;
					}
					list.Add(nonHeroShip.Ship);
					if (!dictionary.ContainsKey(nonHeroShip.Ship.Garrison.GUID)) {
						dictionary.Add(nonHeroShip.Ship.Garrison.GUID, 0);
					}
					dictionary[nonHeroShip.Ship.Garrison.GUID]++;
				} else if (nonHeroShip.Status == EncounterEntityStatus.Deactivated) {
					if (nonHeroShip.Ship == null) {
						continue;
					}
					if (!nonHeroShip.Ship.CanBeCapturedAfterEncounter) {
						continue;
					}
					// A capturable ship goes into a fleet created for the enemy group. If that
					// group got no fleets, a warning is logged and the ship stays where it is.
					if (enemyGroup != null) {
						List<Fleet> enemyFleets = null;
						Fleet fleet = null;
						if (createdFleetsByGroupIndex.TryGetValue(enemyGroup.Index, out enemyFleets)) {
							fleet = this.GetFleetForShip(enemyFleets, nonHeroShip.Ship);
						}
						if (fleet == null) {
							Encounter.LogWarning("There is no fleet to put captured ships", new object[0]);
							continue;
						}
						Fleet previousFleet = nonHeroShip.Ship.Garrison as Fleet;
						// The ship is removed first, so the IsEmpty check sees the old fleet
						// without it and can report an emptied fleet to its previous owner.
						nonHeroShip.Ship.Garrison.RemoveShip(nonHeroShip.Ship, true, false);
						if (previousFleet != null && previousFleet.IsEmpty) {
							DepartmentOfDefense previousOwnerDefense = previousFleet.Empire.GetAgency<DepartmentOfDefense>();
							if (previousOwnerDefense != null) {
								previousOwnerDefense.OnFleetEmptied(previousFleet);
							}
						}
						fleet.AddShip(nonHeroShip.Ship, false);
						// Drains the captured ship's action points by transferring the negated
						// stock. A stock of 3 transfers -3. A stock of zero or less transfers
						// nothing.
						float actionPointStock = nonHeroShip.Ship.GetPropertyValue("ActionPointStock");
						if (actionPointStock > 0f) {
							DepartmentOfTheTreasury treasury = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
							if (treasury != null) {
								treasury.TryTransferResources(nonHeroShip.Ship.StockLocationSimulationObject, DepartmentOfTheTreasury.Resources.ActionPoint, -actionPointStock);
							}
						}
						anyShipCaptured = true;
					}
				} else {
					nonHeroShip.Ship.UpdateLevel();
					nonHeroShip.SetPropertyBaseValue(SimulationProperties.Ship.Experience, nonHeroShip.Ship.Experience);
					nonHeroShip.SetPropertyBaseValue(SimulationProperties.Ship.NextLevelRequestedExperience, nonHeroShip.Ship.NextLevelRequestedExperience);
					nonHeroShip.Refresh(false);
				}
			}
			if (anyShipCaptured) {
				eventService.Notify(new EventShipsCaptured(enemyGroup.Leader.Empire, currentGroup.Leader.Empire));
			}
			// Captures are resolved before any destruction in the group. The per-garrison counter
			// is decremented per ship, so only the last destroyed ship of a garrison passes false
			// as the final argument. With two ships in one garrison, the first counts 2 to 1 and
			// passes true, and the second counts 1 to 0 and passes false. Kills are credited to
			// the opposing leader's empire index.
			for (int m = 0; m < list.Count; m++) {
				Ship ship = list[m];
				dictionary[ship.Garrison.GUID]--;
				DepartmentOfDefense shipOwnerDefense = ship.Empire.GetAgency<DepartmentOfDefense>();
				bool removeShip = dictionary[ship.Garrison.GUID] == 0;
				shipOwnerDefense.DestroyShip(ship, true, true, true, opponentLeader.Empire.Index, !removeShip);
			}
			list.Clear();
			dictionary.Clear();
			foreach (EncounterShip heroEncounterShip in currentGroup.GetHeroEncounterShips()) {
				// A resurrected hero whose garrison has no healthy regular ships left loses its
				// role and is injured. Any other hero gets the same level and experience refresh
				// as surviving regular ships.
				if (heroEncounterShip.Status == EncounterEntityStatus.Resurrected && heroEncounterShip.Ship.Garrison != null && heroEncounterShip.Ship.Garrison.ContainsNoHealthyRegularShips) {
					HeroShip heroShip = heroEncounterShip.Ship as HeroShip;
					global::Game.AssertNotNull(heroShip);
					heroShip.Hero.SetRole(null, false);
					heroShip.Hero.Injure();
				} else {
					heroEncounterShip.Ship.UpdateLevel();
					heroEncounterShip.SetPropertyBaseValue(SimulationProperties.Ship.Experience, heroEncounterShip.Ship.Experience);
					heroEncounterShip.SetPropertyBaseValue(SimulationProperties.Ship.NextLevelRequestedExperience, heroEncounterShip.Ship.NextLevelRequestedExperience);
					heroEncounterShip.Refresh(false);
				}
			}
		}
		IEnumerable<EncounterContender> contenders = encounter.GetContenders();
		foreach (EncounterContender encounterContender in contenders) {
			encounterContender.SetState(EncounterContenderState.ReportValidated);
		}
		// The orbit is told about the report with the current game turn.
		encounter.Orbit.OnEncounterReported(this.Game.Turn);
		IDiplomaticWarRepositoryService warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(warRepositoryService);
		WarInstance warInstance = null;
		// The attacker's war points trend is subtracted before the battle events and added back
		// after them, so warPointsTrendDifference ends as the change those events caused. For example, a trend of 5
		// before and 8 after gives 3.
		float warPointsTrendDifference = 0f;
		// The war is looked up between the leaders of the first attacker group and the first
		// defender group. If no war is found, the trend difference is never recorded.
		if (warRepositoryService.TryGetWarInstanceOpposingEmpires(encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker).Leader.Empire, encounter.GetFirstGroupByRole(EncounterGroupRole.Defender).Leader.Empire, out warInstance)) {
			warPointsTrendDifference -= warInstance.GetWarPointsTrend(WarGroup.Role.Attacker);
		}
		foreach (EncounterContender resultContender in contenders)
		{
			global::Game.AssertNotNull(resultContender.Group);
			int victoryLevel = resultContender.Group.VictoryLevel;
			// A positive victory level sends EventBattleWon, a negative one sends EventBattleLost,
			// and zero sends neither.
			if (victoryLevel > 0) {
				eventService.Notify(new EventBattleWon(resultContender.Empire, encounter));
			} else if (victoryLevel < 0) {
				eventService.Notify(new EventBattleLost(resultContender.Empire, encounter));
			}
		}
		// Ended events come after the won and lost events. Both sets fall between the two trend
		// reads, so the difference covers all of them.
		foreach (EncounterContender endedContender in contenders) {
			Empire empire = endedContender.Empire;
			Empire opponentEmpire = endedContender.Group.GetOpponentLeader().Empire;
			EventBattleEnded gameEvent = new EventBattleEnded(endedContender.Empire, encounter);
			eventService.Notify(gameEvent);
		}
		if (warInstance != null) {
			warPointsTrendDifference += warInstance.GetWarPointsTrend(WarGroup.Role.Attacker);
			encounter.SetWarExhaustTrendDifference(warPointsTrendDifference);
		}
		yield break;
	}

	/// <summary>
	/// Returns the first fleet, or null for an empty list. The ship is not consulted, so every ship
	/// captured from one group goes into the same fleet.
	/// </summary>
	private Fleet GetFleetForShip(List<Fleet> fleets, Ship ship) {
		if (fleets.Count > 0) {
			return fleets[0];
		}
		return null;
	}
}
