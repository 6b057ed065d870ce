/*
 * Carries out the retrofit, scrap and automated-ship orders for an empire's fleet. Each
 * preprocessor checks an order and returns false to reject it, and can also write values into the
 * order, such as the dust refund and the GUIDs it generates. Each processor is a coroutine that
 * reads those values back and changes the game state. A processor stops with yield break at the
 * first entity or database lookup that fails. Finished work ends with refreshes of ships,
 * garrisons, systems or the empire, and with an event for retrofits and scraps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Base.Simulation.Game.Orders.DepartmentOfLabour;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Pays every retrofit cost before any ship lookup, so a missing ship or design is only found
	/// after payment. Each ship then gets its new design, zero base movement and a manpower clamp.
	/// Each distinct garrison is refreshed once after all its ships have changed.
	/// </summary>
	IEnumerator RetrofitShipsProcessor(OrderRetrofitShips order)
	{
		Game.AssertNotNull(order);
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		// If the treasury agency or the cost list is null, nothing is charged and the ships are
		// still retrofitted.
		if (agency != null && order.RetrofitCosts != null)
		{
			for (int i = 0; i < order.RetrofitCosts.Count; i++)
			{
				RetrofitCost retrofitCost = order.RetrofitCosts[i];
				// A negative amount withdraws from the empire: a cost of 50 becomes a transfer of
				// -50.
				float transferAmount = -1f * retrofitCost.Value;
				if (!agency.TryTransferResources(empire, retrofitCost.ResourceName, transferAmount))
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", empire, order.GetType(), retrofitCost.Value, retrofitCost.ResourceName);
					yield break;
				}
			}
		}
		// Holds distinct garrisons so a garrison holding several retrofitted ships is notified and
		// refreshed once, not once per ship.
		List<Garrison> refreshables = new List<Garrison>();
		for (int j = 0; j < order.ShipsToRetrofit.Count; j++)
		{
			if (!gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsToRetrofit[j].ShipGUID, out var ship))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.ShipsToRetrofit[j].ShipGUID);
				yield break;
			}
			if (!shipDesignRepositoryService.Target.TryGetValue(order.ShipsToRetrofit[j].NewShipDesignGUID, out var newShipDesign))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ship design #{2}", empire, order.GetType(), order.ShipsToRetrofit[j].NewShipDesignGUID);
				yield break;
			}
			// A ship is expected to have a revision that differs from the target design's
			// revision.
			Game.Assert(ship.ShipDesign.Revision != newShipDesign.Revision, "Ship is already at maximum revision");
			ship.RetrofitShipDesign(newShipDesign);
			ship.SetPropertyBaseValue(SimulationProperties.Ship.Movement, 0f);
			float manpowerStock = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
			float maximumManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
			// The new design can lower the manpower cap. With stock 120 and maximum 100, the stock
			// is set to 100 and the extra 20 go back to EmpireManpower as a positive transfer.
			if (manpowerStock > maximumManpower)
			{
				ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, maximumManpower);
				agency.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireManpower, manpowerStock - maximumManpower);
			}
			// The ship is refreshed before its garrison, so the garrison refresh below reads the
			// ship's updated values.
			ship.Refresh(true);
			if (ship.Garrison != null && !refreshables.Contains(ship.Garrison))
			{
				refreshables.Add(ship.Garrison);
			}
		}
		// Runs after the loop, when all ships carry their new designs, so each garrison sees the
		// final state once.
		for (int i = 0; i < refreshables.Count; i++)
		{
			refreshables[i].NotifyShipsShipDesignChanged();
			refreshables[i].Refresh(false);
		}
		// Raised only when the whole order went through, because every failure path leaves through
		// yield break first.
		if (ShipsRetrofitted != null)
		{
			ShipsRetrofitted(this, new EventArgs());
		}
	}

	/// <summary>
	/// Rejects the order at the first ship GUID that does not resolve to a Ship, or that fails the
	/// scrap and fleet checks. When dust is refunded, it sums each ship's scrap value into
	/// order.DustAmount so the processor can credit that total.
	/// </summary>
	private bool ScrapShipsPreprocessor(OrderScrapShips order)
	{
		Game.AssertNotNull(order);
		// An empty GUID array is rejected rather than treated as a no-op.
		if (order.ShipsGUID.Length == 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Ship GUID list is empty.", empire, order.GetType());
			return false;
		}
		float dustAmount = 0f;
		for (int i = 0; i < order.ShipsGUID.Length; i++)
		{
			if (!gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out var gameEntity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.ShipsGUID[i]);
				return false;
			}
			if (!(gameEntity is Ship ship))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship", empire, order.GetType(), gameEntity);
				return false;
			}
			// Force skips the scrappability and fleet-state checks. Scrap value is still summed
			// when RefundDust is set.
			if (!order.Force)
			{
				if (!CanScrapShip(ship, out var failure))
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", empire, order.GetType(), failure.Flag);
					return false;
				}
				// Ships whose garrison is not a Fleet, or is null, skip the fleet checks.
				Fleet fleet = ship.Garrison as Fleet;
				if (fleet != null)
				{
					if (!fleet.CanBeModified)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified.", empire, order.GetType(), fleet);
						return false;
					}
					if (fleet.IsDisbandOnly)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, disbandonly or readonly).", empire, order.GetType(), fleet);
						return false;
					}
				}
			}
			if (order.RefundDust)
			{
				dustAmount += DepartmentOfTheTreasury.GetScrapValue(empire, ship);
			}
		}
		// Always written, so a RefundDust of false leaves 0 on the order.
		order.DustAmount = dustAmount;
		return true;
	}

	/// <summary>
	/// Resolves every ship before destroying any of them, so a missing GUID aborts the order with
	/// nothing destroyed. It then destroys the ships one by one and credits the dust total computed
	/// earlier.
	/// </summary>
	IEnumerator ScrapShipsProcessor(OrderScrapShips order)
	{
		Game.AssertNotNull(order);
		order.Log();
		List<Ship> ships = new List<Ship>();
		for (int i = 0; i < order.ShipsGUID.Length; i++)
		{
			if (!gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[i], out var foundShip))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: GameEntity {2} could not be found.", empire, order.GetType(), order.ShipsGUID[i]);
				yield break;
			}
			ships.Add(foundShip);
		}
		// Counts how many ships in this order belong to each garrison. With three ships from one
		// fleet, the count starts at 3 and falls to 2, 1, then 0, so only the third ship is
		// treated as the garrison's last.
		Dictionary<GameEntityGUID, int> dictionary = new Dictionary<GameEntityGUID, int>();
		for (int j = 0; j < ships.Count; j++)
		{
			Ship ship = ships[j];
			if (ship.Garrison != null)
			{
				if (!dictionary.ContainsKey(ship.Garrison.GUID))
				{
					dictionary.Add(ship.Garrison.GUID, 0);
				}
				dictionary[ship.Garrison.GUID]++;
			}
		}
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(agency);
		IEventService eventService = Services.GetService<IEventService>();
		for (int k = 0; k < ships.Count; k++)
		{
			Ship scrappedShip = ships[k];
			// A ship without a garrison counts as the last of its garrison.
			bool isLastShipOfGarrison = true;
			if (scrappedShip.Garrison != null)
			{
				dictionary[scrappedShip.Garrison.GUID]--;
				isLastShipOfGarrison = dictionary[scrappedShip.Garrison.GUID] == 0;
			}
			eventService.Notify(new EventShipScrapped(empire, scrappedShip));
			// The final argument is true for every ship except the last one of its garrison in
			// this order.
			DestroyShip(scrappedShip, true, true, true, -1, !isLastShipOfGarrison);
		}
		// Credits the amount the preprocessor stored instead of recomputing it now that the ships
		// are gone. A zero total skips the transfer.
		if (order.RefundDust && order.DustAmount != 0f)
		{
			agency.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.DustAmount);
		}
	}

	/// <summary>
	/// Checks that the destination and any origin system exist, that the chosen cost type can be
	/// paid, that a path exists and that the faction's automated ship design is defined. It then
	/// reserves design, fleet and ship identifiers on the order and posts an
	/// OrderStartAutomatedFleetAction for the fleet GUID.
	/// </summary>
	private bool SendAutomatedShipPreprocessor(OrderSendAutomatedShip order)
	{
		Game.AssertNotNull(order);
		Game.Assert(gameEntityRepositoryService != null && gameEntityRepositoryService.IsAlive);
		if (!gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.DestinationSystemGUID, out var destinationSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.DestinationSystemGUID);
			return false;
		}
		// The order's own node position is used unless a valid origin system GUID is given. In
		// that case the system's position replaces it.
		NodePosition originNodePosition = order.OriginNodePosition;
		if (order.OriginSystemGUID.IsValid)
		{
			if (!gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.OriginSystemGUID, out var originSystem))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.OriginSystemGUID);
				return false;
			}
			// -1 means no empire is planning an encounter at the origin node. Any other index
			// blocks the order.
			if (originSystem.Node.EmpirePlanningEncounterIndex != -1)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire #{2} is planning an attack on {3}", empire, order.GetType(), originSystem.Node.EmpirePlanningEncounterIndex, originSystem.Node);
				return false;
			}
			originNodePosition = originSystem.NodePosition;
			float growthStock = order.GrowthStock;
			// A zero GrowthStock with a non-zero cost type falls back to the system's growth
			// range. With limits 10 and 40 the cost becomes 30.
			if (growthStock == 0f && order.CostType != 0)
			{
				originSystem.GetGrowthLimits(out var minimumGrowth, out var maximumGrowth);
				growthStock = maximumGrowth - minimumGrowth;
			}
			// Cost checks run only when an origin system is given. Cost types without a case need
			// no check here.
			switch (order.CostType)
			{
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemPopulation:
				// Each transiting entry is checked on its own against the system's population of
				// that affinity. A missing affinity fails the check.
				for (int j = 0; j < order.TransitingPopulation.Length; j++)
				{
					Population populationByAffinity = originSystem.GetPopulationByAffinity(order.TransitingPopulation[j].Affinity);
					if (populationByAffinity == null || populationByAffinity.Count < order.TransitingPopulation[j].Count)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot transfer {2} {3}", empire, order.GetType(), order.TransitingPopulation[j].Count, order.TransitingPopulation[j].Affinity);
						return false;
					}
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SpaceportPopulation:
				if (originSystem.Spaceport == null)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Origin system #{2} has no spaceport", empire, order.GetType(), order.OriginSystemGUID);
					return false;
				}
				for (int i = 0; i < order.TransitingPopulation.Length; i++)
				{
					Population spaceportPopulation = originSystem.Spaceport.GetPopulationByAffinity(order.TransitingPopulation[i].Affinity);
					if (spaceportPopulation == null || spaceportPopulation.Count < order.TransitingPopulation[i].Count)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot transfer {2} {3}", empire, order.GetType(), order.TransitingPopulation[i].Count, order.TransitingPopulation[i].Affinity);
						return false;
					}
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemGrowth:
				if (originSystem.SystemGrowthStock < growthStock)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} SystemGrowth", empire, order.GetType(), growthStock);
					return false;
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemMigrationGrowthAndPopulation:
				if (originSystem.SystemMigrationGrowthStock < growthStock)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} SystemMigrationGrowth", empire, order.GetType(), growthStock);
					return false;
				}
				for (int k = 0; k < order.TransitingPopulation.Length; k++)
				{
					Population systemPopulation = originSystem.GetPopulationByAffinity(order.TransitingPopulation[k].Affinity);
					if (systemPopulation == null || systemPopulation.Count < order.TransitingPopulation[k].Count)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot transfer {2} {3}", empire, order.GetType(), order.TransitingPopulation[k].Count, order.TransitingPopulation[k].Affinity);
						return false;
					}
				}
				break;
			// This cost is drawn from the destination's outpost migration flux, not from the
			// origin. It also fails when the destination already has its maximum of incoming
			// automated ships.
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemOutpostMigrationGrowth:
				if (destinationSystem.OutpostMigrationFlux == null)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no OutpostMigrationFlux", empire, order.GetType(), destinationSystem);
					return false;
				}
				if (destinationSystem.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock < growthStock)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} SystemOutpostMigrationGrowthStock", empire, order.GetType(), growthStock);
					return false;
				}
				if (destinationSystem.HasReachedMaximumIncomingShips)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There are already enough AutomatedShips for {2}", empire, order.GetType(), destinationSystem);
					return false;
				}
				break;
			}
		}
		// Fails when there is no origin system and the order's own position is invalid.
		if (!originNodePosition.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Missing origin arguments", empire, order.GetType());
			return false;
		}
		// The path is computed only to confirm one exists, with closed borders ignored. The path
		// itself is not stored on the order.
		PathfindingData data = new PathfindingData(empire);
		PathfindingRequestSettings settings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder);
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		Game.AssertNotNull(pathfindingService);
		GalaxyPath path = pathfindingService.FindPath(data, originNodePosition, destinationSystem.NodePosition, settings);
		if (path == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find a path between GameNode#{2} and {3}", empire, order.GetType(), originNodePosition, destinationSystem.Node);
			return false;
		}
		// The faction trait must be a FactionAffinity, because that type names the automated ship
		// design.
		IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>();
		if (!database.TryGetValue(empire.Faction.Affinity, out var factionTrait))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find FactionTrait {2}", empire, order.GetType(), empire.Faction.Affinity);
			return false;
		}
		FactionAffinity factionAffinity = factionTrait as FactionAffinity;
		Game.AssertNotNull(factionAffinity);
		IDatabase<ShipDesignDefinition> shipDesignDatabase = Databases.GetDatabase<ShipDesignDefinition>();
		if (!shipDesignDatabase.TryGetValue(factionAffinity.AutomatedShipShipDesignName, out var shipDesignDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find ShipDesignDefinition {2}", empire, order.GetType(), factionAffinity.AutomatedShipShipDesignName);
			return false;
		}
		// With no existing design of this definition, a new GUID and the next model number are
		// reserved. An existing design with revision above 0 gets a new GUID but keeps its model.
		// An existing revision-0 design leaves ShipDesignGUID as the order carried it, and the
		// processor reuses the existing design when that GUID is invalid.
		ShipDesign shipDesignByDefinitionName = GetShipDesignByDefinitionName(AvailableShipDesigns, shipDesignDefinition.Name);
		if (shipDesignByDefinitionName == null)
		{
			order.ShipDesignGUID = gameEntityRepositoryService.Target.GenerateGUID();
			// Post-increment takes the current model number and advances the shared counter, so
			// the processor builds the design with the number reserved here.
			order.ShipDesignModel = ShipDesign.NextModel++;
		}
		else if (shipDesignByDefinitionName.Revision > 0)
		{
			order.ShipDesignGUID = gameEntityRepositoryService.Target.GenerateGUID();
			order.ShipDesignModel = shipDesignByDefinitionName.Model;
		}
		// The GUIDs are generated once here and stored on the order, so the processor creates the
		// fleet and ship under the same identifiers that the follow-up order refers to.
		order.FleetGUID = gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.FleetGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", empire, order.GetType());
			return false;
		}
		order.ShipGUID = gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.ShipGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", empire, order.GetType());
			return false;
		}
		// The follow-up order targets the fleet by the GUID just reserved. The fleet itself is
		// created by SendAutomatedShipProcessor.
		Order startAutomatedFleetOrder = new OrderStartAutomatedFleetAction(empire.Index, order.FleetGUID, order.DestinationSystemGUID);
		empire.PlayerControllers.Server.PostOrder(startAutomatedFleetOrder);
		return true;
	}

	IEnumerator SendAutomatedShipProcessor(OrderSendAutomatedShip order)
	{
		Game.AssertNotNull(order);
		order.Log();
		// Resolves the origin the same way as the preprocessor, so the fleet spawns at the
		// system's node when an origin system is given.
		NodePosition originPosition = order.OriginNodePosition;
		ColonizedStarSystem originColony = null;
		if (order.OriginSystemGUID.IsValid)
		{
			if (!gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.OriginSystemGUID, out originColony))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.OriginSystemGUID);
				yield break;
			}
			originPosition = originColony.NodePosition;
		}
		if (!originPosition.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Missing origin arguments", empire, order.GetType());
			yield break;
		}
		if (!gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.DestinationSystemGUID, out var destinationColony))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.DestinationSystemGUID);
			yield break;
		}
		IDatabase<SimulationDescriptor> databaseSimulationDescriptors = Databases.GetDatabase<SimulationDescriptor>();
		Game.AssertNotNull(databaseSimulationDescriptors);
		if (!databaseSimulationDescriptors.TryGetValue(Fleet.AutomatedFleetDescriptorName, out var automatedFleetDescriptor))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not find SimulationDescriptor {2}", empire, order.GetType(), Fleet.AutomatedFleetDescriptorName);
			yield break;
		}
		// The fleet is created under the reserved GUID and carries the automated fleet descriptor.
		Fleet fleet = CreateFleet(order.FleetGUID, originPosition, false, automatedFleetDescriptor);
		IDatabase<FactionTrait> databaseFactionTraits = Databases.GetDatabase<FactionTrait>();
		if (!databaseFactionTraits.TryGetValue(empire.Faction.Affinity, out var factionTrait))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not find FactionTrait {2}", empire, order.GetType(), empire.Faction.Affinity);
			yield break;
		}
		FactionAffinity factionAffinity = factionTrait as FactionAffinity;
		Game.AssertNotNull(factionAffinity);
		ShipDesign shipDesign = null;
		GameEntityGUID shipDesignGUID = order.ShipDesignGUID;
		uint shipDesignModel = order.ShipDesignModel;
		// An invalid GUID means the preprocessor chose to reuse an existing revision-0 design.
		// Otherwise a revision-0 design is built with the reserved GUID and model, then registered
		// and added to this empire's designs.
		if (!shipDesignGUID.IsValid)
		{
			shipDesign = GetShipDesignByDefinitionName(AvailableShipDesigns, factionAffinity.AutomatedShipShipDesignName);
		}
		else
		{
			shipDesign = CreateShipDesignFromDefinitionName(shipDesignGUID, shipDesignModel, 0u, factionAffinity.AutomatedShipShipDesignName);
			RegisterShipDesign(shipDesign);
			AddShipDesign(shipDesign);
		}
		if (shipDesign == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid ShipDesign.", empire, order.GetType());
			yield break;
		}
		Ship ship = CreateShip(order.ShipGUID, shipDesign);
		if (!databaseSimulationDescriptors.TryGetValue(AutomatedDeliveryFleetActionDefinition.AutomatedShipTag, out var automatedShipDescriptor))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not find SimulationDescriptor {2}", empire, order.GetType(), AutomatedDeliveryFleetActionDefinition.AutomatedShipTag);
			yield break;
		}
		ship.AddDescriptor(automatedShipDescriptor, false);
		int populationCount = 0;
		// Repeats the preprocessor's fallback, so the amount deducted here matches the amount that
		// was checked.
		float growthStock = order.GrowthStock;
		if (originColony != null)
		{
			if (growthStock == 0f && order.CostType != 0)
			{
				originColony.GetGrowthLimits(out var minimumGrowth, out var maximumGrowth);
				growthStock = maximumGrowth - minimumGrowth;
			}
			DepartmentOfTheInterior agency = originColony.Empire.GetAgency<DepartmentOfTheInterior>();
			switch (order.CostType)
			{
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemPopulation:
				// Each entry is counted before its removal is tried. A failed negative transfer
				// only logs, so the ship still reports the full count.
				if (order.TransitingPopulation.Length != 0)
				{
					for (int k = 0; k < order.TransitingPopulation.Length; k++)
					{
						populationCount += order.TransitingPopulation[k].Count;
						if (!agency.TransferPopulationOnStarSystem(originColony, order.TransitingPopulation[k].Affinity, -order.TransitingPopulation[k].Count))
						{
							Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed to remove {2} on {3}", empire, order.GetType(), order.TransitingPopulation[k].Affinity, originColony);
						}
					}
					originColony.Refresh(false);
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SpaceportPopulation:
			{
				// Ships every population in the spaceport whatever TransitingPopulation holds.
				// Each population is disposed, and the map is cleared once the loop ends.
				foreach (KeyValuePair<StaticString, Population> item in originColony.Spaceport.PopulationsByAffinity)
				{
					populationCount += item.Value.Count;
					item.Value.Dispose();
				}
				originColony.Spaceport.PopulationsByAffinity.Clear();
				originColony.Spaceport.OnAutomatedShipSent();
				break;
			}
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemGrowth:
				// Withdraws the growth cost: a cost of 30 becomes a transfer of -30.
				originColony.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, 0f - growthStock, true);
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemMigrationGrowthAndPopulation:
				originColony.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemMigrationGrowth, 0f - growthStock, true);
				if (order.TransitingPopulation.Length != 0)
				{
					for (int j = 0; j < order.TransitingPopulation.Length; j++)
					{
						populationCount += order.TransitingPopulation[j].Count;
						if (!agency.TransferPopulationOnStarSystem(originColony, order.TransitingPopulation[j].Affinity, -order.TransitingPopulation[j].Count))
						{
							Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed to remove {2} on {3}", empire, order.GetType(), order.TransitingPopulation[j].Affinity, originColony);
						}
					}
					originColony.Refresh(false);
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemOutpostMigrationGrowth:
				// Pays from the destination's flux and restarts its countdown to the next
				// automated ship request at the base value.
				destinationColony.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock -= growthStock;
				destinationColony.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest = destinationColony.BaseTurnsBeforeAutomatedShipRequest;
				break;
			}
		}
		else if (order.TransitingPopulation != null)
		{
			for (int i = 0; i < order.TransitingPopulation.Length; i++)
			{
				populationCount += order.TransitingPopulation[i].Count;
			}
		}
		ship.PopulationOnBoard = order.TransitingPopulation;
		ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipPopulationCount, populationCount);
		// Only SystemGrowth stores the possibly derived amount. With an order GrowthStock of 0 and
		// limits 10 to 40, SystemGrowth stores 30, while other cost types store the order's raw 0.
		ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipGrowthStock, (order.CostType == OrderSendAutomatedShip.AutomatedShipCostType.SystemGrowth) ? growthStock : order.GrowthStock);
		// The ship joins the fleet before its properties are reset, and the systems and empire are
		// refreshed last to pick up the changed population and stocks.
		fleet.AddShip(ship, false);
		ship.ResetProperties();
		if (originColony != null)
		{
			originColony.Refresh(false);
		}
		destinationColony.Refresh(false);
		empire.Refresh(false);
	}
}
