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
	private IEnumerator SwapColonizedStarSystemOwnerProcessor(OrderSwapColonizedStarSystemOwner order)
	{
		Game.AssertNotNull(order);
		order.Log();
		// The order is rejected if this empire would be the new real or displayed owner.
		if (base.Empire.Index == order.NewOwnerEmpireIndex)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Owner is the same", new object[2]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		if (base.Empire.Index == order.DisplayedNewOwnerEmpireIndex)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: DisplayedOwner is the same", new object[2]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (!service.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out var value))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: failed to retrieve planet with GUID {2}", new object[3]
			{
				base.Empire,
				order.GetType(),
				order.ColonizedStarSystemGUID
			});
			yield break;
		}
		// A Lost system cannot change owner.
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
		IGameService service2 = Services.GetService<IGameService>();
		global::Game.AssertNotNull(service2);
		global::Game game = service2.Game as global::Game;
		global::Game.AssertNotNull(game);
		// Both indices are checked against game.Empires before they are used to index it.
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
		Empire empire2 = game.Empires[order.DisplayedNewOwnerEmpireIndex];
		Empire empire3 = value.Empire;
		// Read before the transfer so it can be set on the new system once that system exists.
		float propertyValue = value.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceForInvader);
		if (HomeSystem == value && empire is MinorEmpire)
		{
			IEventService service3 = Services.GetService<IEventService>();
			global::Game.AssertNotNull(service3);
			service3.Notify(new EventDiplomaticActionExecuted(newOwner, new string[1]
			{
				"PopulationPoliticalEventMinorEmpireAssimilated"
			}, ScoreProviderEvent.MinorEmpireAssimilated));
		}
		// Ships that are kept leave the hangar as fleets built from the order's descriptions at
		// the system's node. This happens before the system is unbound.
		if (!order.DestroyShips)
		{
			DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
			Hangar hangar = agency.GetHangar(value);
			global::Game.Log("[Colonization] {0}'s owner is changing so the ships in its hangar are moved into {1} fleets", new object[2]
			{
				value,
				order.FleetsFromHangar.Length
			});
			agency.CreateFleetsFromDescriptions(hangar, order.FleetsFromHangar, value.NodePosition);
		}
		if (order.DestroyTradingCompanyImprovements)
		{
			DepartmentOfCommerce agency2 = empire.GetAgency<DepartmentOfCommerce>();
			if (agency2 != null)
			{
				agency2.DestroyTradingCompanyStructuresAtNodePosition(value.NodePosition);
			}
		}
		DepartmentOfTheInterior agency3 = newOwner.GetAgency<DepartmentOfTheInterior>();
		// The new owner takes over the system only if it has colonized planets, the new owner can
		// colonize, and the real and displayed owners match. Otherwise the system goes into decay.
		bool flag = value.PlanetsColonized.Count > 0 && agency3.CanColonize && newOwner == empire2;
		SpaceRoots roots = value.Node.Roots;
		// An owner that roots systems also needs the node connected to its root network.
		if (flag && newOwner.CanRootSystems && !agency3.IsNodeConnectedToRootNetwork(value.Node))
		{
			flag = false;
		}
		if (flag)
		{
			ColonizedStarSystem colonizedStarSystem = agency3.CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(value, order.NewColonizedStarSystemGUID, order.NewColonizedStarSystemHangarGUID, order.KeepOriginGrowth);
			agency3.AddColonizedPlanetTypesFromSystem(colonizedStarSystem);
			if (newOwner.CanRootSystems)
			{
				roots.BindAndComplete(newOwner);
			}
			// Only non-exploited systems have their production queue removed.
			if (!(value is ExploitedStarSystem))
			{
				departmentOfIndustry.RemoveQueueFrom(value);
			}
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem[] values = colonizedStarSystemRepositoryService.GetValues(value.NodePosition).ToArray();
			// Native systems at this node lose their decay cause once the system is taken over.
			for (int i = 0; i < values.Length; i++)
			{
				values[i].SetEmpireWhoCausedDecay(null, null, true);
			}
			colonizedStarSystem.UpdateMaximumPopulationGrowthStock();
			if (order.FromMinorFactionAssimilation)
			{
				colonizedStarSystem.SetFullOwnership(false);
			}
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, propertyValue);
		}
		else
		{
			// Without a takeover, wonders are removed without being added to strategic resources.
			// Decay is credited to the real and displayed new owners.
			value.RemoveWonderImprovements(false);
			value.SetEmpireWhoCausedDecay(newOwner, empire2, true);
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService2 = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem[] values2 = colonizedStarSystemRepositoryService2.GetValues(value.NodePosition).ToArray();
			for (int j = 0; j < values2.Length; j++)
			{
				ColonizedStarSystem colonizedStarSystem2 = values2[j];
				if (colonizedStarSystem2.IsInDecay)
				{
					colonizedStarSystem2.SetEmpireWhoCausedDecay(newOwner, empire2, true);
				}
			}
		}
		// empire3 holds the owner read before the swap, so the event names the previous owner.
		if (value.State == StarSystemState.Outpost)
		{
			IEventService service4 = Services.GetService<IEventService>();
			service4.Notify(new EventOutpostLost(empire3, newOwner, value));
		}
		// Evaluated before UnbindStarSystem. The minor empire is integrated only after the system
		// is unbound.
		bool flag2 = HomeSystem == value && base.Empire is MinorEmpire;
		DepartmentOfCommerce.NotifyColonizedStarSystemUpdated(value);
		UnbindStarSystem(value);
		if (flag2)
		{
			MinorEmpire minorEmpire = base.Empire as MinorEmpire;
			minorEmpire.IntegrateTo(newOwner);
		}
	}

	private ColonizedStarSystem CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(ColonizedStarSystem modelStarSystem, GameEntityGUID newColonizedStarSystemGUID, GameEntityGUID hangarGUID, bool keepOriginalGrowth = false)
	{
		// Returns null when this empire cannot colonize.
		if (!CanColonize)
		{
			global::Game.LogError("{0} cannot colonize.", empire);
			return null;
		}
		bool flag = false;
		// A system already holding the requested GUID is reused. A Lost one is revived as a
		// colony, and any other is set to Colony.
		ColonizedStarSystem colonizedStarSystem = AllColonizedStarSystems.FirstOrDefault((ColonizedStarSystem match) => match.GUID == newColonizedStarSystemGUID);
		if (colonizedStarSystem != null)
		{
			flag = true;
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
			// A new system keeps Outpost state from the model. Every other state becomes Colony.
			StarSystemState state = ((modelStarSystem.State == StarSystemState.Outpost) ? StarSystemState.Outpost : StarSystemState.Colony);
			colonizedStarSystem = CreateColonizedStarSystem(newColonizedStarSystemGUID, modelStarSystem.NodePosition, hangarGUID, state);
			global::Game.AssertNotNull(colonizedStarSystem);
		}
		// Orbits already given to the new system. Each orbit is filled at most once. A later
		// planet on an orbit that is already taken stays in its old system.
		List<int> list = new List<int>();
		if (!(modelStarSystem is ExploitedStarSystem))
		{
			// Walks backwards because RemovePlanetColonized shrinks PlanetsColonized while the
			// loop runs.
			for (int num = modelStarSystem.PlanetsColonized.Count - 1; num >= 0; num--)
			{
				ColonizedPlanet colonizedPlanet = modelStarSystem.PlanetsColonized[num];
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
			// For an exploited model, each planet is first detached from its colonized planet
			// before any planets move.
			for (int i = 0; i < modelStarSystem.PlanetsColonized.Count; i++)
			{
				ColonizedPlanet colonizedPlanet2 = modelStarSystem.PlanetsColonized[i];
				colonizedPlanet2.Planet.SetColonizedPlanet(null);
			}
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem[] values = service.GetValues(modelStarSystem.NodePosition).ToArray();
			ColonizedStarSystem[] array = values;
			// Planets of Lost, non-exploited systems at the same node are moved first. Their
			// orbits win over the exploited system's planets on the same orbit.
			foreach (ColonizedStarSystem colonizedStarSystem2 in array)
			{
				if (colonizedStarSystem2 == colonizedStarSystem || colonizedStarSystem2 is ExploitedStarSystem || colonizedStarSystem2.State != StarSystemState.Lost)
				{
					continue;
				}
				for (int num2 = colonizedStarSystem2.PlanetsColonized.Count - 1; num2 >= 0; num2--)
				{
					ColonizedPlanet colonizedPlanet3 = colonizedStarSystem2.PlanetsColonized[num2];
					if (!list.Contains(colonizedPlanet3.Orbit))
					{
						list.Add(colonizedPlanet3.Orbit);
						colonizedStarSystem2.RemovePlanetColonized(colonizedPlanet3);
						colonizedPlanet3.Bind(colonizedStarSystem);
						colonizedStarSystem.AddColonizedPlanet(colonizedPlanet3);
					}
				}
				colonizedStarSystem2.TransferImprovementsToOtherSystem(colonizedStarSystem);
			}
			// Exploited planets only fill orbits still free, and they arrive with their
			// populations destroyed.
			for (int num3 = modelStarSystem.PlanetsColonized.Count - 1; num3 >= 0; num3--)
			{
				ColonizedPlanet colonizedPlanet4 = modelStarSystem.PlanetsColonized[num3];
				if (!list.Contains(colonizedPlanet4.Orbit))
				{
					list.Add(colonizedPlanet4.Orbit);
					modelStarSystem.RemovePlanetColonized(colonizedPlanet4);
					colonizedPlanet4.DestroyAllPopulations();
					colonizedPlanet4.Bind(colonizedStarSystem);
					colonizedStarSystem.AddColonizedPlanet(colonizedPlanet4);
				}
			}
			Mothership mothership = ((ExploitedStarSystem)modelStarSystem).Mothership;
			// The mothership's people are added at system level. All but one of its populations
			// are then destroyed.
			foreach (Population value in mothership.PopulationsByAffinity.Values)
			{
				colonizedStarSystem.AddPopulation(value.Affinity, value.Count, null, true, false);
			}
			mothership.DestroyAllPopulationsButOne();
		}
		// Registers each affinity found on the planets with a count of 0, so the system has an
		// entry per affinity without gaining people.
		for (int l = 0; l < colonizedStarSystem.PlanetsColonized.Count; l++)
		{
			ColonizedPlanet colonizedPlanet5 = colonizedStarSystem.PlanetsColonized[l];
			foreach (Population value2 in colonizedPlanet5.PopulationsByAffinity.Values)
			{
				CreatePopulation(value2.Affinity);
				colonizedStarSystem.AddPopulation(value2.Affinity, 0, null, true, false);
			}
		}
		// If no planet brought an affinity, the model system's affinities are registered instead,
		// again with a count of 0.
		if (colonizedStarSystem.PopulationsByAffinity.Count < 1)
		{
			foreach (Population value3 in modelStarSystem.PopulationsByAffinity.Values)
			{
				CreatePopulation(value3.Affinity);
				colonizedStarSystem.AddPopulation(value3.Affinity, 0, null, true, false);
			}
		}
		colonizedStarSystem.RefreshPopulationsRelationToEmpire();
		// These five values are read before CopySealedPropertiesValues copies the model's sealed
		// properties over them. Influence, ownership and level are then restored, so the new
		// system keeps its own. The two growth values are kept only for the keepOriginalGrowth
		// case below.
		float propertyValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock);
		float propertyValue2 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
		float propertyValue3 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemLevel);
		float propertyValue4 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
		float propertyValue5 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
		colonizedStarSystem.SimulationObject.CopySealedPropertiesValues(modelStarSystem);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, propertyValue5);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, propertyValue4);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemLevel, propertyValue3);
		// Set to 1 only when this empire is the home empire of the node, otherwise 0.
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HasNativeHomeSystemOwner, (colonizedStarSystem.Node.HomeSystemEmpireIndex == empire.Index) ? 1f : 0f);
		// Resources the model system leeched are zeroed on the new system.
		for (int n = 0; n < modelStarSystem.LeechedResources.Count; n++)
		{
			colonizedStarSystem.SetPropertyBaseValue(modelStarSystem.LeechedResources[n], 0f);
		}
		// Growth is restored only on a reused system (flag) when keepOriginalGrowth is set.
		// Otherwise the stock is reset to the growth limit for the current population count.
		if (flag && keepOriginalGrowth)
		{
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock, propertyValue);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, propertyValue2);
		}
		else
		{
			colonizedStarSystem.UpdateMaximumPopulationGrowthStock();
			float value = ComputeGrowthLimit(colonizedStarSystem, colonizedStarSystem.PopulationCount);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, value);
		}
		base.Empire.Refresh();
		RefreshPopulationsAspirations();
		colonizedStarSystem.Node.NotifyColonizationChanged();
		// The orbit-add notice is sent only for a newly created system, not for a reused one.
		if (!flag)
		{
			colonizedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, colonizedStarSystem);
		}
		colonizedStarSystem.SetVisionActive(true, true);
		colonizedStarSystem.SetVisionAndFogOfWarDirty();
		return colonizedStarSystem;
	}

	private bool TransferPopulationFromPlanetToPlanetPreprocessor(OrderTransferPopulationFromPlanetToPlanet order)
	{
		if (!order.SourcePlanetGUID.IsValid)
		{
			global::Game.LogError("Order preprocessing failed because the source planet guid is not valid.");
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (!service.TryGetValue(order.SourcePlanetGUID, out var value))
		{
			global::Game.LogError("Order preprocessing failed because the source game entity is not referenced.");
			return false;
		}
		if (!(value is ColonizedPlanet colonizedPlanet))
		{
			global::Game.LogError("Order preprocessing failed because the source game entity is not a ColonizedPlanet.");
			return false;
		}
		if (!order.TargetPlanetGUID.IsValid)
		{
			global::Game.LogError("Order preprocessing failed because the target planet guid is not valid.");
			return false;
		}
		if (!service.TryGetValue(order.TargetPlanetGUID, out var value2))
		{
			global::Game.LogError("Order preprocessing failed because the target game entity is not referenced.");
			return false;
		}
		if (!(value2 is ColonizedPlanet colonizedPlanet2))
		{
			global::Game.LogError("Order preprocessing failed because the target game entity is not a ColonizedPlanet.");
			return false;
		}
		// Both planets must belong to the same empire. They need not share a star system.
		if (colonizedPlanet.ColonizedStarSystem.Empire != colonizedPlanet2.ColonizedStarSystem.Empire)
		{
			global::Game.LogError("Order preprocessing failed because the 2 planets are not owned by the same empire.");
			return false;
		}
		// The source must hold at least the requested count of that affinity.
		if (!colonizedPlanet.HasPopulation(order.PopulationToTransfer.Affinity, order.PopulationToTransfer.Count))
		{
			global::Game.LogError("Order preprocessing failed because the source planet does not contain the population to transfer.");
			return false;
		}
		// A locked node on either side blocks the transfer.
		if (colonizedPlanet.ColonizedStarSystem.Node.IsLocked || colonizedPlanet2.ColonizedStarSystem.Node.IsLocked)
		{
			global::Game.LogError("Order preprocessing failed because the star system is locked.");
			return false;
		}
		// The target needs to accept only part of the population for the order to pass.
		if (!colonizedPlanet2.CanWelcomeSomeOfPopulation(order.PopulationToTransfer))
		{
			global::Game.LogError("Order preprocessing failed because the target planet cannot welcome the population to transfer.");
			return false;
		}
		return true;
	}

	private IEnumerator TransferPopulationFromPlanetToPlanetProcessor(OrderTransferPopulationFromPlanetToPlanet order)
	{
		// The processor resolves the planets again but stops without logging. All rule checks are
		// done in the preprocessor.
		if (!order.SourcePlanetGUID.IsValid)
		{
			yield break;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (!service.TryGetValue(order.SourcePlanetGUID, out var value) || !(value is ColonizedPlanet source))
		{
			yield break;
		}
		if (!order.TargetPlanetGUID.IsValid)
		{
			yield break;
		}
		if (!service.TryGetValue(order.TargetPlanetGUID, out var value2) || !(value2 is ColonizedPlanet target))
		{
			yield break;
		}
		TransferPopulationFromPlanetToPlanet(source, target, order.PopulationToTransfer, order.PopulationToRemoveFirst);
	}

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
		// The system must belong to the empire named in the order.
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
		// A target planet is optional. Only a valid GUID that cannot be resolved fails.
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
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.TargetSystemGUID, out var value))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3]
			{
				empire,
				order.GetType(),
				order.TargetSystemGUID
			});
			yield break;
		}
		// Stays null when no target planet is given, and null is what
		// TransferPopulationOnStarSystem receives.
		ColonizedPlanet value2 = null;
		if (order.TargetPlanetGUID.IsValid && !gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(order.TargetPlanetGUID, out value2))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3]
			{
				empire,
				order.GetType(),
				order.TargetPlanetGUID
			});
			yield break;
		}
		TransferPopulationOnStarSystem(value, order.Affinity, order.Amount, false, value2);
	}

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
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (!service.TryGetValue<ColonizedPlanet>(order.SourcePlanetGUID, out var value))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve planet with GUID {2}", new object[3]
			{
				base.Empire,
				order.GetType(),
				order.SourcePlanetGUID
			});
			return false;
		}
		// Exploited systems cannot use a spaceport transfer.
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
		// The affinity must exist on the planet only when PopulationCount is positive. Zero or
		// negative counts skip this check.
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

	private IEnumerator TransferSpaceportPopulationProcessor(OrderTransferSpaceportPopulation order)
	{
		Game.AssertNotNull(order);
		order.Log();
		// Rechecks affinity, planet, spaceport and population before moving anyone.
		if (StaticString.IsNullOrEmpty(order.PopulationAffinity))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: PopulationAffinity is null or empty", new object[2]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (!service.TryGetValue<ColonizedPlanet>(order.SourcePlanetGUID, out var value))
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
		int num = value.ColonizedStarSystem.Spaceport.TransferPopulation(order.PopulationAffinity, order.PopulationCount, value);
		// The event is raised only when TransferPopulation returns a positive number.
		if (num > 0)
		{
			global::Game.Assert(eventService != null && eventService.IsAlive);
			eventService.Target.Notify(new EventPopulationTransferredToSpaceport(empire));
		}
	}
}
