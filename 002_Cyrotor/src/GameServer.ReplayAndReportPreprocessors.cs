/*
 * Checks incoming orders on the server before they run, one method per order type, each returning
 * false to reject the order and true to let it proceed. Each method fetches the services it needs
 * through Services.GetService and looks up the entities named by the order's GUIDs or indices.
 * Some only validate, while others also write results into the order, such as costs, spawn data or
 * freshly generated GUIDs, or post follow-up orders to a server encounter. Renouncing an alliance
 * hands off to LeaveAlliancePreprocessor when the empire is allied, so the two checks run in
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using UnityEngine.Profiling;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
	// ==================================================================================================
	// Orders
	// ==================================================================================================

	private bool RenounceAlliancePreprocessor(OrderRenounceAlliance order)
	{
		global::Game.AssertNotNull(order);
		// Exactly one empire index is required: a null array, an empty one or one with two entries
		// is rejected before any lookup.
		if (order.EmpireIndices == null || order.EmpireIndices.Length != 1)
		{
			GameServer.LogWarning("Order preprocessor failed because no empire index have been passed through the order.");
			return false;
		}
		IAllianceRepositoryService allianceRepository = Services.GetService<IAllianceRepositoryService>();
		global::Game.AssertNotNull(allianceRepository);
		Alliance alliance = null;
		Empire empire = null;
		// Any exception from indexing the empire list, such as an index past the last empire, is
		// caught and turned into a rejection rather than propagating.
		try
		{
			empire = this.Game.Empires[order.EmpireIndices[0]];
		}
		catch
		{
			GameServer.LogWarning("Order preprocessor failed because the empire could not be retrieved.");
			return false;
		}
		alliance = allianceRepository.FindAllianceOf(empire);
		// An empire with no alliance passes straight through; an allied empire passes only if the
		// leave-alliance checks also pass.
		if (alliance != null && !this.LeaveAlliancePreprocessor(order))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rejects the replay unless the encounter is registered, replayable and has both an attacking
	/// and a defending group, then sets up the replay by posting two orders to the stored server
	/// encounter.
	/// </summary>
	private bool ReplayEncounterPreprocessor(OrderReplayEncounter order)
	{
		IServerEncounterRepositoryService serverEncounterRepositoryService = Services.GetService<IServerEncounterRepositoryService>();
		if (serverEncounterRepositoryService == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The server encounter repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter GUID is not valid");
			return false;
		}
		ServerEncounter serverEncounter = null;
		if (!serverEncounterRepositoryService.TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The server encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		Encounter encounter = serverEncounter.GetEncounter();
		if (encounter == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter with GUID {0} cannot be found", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		if (!encounter.CanBeReplayed)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter with GUID {0} cannot be replayed", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		EncounterGroup attackerGroup = encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker);
		if (attackerGroup == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter with GUID {0} does not define any attacking group", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		// Only the attacker's main garrison is read here; the defender's is read after the new
		// entity GUID is generated.
		Garrison attackerGarrison = attackerGroup.GetMainGarrison().Garrison;
		EncounterGroup defenderGroup = encounter.GetFirstGroupByRole(EncounterGroupRole.Defender);
		if (defenderGroup == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter with GUID {0} does not define any defending group", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The game entity repository cannot be found");
			return false;
		}
		// A new entity GUID is generated for the replayed encounter; an invalid result aborts
		// before anything is posted.
		GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
		if (!gameEntityGUID.IsValid)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "Encounter GUID is invalid");
			return false;
		}
		Garrison defenderGarrison = defenderGroup.GetMainGarrison().Garrison;
		// Join data is collected attackers first, then defenders, each group in its stored
		// contender order, so with 2 attackers and 3 defenders indices 0 to 1 are attackers and 2
		// to 4 defenders.
		List<OrderJoinEncounter.EncounterContenderJoinData> contenderJoinDatas = new List<OrderJoinEncounter.EncounterContenderJoinData>();
		for (int i = 0; i < attackerGroup.Contenders.Count; i++)
		{
			contenderJoinDatas.Add(attackerGroup.Contenders[i].ContenderJoinData);
		}
		for (int j = 0; j < defenderGroup.Contenders.Count; j++)
		{
			contenderJoinDatas.Add(defenderGroup.Contenders[j].ContenderJoinData);
		}
		// The replay copies the orbit and both groups' final setups from the recorded encounter,
		// and the original encounter GUID is passed cast to ulong alongside the new one.
		OrderCreateAndInitEncounter createOrder = new OrderCreateAndInitEncounter(attackerGarrison, defenderGarrison, encounter.Orbit, gameEntityGUID, contenderJoinDatas, attackerGroup.FinalSetup, defenderGroup.FinalSetup, false, (ulong)order.EncounterGUID);
		// The create order is posted before the state change so the Replay state applies to an
		// encounter that has already been rebuilt.
		serverEncounter.PostOrder(createOrder, true);
		OrderSetEncounterState replayStateOrder = new OrderSetEncounterState(order.EncounterGUID, EncounterState.Replay);
		serverEncounter.PostOrder(replayStateOrder, true);
		return true;
	}

	private bool ReplayGroundBattlePreprocessor(OrderReplayGroundBattle order)
	{
		// This method rejects without logging, unlike the encounter preprocessors around it.
		if (!order.GroundBattleGUID.IsValid)
		{
			return false;
		}
		IServerGroundBattleRepositoryService serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
		global::Game.AssertNotNull(serverGroundBattleRepositoryService);
		ServerGroundBattle serverGroundBattle;
		// A lookup that succeeds but yields a null battle is treated the same as a missing one.
		if (!serverGroundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out serverGroundBattle) || serverGroundBattle == null)
		{
			return false;
		}
		// A refusal needs no empire, while acceptance records which empire started the replay.
		if (order.IsReplayRefused)
		{
			serverGroundBattle.OnReplayRefused();
		}
		else
		{
			serverGroundBattle.OnReplayAccepted(order.InitiatorEmpireIndex);
		}
		return true;
	}

	/// <summary>
	/// Only confirms that the encounter GUID is valid and registered; nothing is changed on the
	/// order or the encounter.
	/// </summary>
	private bool ReportEncounterPreprocessor(OrderReportEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The game entity repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter GUID is not valid");
			return false;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Besides validating the encounter, this applies every reward holder's rewards on the server
	/// and reserves fleet GUIDs for ships that can be captured, so it has side effects even though
	/// it only returns a verdict.
	/// </summary>
	private bool ReportValidatedEncounterPreprocessor(OrderReportValidatedEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The game entity repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter GUID is not valid");
			return false;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		// Rewards are applied here, during preprocessing, before the order itself executes.
		foreach (IEncounterEmpireRewardHolder encounterEmpireRewardHolder in encounter.GetEmpireRewardHolders())
		{
			encounterEmpireRewardHolder.ServerApplyRewards(encounter);
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Encounter.AssertNotNull(gameEntityRepositoryService);
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			EncounterGroup encounterGroup = encounter.Groups[i];
			// Only non-hero ships are scanned, and only a ship that is both deactivated and
			// capturable after the encounter triggers a new fleet.
			foreach (EncounterShip encounterShip in encounterGroup.GetNonHeroEncounterShips())
			{
				if (encounterShip.Status == EncounterEntityStatus.Deactivated && encounterShip.Ship.CanBeCapturedAfterEncounter)
				{
					// The captured fleet is registered for the enemy of group i, not for group i
					// itself.
					EncounterGroup enemyGroup = encounter.GetEnemyGroup(i);
					if (enemyGroup != null)
					{
						order.RegisterFleetToCreateForGroup(enemyGroup.Index, gameEntityRepositoryService.GenerateGUID());
					}
					else
					{
						Encounter.LogError("We were not able to find an enemy group for {0} led by {1}", new object[]
						{
							encounterGroup.Index,
							encounterGroup.Leader.Empire.Index
						});
					}
					// The break stops the scan at the first capturable ship, so each group
					// registers at most one fleet; a group with three capturable wrecks still
					// yields a single GUID for its enemy.
					break;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Performs the same registration checks as ReportEncounterPreprocessor and changes nothing.
	/// </summary>
	private bool ResolveEncounterPlayStatusesPreprocessor(OrderResolveEncounterPlayStatuses order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The game entity repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter GUID is not valid");
			return false;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.BehaviourTrees, "The encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks run in order: the exchange exists, it is not over, the order still names the current
	/// term, the chosen option exists, the option is available to the acting empire, and finally
	/// every cost is affordable.
	/// </summary>
	private bool RespondToContextualDiplomaticExchangePreprocessor(OrderRespondToContextualDiplomaticExchange order)
	{
		global::Game.AssertNotNull(order);
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		global::Game.AssertNotNull(contextualDiplomacyService);
		ContextualDiplomaticExchange exchangeByGUID = contextualDiplomacyService.GetExchangeByGUID(order.GUID);
		if (exchangeByGUID == null)
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ContextualDiplomaticExchange {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GUID
			});
			return false;
		}
		// A null current term definition is read as an exchange that has already ended.
		if (exchangeByGUID.CurrentTermDefinition == null)
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: ContextualDiplomaticExchange {2} is already over.", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GUID
			});
			return false;
		}
		// A mismatched term name means the response was made against an earlier term and is
		// rejected as stale.
		if (exchangeByGUID.CurrentTermName != order.CurrentTermName)
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: ContextualDiplomaticExchange {2} is no longer on term {3}.", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GUID,
				order.CurrentTermName
			});
			return false;
		}
		ContextualDiplomaticTermChoice choice = exchangeByGUID.CurrentTermDefinition.GetChoice(order.ChoiceName);
		if (choice == null)
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: ContextualDiplomaticExchange {2} does not have a choice '{3}'.", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GUID,
				order.ChoiceName
			});
			return false;
		}
		// Whichever empire is flagged active is the one responding; the other is treated as the
		// opponent for availability checks.
		Empire empire = exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.FirstEmpire : exchangeByGUID.SecondEmpire;
		Empire opposingEmpire = exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.SecondEmpire : exchangeByGUID.FirstEmpire;
		IGameEntity context = exchangeByGUID.GetContext();
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext(empire.SimulationObject);
		// The acting empire's simulation object is registered both under the interpreter's context
		// name and as "StockLocation" for the choice's prerequisites.
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
		prerequisiteContext.InterpreterContext.Register("StockLocation", empire.SimulationObject);
		List<FailureInfo> failureInfos = new List<FailureInfo>();
		if (!choice.IsAvailable(exchangeByGUID, empire, opposingEmpire, context, prerequisiteContext, failureInfos))
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				Gui.FormatFailureInfos(string.Empty, failureInfos)
			});
			// Any failures collected by the availability check are formatted into the warning.
			return false;
		}
		Empire activeEmpire = exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.FirstEmpire : exchangeByGUID.SecondEmpire;
		// Costs are stored on the order before affordability is checked, so a rejected order still
		// carries them.
		order.Costs = choice.GetCostsAsResourceStocks(activeEmpire);
		DepartmentOfTheTreasury departmentOfTheTreasury = activeEmpire.GetAgency<DepartmentOfTheTreasury>();
		global::Game.AssertNotNull(departmentOfTheTreasury);
		// The loop rejects at the first resource the active empire cannot transfer; later
		// resources are not checked.
		for (int i = 0; i < order.Costs.Length; i++)
		{
			StaticString resourceName = order.Costs[i].ResourceName;
			float transferAmount = order.Costs[i].Stock;
			// transferAmount is passed by ref and the call may rewrite it, which is why the warning logs -transferAmount
			// rather than the original cost.
			if (!departmentOfTheTreasury.IsTransferOfResourcePossible(activeEmpire.SimulationObject, resourceName, ref transferAmount))
			{
				global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}.", new object[]
				{
					base.GetType(),
					order.GetType(),
					-transferAmount,
					resourceName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Looks up the fleet, asks the pirates service for an estimated spawn from the order's
	/// reinforcement stock, and fills the order with ship amounts, descriptor names, mission name,
	/// mission GUID and one GUID per spawned ship.
	/// </summary>
	private bool RetrofitPirateFleetPreprocessor(OrderRetrofitPirateFleet order)
	{
		global::Game.AssertNotNull(order);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		Fleet fleet;
		if (!gameEntityRepositoryService.TryGetValue<Fleet>(order.FleetGUID, out fleet))
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.FleetGUID
			});
			return false;
		}
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(piratesManagementService);
		Dictionary<StaticString, int> shipAmountsByName;
		StaticString[] descriptorNames;
		int spawnShipCount;
		// spawnShipCount is the total ship count of the estimated spawn, and it sizes ShipGUIDs below.
		if (!piratesManagementService.TryGetEstimatedSpawn(order.ReinforcementsStock, out shipAmountsByName, out descriptorNames, out spawnShipCount))
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate spawn data", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		// These fields are written before the GUID checks below, so an order rejected later still
		// holds the spawn data.
		order.ShipAmountsByName = shipAmountsByName;
		order.DescriptorNames = descriptorNames;
		global::Game.AssertNotNull(piratesManagementService.SelectedPowerLevelDefinition);
		global::Game.AssertNotNull(piratesManagementService.SelectedPowerLevelDefinition.FleetMissionDefinition);
		// The mission name comes from the currently selected power level's fleet mission, which is
		// asserted present just above.
		order.MissionName = piratesManagementService.SelectedPowerLevelDefinition.FleetMissionDefinition.Name;
		order.MissionGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.MissionGUID.IsValid)
		{
			global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		// Slots below fleet.Ships.Count keep the GUIDs of the fleet's current ships, and only the
		// remaining slots get fresh GUIDs. With 3 ships and spawnShipCount 5, slots 0 to 2 reuse the existing
		// GUIDs and slots 3 and 4 are new. When spawnShipCount is below the ship count, the extra ships get
		// no slot in this array.
		order.ShipGUIDs = new GameEntityGUID[spawnShipCount];
		for (int i = 0; i < spawnShipCount; i++)
		{
			if (i < fleet.Ships.Count)
			{
				order.ShipGUIDs[i] = fleet.Ships[i].GUID;
			}
			else
			{
				order.ShipGUIDs[i] = gameEntityRepositoryService.GenerateGUID();
				// Generation failure on any new slot rejects the whole order, leaving ShipGUIDs
				// partly filled.
				if (!order.ShipGUIDs[i].IsValid)
				{
					global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
					{
						base.GetType(),
						order.GetType()
					});
					return false;
				}
			}
		}
		return true;
	}
}
