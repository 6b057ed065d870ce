/*
 * Client-side coroutines that each apply one received order to the local game state: ground battle
 * setup and defender strategy, fleet healing, informational messages, joining or leaving
 * alliances, joining encounters and war instances, and marking an empire for elimination. Each
 * processor fetches the services it needs through Services.GetService, validates GUIDs and empire
 * indexes, changes the looked-up entity, and then usually notifies observers through
 * IEventService. The processors yield no values and do all their work before their first yield
 * break, so a single MoveNext runs one to completion. Invalid input mostly logs an error and ends
 * the coroutine, but some checks only assert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public partial class GameClient : GameInterface, IGameClient
{
	private IEnumerator GroundBattleSelectDefenderStrategyProcessor(OrderGroundBattleSelectDefenderStrategy order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			yield break;
		}
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		Game.AssertNotNull(groundBattleRepositoryService);
		GroundBattle entity;
		// The bool returned by TryGetValue is discarded, so a missing battle leaves entity null
		// and the following assert is the only check before SetDefenderStrategy is called on it.
		groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out entity);
		Game.AssertNotNull(entity);
		entity.SetDefenderStrategy(order.DefenderStrategyName);
		yield break;
	}

	private IEnumerator GroundBattleSetupProcessor(OrderGroundBattleSetup order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			yield break;
		}
		// The coroutine ends with a logged error if the generic entity repository service is not
		// registered, before the order is logged or the battle is touched.
		IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (repositoryService == null)
		{
			Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.GameLog, "The game entity repository cannot be found");
			yield break;
		}
		order.Log();
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		global::Game.AssertNotNull(groundBattleRepositoryService);
		GroundBattle groundBattle;
		groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
		global::Game.AssertNotNull(groundBattle);
		// The spawn report and time limit are stored on the battle before any event is raised, so
		// listeners of the setup event see them already set.
		groundBattle.SetSpawnReport(order.SpawnReport, order.TimeLimit);
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// Two separate notifications are sent, so the attacker and the defender each receive
			// the setup event for their own empire; no event is sent at all if no event service is
			// registered.
			eventService.Notify(new EventGroundBattleSetup(groundBattle.AttackerEmpire, groundBattle));
			eventService.Notify(new EventGroundBattleSetup(groundBattle.DefenderEmpire, groundBattle));
		}
		yield break;
	}

	private IEnumerator HealFleetsProcessor(OrderHealFleets order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity entity;
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.GameLog, "The game entity repository cannot be found");
		}
		else
		{
			// A null or empty GUID array is logged as an error and nothing is healed.
			if (order.FleetGUIDs == null || order.FleetGUIDs.Length <= 0)
			{
				Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.GameLog, "There are no fleets to heal");
			}
			else
			{
				// Fleets are validated one at a time inside the loop, so a failure is not rolled
				// back: with GUIDs {A, B, bad}, fleets A and B are healed before the invalid third
				// GUID ends the coroutine.
				for (int i = 0; i < order.FleetGUIDs.Length; i++)
				{
					GameEntityGUID gameEntityGUID = order.FleetGUIDs[i];
					if (!gameEntityGUID.IsValid)
					{
						Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.GameLog, "The fleet GUID is invalid");
						yield break;
					}
					if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out entity))
					{
						Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.GameLog, "The fleet could not be found in the repository");
						yield break;
					}
					Fleet fleet;
					if ((fleet = (entity as Fleet)) == null)
					{
						Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.GameLog, "The entity with GUID {0} is not a fleet", new object[]
						{
							gameEntityGUID
						});
						yield break;
					}
					Empire empire = fleet.Empire;
					global::Game.AssertNotNull(empire);
					// Healing goes through the DepartmentOfDefense agency of the fleet's own
					// empire, with the same amount and hero-ship flag applied to every fleet in
					// the order.
					DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
					global::Game.AssertNotNull(departmentOfDefense);
					departmentOfDefense.HealFleet(fleet, order.Amount, order.IncludeHeroShip);
				}
			}
		}
		yield break;
	}

	private IEnumerator InformEmpiresProcessor(OrderInformEmpires order)
	{
		if (order.EmpireIndexes == null)
		{
			global::Game.LogError("Order preprocessor failed because the Empire indexes array is null.", new object[0]);
		}
		else
		{
			if (order.MessageReference == null)
			{
				global::Game.LogError("Order preprocessor failed because the Message Reference is null.", new object[0]);
			}
			else
			{
				// All indexes are checked in a separate pass before anyone is notified, so one bad
				// index means no empire gets the message: with 4 empires, indexes {0, 4} fail on 4
				// and no event is sent to empire 0.
				for (int i = 0; i < order.EmpireIndexes.Length; i++)
				{
					if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= this.Game.Empires.Length)
					{
						global::Game.LogError("Order preprocessor failed because one of the Empire indexes is not valid.", new object[0]);
						yield break;
					}
				}
				IEventService eventService = Services.GetService<IEventService>();
				IGameService gameService = Services.GetService<IGameService>();
				global::Game.AssertNotNull(eventService);
				global::Game.AssertNotNull(gameService);
				Game game = gameService.Game as Game;
				global::Game.AssertNotNull(game);
				// One information event is sent per listed index, so a duplicated index notifies
				// that empire twice.
				for (int i = 0; i < order.EmpireIndexes.Length; i++)
				{
					Empire empire = game.Empires[order.EmpireIndexes[i]];
					eventService.Notify(new EventInformationMessage(empire, order.MessageReference));
				}
			}
		}
		yield break;
	}

	private IEnumerator JoinAllianceProcessor(OrderJoinAlliance order)
	{
		// A null order throws instead of logging, unlike the other failures in this processor,
		// which log and end.
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		if (!order.GUID.IsValid)
		{
			global::Game.LogError("Order processor failed because the alliance GUID is not valid.", new object[0]);
		}
		else
		{
			IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
			Alliance alliance = null;
			if (!allianceRepositoryService.TryGetAlliance(order.GUID, out alliance))
			{
				global::Game.LogError("Order processor failed because the alliance could not be found in the repository.", new object[0]);
			}
			else
			{
				Empire empire = null;
				// Any exception from the index lookup, such as a negative or too-large
				// EmpireIndex, is caught and turned into a logged error that ends the coroutine.
				try
				{
					empire = this.Game.Empires[order.EmpireIndex];
				}
				catch
				{
					global::Game.LogError("Order processor failed because the empire could not be retrieved.", new object[0]);
					yield break;
				}
				// AddEmpire returns the membership record that is passed to the join events; the
				// repository is refreshed after the alliance changes and before observers are
				// told.
				AllianceEmpire allianceEmpire = alliance.AddEmpire(empire);
				allianceRepositoryService.RefreshAlliance(alliance);
				IEventService eventService = Services.GetService<IEventService>();
				// Every non-eliminated major empire receives its own join event, with that empire
				// as the observer.
				using (IEnumerator<MajorEmpire> enumerator = this.Game.EnumerableNonEliminatedMajorEmpires.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Empire observer = enumerator.Current;
						eventService.Notify(new EventEmpireJoinedAlliance(observer, alliance, allianceEmpire));
					}
					yield break;
				}
			}
		}
		yield break;
	}

	private IEnumerator JoinEncounterProcessor(OrderJoinEncounter order)
	{
		// Every failure in this processor ends it silently, with no error logged.
		IEncounterRepositoryService gameSerializable = Services.GetService<IEncounterRepositoryService>();
		if (gameSerializable == null)
		{
			yield break;
		}
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!gameSerializable.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		// A false result can come after some contenders were already added, because the parser
		// stops at the first bad entry without removing the earlier ones.
		if (!this.ParseEncounterContendersJoinData(encounter, order.ContendersData))
		{
			yield break;
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// Each contender's empire gets its own battle setup event, followed by one AI event
			// for the whole encounter.
			foreach (EncounterContender encounterContender in encounter.GetContenders())
			{
				eventService.Notify(new EventBattleSetup(encounterContender.Empire, encounter));
			}
			eventService.Notify(new AIEventBattleSetup(encounter));
		}
		yield break;
	}

	/// <summary>
	/// Adds contenders in list order and returns false at the first entry whose group index is out
	/// of range. With 2 groups and group indexes {1, 2}, the first contender joins group 1, the
	/// second fails, and UpdateIsSimpleEncounter is not reached.
	/// </summary>
	private bool ParseEncounterContendersJoinData(Encounter encounter, List<OrderJoinEncounter.EncounterContenderJoinData> contendersJoinData)
	{
		for (int i = 0; i < contendersJoinData.Count; i++)
		{
			OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = contendersJoinData[i];
			if (0 > encounterContenderJoinData.GroupIndex || encounterContenderJoinData.GroupIndex >= encounter.Groups.Length)
			{
				return false;
			}
			EncounterGroup encounterGroup = encounter.Groups[encounterContenderJoinData.GroupIndex];
			Empire empire = this.Game.Empires[encounterContenderJoinData.EmpireIndex];
			EncounterContender item;
			// A displayed index of -1 means the contender is shown as its own empire.
			if (encounterContenderJoinData.DisplayedEmpireIndex != -1)
			{
				Empire displayedEmpire = this.Game.Empires[encounterContenderJoinData.DisplayedEmpireIndex];
				item = new EncounterContender(empire, encounterContenderJoinData.Role, encounterContenderJoinData.DefaultState, displayedEmpire, encounterContenderJoinData);
			}
			else
			{
				item = new EncounterContender(empire, encounterContenderJoinData.Role, encounterContenderJoinData.DefaultState, empire, encounterContenderJoinData);
			}
			encounterGroup.AddContender(item);
			if (encounterContenderJoinData.DefaultSetup != null)
			{
				// The default setup is registered with a flag that is true only when the contender
				// is the group leader.
				encounterGroup.RegisterContenderSetup(encounterContenderJoinData.DefaultSetup, encounterContenderJoinData.Role == EncounterContenderRole.GroupLeader);
			}
			// The contenders who fight (a group's leader, an encounterer) reset their ship distribution and the group's play
			// prerequisite context as soon as they are added, which chooses the group's play.
			if (encounterContenderJoinData.Role != EncounterContenderRole.Spectator)
			{
				encounterGroup.Setup.ResetShipDistributionMethod(item.Empire);
				encounterGroup.ResetPlayPrerequisiteContext();
			}
		}
		// Runs only after every entry was added successfully.
		encounter.UpdateIsSimpleEncounter();
		return true;
	}

	private IEnumerator JoinWarInstanceProcessor(OrderJoinWarInstance order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		if (!order.WarInstanceGUID.IsValid)
		{
			global::Game.LogError("Order processor failed because the provided war instance GUID #{0} is not valid.", new object[]
			{
				order.WarInstanceGUID
			});
		}
		else
		{
			IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
			WarInstance warInstance = null;
			if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
			{
				global::Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", new object[]
				{
					order.WarInstanceGUID
				});
			}
			else
			{
				// A missing role is rejected before the empire lookup, because GetWarGroup needs a
				// role to pick the group.
				if (order.Role == WarGroup.Role.None)
				{
					global::Game.LogError("Order processor failed because role is not set.", new object[0]);
				}
				else
				{
					Empire empire = null;
					try
					{
						empire = this.Game.Empires[order.EmpireDescriptor.EmpireIndex];
					}
					catch
					{
						global::Game.LogError("Order processor failed because the empire could not be retrieved.", new object[0]);
						yield break;
					}
					WarGroup warGroup = warInstance.GetWarGroup(order.Role);
					if (warGroup == null)
					{
						global::Game.LogError("Order processor failed because there is no war group corresponding to role '{0}'.", new object[]
						{
							order.Role
						});
					}
					else
					{
						WarEmpire warEmpire = warGroup.AddEmpire(empire);
						// War points are transferred only when strictly positive; zero or negative
						// values leave the new WarEmpire as AddEmpire created it.
						if (order.EmpireDescriptor.WarPoints > 0f)
						{
							warEmpire.TransferWarPoints(order.EmpireDescriptor);
						}
					}
				}
			}
		}
		yield break;
	}

	private IEnumerator LeaveAllianceProcessor(OrderLeaveAlliance order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		Empire empire = null;
		try
		{
			// The first index names the empire whose alliance is looked up and which is reported
			// as the acting empire in the events. An empty array throws here, which is caught and
			// logged.
			empire = this.Game.Empires[order.EmpireIndices[0]];
		}
		catch
		{
			Game.LogError("Order processor failed because the empire could not be retrieved.", new object[0]);
			yield break;
		}
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		IAllianceRepositoryService allianceService = Services.GetService<IAllianceRepositoryService>();
		Game.AssertNotNull(allianceService);
		Alliance alliance = allianceService.FindAllianceOf(empire);
		if (alliance == null)
		{
			Game.LogError("Order processor failed because the empire is not in an alliance.", new object[0]);
		}
		else
		{
			// When relation changes are requested, a missing state name is rejected before any
			// empire is removed, so the alliance stays unchanged.
			if (order.HandleRelationStateChanges && StaticString.IsNullOrEmpty(order.NewRelationStateName))
			{
				Game.LogError("Order processor failed because the new relation state has not been provided.", new object[0]);
			}
			else
			{
				for (int i = 0; i < order.EmpireIndices.Length; i++)
				{
					Empire leavingEmpire = null;
					try
					{
						leavingEmpire = this.Game.Empires[order.EmpireIndices[i]];
					}
					catch
					{
						Game.LogError("Order processor failed because the empire could not be retrieved.", new object[0]);
						yield break;
					}
					// The leaver is removed first, and then, if requested, relations are set in
					// both directions with every member still listed; the index comparison skips
					// the leaver itself if it is still enumerated.
					alliance.RemoveEmpire(leavingEmpire);
					if (order.HandleRelationStateChanges)
					{
						IForeignAffairsManagement leaverForeignAffairs = leavingEmpire.GetAgency<DepartmentOfForeignAffairs>();
						Game.AssertNotNull(leaverForeignAffairs);
						using (IEnumerator<AllianceEmpire> enumerator = alliance.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								AllianceEmpire allianceEmpire = enumerator.Current;
								if (leavingEmpire.Index != allianceEmpire.Empire.Index)
								{
									IForeignAffairsManagement memberForeignAffairs = allianceEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
									Game.AssertNotNull(memberForeignAffairs);
									leaverForeignAffairs.SetDiplomaticRelationState(allianceEmpire.Empire, order.NewRelationStateName, false, null);
									memberForeignAffairs.SetDiplomaticRelationState(leavingEmpire, order.NewRelationStateName, false, null);
								}
							}
						}
					}
				}
				// A single remaining member counts as empty: a 3-member alliance that loses 2
				// empires has a count of 1 and is destroyed when DestroyAllianceIfEmpty is set.
				// Observers are notified before DestroyAlliance runs, so the events refer to the
				// alliance while it still exists.
				if (alliance.EmpireCount <= 1 && order.DestroyAllianceIfEmpty)
				{
					using (IEnumerator<MajorEmpire> destroyedObservers = this.Game.EnumerableNonEliminatedMajorEmpires.GetEnumerator())
					{
						while (destroyedObservers.MoveNext())
						{
							Empire observer = destroyedObservers.Current;
							eventService.Notify(new EventAllianceDestroyed(observer, alliance, empire));
						}
					}
					allianceService.DestroyAlliance(alliance, true);
				}
				else
				{
					// Otherwise the leave event is sent to each observer, and the repository is
					// refreshed only after the notifications.
					using (IEnumerator<MajorEmpire> leaveObservers = this.Game.EnumerableNonEliminatedMajorEmpires.GetEnumerator())
					{
						while (leaveObservers.MoveNext())
						{
							Empire observer = leaveObservers.Current;
							eventService.Notify(new EventLeaveAlliance(observer, alliance, empire));
						}
					}
					allianceService.RefreshAlliance(alliance);
				}
			}
		}
		yield break;
	}

	private IEnumerator MarkEmpireForEliminationProcessor(OrderMarkEmpireForElimination order)
	{
		// The index range is only asserted, not guarded by an early exit; the processor only sets
		// the flag and does not eliminate the empire itself.
		global::Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
		Empire empire = this.Game.Empires[order.EmpireIndex];
		empire.MarkedForElimination = true;
		yield break;
	}
}
