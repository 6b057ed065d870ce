/*
 * Runs an empire's colonization lifecycle for star systems. Colonizing a planet finds or creates
 * this empire's system at the planet's node, reuses or builds the planet entry, and can take over
 * a foreign system's other planets. It then moves populations in and raises events. Losing a
 * system either destroys it outright or parks it in a Lost state, which a later colonization can
 * revive as a Colony. The list changes all go through AddStarSystem/RemoveStarSystem, which raise
 * collection-change notifications. A server-side turn coroutine attaches a mothership to the home
 * system and posts colonize orders for exploited systems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Full teardown of a system, used by UnbindStarSystem for outposts and for minor or pirate
	/// empires. The steps run in order: raze, remove planets, clear the hero, detach queue, hangar
	/// and council, unregister, notify the node, then release and dispose.
	/// </summary>
	public void RemoveColonizedStarSystemAndPlanets(ColonizedStarSystem colonizedStarSystem)
	{
		if (colonizedStarSystem == null)
		{
			// A null argument raises NullReferenceException with the parameter name as its
			// message.
			throw new NullReferenceException("colonizedStarSystem");
		}
		colonizedStarSystem.Raze();
		colonizedStarSystem.MarkAsDestroyed();
		Game.Log("[Colo] [Empire#{0}] System {1} ({2}) Removed.", new object[]
		{
			base.Empire.Index,
			colonizedStarSystem.LocalizedName,
			colonizedStarSystem.GUID
		});
		// Iterating from the end keeps indices valid if each removal shrinks PlanetsColonized.
		for (int i = colonizedStarSystem.PlanetsColonized.Count - 1; i >= 0; i--)
		{
			ColonizedPlanet planet = colonizedStarSystem.PlanetsColonized[i];
			this.RemoveColonizedPlanet(planet);
		}
		if (colonizedStarSystem.AssignedHero != null)
		{
			colonizedStarSystem.AssignedHero.SetRole(null, false);
		}
		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.RemoveQueueFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		// Any of these agencies may be absent, and a null agency just skips its cleanup step.
		DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			departmentOfDefense.RemoveHangarFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		DepartmentOfDomesticAffairs domesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
		if (domesticAffairs != null)
		{
			domesticAffairs.RemoveCouncilFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		colonizedStarSystem.SetMigrationDirty();
		this.Empire.RemoveChild(colonizedStarSystem);
		this.RemoveStarSystem(colonizedStarSystem);
		// The system may have been in the Lost list, so it is removed from there as well.
		this.starSystemsLost.Remove(colonizedStarSystem);
		// Both unregistrations happen before the node notifications, so those notifications fire
		// after the system has left both repositories.
		this.colonizedStarSystemRepository.Target.Unregister(colonizedStarSystem);
		this.gameEntityRepository.Target.Unregister(colonizedStarSystem);
		colonizedStarSystem.Node.NotifyColonizationChanged();
		colonizedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Remove, colonizedStarSystem);
		// Release and Dispose come last because every earlier step still reads the system's node,
		// GUID or planets.
		colonizedStarSystem.Release();
		colonizedStarSystem.Dispose();
		// The empire is refreshed only after RemoveChild, so the system is no longer one of its
		// children.
		this.empire.Refresh(false);
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		tradingManagementService.NotifyColonizationChanged();
	}

	/// <summary>
	/// Colonizes a planet for this empire. It returns true on every path that does not throw.
	/// </summary>
	public bool ColonizePlanetAndStarSystem(Planet planet, GameEntityGUID colonizedStarSystemGUID, GameEntityGUID colonizedPlanetGUID, GameEntityGUID hangarGUID, TransitingPopulation[] populationToTransfer = null, StarSystemState starSystemState = StarSystemState.Outpost, TransitingPopulation[] additionalPopulation = null, ColonizationContext context = ColonizationContext.None, bool silent = false)
	{
		// A requested Outpost becomes a Colony when any system at this node, own or foreign, is
		// not an outpost. Example: another empire holds a Colony here, so this call becomes a
		// Colony colonization, and that enables the takeover below.
		if (starSystemState == StarSystemState.Outpost)
		{
			foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition))
			{
				if (colonizedStarSystem.State != StarSystemState.Outpost)
				{
					starSystemState = StarSystemState.Colony;
					break;
				}
			}
		}
		ColonizedStarSystem ownStarSystem = null;
		ColonizedStarSystem foreignStarSystem = null;
		ColonizedPlanet colonizedPlanet = null;
		List<ColonizedPlanet> takenPlanets = new List<ColonizedPlanet>();
		// For a colony, each foreign system loses all its colonized planets except the target,
		// which go into takenPlanets. In every system, own included, an existing entry for the
		// target planet is unbound and reused.
		foreach (ColonizedStarSystem starSystem in this.colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition))
		{
			if (starSystem.Empire == this.empire)
			{
				ownStarSystem = starSystem;
			}
			else if (starSystemState != StarSystemState.Outpost)
			{
				// With several foreign systems, only the last one enumerated becomes the model for
				// the new system, though planets are taken from all of them.
				foreignStarSystem = starSystem;
				for (int i = starSystem.PlanetsColonized.Count - 1; i >= 0; i--)
				{
					ColonizedPlanet otherPlanet = starSystem.PlanetsColonized[i];
					if (!(otherPlanet.Planet == planet))
					{
						starSystem.RemovePlanetColonized(otherPlanet);
						takenPlanets.Add(otherPlanet);
					}
				}
			}
			ColonizedPlanet existingPlanet = starSystem.GetColonizedPlanet(planet);
			if (existingPlanet != null)
			{
				colonizedPlanet = existingPlanet;
				existingPlanet.Unbind();
				starSystem.RemovePlanetColonized(existingPlanet);
			}
		}
		bool isNewStarSystem = ownStarSystem == null;
		if (isNewStarSystem)
		{
			if (foreignStarSystem != null)
			{
				// A foreign model's planets and populations are transferred into the new own
				// system. Otherwise a fresh system is created in the requested state.
				ownStarSystem = this.CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(foreignStarSystem, colonizedStarSystemGUID, hangarGUID, false);
			}
			else
			{
				ownStarSystem = this.CreateColonizedStarSystem(colonizedStarSystemGUID, planet.StarSystemNode.NodePosition, hangarGUID, starSystemState);
			}
			// CreateColonizedStarSystem returns null when a system is already registered at the
			// position, when the node is not a StarSystemNode, or when an outpost may not be
			// settled. The assert reports that case.
			Game.AssertNotNull(ownStarSystem);
		}
		else if (ownStarSystem.State == StarSystemState.Lost)
		{
			// A Lost own system is revived as a Colony. Its stale planet entries are dropped or
			// recolonized there; the target's entry was already removed above.
			this.SetColonizedStarSystemFromLostStateToColony(ownStarSystem, hangarGUID);
		}
		if (colonizedPlanet == null)
		{
			// A new ColonizedPlanet is built only when no system at the node had one for this
			// planet, so only then must the GUID be valid.
			Game.Assert(colonizedPlanetGUID.IsValid, "Invalid ColonizedPlanetGUID");
			colonizedPlanet = new ColonizedPlanet(colonizedPlanetGUID, ownStarSystem, planet);
			colonizedPlanet.Bind(ownStarSystem, true);
			this.gameEntityRepository.Target.Register(colonizedPlanet);
			colonizedPlanet.Load();
		}
		else
		{
			colonizedPlanet.Bind(ownStarSystem, true);
		}
		// The target planet is attached first, and the taken planets are then rebound to the own
		// system.
		ownStarSystem.AddColonizedPlanet(colonizedPlanet);
		for (int j = 0; j < takenPlanets.Count; j++)
		{
			ColonizedPlanet takenPlanet = takenPlanets[j];
			takenPlanet.Bind(ownStarSystem, true);
			ownStarSystem.AddColonizedPlanet(takenPlanet);
		}
		// Runs after all planets are attached, so it sees the target and the taken planets.
		this.AddColonizedPlanetTypesFromSystem(ownStarSystem);
		if (populationToTransfer != null && populationToTransfer.Length > 0)
		{
			for (int index = 0; index < populationToTransfer.Length; index++)
			{
				TransitingPopulation transitingPopulation = populationToTransfer[index];
				// A transfer entry with no definition is logged and skipped. The remaining entries
				// land on the colonized planet.
				if (transitingPopulation.PopulationDefinition == null)
				{
					Diagnostics.LogError("TransitingPopulation.PopulationDefinition is null when colonizing system #{0}", new object[]
					{
						ownStarSystem.GUID
					});
				}
				else
				{
					this.TransferPopulationOnStarSystem(ownStarSystem, populationToTransfer[index], colonizedPlanet, false, silent);
					// After a transfer, the system must hold a population of that affinity; the
					// lookup only serves this assert.
					Population populationByAffinity = ownStarSystem.GetPopulationByAffinity(populationToTransfer[index].Affinity);
					Game.AssertNotNull(populationByAffinity);
				}
			}
		}
		// Additional populations are always transferred with silent set to false, whatever the
		// silent argument says.
		if (additionalPopulation != null)
		{
			for (int k = 0; k < additionalPopulation.Length; k++)
			{
				this.TransferPopulationOnStarSystem(ownStarSystem, additionalPopulation[k], colonizedPlanet, false, false);
			}
		}
		// Adding a zero count gives the system an entry for every affinity on any of its planets,
		// including affinities that came with taken planets.
		for (int l = 0; l < ownStarSystem.PlanetsColonized.Count; l++)
		{
			ColonizedPlanet systemPlanet = ownStarSystem.PlanetsColonized[l];
			foreach (Population population in systemPlanet.PopulationsByAffinity.Values)
			{
				ownStarSystem.AddPopulation(population.Affinity, 0, null, true, false);
			}
		}
		((global::Game)this.gameService.Target.Game).Galaxy.NotifyPlanetColonization(this.empire, planet);
		this.empire.Refresh(false);
		planet.StarSystemNode.NotifyColonizationChanged();
		if (isNewStarSystem)
		{
			planet.StarSystemNode.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, ownStarSystem);
		}
		// When the new planet is still empty, the system is not exploited, and the system holds
		// more than one population, a single unit moves in. It comes from the first planet holding
		// more than one, using that planet's first non-empty movable affinity. Example: planets
		// A=2 and B=1 with a new planet at 0, so A gives 1 and keeps 1.
		if (colonizedPlanet.PopulationCount == 0 && !(ownStarSystem is ExploitedStarSystem) && ownStarSystem.PopulationCount > 1)
		{
			for (int m = 0; m < ownStarSystem.PlanetsColonized.Count; m++)
			{
				ColonizedPlanet sourcePlanet = ownStarSystem.PlanetsColonized[m];
				if (sourcePlanet.PopulationCount > 1)
				{
					bool transferred = false;
					foreach (KeyValuePair<StaticString, Population> keyValuePair in sourcePlanet.PopulationsByAffinity)
					{
						Population value = keyValuePair.Value;
						if (value.Count > 0 && !value.PopulationDefinition.IsUnmovable)
						{
							this.TransferPopulationFromPlanetToPlanet(sourcePlanet, colonizedPlanet, new TransitingPopulation(value.Affinity, 1, false), StaticString.Empty);
							transferred = true;
							break;
						}
					}
					if (transferred)
					{
						break;
					}
				}
			}
		}
		// Events depend on the final state. Any other state throws here, after all the changes
		// above are already applied.
		switch (ownStarSystem.State)
		{
		case StarSystemState.Outpost:
		{
			this.eventService.Target.Notify(new EventOutpostCreated(this.empire, ownStarSystem, colonizedPlanet));
			// Every foreign system at the node gets a concurrence event naming this empire as the
			// newcomer.
			foreach (ColonizedStarSystem concurrentStarSystem in this.colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition))
			{
				if (concurrentStarSystem.Empire != this.empire)
				{
					this.eventService.Target.Notify(new EventOutpostConcurrenced(concurrentStarSystem.Empire, this.empire, concurrentStarSystem));
				}
			}
			GameNode node = ownStarSystem.Node;
			if (node.Roots.Owner != null)
			{
				this.eventService.Target.Notify(new EventNewForeignOutpostOnRootedNode(node.Roots.Owner, ownStarSystem.Empire, node));
			}
			if (context != ColonizationContext.Quest)
			{
				// Quest colonizations skip the video.
				this.ShowColonizationVideo(colonizedPlanet);
			}
			break;
		}
		case StarSystemState.Colony:
			// For a Colony, only colonization by improvement raises EventPlanetColonized.
			if (context == ColonizationContext.ColonizationByImprovement)
			{
				this.eventService.Target.Notify(new EventPlanetColonized(this.empire, ownStarSystem, colonizedPlanet));
			}
			break;
		default:
			throw new ArgumentOutOfRangeException("StarSystemState");
		}
		// The quest event is raised in addition to the state-specific events.
		if (context == ColonizationContext.Quest)
		{
			this.eventService.Target.Notify(new EventColonizationByQuest(this.empire, ownStarSystem, colonizedPlanet));
		}
		if (planet.StarSystemNode.DiscoveryStatuses != null)
		{
			// DiscoveryStatuses is indexed by empire index, and this marks the node as discovered
			// by this empire.
			planet.StarSystemNode.DiscoveryStatuses[this.empire.Index] = true;
		}
		ITradingManagementService tradingService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingService);
		tradingService.NotifyColonizationChanged();
		IColonizedStarSystemRepositoryService repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		// Calls SetEmpireWhoCausedDecay(null, null, true) on every system at this node, own and
		// foreign.
		foreach (ColonizedStarSystem nodeStarSystem in repositoryService.GetValues(planet.StarSystemNode.NodePosition))
		{
			nodeStarSystem.SetEmpireWhoCausedDecay(null, null, true);
		}
		return true;
	}

	/// <summary>
	/// Counts max-level systems over AllColonizedStarSystems, giving 0 when the empire has none.
	/// </summary>
	public int CountMaxLevelColonizedStarSystem()
	{
		int count = 0;
		foreach (ColonizedStarSystem colonizedStarSystem in this.AllColonizedStarSystems)
		{
			if (colonizedStarSystem.IsLevelMax)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Reads colonizedPlanetTypes directly.
	/// </summary>
	public bool HasColonizedPlanetType(StaticString planetType)
	{
		return this.colonizedPlanetTypes.Contains(planetType);
	}

	/// <summary>
	/// Single-population overload: a non-null population is wrapped in a one-element array and null
	/// passes on as null. The main overload treats null the same as an empty array.
	/// </summary>
	private bool ColonizePlanetAndStarSystem(Planet planet, GameEntityGUID colonizedStarSystemGUID, GameEntityGUID colonizedPlanetGUID, GameEntityGUID hangarGUID, TransitingPopulation populationToTransfer = null, StarSystemState starSystemState = StarSystemState.Outpost, TransitingPopulation[] additionalPopulation = null, ColonizationContext context = ColonizationContext.None, bool silent = false)
	{
		TransitingPopulation[] populationsToTransfer = null;
		if (populationToTransfer != null)
		{
			populationsToTransfer = new TransitingPopulation[]
			{
				populationToTransfer
			};
		}
		return this.ColonizePlanetAndStarSystem(planet, colonizedStarSystemGUID, colonizedPlanetGUID, hangarGUID, populationsToTransfer, starSystemState, additionalPopulation, context, silent);
	}

	/// <summary>
	/// Returns null in three cases: a system already found at the position, a node that is not a
	/// StarSystemNode, or an outpost the repository refuses. On success the state is set before
	/// initialization, and an industry queue is attached.
	/// </summary>
	private ColonizedStarSystem CreateColonizedStarSystem(GameEntityGUID starSystemGUID, NodePosition position, GameEntityGUID hangarGUID, StarSystemState state = StarSystemState.Outpost)
	{
		if (this.GetStarSystem(position, true) != null)
		{
			Game.LogError("[DepartmentOfTheInterior] Star system {0} is already registered.", new object[]
			{
				position
			});
			return null;
		}
		Game.AssertNotNull(this.positioningService);
		Game.AssertNotNull(this.positioningService.Target);
		StarSystemNode star;
		if ((star = (this.positioningService.Target.GetGameNode(position) as StarSystemNode)) == null)
		{
			return null;
		}
		// Only outposts need CanSettleOutpost; colonies skip this check.
		if (state == StarSystemState.Outpost && !this.colonizedStarSystemRepository.Target.CanSettleOutpost(this.empire, position, null))
		{
			return null;
		}
		ColonizedStarSystem colonizedStarSystem = new ColonizedStarSystem(starSystemGUID, this.empire, star, true);
		colonizedStarSystem.SetState(state);
		this.InitializeColonizedStarSystem(colonizedStarSystem, hangarGUID);
		this.departmentOfIndustry.AddQueueTo<ColonizedStarSystem>(colonizedStarSystem);
		return colonizedStarSystem;
	}

	/// <summary>
	/// Adding the system to the list comes first and raises the collection Add notification.
	/// Loading and registration in both repositories follow, and only then come populations,
	/// hangar, vision, ownership and improvements.
	/// </summary>
	private void InitializeColonizedStarSystem(ColonizedStarSystem colonizedStarSystem, GameEntityGUID hangarGUID)
	{
		this.AddStarSystem(colonizedStarSystem);
		colonizedStarSystem.Load();
		colonizedStarSystem.LoadGame(this.Game);
		this.colonizedStarSystemRepository.Target.Register(colonizedStarSystem);
		this.gameEntityRepository.Target.Register(colonizedStarSystem);
		if (this.empire.Faction.MajorPopulationAffinity != null)
		{
			// The faction's major affinity is seeded with a zero count, so the entry exists before
			// any population arrives.
			colonizedStarSystem.AddPopulation((StaticString)this.empire.Faction.MajorPopulationAffinity.Affinity, 0, null, true, false);
			this.BindStarSystemPopulation(colonizedStarSystem);
		}
		base.Empire.GetAgency<DepartmentOfDefense>().AddHangarTo<ColonizedStarSystem>(colonizedStarSystem, hangarGUID);
		colonizedStarSystem.SetVisionActive(true, true);
		colonizedStarSystem.SetVisionAndFogOfWarDirty();
		colonizedStarSystem.Node.Exploration.SetState(this.empire, EntityExploration.State.Owned);
		colonizedStarSystem.SetMigrationDirty();
		Game.Assert(this.eternalService != null && this.eternalService.IsAlive);
		// Eternal improvements for this system are applied to it.
		foreach (StarSystemImprovement improvement in this.eternalService.Target.GetEternalImprovements(colonizedStarSystem))
		{
			this.AddStarSystemImprovement(colonizedStarSystem, improvement, false);
		}
		// The flag is 1 when the node's home-system empire index equals this empire's index, and 0
		// otherwise.
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HasNativeHomeSystemOwner, colonizedStarSystem.Node.HomeSystemEmpireIndex == this.empire.Index ? 1f : 0f);
		// The system becomes an empire child and the empire is refreshed before happiness is
		// computed.
		base.Empire.AddChild(colonizedStarSystem);
		base.Empire.Refresh(false);
		colonizedStarSystem.RefreshHappinessStatus(false);
	}

	/// <summary>
	/// Server-only coroutine that yields nothing, so all its work runs on the first MoveNext.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_ManageExploitedStarSystems(string context, string name)
	{
		Game.Assert(this.empire.PlayerControllers.Server != null, "Server-side function.");
		// The search picks the first fleet containing a mothership. The flag is cleared whenever
		// such a fleet exists, even when the action context is null or cannot execute, so the
		// attach is not retried next turn.
		if (this.needsAHomeSystem)
		{
			Fleet fleet = null;
			DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
			int i = 0;
			while (fleet == null && i < departmentOfDefense.Fleets.Count)
			{
				if (Mothership.FleetContainsMothership(departmentOfDefense.Fleets[i]))
				{
					fleet = departmentOfDefense.Fleets[i];
				}
				i++;
			}
			if (fleet != null)
			{
				EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(AttachMothershipFleetAction.ActionDefinitionReference);
				Game.AssertNotNull(entityActionDefinition);
				EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(fleet, new object[]
				{
					this.HomeSystemNode
				});
				if (entityActionContext != null && entityActionDefinition.CanBeExecuted(fleet, entityActionContext, null))
				{
					Order order = new OrderEntityAction(base.Empire.Index, entityActionDefinition, fleet, entityActionContext);
					Ticket ticket = null;
					// OnMothershipAttachedOnHomeSystem is the handler passed along with the attach
					// order.
					this.empire.PlayerControllers.Server.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnMothershipAttachedOnHomeSystem));
					Mothership mothershipInFleet = Mothership.GetMothershipInFleet(fleet);
					// The action-point transfer to the mothership is posted right after the attach
					// order, without waiting for its ticket.
					Order transferOrder = new OrderTransferResource(base.Empire.Index, mothershipInFleet.GUID, DepartmentOfTheTreasury.Resources.ActionPoint, 1f);
					this.empire.PlayerControllers.Server.PostOrder(transferOrder);
				}
				this.needsAHomeSystem = false;
			}
			else
			{
				// With no mothership the flag stays set, so this error is logged again on each
				// later turn.
				Game.LogError("{0} has no home system and no mothership", new object[]
				{
					base.Empire
				});
			}
		}
		// For each exploited system, a colonize order goes out for every uncolonized planet in its
		// node that the empire can colonize. It is posted through that system's empire with its
		// mothership GUID, and is posted again each turn while the planet stays uncolonized.
		for (int j = 0; j < this.ColonizedStarSystems.Count; j++)
		{
			ExploitedStarSystem exploitedStarSystem;
			if ((exploitedStarSystem = (this.ColonizedStarSystems[j] as ExploitedStarSystem)) != null)
			{
				StarSystemNode node = exploitedStarSystem.Node;
				for (int i = 0; i < node.Planets.Count; i++)
				{
					Planet planet = node.Planets[i];
					if (!planet.IsColonized && planet.IsColonizable(this.empire, null))
					{
						OrderColonizeExploitedStarSystemPlanet colonizeOrder = new OrderColonizeExploitedStarSystemPlanet(this.empire.Index, planet.GUID, exploitedStarSystem.Mothership.GUID);
						exploitedStarSystem.Empire.PlayerControllers.Server.PostOrder(colonizeOrder);
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Detaches a system when it is lost. Outposts, and every system of a minor or pirate empire,
	/// are destroyed. Other colonies move to the Lost state and are kept.
	/// </summary>
	private void UnbindStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		if (colonizedStarSystem == null)
		{
			throw new NullReferenceException("colonizedStarSystem");
		}
		Game.Assert(colonizedStarSystem.State == StarSystemState.Colony || colonizedStarSystem.State == StarSystemState.Outpost);
		if (this.departmentOfDomesticAffairs != null)
		{
			// Population event modifiers end before either path, while the populations are still
			// readable.
			foreach (KeyValuePair<StaticString, Population> keyValuePair in colonizedStarSystem.PopulationsByAffinity)
			{
				this.departmentOfDomesticAffairs.EndPopulationEventModifiersRelatedToPopulation(keyValuePair.Value);
			}
		}
		if (colonizedStarSystem.State == StarSystemState.Outpost || this.empire is MinorEmpire || this.empire is PirateEmpire)
		{
			// Full removal does its own detaching, refresh and trade notification, hence the early
			// return.
			this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
			return;
		}
		if (colonizedStarSystem.State == StarSystemState.Colony)
		{
			this.SetColonizedStarSystemInLostState(colonizedStarSystem);
			// Exploited systems keep their vision and construction queue when lost.
			if (!(colonizedStarSystem is ExploitedStarSystem))
			{
				colonizedStarSystem.SetVisionActive(false, false);
				colonizedStarSystem.SetVisionAndFogOfWarDirty();
				base.Empire.GetAgency<DepartmentOfIndustry>().ClearConstructionQueue<ColonizedStarSystem>(colonizedStarSystem, null);
			}
		}
		// Applies to the Lost path. SetColonizedStarSystemInLostState leaves the system in the
		// list and the empire, and removes it here.
		this.Empire.RemoveChild(colonizedStarSystem);
		this.RemoveStarSystem(colonizedStarSystem);
		this.empire.Refresh(false);
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		tradingManagementService.NotifyColonizationChanged();
	}

	/// <summary>
	/// Allowed only from Colony, and the system object is kept. It joins the Lost list and the
	/// lost-systems simulation wrapper, its planets are decolonized, and its industry queue (unless
	/// exploited) and hangar are dropped.
	/// </summary>
	private void SetColonizedStarSystemInLostState(ColonizedStarSystem colonizedStarSystem)
	{
		if (colonizedStarSystem == null)
		{
			throw new NullReferenceException("colonizedStarSystem");
		}
		if (colonizedStarSystem.State != StarSystemState.Colony)
		{
			throw new Exception("The colonized star system must be in colony state.");
		}
		colonizedStarSystem.SetMigrationDirty();
		StarSystemNode node = colonizedStarSystem.Node;
		this.starSystemsLost.Add(colonizedStarSystem);
		this.lostSystemsSimulationWrapper.AddChild(colonizedStarSystem);
		// The state is set to Lost before decolonizing, so planet handling runs with the system
		// already Lost.
		colonizedStarSystem.SetState(StarSystemState.Lost);
		for (int i = colonizedStarSystem.PlanetsColonized.Count - 1; i >= 0; i--)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[i];
			colonizedPlanet.Decolonize();
		}
		if (!(colonizedStarSystem is ExploitedStarSystem))
		{
			this.departmentOfIndustry.RemoveQueueFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		DepartmentOfCommerce departmentOfCommerce = this.empire.GetAgency<DepartmentOfCommerce>();
		if (departmentOfCommerce != null)
		{
			departmentOfCommerce.NotifyColonizedStarSystemLost(colonizedStarSystem);
		}
		DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			departmentOfDefense.RemoveHangarFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		// Destroyed systems skip their own refresh, but the empire refresh below still runs.
		if (!colonizedStarSystem.Destroyed)
		{
			colonizedStarSystem.Refresh(false);
		}
		this.empire.Refresh(false);
		node.NotifyColonizationChanged();
	}

	/// <summary>
	/// Reverses the Lost state. The system is put back in the list, the empire children and the
	/// industry queue, and it gets a hangar if it lacks one.
	/// </summary>
	private void SetColonizedStarSystemFromLostStateToColony(ColonizedStarSystem colonizedStarSystem, GameEntityGUID hangarGUID)
	{
		if (colonizedStarSystem == null)
		{
			throw new NullReferenceException("colonizedStarSystem");
		}
		if (colonizedStarSystem.State != StarSystemState.Lost)
		{
			throw new Exception("The colonized star system must be in lost state.");
		}
		colonizedStarSystem.SetState(StarSystemState.Colony);
		this.starSystemsLost.Remove(colonizedStarSystem);
		this.AddStarSystem(colonizedStarSystem);
		this.lostSystemsSimulationWrapper.RemoveChild(colonizedStarSystem);
		this.empire.AddChild(colonizedStarSystem);
		this.empire.Refresh(false);
		colonizedStarSystem.Node.NotifyColonizationChanged();
		// A planet that is colonized again by the time of revival loses its stale entry, which is
		// unregistered, released and disposed. Every other planet is recolonized.
		for (int i = colonizedStarSystem.PlanetsColonized.Count - 1; i >= 0; i--)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[i];
			if (colonizedPlanet.Planet.IsColonized)
			{
				this.gameEntityRepository.Target.Unregister(colonizedPlanet);
				colonizedStarSystem.RemovePlanetColonized(colonizedPlanet);
				colonizedPlanet.Release();
				colonizedPlanet.Dispose();
			}
			else
			{
				colonizedPlanet.Colonize();
			}
		}
		DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
		Hangar hangar = departmentOfDefense.GetHangar<ColonizedStarSystem>(colonizedStarSystem);
		if (hangar == null)
		{
			departmentOfDefense.AddHangarTo<ColonizedStarSystem>(colonizedStarSystem, hangarGUID);
		}
		Game.Assert(this.eternalService != null && this.eternalService.IsAlive);
		// Eternal improvements are applied again, as during initialization.
		foreach (StarSystemImprovement improvement in this.eternalService.Target.GetEternalImprovements(colonizedStarSystem))
		{
			this.AddStarSystemImprovement(colonizedStarSystem, improvement, false);
		}
		colonizedStarSystem.SetVisionActive(true, true);
		colonizedStarSystem.SetVisionAndFogOfWarDirty();
		this.departmentOfIndustry.AddQueueTo<ColonizedStarSystem>(colonizedStarSystem);
		DepartmentOfCommerce departmentOfCommerce = this.empire.GetAgency<DepartmentOfCommerce>();
		if (departmentOfCommerce != null)
		{
			departmentOfCommerce.NotifyColonizedStarSystemRetrieved(colonizedStarSystem);
		}
		colonizedStarSystem.SetMigrationDirty();
	}

	/// <summary>
	/// Each add to starSystems raises the Add notification through this method, paired with
	/// RemoveStarSystem.
	/// </summary>
	private void AddStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		this.starSystems.Add(colonizedStarSystem);
		this.OnColonizedStarSystemsCollectionChange(CollectionChangeAction.Add, colonizedStarSystem);
	}

	/// <summary>
	/// The Remove notification is raised unconditionally, even when the system was not in the
	/// collection.
	/// </summary>
	private void RemoveStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		this.starSystems.Remove(colonizedStarSystem);
		this.OnColonizedStarSystemsCollectionChange(CollectionChangeAction.Remove, colonizedStarSystem);
	}
}
