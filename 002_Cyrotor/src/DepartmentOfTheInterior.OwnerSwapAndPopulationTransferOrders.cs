/*
 * Applies orders that hand a colonized star system to another empire and move populations between
 * planets, within a system, or into a spaceport. Preprocessors return false at the first failed
 * check and log a warning or error. Processors are coroutines that look up the entities again,
 * stop with yield break on failure and otherwise apply the change. The owner swap either rebuilds
 * the system under the new owner through CreateStarSystemAndTransferPlanetsAndPopulationsFromModel
 * or leaves the old system in decay credited to the new owner. In both cases it then unbinds the
 * system from this department's empire.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

public partial class DepartmentOfTheInterior : Agency, IEnumerable<SpaceRoots>, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>
{
	/// <summary>
	/// Every check runs before any state change, so a rejected order leaves the system untouched.
	/// The method has no yield return, so the whole swap finishes on the first MoveNext.
	/// </summary>
	private IEnumerator SwapColonizedStarSystemOwnerProcessor(OrderSwapColonizedStarSystemOwner order)
	{
		Game.AssertNotNull(order);
		order.Log();
		// The new owner must differ from this department's empire, since a swap to itself would
		// unbind the system from its own owner.
		if (base.Empire.Index == order.NewOwnerEmpireIndex)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Owner is the same", new object[2]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		// The displayed owner is checked separately from the real owner because the two can
		// differ; the later takeover test depends on that difference.
		if (base.Empire.Index == order.DisplayedNewOwnerEmpireIndex)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: DisplayedOwner is the same", new object[2]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out var value))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: failed to retrieve planet with GUID {2}", new object[3]
			{
				base.Empire,
				order.GetType(),
				order.ColonizedStarSystemGUID
			});
			yield break;
		}
		// A Lost system is rejected because it is no longer held by an empire that could hand it
		// over.
		if (value.State == StarSystemState.Lost)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is Lost", new object[3]
			{
				base.Empire,
				order.GetType(),
				value
			});
			yield break;
		}
		IGameService currentGameService = Services.GetService<IGameService>();
		global::Game.AssertNotNull(currentGameService);
		global::Game game = currentGameService.Game as global::Game;
		global::Game.AssertNotNull(game);
		// Both indexes must fall inside game.Empires. With 8 empires only 0 to 7 pass; -1 or 8
		// logs an error and stops.
		if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid new owner empire index {2}", new object[3]
			{
				base.Empire,
				order.GetType(),
				order.NewOwnerEmpireIndex
			});
			yield break;
		}
		if (order.DisplayedNewOwnerEmpireIndex < 0 || order.DisplayedNewOwnerEmpireIndex >= game.Empires.Length)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid displayed new owner empire index {2}", new object[3]
			{
				base.Empire,
				order.GetType(),
				order.DisplayedNewOwnerEmpireIndex
			});
			yield break;
		}
		Empire newOwner = game.Empires[order.NewOwnerEmpireIndex];
		Empire displayedNewOwner = game.Empires[order.DisplayedNewOwnerEmpireIndex];
		Empire previousOwner = value.Empire;
		// Read from the old system before any transfer. In the takeover branch it becomes the new
		// system's SystemInfluenceStock.
		float systemInfluenceForInvader = value.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceForInvader);
		// When this minor empire's home system is swapped, the assimilation event is raised for
		// the new owner before any planet moves.
		if (HomeSystem == value && empire is MinorEmpire)
		{
			IEventService notifyingEventService = Services.GetService<IEventService>();
			global::Game.AssertNotNull(notifyingEventService);
			notifyingEventService.Notify(new EventDiplomaticActionExecuted(newOwner, new string[1]
			{
				"PopulationPoliticalEventMinorEmpireAssimilated"
			}, ScoreProviderEvent.MinorEmpireAssimilated));
		}
		// Ships left in the old owner's hangar are turned into one fleet per description in
		// order.FleetsFromHangar at the system's node. This runs while the system still belongs to
		// the old owner.
		if (!order.DestroyShips)
		{
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			Hangar hangar = departmentOfDefense.GetHangar(value);
			global::Game.Log("[Colonization] {0}'s owner is changing so the ships in its hangar are moved into {1} fleets", new object[2]
			{
				value,
				order.FleetsFromHangar.Length
			});
			departmentOfDefense.CreateFleetsFromDescriptions(hangar, order.FleetsFromHangar, value.NodePosition);
		}
		if (order.DestroyTradingCompanyImprovements)
		{
			// A former owner without a commerce agency skips this step, so the order does not
			// fail.
			DepartmentOfCommerce formerOwnerCommerce = empire.GetAgency<DepartmentOfCommerce>();
			if (formerOwnerCommerce != null)
			{
				formerOwnerCommerce.DestroyTradingCompanyStructuresAtNodePosition(value.NodePosition);
			}
		}
		DepartmentOfTheInterior newOwnerInterior = newOwner.GetAgency<DepartmentOfTheInterior>();
		// Takeover needs at least one colonized planet, a new owner that can colonize, and a real
		// owner equal to the displayed one. If the displayed owner differs from the real one, the
		// system goes to the decay branch instead.
		bool takesOverSystem = value.PlanetsColonized.Count > 0 && newOwnerInterior.CanColonize && newOwner == displayedNewOwner;
		SpaceRoots roots = value.Node.Roots;
		// Empires that root systems also need the node to be linked to their root network. If it
		// is not, the takeover is cancelled and decay applies.
		if (takesOverSystem && newOwner.CanRootSystems && !newOwnerInterior.IsNodeConnectedToRootNetwork(value.Node))
		{
			takesOverSystem = false;
		}
		if (takesOverSystem)
		{
			// Runs on the new owner's interior department, so the created or reused system belongs
			// to the new owner.
			ColonizedStarSystem colonizedStarSystem = newOwnerInterior.CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(value, order.NewColonizedStarSystemGUID, order.NewColonizedStarSystemHangarGUID, order.KeepOriginGrowth);
			newOwnerInterior.AddColonizedPlanetTypesFromSystem(colonizedStarSystem);
			if (newOwner.CanRootSystems)
			{
				roots.BindAndComplete(newOwner);
			}
			// Exploited systems are skipped here; other systems lose their production queue in
			// this department's industry agency.
			if (!(value is ExploitedStarSystem))
			{
				departmentOfIndustry.RemoveQueueFrom(value);
			}
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			// ToArray takes a snapshot of every system at the node, so clearing decay on each one
			// does not depend on the live repository enumeration.
			ColonizedStarSystem[] values = colonizedStarSystemRepositoryService.GetValues(value.NodePosition).ToArray();
			for (int i = 0; i < values.Length; i++)
			{
				values[i].SetEmpireWhoCausedDecay(null, null, true);
			}
			colonizedStarSystem.UpdateMaximumPopulationGrowthStock();
			if (order.FromMinorFactionAssimilation)
			{
				// A system taken by minor-faction assimilation starts without full ownership.
				colonizedStarSystem.SetFullOwnership(false);
			}
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, systemInfluenceForInvader);
		}
		else
		{
			// The old system stays in place: wonder improvements are removed and its decay is
			// credited to both the real and the displayed new owner.
			value.RemoveWonderImprovements(false);
			value.SetEmpireWhoCausedDecay(newOwner, displayedNewOwner, true);
			IColonizedStarSystemRepositoryService decayRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem[] systemsAtNode = decayRepositoryService.GetValues(value.NodePosition).ToArray();
			// Other systems at the node that are already decaying are credited to the same owners.
			// Systems not in decay are left as they are.
			for (int j = 0; j < systemsAtNode.Length; j++)
			{
				ColonizedStarSystem systemAtNode = systemsAtNode[j];
				if (systemAtNode.IsInDecay)
				{
					systemAtNode.SetEmpireWhoCausedDecay(newOwner, displayedNewOwner, true);
				}
			}
		}
		// previousOwner holds the owner read before the swap, so the event names the previous owner.
		if (value.State == StarSystemState.Outpost)
		{
			// previousOwner was read before the swap; the event is only raised when the old
			// system's state is Outpost.
			IEventService outpostEventService = Services.GetService<IEventService>();
			outpostEventService.Notify(new EventOutpostLost(previousOwner, newOwner, value));
		}
		// Evaluated before UnbindStarSystem, so the home-system comparison uses the state from
		// before the unbind.
		bool integratesMinorEmpire = HomeSystem == value && base.Empire is MinorEmpire;
		DepartmentOfCommerce.NotifyColonizedStarSystemUpdated(value);
		UnbindStarSystem(value);
		if (integratesMinorEmpire)
		{
			MinorEmpire minorEmpire = base.Empire as MinorEmpire;
			// The minor empire is merged into the new owner only after the system has been
			// unbound, as the last step of the swap.
			minorEmpire.IntegrateTo(newOwner);
		}
	}

	/// <summary>
	/// Returns null when this empire cannot colonize. Otherwise it reuses the system whose GUID
	/// matches newColonizedStarSystemGUID, restoring it from Lost or setting it to Colony, or
	/// creates one at the model's node. A new system copies the model's Outpost state and is a
	/// Colony in every other case. Planets and populations are moved in, sealed properties are
	/// copied from the model, and growth and vision are refreshed.
	/// </summary>
	private ColonizedStarSystem CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(ColonizedStarSystem modelStarSystem, GameEntityGUID newColonizedStarSystemGUID, GameEntityGUID hangarGUID, bool keepOriginalGrowth = false)
	{
		if (!CanColonize)
		{
			global::Game.LogError("{0} cannot colonize.", empire);
			return null;
		}
		bool isReused = false;
		ColonizedStarSystem colonizedStarSystem = AllColonizedStarSystems.FirstOrDefault((ColonizedStarSystem match) => match.GUID == newColonizedStarSystemGUID);
		if (colonizedStarSystem != null)
		{
			isReused = true;
			if (colonizedStarSystem.State == StarSystemState.Lost)
			{
				SetColonizedStarSystemFromLostStateToColony(colonizedStarSystem, hangarGUID);
			}
			else
			{
				colonizedStarSystem.SetState(StarSystemState.Colony);
			}
		}
		else
		{
			StarSystemState state = ((modelStarSystem.State == StarSystemState.Outpost) ? StarSystemState.Outpost : StarSystemState.Colony);
			colonizedStarSystem = CreateColonizedStarSystem(newColonizedStarSystemGUID, modelStarSystem.NodePosition, hangarGUID, state);
			global::Game.AssertNotNull(colonizedStarSystem);
		}
		// Holds the orbits already filled. The first planet moved into an orbit wins; later
		// planets in the same orbit stay in their old system.
		List<int> list = new List<int>();
		if (!(modelStarSystem is ExploitedStarSystem))
		{
			// Iterates from the end, so indexes of planets not yet visited stay valid if
			// RemovePlanetColonized shrinks PlanetsColonized.
			for (int planetIndex = modelStarSystem.PlanetsColonized.Count - 1; planetIndex >= 0; planetIndex--)
			{
				ColonizedPlanet colonizedPlanet = modelStarSystem.PlanetsColonized[planetIndex];
				if (!list.Contains(colonizedPlanet.Orbit))
				{
					list.Add(colonizedPlanet.Orbit);
					modelStarSystem.RemovePlanetColonized(colonizedPlanet);
					colonizedPlanet.Bind(colonizedStarSystem);
					colonizedStarSystem.AddColonizedPlanet(colonizedPlanet);
				}
			}
			modelStarSystem.TransferImprovementsToOtherSystem(colonizedStarSystem);
		}
		else
		{
			// For an exploited model, each planet is first detached from its Planet object.
			for (int i = 0; i < modelStarSystem.PlanetsColonized.Count; i++)
			{
				ColonizedPlanet detachedPlanet = modelStarSystem.PlanetsColonized[i];
				detachedPlanet.Planet.SetColonizedPlanet(null);
			}
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem[] values = colonizedStarSystemRepositoryService.GetValues(modelStarSystem.NodePosition).ToArray();
			// Lost, non-exploited systems at the same node give up their planets before the
			// exploited ones. If a lost system and the model both have a planet in orbit 2, the
			// lost system's planet is moved and the model keeps its own.
			foreach (ColonizedStarSystem lostSystem in values)
			{
				if (lostSystem == colonizedStarSystem || lostSystem is ExploitedStarSystem || lostSystem.State != StarSystemState.Lost)
				{
					continue;
				}
				for (int lostPlanetIndex = lostSystem.PlanetsColonized.Count - 1; lostPlanetIndex >= 0; lostPlanetIndex--)
				{
					ColonizedPlanet lostPlanet = lostSystem.PlanetsColonized[lostPlanetIndex];
					if (!list.Contains(lostPlanet.Orbit))
					{
						list.Add(lostPlanet.Orbit);
						lostSystem.RemovePlanetColonized(lostPlanet);
						lostPlanet.Bind(colonizedStarSystem);
						colonizedStarSystem.AddColonizedPlanet(lostPlanet);
					}
				}
				lostSystem.TransferImprovementsToOtherSystem(colonizedStarSystem);
			}
			for (int exploitedPlanetIndex = modelStarSystem.PlanetsColonized.Count - 1; exploitedPlanetIndex >= 0; exploitedPlanetIndex--)
			{
				ColonizedPlanet exploitedPlanet = modelStarSystem.PlanetsColonized[exploitedPlanetIndex];
				if (!list.Contains(exploitedPlanet.Orbit))
				{
					list.Add(exploitedPlanet.Orbit);
					modelStarSystem.RemovePlanetColonized(exploitedPlanet);
					// Planets taken from the exploited system lose all their populations before
					// they are bound to the new system.
					exploitedPlanet.DestroyAllPopulations();
					exploitedPlanet.Bind(colonizedStarSystem);
					colonizedStarSystem.AddColonizedPlanet(exploitedPlanet);
				}
			}
			Mothership mothership = ((ExploitedStarSystem)modelStarSystem).Mothership;
			// The mothership's populations are added to the system with the same affinity and
			// count. The mothership then destroys all of its populations but one.
			foreach (Population value in mothership.PopulationsByAffinity.Values)
			{
				colonizedStarSystem.AddPopulation(value.Affinity, value.Count, null, true, false);
			}
			mothership.DestroyAllPopulationsButOne();
		}
		// For each affinity found on the moved planets, an empire-level population is created and
		// a zero-count system entry is added, so the system lists every affinity on its planets.
		for (int l = 0; l < colonizedStarSystem.PlanetsColonized.Count; l++)
		{
			ColonizedPlanet systemPlanet = colonizedStarSystem.PlanetsColonized[l];
			foreach (Population planetPopulation in systemPlanet.PopulationsByAffinity.Values)
			{
				CreatePopulation(planetPopulation.Affinity);
				colonizedStarSystem.AddPopulation(planetPopulation.Affinity, 0, null, true, false);
			}
		}
		// Fallback for a system left with no affinities: the model's affinities are registered
		// instead, each with count 0.
		if (colonizedStarSystem.PopulationsByAffinity.Count < 1)
		{
			foreach (Population modelPopulation in modelStarSystem.PopulationsByAffinity.Values)
			{
				CreatePopulation(modelPopulation.Affinity);
				colonizedStarSystem.AddPopulation(modelPopulation.Affinity, 0, null, true, false);
			}
		}
		colonizedStarSystem.RefreshPopulationsRelationToEmpire();
		// These five values are read before CopySealedPropertiesValues overwrites them with the
		// model's values. Influence, ownership and level are always written back; the two growth
		// values are written back only on the reuse path below.
		float maximumGrowthStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock);
		float growthStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
		float systemLevel = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemLevel);
		float ownership = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
		float influenceStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
		colonizedStarSystem.SimulationObject.CopySealedPropertiesValues(modelStarSystem);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, influenceStock);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, ownership);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemLevel, systemLevel);
		// Set to 1 when the node's home-system empire index is this department's empire, otherwise
		// 0.
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HasNativeHomeSystemOwner, (colonizedStarSystem.Node.HomeSystemEmpireIndex == empire.Index) ? 1f : 0f);
		// Every resource listed as leeched on the model starts at 0 on the new system.
		for (int n = 0; n < modelStarSystem.LeechedResources.Count; n++)
		{
			colonizedStarSystem.SetPropertyBaseValue(modelStarSystem.LeechedResources[n], 0f);
		}
		// Growth is restored only on a reused system (isReused) when keepOriginalGrowth is set.
		// Otherwise the stock is reset to the growth limit for the current population count.
		if (isReused && keepOriginalGrowth)
		{
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock, maximumGrowthStock);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, growthStock);
		}
		else
		{
			// The growth stock is reset to ComputeGrowthLimit for the current PopulationCount,
			// after the maximum growth stock has been updated.
			colonizedStarSystem.UpdateMaximumPopulationGrowthStock();
			float value = ComputeGrowthLimit(colonizedStarSystem, colonizedStarSystem.PopulationCount);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, value);
		}
		base.Empire.Refresh();
		RefreshPopulationsAspirations();
		colonizedStarSystem.Node.NotifyColonizationChanged();
		// Only a newly created system is announced to the node as an added orbit entity; a reused
		// system has already been announced.
		if (!isReused)
		{
			colonizedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, colonizedStarSystem);
		}
		// Vision is switched on and the fog of war is marked dirty so the new owner's view is
		// refreshed.
		colonizedStarSystem.SetVisionActive(true, true);
		colonizedStarSystem.SetVisionAndFogOfWarDirty();
		return colonizedStarSystem;
	}

	/// <summary>
	/// Checks the source and target GUIDs, that both entities are ColonizedPlanets, that both have
	/// the same owner, that the source holds the population, that neither node is locked, and that
	/// the target can take some of it.
	/// </summary>
	private bool TransferPopulationFromPlanetToPlanetPreprocessor(OrderTransferPopulationFromPlanetToPlanet order)
	{
		if (!order.SourcePlanetGUID.IsValid)
		{
			global::Game.LogError("Order preprocessing failed because the source planet guid is not valid.");
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(order.SourcePlanetGUID, out var sourceEntity))
		{
			global::Game.LogError("Order preprocessing failed because the source game entity is not referenced.");
			return false;
		}
		if (!(sourceEntity is ColonizedPlanet sourcePlanet))
		{
			global::Game.LogError("Order preprocessing failed because the source game entity is not a ColonizedPlanet.");
			return false;
		}
		if (!order.TargetPlanetGUID.IsValid)
		{
			global::Game.LogError("Order preprocessing failed because the target planet guid is not valid.");
			return false;
		}
		if (!gameEntityRepositoryService.TryGetValue(order.TargetPlanetGUID, out var targetEntity))
		{
			global::Game.LogError("Order preprocessing failed because the target game entity is not referenced.");
			return false;
		}
		if (!(targetEntity is ColonizedPlanet targetPlanet))
		{
			global::Game.LogError("Order preprocessing failed because the target game entity is not a ColonizedPlanet.");
			return false;
		}
		if (sourcePlanet.ColonizedStarSystem.Empire != targetPlanet.ColonizedStarSystem.Empire)
		{
			global::Game.LogError("Order preprocessing failed because the 2 planets are not owned by the same empire.");
			return false;
		}
		// Requires the source planet to hold the full affinity and count requested, not just the
		// affinity.
		if (!sourcePlanet.HasPopulation(order.PopulationToTransfer.Affinity, order.PopulationToTransfer.Count))
		{
			global::Game.LogError("Order preprocessing failed because the source planet does not contain the population to transfer.");
			return false;
		}
		if (sourcePlanet.ColonizedStarSystem.Node.IsLocked || targetPlanet.ColonizedStarSystem.Node.IsLocked)
		{
			global::Game.LogError("Order preprocessing failed because the star system is locked.");
			return false;
		}
		// The target only has to welcome part of the population, so a transfer may move less than
		// was requested.
		if (!targetPlanet.CanWelcomeSomeOfPopulation(order.PopulationToTransfer))
		{
			global::Game.LogError("Order preprocessing failed because the target planet cannot welcome the population to transfer.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Repeats only the GUID lookups and type checks, and stops silently on failure. Ownership,
	/// locks and population counts are not checked again here.
	/// </summary>
	private IEnumerator TransferPopulationFromPlanetToPlanetProcessor(OrderTransferPopulationFromPlanetToPlanet order)
	{
		if (!order.SourcePlanetGUID.IsValid)
		{
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(order.SourcePlanetGUID, out var sourceEntity) || !(sourceEntity is ColonizedPlanet source))
		{
			yield break;
		}
		if (!order.TargetPlanetGUID.IsValid)
		{
			yield break;
		}
		if (!gameEntityRepositoryService.TryGetValue(order.TargetPlanetGUID, out var targetEntity) || !(targetEntity is ColonizedPlanet target))
		{
			yield break;
		}
		// PopulationToRemoveFirst is passed through unchanged to
		// TransferPopulationFromPlanetToPlanet.
		TransferPopulationFromPlanetToPlanet(source, target, order.PopulationToTransfer, order.PopulationToRemoveFirst);
	}

	/// <summary>
	/// Requires an affinity, a target system owned by order.EmpireIndex that is not locked, and a
	/// resolvable planet when one is named. An invalid TargetPlanetGUID means no planet is named,
	/// so that check is skipped.
	/// </summary>
	private bool TransferPopulationOnSystemPreprocessor(OrderTransferPopulationOnSystem order)
	{
		if (StaticString.IsNullOrEmpty(order.Affinity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Requires a valid affiniy", new object[2]
			{
				empire,
				order.GetType()
			});
			return false;
		}
		global::Game.Assert(gameEntityRepository != null && gameEntityRepository.IsAlive);
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.TargetSystemGUID, out var value))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3]
			{
				empire,
				order.GetType(),
				order.TargetSystemGUID
			});
			return false;
		}
		// The owner is compared by index with order.EmpireIndex, not with this department's
		// empire.
		if (value.Empire.Index != order.EmpireIndex)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not owned by Empire#{3}", new object[4]
			{
				empire,
				order.GetType(),
				value,
				order.EmpireIndex
			});
			return false;
		}
		if (value.Node.IsLocked)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is locked.", new object[3]
			{
				empire,
				order.GetType(),
				value
			});
			return false;
		}
		if (order.TargetPlanetGUID.IsValid && !gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(order.TargetPlanetGUID, out var _))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3]
			{
				empire,
				order.GetType(),
				order.TargetPlanetGUID
			});
			return false;
		}
		return true;
	}

	private IEnumerator TransferPopulationOnSystemProcessor(OrderTransferPopulationOnSystem order)
	{
		Game.AssertNotNull(order);
		order.Log();
		global::Game.Assert(gameEntityRepository != null && gameEntityRepository.IsAlive);
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.TargetSystemGUID, out var targetSystem))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3]
			{
				empire,
				order.GetType(),
				order.TargetSystemGUID
			});
			yield break;
		}
		ColonizedPlanet targetPlanet = null;
		// When TargetPlanetGUID is not valid, targetPlanet stays null and is passed as null; only
		// a valid GUID that fails to resolve aborts the order.
		if (order.TargetPlanetGUID.IsValid && !gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(order.TargetPlanetGUID, out targetPlanet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3]
			{
				empire,
				order.GetType(),
				order.TargetPlanetGUID
			});
			yield break;
		}
		// The fourth argument is always false on this path.
		TransferPopulationOnStarSystem(targetSystem, order.Affinity, order.Amount, false, targetPlanet);
	}

	/// <summary>
	/// Requires an affinity and a source planet in a non-exploited system that has a spaceport and
	/// is not locked.
	/// </summary>
	private bool TransferSpaceportPopulationPreprocessor(OrderTransferSpaceportPopulation order)
	{
		if (StaticString.IsNullOrEmpty(order.PopulationAffinity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: PopulationAffinity is null or empty", new object[2]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue<ColonizedPlanet>(order.SourcePlanetGUID, out var value))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve planet with GUID {2}", new object[3]
			{
				base.Empire,
				order.GetType(),
				order.SourcePlanetGUID
			});
			return false;
		}
		if (value.ColonizedStarSystem is ExploitedStarSystem)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: star system '{2}' is an ExploitedStarSystem", new object[3]
			{
				base.Empire,
				order.GetType(),
				value.ColonizedStarSystem.GUID
			});
			return false;
		}
		if (value.ColonizedStarSystem.Spaceport == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: star system '{2}' has no Spaceport", new object[3]
			{
				base.Empire,
				order.GetType(),
				value.ColonizedStarSystem.GUID
			});
			return false;
		}
		if (value.ColonizedStarSystem.Node.IsLocked)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: star system '{2}' is locked", new object[3]
			{
				base.Empire,
				order.GetType(),
				value.ColonizedStarSystem.GUID
			});
			return false;
		}
		// Presence of the affinity is checked only when PopulationCount is above 0. A count of 0
		// or less passes even if the planet has no population of that affinity.
		if (order.PopulationCount > 0 && value.GetPopulationByAffinity(order.PopulationAffinity) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: planet {2} does not have any population of affinity {3}", new object[4]
			{
				base.Empire,
				order.GetType(),
				value.LocalizedName,
				order.PopulationAffinity
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks again for the affinity, the planet, the spaceport and the population, but not the
	/// exploited-system or lock conditions from the preprocessor.
	/// </summary>
	private IEnumerator TransferSpaceportPopulationProcessor(OrderTransferSpaceportPopulation order)
	{
		Game.AssertNotNull(order);
		order.Log();
		if (StaticString.IsNullOrEmpty(order.PopulationAffinity))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: PopulationAffinity is null or empty", new object[2]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue<ColonizedPlanet>(order.SourcePlanetGUID, out var value))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: failed to retrieve planet with GUID {2}", new object[3]
			{
				base.Empire,
				order.GetType(),
				order.SourcePlanetGUID
			});
			yield break;
		}
		if (value.ColonizedStarSystem.Spaceport == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: star system '{2}' has no Spaceport", new object[3]
			{
				base.Empire,
				order.GetType(),
				value.ColonizedStarSystem.GUID
			});
			yield break;
		}
		if (order.PopulationCount > 0 && value.GetPopulationByAffinity(order.PopulationAffinity) == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: planet {2} does not have any population of affinity {3}", new object[4]
			{
				base.Empire,
				order.GetType(),
				value.LocalizedName,
				order.PopulationAffinity
			});
			yield break;
		}
		// The spaceport returns how many units it moved from the planet; the event is raised only
		// when that number is above 0.
		int transferredCount = value.ColonizedStarSystem.Spaceport.TransferPopulation(order.PopulationAffinity, order.PopulationCount, value);
		if (transferredCount > 0)
		{
			global::Game.Assert(eventService != null && eventService.IsAlive);
			eventService.Target.Notify(new EventPopulationTransferredToSpaceport(empire));
		}
	}
}
