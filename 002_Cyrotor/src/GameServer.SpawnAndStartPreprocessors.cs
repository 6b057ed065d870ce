/*
 * Checks incoming orders against the live game state before they run, using the shared Services
 * registry, the Databases store and the Game object. A preprocessor either rejects an order or
 * writes server-computed values into it: a tax change cost, new entity GUIDs, pirate spawn data or
 * an event duration. Most of them only read state. The ground battle preprocessor also acts,
 * putting the battle on stand-by as soon as its order is accepted.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Base.Simulation.Game.Orders.GameClient;
using Base.Simulation.Game.Orders.GameServer;

#endregion

// The attributes binding each order type to a processor name stand on GameServer.cs. The methods below follow the pattern
// name plus "Preprocessor". Each one logs and returns false to reject an order, and returns true
// to accept it, sometimes after filling in fields of the order.
public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// The checks run in a fixed order: range, then no-op, then owner and cost. An order with
	/// EmpireIndex -1 passes after the first two checks alone, and its Cost is left as it arrived.
	/// </summary>
	private bool SetMarketplaceTaxRatePreprocessor(OrderSetMarketplaceTaxRate order)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(tradingManagementService);
		float minimumOwnerTaxRate = tradingManagementService.MinimumOwnerTaxRate;
		float maximumOwnerTaxRate = tradingManagementService.MaximumOwnerTaxRate;
		// Both bounds are inclusive. With a minimum of 0 and a maximum of 0.3, a rate of 0.3 is
		// accepted and 0.31 is rejected.
		if (order.TaxRate < minimumOwnerTaxRate || order.TaxRate > maximumOwnerTaxRate)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: TaxRate is invalid ({2} < TaxRate < {3})", GetType(), order.GetType(), minimumOwnerTaxRate, maximumOwnerTaxRate);
			return false;
		}
		// Exact float equality, so a requested rate that differs from the current one only by
		// rounding is not treated as a no-op.
		if (order.TaxRate == tradingManagementService.OwnerTaxRate)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: TaxRate is already equal to {2}", GetType(), order.GetType(), order.TaxRate);
			return false;
		}
		if (order.EmpireIndex != -1)
		{
			Empire owner = tradingManagementService.Owner;
			// Only the empire currently recorded as owner of the trading service may pay for a
			// change. A missing owner rejects any order that names an empire.
			if (owner == null || owner.Index != order.EmpireIndex)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: EmpireIndex is invalid.", GetType(), order.GetType());
				return false;
			}
			// Cost is written onto the order before the affordability check, so a rejected order
			// can still carry a computed cost.
			order.Cost = tradingManagementService.GetTaxRateChangeCost(order.TaxRate, owner);
			// The treasury is asked about a transfer of the negated cost, passed by reference. A
			// cost of 50 is checked as a transfer of -50 EmpireMoney.
			float costPaid = -order.Cost;
			DepartmentOfTheTreasury ownerTreasury = owner.GetAgency<DepartmentOfTheTreasury>();
			if (!ownerTreasury.IsTransferOfResourcePossible(owner, DepartmentOfTheTreasury.Resources.EmpireMoney, ref costPaid))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}.", GetType(), order.GetType(), order.Cost, DepartmentOfTheTreasury.Resources.EmpireMoney);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Only validates and never writes to the order. The service and the anomaly database are
	/// matched with `is`, so a missing one is logged as an error and rejects the order instead of
	/// failing an assertion.
	/// </summary>
	private bool SpawnAnomalyPreprocessor(OrderSpawnAnomaly order)
	{
		if (!(Services.GetService<IGameEntityRepositoryService>() is IGameEntityRepositoryService gameEntityRepositoryService))
		{
			Diagnostics.LogError("The game entity repository cannot be found");
			return false;
		}
		if (!(Databases.GetDatabase<AnomalyDefinition>(false) is IDatabase<AnomalyDefinition> database))
		{
			Diagnostics.LogError("Could not find the anomaly database");
			return false;
		}
		if (!database.TryGetValue(order.AnomalyDefinitionName, out var value))
		{
			Diagnostics.LogError("anomaly {0} not found in the anomaly database", order.AnomalyDefinitionName);
			return false;
		}
		// A single invalid, unknown or non-holder target rejects the whole order. An empty Targets
		// array passes the loop and the order is accepted.
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID target = order.Targets[i];
			if (!target.IsValid)
			{
				Diagnostics.LogError("One of the targets has an invalid GUID #{0}.", target);
				return false;
			}
			if (!gameEntityRepositoryService.TryGetValue(target, out var entity))
			{
				Diagnostics.LogError("The entity #{0} could not be found in the repository", target);
				return false;
			}
			if (!(entity is IAnomalyHolder))
			{
				Diagnostics.LogError("The entity #{0} is not an anomaly holder", target);
				return false;
			}
		}
		return true;
	}

	private bool SpawnPirateFleetForAttackPreprocessor(OrderSpawnPirateFleetForAttack order)
	{
		global::Game.AssertNotNull(order);
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(piratesManagementService);
		AttackSystemPirateDiplomaticAction activePirateMark = piratesManagementService.GetActivePirateMark(order.EmpireIndex);
		// Rejects a stale order. The empire must still have an active pirate mark, and its Id must
		// match the ActionId the order was issued for.
		if (activePirateMark == null || activePirateMark.Id != order.ActionId)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The action is no longer valid.", GetType(), order.GetType());
			return false;
		}
		// The spawn estimate is drawn from the current pirate reinforcement stock. The order is
		// only filled in after this succeeds, so a rejected order keeps its original spawn fields.
		if (!piratesManagementService.TryGetEstimatedSpawn(piratesManagementService.PirateReinforcementsStock, out var spawnCounts, out var descriptorNames, out var shipCount))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate spawn data", GetType(), order.GetType());
			return false;
		}
		order.ShipAmountsByName = spawnCounts;
		order.DescriptorNames = descriptorNames;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		// Creates one fleet GUID and one mission GUID, plus a batch for the ships sized by the
		// shipCount returned by the estimate above.
		order.FleetGUID = gameEntityRepositoryService.GenerateGUID();
		order.ShipGUIDs = gameEntityRepositoryService.GenerateGUID(shipCount);
		order.MissionGUID = gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private bool SpawnPirateFleetsPreprocessor(OrderSpawnPirateFleets order)
	{
		global::Game.AssertNotNull(order);
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(piratesManagementService);
		// The pirate service produces every spawn value in one call, including the next spawn
		// power level name and index. The order therefore carries the service's progression values
		// along with the fleets themselves.
		if (!piratesManagementService.ServerGenerateFleetSpawnData(out var shipAmountsByGUID, out var lairGUIDs, out var fleetGUIDs, out var missionGUIDs, out var shipGUIDs, out var descriptorNames, out var missionName, out var nextFleetSpawnPowerLevelName, out var nextFleetSpawnIndex))
		{
			Diagnostics.LogWarning("The Pirate service failed to generate fleet spawn data.");
			return false;
		}
		// The values are copied onto the order unchanged, and only when generation succeeded.
		order.ShipAmountsByGUID = shipAmountsByGUID;
		order.LairGUIDs = lairGUIDs;
		order.FleetGUIDs = fleetGUIDs;
		order.MissionGUIDs = missionGUIDs;
		order.ShipGUIDs = shipGUIDs;
		order.DescriptorNames = descriptorNames;
		order.MissionName = missionName;
		order.NextFleetSpawnPowerLevelName = nextFleetSpawnPowerLevelName;
		order.NextFleetSpawnIndex = nextFleetSpawnIndex;
		return true;
	}

	private bool SpawnPirateLairPreprocessor(OrderSpawnPirateLair order)
	{
		global::Game.AssertNotNull(order);
		// The position must be valid and must resolve to a star system node. Any other node type
		// found there rejects the order.
		if (!order.NodePosition.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: NodePosition is invalid", GetType(), order.GetType());
			return false;
		}
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		global::Game.AssertNotNull(positioningService);
		if (!(positioningService.GetGameNode(order.NodePosition) is StarSystemNode))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to retrieve StarSystemNode #{2}", GetType(), order.GetType(), order.NodePosition);
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		// The lair GUID is generated and checked before the hangar GUID. If the hangar GUID then
		// proves invalid, the rejected order still holds the new lair GUID.
		order.LairGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.LairGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: LairGUID generation failed", GetType(), order.GetType());
			return false;
		}
		order.HangarGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.HangarGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: HangarGUID generation failed", GetType(), order.GetType());
			return false;
		}
		return true;
	}

	private bool StandByServerGroundBattlePreprocessor(OrderStandByServerGroundBattle order)
	{
		if (!order.ServerGroundBattleGUID.IsValid)
		{
			Diagnostics.LogError("The serverGroundBattle GUID is not valid");
			return false;
		}
		IServerGroundBattleRepositoryService serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
		global::Game.AssertNotNull(serverGroundBattleRepositoryService);
		// The GUID is checked for validity first, so a lookup is never attempted with an invalid
		// key.
		if (!serverGroundBattleRepositoryService.TryGetValue(order.ServerGroundBattleGUID, out var item))
		{
			Diagnostics.LogError("The server serverGroundBattle with GUID {0} is not registered", order.ServerGroundBattleGUID);
			return false;
		}
		// The stand-by happens here, during preprocessing, before the order is accepted and before
		// anything executes it.
		item.StandBy();
		return true;
	}

	private bool StartContextualDiplomaticExchangePreprocessor(OrderStartContextualDiplomaticExchange order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		// The self-interaction check runs before the range checks, so an order with both indices
		// equal is reported as self-interaction even when the shared index is out of range.
		if (order.FirstEmpireIndex == order.SecondEmpireIndex)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire #{2} cannot interact with itself", GetType(), order.GetType(), order.FirstEmpireIndex);
			return false;
		}
		// Valid indices run from 0 to Empires.Length - 1. With 4 empires, index 4 and index -1 are
		// both rejected.
		if (order.FirstEmpireIndex < 0 || order.FirstEmpireIndex >= Game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid FirstEmpireIndex {2}", GetType(), order.GetType(), order.FirstEmpireIndex);
			return false;
		}
		Empire firstEmpire = Game.Empires[order.FirstEmpireIndex];
		if (firstEmpire.HasBeenEliminated)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has been eliminated.", GetType(), order.GetType(), firstEmpire);
			return false;
		}
		if (order.SecondEmpireIndex < 0 || order.SecondEmpireIndex >= Game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid SecondEmpireIndex {2}", GetType(), order.GetType(), order.SecondEmpireIndex);
			return false;
		}
		Empire secondEmpire = Game.Empires[order.SecondEmpireIndex];
		if (secondEmpire.HasBeenEliminated)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has been eliminated.", GetType(), order.GetType(), secondEmpire);
			return false;
		}
		IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
		global::Game.AssertNotNull(database);
		if (!database.TryGetValue(order.DefinitionName, out var value))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ContextualDiplomaticTermDefinition {2}", GetType(), order.GetType(), order.DefinitionName);
			return false;
		}
		// Only top-level terms can start an exchange. Definitions marked as subterms are refused
		// here.
		if (value.IsSubterm)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is a subterm.", GetType(), order.GetType(), order.DefinitionName);
			return false;
		}
		// The context entity is optional. An invalid ContextGUID leaves entity null and passes it
		// to CheckContext. A valid GUID that cannot be found rejects the order.
		IGameEntity entity = null;
		if (order.ContextGUID.IsValid && !gameEntityRepositoryService.TryGetValue(order.ContextGUID, out entity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", GetType(), order.GetType(), order.ContextGUID);
			return false;
		}
		// CheckContext is given both empires, the optional entity and the order's DynamicContexts
		// to decide whether the term applies right now.
		if (!value.CheckContext(firstEmpire, secondEmpire, false, entity, order.DynamicContexts))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' cannot be executed between {3} and {4} with given parameters in current situation.", GetType(), order.GetType(), order.DefinitionName, firstEmpire, secondEmpire);
			return false;
		}
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		global::Game.AssertNotNull(contextualDiplomacyService);
		// The cooldown and already-active checks are keyed on the term, both empires and the
		// ContextGUID. The same term with a different context is checked separately.
		if (contextualDiplomacyService.IsTermCoolingDown(order.DefinitionName, firstEmpire, secondEmpire, order.ContextGUID))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Term is cooling down", GetType(), order.GetType());
			return false;
		}
		if (contextualDiplomacyService.IsContextActive(value, firstEmpire, secondEmpire, order.ContextGUID))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Term is already active between {2} and {3} with context {4}", GetType(), order.GetType(), firstEmpire, secondEmpire, order.ContextGUID);
			return false;
		}
		// A GUID is only generated once every check has passed, so rejected orders never take one.
		order.GUID = gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private bool StartMarketplaceEventPreprocessor(OrderStartMarketplaceEvent order)
	{
		global::Game.AssertNotNull(order);
		IDatabase<MarketplaceEventDefinition> database = Databases.GetDatabase<MarketplaceEventDefinition>(false);
		global::Game.AssertNotNull(database);
		if (!database.TryGetValue(order.EventName, out var value))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve MarketplaceEventDefinition {2}", GetType(), order.GetType(), order.EventName);
			return false;
		}
		// The seed is the current turn plus the galaxy seed cast to int. The same turn in the same
		// galaxy therefore always yields the same duration.
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(Game.Turn + (int)Game.Galaxy.Seed);
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(tradingManagementService);
		float gameSpeedMultiplier = tradingManagementService.SimulationObject.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		// The random part is added to MinimumDuration and is bounded by the spread between maximum
		// and minimum. With a minimum of 5, a maximum of 10 and a draw of 2, the base duration is
		// 7.
		int duration = value.MinimumDuration + random.Next(value.MaximumDuration - value.MinimumDuration);
		// Scaled by the game speed multiplier and rounded up. A base of 7 at a multiplier of 1.5
		// gives 10.5, stored as 11. A whole result such as 8 × 1.5 = 12 is kept as is.
		order.Duration = (int)Math.Ceiling((double)(duration * gameSpeedMultiplier));
		return true;
	}
}
