/*
 * Validates and carries out an empire's colonization orders: colonizing a planet of an exploited
 * star system, colonizing with dust or with roots, founding an exploited star system from a
 * mothership fleet, placing a time bubble, and decolonizing. Each order type has a preprocessor
 * that checks the order against the current game state and writes generated GUIDs, costs and
 * refund amounts into the order. The matching processor, a coroutine, looks up the entities again
 * and applies the change using those stored values, so its result depends on what the preprocessor
 * wrote. Both sides share the entity repository, the empire's treasury and the TimeBubblesStock
 * counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Checks every entity before acting: a valid planet GUID that resolves to an uncolonized
	/// Planet, a mothership, and a star system at the planet's node that is an ExploitedStarSystem.
	/// Any failed check logs an error and ends the coroutine with nothing changed. Only after all
	/// checks pass does it colonize the planet under order.ColonizedPlanetGUID, refresh the empire
	/// and tell the node its colonization changed.
	/// </summary>
	private IEnumerator ColonizeExploitedStarSystemPlanetProcessor(OrderColonizeExploitedStarSystemPlanet order)
	{
		if (!order.PlanetGUID.IsValid)
		{
			Diagnostics.LogError("Order processing failed because the planet guid is not valid.");
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(order.PlanetGUID, out IGameEntity gameEntity))
		{
			Diagnostics.LogError("Order processing failed because the entity is not referenced.");
			yield break;
		}
		if (!(gameEntity is Planet planet))
		{
			Diagnostics.LogError("Order processing failed because the entity is not a planet.");
			yield break;
		}
		if (planet.IsColonized)
		{
			Diagnostics.LogError("Order processing failed because the planet is already colonized.");
			yield break;
		}
		if (!gameEntityRepositoryService.TryGetValue(order.MothershipGUID, out gameEntity))
		{
			Diagnostics.LogError("Order processing failed because the entity is not referenced.");
			yield break;
		}
		if (!(gameEntity is Mothership mothership))
		{
			Diagnostics.LogError("Order processing failed because the entity is not a mothership.");
			yield break;
		}
		// A null result means no colonized star system exists at the planet's node position, so
		// there is nothing to attach the planet to.
		ColonizedStarSystem starSystem = GetStarSystem(planet.StarSystemNode.NodePosition, false);
		if (starSystem == null)
		{
			Diagnostics.LogError("Order processing failed because the planet was not linked to a colonized star system.");
			yield break;
		}
		// Being colonized is not enough; only the ExploitedStarSystem subtype can take this order.
		if (!(starSystem is ExploitedStarSystem exploitedStarSystem))
		{
			Diagnostics.LogError("Order processing failed because the planet was not linked to an exploited star system.");
			yield break;
		}
		ColonizeExploitedStarSystemPlanet(order.ColonizedPlanetGUID, exploitedStarSystem, planet, mothership);
        empire.Refresh(false);
		planet.StarSystemNode.NotifyColonizationChanged();
	}

	/// <summary>
	/// The shared ColonizePreprocessor checks run first; the dust-specific checks below only add to
	/// them, and any failure rejects the order.
	/// </summary>
	private bool ColonizeWithDustPreprocessor(OrderColonizeWithDust order)
	{
		if (!ColonizePreprocessor(order))
		{
			return false;
		}
		if (!gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out var result))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", base.Empire, order.GetType(), order.PlanetGUID);
			return false;
		}
		if (!DepartmentOfTheTreasury.CanBuyoutOutpostInStarSystem(result.StarSystemNode, this.empire))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot buyout outpost on {2}", base.Empire, order.GetType(), result.StarSystemNode);
			return false;
		}
		// The node's exploration level for this empire is cast to byte and must be at least 4; the
		// log message reports lower levels as "not revealed".
		if ((byte)result.StarSystemNode.Exploration[empire] < 4)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not revealed", base.Empire, order.GetType(), result.StarSystemNode);
			return false;
		}
		// The buyout cost is fixed here and stored on the order, so the processor charges exactly
		// this amount even if the cost formula would give a different value by then.
		float outpostBuyoutCost = DepartmentOfTheTreasury.GetOutpostBuyoutCost(result, base.Empire);
		order.MoneyCost = outpostBuyoutCost;
		DepartmentOfTheTreasury empireTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		// The cost is negated because the check tests a withdrawal: a cost of 150 is tested as
		// -150 EmpireMoney. The value is passed by ref, so the log prints it as it stands after
		// the check.
		float value = 0f - order.MoneyCost;
		if (!empireTreasury.IsTransferOfResourcePossible((SimulationObject)Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref value))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", base.Empire, order.GetType(), value, DepartmentOfTheTreasury.Resources.EmpireMoney);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The shared ColonizeProcessor is yielded first as a nested coroutine, and the dust-specific
	/// steps follow it. The colonized system is then looked up by order.ColonizedStarSystemGUID.
	/// </summary>
	private IEnumerator ColonizeWithDustProcessor(OrderColonizeWithDust order)
	{
		yield return ColonizeProcessor(order);
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out var result))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", base.Empire, order.GetType(), order.ColonizedStarSystemGUID);
			yield break;
		}
		// A population of the faction's major affinity is added to the new system only when the
		// faction defines one.
		if (empire.Faction.MajorPopulationAffinity != null)
		{
			result.AddPopulation(empire.Faction.MajorPopulationAffinity.Affinity, 0, null, true, false);
		}
		// Nothing is withdrawn for a zero cost. If the withdrawal fails, the coroutine stops
		// before the malus and diplomacy steps, while the colonization and population added above
		// stay in place.
		if (order.MoneyCost != 0f)
		{
			DepartmentOfTheTreasury empireTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
			float moneyTransfer = 0f - order.MoneyCost;
			if (!empireTreasury.TryTransferResources((SimulationObject)Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, moneyTransfer))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", base.Empire, order.GetType(), moneyTransfer, DepartmentOfTheTreasury.Resources.EmpireMoney);
				yield break;
			}
		}
        // Sets the outpost buyout malus stock back to the empire's maximum; the refresh after it
        // recomputes the empire's simulation values from the new base value.
        Empire.SetPropertyBaseValue(SimulationProperties.Empire.OutpostBuyoutCostTurnMalusStock, Empire.GetPropertyValue(SimulationProperties.Empire.MaximumOutpostBuyoutCostTurnMalus));
        Empire.Refresh(false);
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		global::Game.AssertNotNull(contextualDiplomacyService);
		contextualDiplomacyService.NotifySystemColonized(result);
	}

	/// <summary>
	/// Roots colonization adds no cost or reveal checks; it accepts the order exactly when the
	/// shared colonize checks accept it.
	/// </summary>
	private bool ColonizeWithRootsPreprocessor(OrderColonizeWithRoots order)
	{
		if (!ColonizePreprocessor(order))
		{
			return false;
		}
		return true;
	}

	private IEnumerator ColonizeWithRootsProcessor(OrderColonizeWithRoots order)
	{
		// After the shared processor runs, contextual diplomacy is told about the system only when
		// it now has exactly one colonized planet. Colonizing a second planet in the same system
		// gives a count of 2, so no notification is sent.
		yield return ColonizeProcessor(order);
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out var result))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", base.Empire, order.GetType(), order.ColonizedStarSystemGUID);
		}
		else if (result.PlanetsColonized.Count == 1)
		{
			IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
			global::Game.AssertNotNull(contextualDiplomacyService);
			contextualDiplomacyService.NotifySystemColonized(result);
		}
	}

	/// <summary>
	/// Checks that the node GUID resolves to a StarSystemNode and that the fleet GUID resolves to a
	/// Fleet containing a mothership. It then reserves every GUID the processor needs: one for the
	/// exploited system, one for each settleable planet and one for the hangar.
	/// </summary>
	private bool CreateExploitedStarSystemPreprocessor(OrderCreateExploitedStarSystem order)
	{
		if (!order.StarSystemNodeGUID.IsValid)
		{
			Diagnostics.LogWarning("Order preprocessing failed because the planet guid is not valid.");
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(order.StarSystemNodeGUID, out IGameEntity gameEntity))
		{
			global::Game.LogWarning("Order preprocessing failed because the entity is not referenced.");
			return false;
		}
		if (!(gameEntity is StarSystemNode starSystemNode))
		{
			global::Game.LogWarning("Order preprocessing failed because the entity is not a StarSystemNode.");
			return false;
		}
		if (!order.FleetGUID.IsValid)
		{
			global::Game.LogWarning("Order preprocessing failed because the fleet GUID was not valid.");
			return false;
		}
		if (!gameEntityRepositoryService.TryGetValue(order.FleetGUID, out IGameEntity fleetEntity))
		{
			global::Game.LogWarning("Order preprocessing failed because the fleet entity could not be found in the repository.");
			return false;
		}
		if (!(fleetEntity is Fleet fleet))
		{
			Diagnostics.LogWarning("Order preprocessing failed because the fleet entity is not of type Fleet.");
			return false;
		}
		if (Mothership.GetMothershipInFleet(fleet) == null)
		{
			Diagnostics.LogWarning("Order preprocessing failed because the fleet does not contain a mothership.");
			return false;
		}
		order.ExploitedStarSystemGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.ExploitedStarSystemGUID.IsValid)
		{
			global::Game.LogWarning("Preprocessor failed because the generated GUID is not valid.");
			return false;
		}
		// One GUID is generated per planet that passes CanSettleOutpost for the fleet's empire. A
		// node with 5 planets of which 3 can be settled yields an array of 3 GUIDs.
		List<GameEntityGUID> list = new List<GameEntityGUID>();
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			Planet planet = starSystemNode.Planets[i];
			if (colonizedStarSystemRepositoryService.CanSettleOutpost(fleet.Empire, planet, null))
			{
				list.Add(gameEntityRepositoryService.GenerateGUID());
			}
		}
		// A node with no settleable planet is rejected, because the system would start with no
		// colonized planets.
		if (list.Count <= 0)
		{
			global::Game.LogWarning("Preprocessor failed because the star system node '{0}' has 0 colonizable planets", starSystemNode);
			return false;
		}
		order.ColonizedPlanetsGUIDs = list.ToArray();
		order.HangarGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.HangarGUID.IsValid)
		{
			global::Game.LogWarning("Order preprocessing failed because the hangar GUID generation failed.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Re-checks every GUID the preprocessor stored and resolves the node, the fleet and its
	/// mothership again. CreateExploitedStarSystem then builds the system with the reserved system,
	/// hangar and planet GUIDs and returns its owning empire through an out parameter.
	/// </summary>
	private IEnumerator CreateExploitedStarSystemProcessor(OrderCreateExploitedStarSystem order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		if (!order.StarSystemNodeGUID.IsValid)
		{
			Diagnostics.LogError("Order processing failed because the node guid is not valid.");
			yield break;
		}
		if (!order.FleetGUID.IsValid)
		{
			Diagnostics.LogError("Order processing failed because the fleet guid is not valid.");
			yield break;
		}
		if (!order.ExploitedStarSystemGUID.IsValid)
		{
			Diagnostics.LogError("Order processing failed because the exploited star system guid is not valid.");
			yield break;
		}
		// The processor needs at least one planet GUID, matching the preprocessor rule that
		// rejects nodes without settleable planets.
		if (order.ColonizedPlanetsGUIDs.Length <= 0)
		{
			Diagnostics.LogError("Order processing failed because there aren't enough planet GUIDs.");
			yield break;
		}
		if (!order.HangarGUID.IsValid)
		{
			Diagnostics.LogError("Order processing failed because the hangar guid is not valid.");
			yield break;
		}
		if (!gameEntityRepositoryService.TryGetValue(order.StarSystemNodeGUID, out IGameEntity gameEntity))
		{
			global::Game.LogError("Order processing failed because the entity is not referenced.");
			yield break;
		}
		if (!(gameEntity is StarSystemNode node))
		{
			global::Game.LogError("Order preprocessing failed because the entity is not a StarSystemNode.");
			yield break;
		}
		if (!gameEntityRepositoryService.TryGetValue(order.FleetGUID, out IGameEntity fleetEntity))
		{
			global::Game.LogError("Order processing failed because the fleet entity could not be found in the repository.");
			yield break;
		}
		if (!(fleetEntity is Fleet fleet))
		{
			Diagnostics.LogError("Order processing failed because the fleet entity is not of type Fleet.");
			yield break;
		}
		Mothership mothership = Mothership.GetMothershipInFleet(fleet);
		if (mothership == null)
		{
			Diagnostics.LogError("Order processing failed because the fleet does not contain a mothership.");
			yield break;
		}
		ExploitedStarSystem starSystem = CreateExploitedStarSystem(node, mothership, order.ExploitedStarSystemGUID, order.HangarGUID, order.ColonizedPlanetsGUIDs, out Empire owner);
		// The mothership is attached only when a system was actually created. The empire refresh
		// and the trading notification below run either way.
		if (starSystem != null)
		{
			mothership.AttachToSystem(starSystem, owner);
		}
        Empire.Refresh(false);
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(tradingManagementService);
		tradingManagementService.NotifyColonizationChanged();
	}

	/// <summary>
	/// Accepts a time bubble only if its definition exists, the empire has at least one in stock,
	/// the target node is visible to the empire and foreign affairs allows a bubble there. A new
	/// GUID for the bubble is then reserved on the order.
	/// </summary>
	private bool CreateTimeBubblePreprocessor(OrderCreateTimeBubble order)
	{
		IDatabase<TimeBubbleDefinition> database = Databases.GetDatabase<TimeBubbleDefinition>(false);
		TimeBubbleDefinition value = database.GetValue(order.DefinitionName);
		if (value == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TimeBubbleDefinition '{2}'", base.Empire, order.GetType(), order.DefinitionName);
			return false;
		}
		// A definition missing from TimeBubblesStock is treated the same as a stock of zero.
		if (!TimeBubblesStock.TryGetValue(value, out var bubbleStock) || bubbleStock < 1)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Insufficient {2} stock", base.Empire, order.GetType(), order.DefinitionName);
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue<GameNode>(order.NodeGUID, out var result))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.NodeGUID);
			return false;
		}
		// Visibility layers are compared by their order, so any layer below Visible rejects the
		// node.
		if (result.Visibility[empire] < EntityVisibility.Layer.Visible)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}.Visibility = {3}", empire, order.GetType(), result.LocalizedName, result.Visibility[empire]);
			return false;
		}
		DepartmentOfForeignAffairs empireForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		global::Game.AssertNotNull(empireForeignAffairs);
		int remainingDuration = 0;
		// The remaining duration is only used to report in the log how many turns the placement
		// stays forbidden.
		if (!empireForeignAffairs.CanPlaceTimeBubble(result, out remainingDuration))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Contextual Diplomacy forbids it for {2} turns.", empire, order.GetType(), remainingDuration);
			return false;
		}
		global::Game.Assert(this.gameEntityRepository.IsAlive && this.gameEntityRepository.Target != null);
		order.GUID = this.gameEntityRepository.Target.GenerateGUID();
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", empire, order.GetType());
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks only that the definition and the node still resolve. Stock, visibility and the
	/// diplomacy rule are not checked again here, and the assert only confirms that the stock key
	/// exists before the decrement.
	/// </summary>
	private IEnumerator CreateTimeBubbleProcessor(OrderCreateTimeBubble order)
	{
		global::Game.AssertNotNull(order);
		order.Log();
		IDatabase<TimeBubbleDefinition> timeBubbleDefinitionDatabase = Databases.GetDatabase<TimeBubbleDefinition>(false);
		TimeBubbleDefinition timeBubbleDefinition = timeBubbleDefinitionDatabase.GetValue(order.DefinitionName);
		if (timeBubbleDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TimeBubbleDefinition '{2}'", base.Empire, order.GetType(), order.DefinitionName);
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue<GameNode>(order.NodeGUID, out var gameEntity))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.NodeGUID);
			yield break;
		}
		global::Game.Assert(TimeBubblesStock.ContainsKey(timeBubbleDefinition));
		// Each bubble placed uses one unit of stock, so a stock of 2 drops to 1.
		TimeBubblesStock[timeBubbleDefinition]--;
		CreateTimeBubble(order.GUID, timeBubbleDefinition, gameEntity);
	}

	/// <summary>
	/// Confirms the target is a ColonizedStarSystem owned by this empire. It then fills in what the
	/// processor needs for the optional colony ship and the optional buyout refund.
	/// </summary>
	private bool DecolonizePreprocessor(OrderDecolonize order)
	{
		global::Game.AssertNotNull(order);
		if (!order.ColonizeStarSystemGUID.IsValid)
		{
			global::Game.LogError("Preprocessor failed because the star system GUID is not valid.");
			return false;
		}
		if (!gameEntityRepository.Target.TryGetValue(order.ColonizeStarSystemGUID, out var gameEntity))
		{
			global::Game.LogError("Preprocessor failed because the star system could not be found in the repository.");
			return false;
		}
		if (!(gameEntity is ColonizedStarSystem colonizedStarSystem))
		{
			global::Game.LogError("Preprocessor failed because the star system entity is not of type ColonizedStarSystem.");
			return false;
		}
		if (colonizedStarSystem.Empire != base.Empire)
		{
			global::Game.LogError("Preprocessor failed because the star system is not owned by this empire.");
			return false;
		}
		// An empire with HasSuperColonizer never gets a colony ship from decolonizing, whatever
		// the order asked for.
		if (empire.HasSuperColonizer)
		{
			order.SpawnColonyShip = false;
		}
		if (order.SpawnColonyShip)
		{
			string value = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfDefense/GenericColonyShipDesign");
			if (string.IsNullOrEmpty(value))
			{
				global::Game.LogError("Preprocessor failed because there's not generic colony ship design set in registry.");
				return false;
			}
			DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
			ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, value);
			// If no available design matches the registry name, a new design GUID and the next
			// model number are reserved; the post-increment advances ShipDesign.NextModel during
			// preprocessing. A match with Revision above 0 gets a new GUID but keeps its model. A
			// match with revision 0 leaves ShipDesignGUID as it was, and the processor reads that
			// as "reuse the existing design".
			if (shipDesignByDefinitionName == null)
			{
				order.ShipDesignGUID = gameEntityRepository.Target.GenerateGUID();
				order.ShipDesignModel = ShipDesign.NextModel++;
			}
			else if (shipDesignByDefinitionName.Revision > 0)
			{
				order.ShipDesignGUID = gameEntityRepository.Target.GenerateGUID();
				order.ShipDesignModel = shipDesignByDefinitionName.Model;
			}
			order.ColonyShipGUID = gameEntityRepository.Target.GenerateGUID();
			if (!order.ColonyShipGUID.IsValid)
			{
				global::Game.LogError("Preprocessor failed because the generated GUID is not valid.");
				return false;
			}
			order.ColonyFleetGUID = gameEntityRepository.Target.GenerateGUID();
			if (!order.ColonyFleetGUID.IsValid)
			{
				global::Game.LogError("Preprocessor failed because the generated GUID is not valid.");
				return false;
			}
		}
		if (order.RefoundOutpostBuyout)
		{
			// The refund amount is computed now and stored, and the processor pays exactly this
			// amount.
			order.RefoundOutpostBuyoutAmount = DepartmentOfTheTreasury.GetOutpostBuyoutRefound(null, empire);
		}
		return true;
	}

	/// <summary>
	/// Re-resolves the star system, optionally creates a colony fleet with one ship at the system's
	/// position, pays any refund, and raises a score event and a decolonization or abandonment
	/// event. It removes the system and its planets last.
	/// </summary>
	private IEnumerator DecolonizeProcessor(OrderDecolonize order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		if (!order.ColonizeStarSystemGUID.IsValid)
		{
			global::Game.LogError("Processor failed because the star system GUID is not valid.");
			yield break;
		}
		if (!gameEntityRepository.Target.TryGetValue(order.ColonizeStarSystemGUID, out var gameEntity))
		{
			global::Game.LogError("Processor failed because the star system could not be found in the repository.");
			yield break;
		}
		if (!(gameEntity is ColonizedStarSystem starSystem))
		{
			global::Game.LogError("Processor failed because the star system entity is not of type ColonizedStarSystem.");
			yield break;
		}
		if (order.SpawnColonyShip)
		{
			if (!order.ColonyShipGUID.IsValid)
			{
				global::Game.LogError("Processor failed because the colony ship GUID is not valid.");
				yield break;
			}
			if (!order.ColonyFleetGUID.IsValid)
			{
				global::Game.LogError("Processor failed because the colony fleet GUID is not valid.");
				yield break;
			}
			// The design name comes from the faction affinity's DefaultColonizerShipDesignName
			// when there is one, and otherwise from the registry's generic colony ship design,
			// which is the only name the preprocessor looked up.
			string text = null;
			IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(true);
			if (database.TryGetValue(empire.Faction.Affinity, out var value))
			{
				FactionAffinity factionAffinity = value as FactionAffinity;
				global::Game.AssertNotNull(factionAffinity);
				text = factionAffinity.DefaultColonizerShipDesignName;
			}
			if (string.IsNullOrEmpty(text))
			{
				text = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfDefense/GenericColonyShipDesign");
				if (string.IsNullOrEmpty(text))
				{
					global::Game.LogError("Processor failed because There's not generic colony ship design set in registry.");
					yield break;
				}
			}
			DepartmentOfDefense defenseAgency = base.Empire.GetAgency<DepartmentOfDefense>();
			ShipDesign shipDesign = null;
			// An invalid ShipDesignGUID means the preprocessor found a usable existing design, so
			// that design is looked up again here. A valid GUID means a new design is built with
			// the stored GUID and model, then registered and added to the defense agency.
			if (!order.ShipDesignGUID.IsValid)
			{
				shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(defenseAgency.AvailableShipDesigns, text);
			}
			else
			{
				shipDesign = defenseAgency.CreateShipDesignFromDefinitionName(order.ShipDesignGUID, order.ShipDesignModel, 0u, text);
				defenseAgency.RegisterShipDesign(shipDesign);
				defenseAgency.AddShipDesign(shipDesign);
			}
			if (shipDesign == null)
			{
				global::Game.LogError("Processor failed because There's not generic colony ship design could not be found in repository.");
				yield break;
			}
			// The fleet is created at the system's node position, the ship goes into the fleet's
			// garrison, and population is then boarded onto that ship.
			Fleet fleet = defenseAgency.CreateFleet(order.ColonyFleetGUID, starSystem.NodePosition, false, null);
			Ship ship = defenseAgency.CreateShipInGarrison(order.ColonyShipGUID, shipDesign, fleet, false);
			defenseAgency.BoardPopulationOnShip(ship, fleet);
		}
		// The refund is a positive transfer into EmpireMoney. A failed transfer is only logged,
		// and decolonization goes on.
		if (order.RefoundOutpostBuyout && !departmentOfTheTreasury.TryTransferResources((SimulationObject)Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.RefoundOutpostBuyoutAmount))
		{
			global::Game.LogError("Could not transfer {0} {1} to Empire#{2}.", order.RefoundOutpostBuyoutAmount, DepartmentOfTheTreasury.Resources.EmpireMoney, base.Empire.Index);
		}
		IEventService notifyingEventService = Services.GetService<IEventService>();
		// The score event is credited to the system's owning empire.
		ScoreProviderEvent item = new ScoreProviderEvent(starSystem.Empire, ScoreProviderEvent.SystemDecolonized);
		notifyingEventService.Notify(item);
		// A non-negative index names the empire that captured the outpost and selects the
		// abandonment event; any other value selects the plain decolonized event.
		if (order.EmpireThatCapturedTheOutpostIndex >= 0)
		{
			Empire capturingEmpire = ((global::Game)gameService.Target.Game).Empires[order.EmpireThatCapturedTheOutpostIndex];
			notifyingEventService.Notify(new EventOutpostAbandonned(empire, capturingEmpire, starSystem));
		}
		else
		{
			notifyingEventService.Notify(new EventSystemDecolonized(empire, starSystem));
		}
		// Removal comes last, after the fleet has been placed at the system's position and both
		// events have been raised with the system still in place.
		RemoveColonizedStarSystemAndPlanets(starSystem);
	}
}
