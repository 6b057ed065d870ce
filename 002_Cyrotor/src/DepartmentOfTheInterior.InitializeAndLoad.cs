/*
 * Handles the lifecycle of an empire's interior agency. OnInitialize acquires service weak
 * references and sibling agencies, subscribes construction-change handlers, builds the Uniques and
 * LostSystems simulation wrappers, caches shared databases and registers turn passes. OnLoad
 * rebuilds the owned and lost star system lists from saved GUIDs using the entity repository
 * obtained in OnInitialize, then rebinds populations. OnLoadGame resolves the home node, refreshes
 * systems, registers improvements, seeds pirate populations, drops corrupted systems and applies a
 * game-speed descriptor to planets. The remaining members react to colony status changes,
 * own-empire elimination and decolonize resource evaluation, and route game-state updates to
 * ServerUpdate or ClientUpdate.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
    /// <summary>
    /// Starts the "ColonyHappinessBoost" temporary effect on the system, but only when the empire's
    /// BoostHappinessOnColonies property is set. If the empire has no DepartmentOfDevelopment,
    /// nothing happens.
    /// </summary>
    public void OnSystemTurnedToColony(ColonizedStarSystem colonizedStarSystem)
    {
        // The property must be strictly positive, so a value of 0 or below skips the boost
        // entirely.
        if (this.empire.GetPropertyValue(SimulationProperties.Empire.BoostHappinessOnColonies) > 0f)
        {
            DepartmentOfDevelopment agency = this.empire.GetAgency<DepartmentOfDevelopment>();
            if (agency != null)
            {
                agency.StartTemporaryEffect("ColonyHappinessBoost", colonizedStarSystem, new object[0]);
            }
        }
    }

    /// <summary>
    /// Ends the boost without checking the empire property, so a boost started while the property
    /// was positive is still removed after that property drops to zero.
    /// </summary>
    public void OnSystemNoLongerColony(ColonizedStarSystem colonizedStarSystem)
    {
        DepartmentOfDevelopment agency = this.empire.GetAgency<DepartmentOfDevelopment>();
        if (agency != null)
        {
            agency.EndTemporaryEffectsAffectingTarget("ColonyHappinessBoost", colonizedStarSystem, false);
        }
    }

    /// <summary>
    /// Reacts only when the eliminated empire is this agency's own empire and the elimination was
    /// not authorized. It then tears down colonized systems, lost systems and roots, each step
    /// gated by the matching capability.
    /// </summary>
    public void OnEmpireEliminated(Empire empire, bool authorized)
    {
        if (empire.Index == base.Empire.Index)
        {
            if (!authorized)
            {
                if (this.CanColonize)
                {
                    // Walking backwards keeps the remaining indexes valid if
                    // RemoveColonizedStarSystemAndPlanets shrinks the list being walked.
                    for (int i = this.starSystems.Count - 1; i >= 0; i--)
                    {
                        this.RemoveColonizedStarSystemAndPlanets(this.starSystems[i]);
                    }
                    // Lost systems go through the same removal, so nothing in either list survives
                    // an unauthorized elimination.
                    for (int i = this.starSystemsLost.Count - 1; i >= 0; i--)
                    {
                        this.RemoveColonizedStarSystemAndPlanets(this.starSystemsLost[i]);
                    }
                }
                if (this.CanUseRoots())
                {
                    // Roots are unbound from the last to the first, so the same reverse-order
                    // reasoning applies.
                    for (int i = this.roots.Count - 1; i >= 0; i--)
                    {
                        this.roots[i].Unbind();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Evaluates the decolonize improvement's resource formulas with "Empire" and
    /// "ColonizedStarSystem" registered in the interpreter context. It returns null when the
    /// improvement defines no resources or when evaluation throws, so callers must handle null.
    /// </summary>
    public Cyrotor.Collections.Pair<StaticString, float>[] ComputeResourceAmounts(StarSystemDecolonizeImprovementDefinition decolonizeImprovement, ColonizedStarSystem colonizedStarSystem)
    {
        if (decolonizeImprovement.Resources != null)
        {
            // The interpreter context is a shared field. Locking it stops one caller from clearing
            // or re-registering entries while another call is still evaluating.
            lock (this.interpreterContext)
            {
                // Clearing first drops registrations left from earlier uses of the context, so
                // only these two variables are visible to the formulas.
                this.interpreterContext.Clear();
                this.interpreterContext.Register("Empire", this.empire.SimulationObject);
                this.interpreterContext.Register("ColonizedStarSystem", colonizedStarSystem.SimulationObject);
                try
                {
                    // Returning from inside the try still releases the lock, because leaving the
                    // lock block by return or exception always exits the monitor.
                    return ResourceProviderDefinition.GetAmounts(decolonizeImprovement.Resources, this.interpreterContext);
                }
                catch (Exception exception)
                {
                    // The exception is logged rather than rethrown, and control falls through to
                    // the null return below.
                    global::Game.LogException(exception);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Both server turn states, Main and Finished, route to the same ServerUpdate. The
    /// gameInterface argument is not used.
    /// </summary>
    void IGameStateUpdatable<GameServerState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ServerUpdate();
    }

    void IGameStateUpdatable<GameServerState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ServerUpdate();
    }

    /// <summary>
    /// Both client turn states route to ClientUpdate in the same way.
    /// </summary>
    void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    /// <summary>
    /// Runs the base initialization to completion before any of this agency's wiring.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        // Services are held as weak references and reached through Target later, as the
        // positioning and end-turn checks below do.
        this.gameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        this.colonizedStarSystemRepository = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
        this.gameService = Services.GetServiceWeakRef<IGameService>();
        this.eventService = Services.GetServiceWeakRef<Cyrotor.Unity.Event.IEventService>();
        this.eternalService = Services.GetServiceWeakRef<IEternalImprovementManagementService>();
        this.timeBubbleRepo = Services.GetServiceWeakRef<ITimeBubbleRepositoryService>();
        this.departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
        this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
        // Science and foreign affairs events are subscribed only when those agencies exist.
        // Industry is used without such a check at the handler registrations below.
        this.departmentOfScience = this.empire.GetAgency<DepartmentOfScience>();
        if (this.departmentOfScience != null)
        {
            this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
        }
        this.departmentOfForeignAffairs = this.empire.GetAgency<DepartmentOfForeignAffairs>();
        if (this.departmentOfForeignAffairs != null)
        {
            this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged += this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
        }
        this.departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
        this.positioningService = Services.GetServiceWeakRef<IPositioningService>();
        // Only the positioning service and the end-turn service are asserted present. The other
        // weak references are not checked here.
        global::Game.AssertNotNull(this.positioningService);
        global::Game.AssertNotNull<IPositioningService>(this.positioningService.Target);
        // Each constructible type gets its own construction-change handler. The plain,
        // headquarters and subsidiary star system improvement types all share
        // DepartmentOfIndustry_StarSystemImprovementConstructionchange.
        this.departmentOfIndustry.AddConstructionChangeEventHandler<AnomalyReductionDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_AnomalyReductionConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetColonizationConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetCuriosityExpeditionConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetImprovementConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetTerraformationDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetTerraformationConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<Recipe>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_RecipeConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemDecolonizeImprovementConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemPopulationTransformImprovementConstructionChange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemResourceImprovementConstructionchange));
        this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemTimeBubbleImprovementConstructionChange));
        // The Uniques wrapper is tagged ReadOnlyUniques and attached to the empire right away.
        this.uniques = new SimulationObjectWrapper("Uniques");
        this.uniques.SimulationObject.Tags.AddTag(DepartmentOfTheInterior.ReadOnlyUniques);
        base.Empire.AddChild(this.uniques);
        // The LostSystems wrapper is attached to the empire only further down, after its
        // descriptor has been looked up.
        this.lostSystemsSimulationWrapper = new SimulationObjectWrapper("LostSystems");

        // The databases are static and fetched lazily, so the first instance to initialize fills
        // them and later instances reuse the cached reference.
        if (DepartmentOfTheInterior.descriptorDatabase == null)
        {
            DepartmentOfTheInterior.descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        }
        global::Game.AssertNotNull<IDatabase<SimulationDescriptor>>(DepartmentOfTheInterior.descriptorDatabase);
        SimulationDescriptor value;
        // A missing lost-systems descriptor is only logged. The wrapper is still attached to the
        // empire, just without that descriptor.
        if (DepartmentOfTheInterior.descriptorDatabase.TryGetValue(DepartmentOfTheInterior.classLostSystemsDescriptorReference, out value))
        {
            this.lostSystemsSimulationWrapper.AddDescriptor(value, false);
        }
        else
        {
            Diagnostics.LogError("Can't retrieve the simulation descriptor {0} from database.", new object[]
            {
                DepartmentOfTheInterior.classLostSystemsDescriptorReference
            });
        }
        
        // The planet reserve database follows the same lazy static caching, followed by an
        // assertion that it exists.
        if (DepartmentOfTheInterior.planetReserveDatabase == null)
        {
            DepartmentOfTheInterior.planetReserveDatabase = Databases.GetDatabase<PlanetReserveDefinition>(false);
        }
        global::Game.AssertNotNull<IDatabase<PlanetReserveDefinition>>(DepartmentOfTheInterior.planetReserveDatabase);

        // Both propagated-planet databases are requested with a true argument, unlike the false
        // used for the other databases, and are cached the same way.
        if (DepartmentOfTheInterior.propagatedDescriptorsDatabase == null)
        {
            DepartmentOfTheInterior.propagatedDescriptorsDatabase = Databases.GetDatabase<PropagatedPlanetDescriptorDefinition>(true);
        }
        global::Game.AssertNotNull<IDatabase<PropagatedPlanetDescriptorDefinition>>(DepartmentOfTheInterior.propagatedDescriptorsDatabase);
        if (DepartmentOfTheInterior.propagatedPropertiesDatabase == null)
        {
            DepartmentOfTheInterior.propagatedPropertiesDatabase = Databases.GetDatabase<PropagatedPlanetPropertyDefinition>(true);
        }
        global::Game.AssertNotNull<IDatabase<PropagatedPlanetPropertyDefinition>>(DepartmentOfTheInterior.propagatedPropertiesDatabase);
        base.Empire.AddChild(this.lostSystemsSimulationWrapper);
        // The trailing string array names other registered passes, here ComputeEmpireUnlocks, that
        // the pass scheduler orders this pass against. These strings match registered pass names,
        // not method names.
        base.Empire.RegisterPass("GameServerState_Turn_Begin", "ManageExploitedStarSystems", new global::Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Begin_ManageExploitedStarSystems), new string[]
        {
            "ComputeEmpireUnlocks"
        });
        base.Empire.RegisterPass("GameClientState_Turn_Begin", "NotifyLockedOutposts", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_NotifyLockedOutposts), new string[0]);
        base.Empire.RegisterPass("GameClientState_Turn_Begin", "NotifyFreeSuperColonization", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_NotifyFreeSuperColonization), new string[0]);

        // The registered pass name ComputeInfluenceConversionGain differs from the handler
        // method's name. Dependency arrays elsewhere must use the registered name.
        this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "ComputeInfluenceConversionGain", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeInfluenceConversionProgress), new string[0]);
        this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateMaximumSystemGrowthStock", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateMaximumSystemGrowthStock), new string[0]);
        this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "CancelEmptyOutposts", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_CancelEmptyOutposts), new string[0]);
        this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateOwnership", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateOwnership), new string[0]);
        this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "PrepareOutpostMigration", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Ended_PrepareOutpostMigration), new string[0]);
        this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateTimeBubbles", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateTimeBubbles), new string[0]);
        // UpdateRootsConnectivity, named here as a dependency, is registered further down in this
        // method, at the end of the Turn_End group.
        this.empire.RegisterPass("GameClientState_Turn_End", "ComputeLostSystemsDecay", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeLostSystemsDecay), new string[]
        {
            "UpdateRootsConnectivity"
        });
        this.empire.RegisterPass("GameClientState_Turn_End", "UpdatePlanetReserves", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdatePlanetReserves), new string[0]);
        // ComputeParasite, UpdateMigration, ComputeGrowth and ComputeIndustryBasedOutpostsProgress
        // form a chain, each naming the one before it. Reordering or renaming any of them breaks
        // the chain.
        this.empire.RegisterPass("GameClientState_Turn_End", "ComputeParasite", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeParasite), new string[]
        {
            "UpgradeImprovements"
        });
        this.empire.RegisterPass("GameClientState_Turn_End", "UpdateMigration", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateMigration), new string[]
        {
            "ComputeParasite"
        });
        this.empire.RegisterPass("GameClientState_Turn_End", "ComputeGrowth", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeGrowth), new string[]
        {
            "UpdateMigration"
        });
        this.empire.RegisterPass("GameClientState_Turn_End", "ComputeIndustryBasedOutpostsProgress", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeIndustryBasedOutpostsProgress), new string[]
        {
            "ComputeGrowth"
        });
        // ComputeResearch and ComputeBuildConstruction are pass names that this method does not
        // register.
        this.empire.RegisterPass("GameClientState_Turn_End", "AutoDiscoverCuriosities", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_AutoDiscoverCuriosities), new string[]
        {
            "ComputeResearch"
        });
        this.empire.RegisterPass("GameClientState_Turn_End", "UpdateRootsConnectivity", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateRootsDecayAndConnectivity), new string[]
        {
            "ComputeBuildConstruction"
        });
        // Major empires get the rebellion and population-boost passes, minor empires get the
        // neighbour-count pass, and empires of any other type get neither.
        if (this.empire is MajorEmpire)
        {
            base.Empire.RegisterPass("GameClientState_Turn_Begin", "NotifyAvailablePopulationBoosts", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_NotifyAvailablePopulationBoosts), new string[0]);
            // This server pass names UpdateRebellions, which is registered just below as a client
            // PreResourceCollection pass that in turn names UpdateOwnership.
            this.empire.RegisterPass("GameServerState_Turn_Ended", "TriggerRebellions", new global::Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Ended_TriggerRebellions), new string[]
            {
                "UpdateRebellions"
            });
            this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateRebellions", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateRebellionStatuses), new string[]
            {
                "UpdateOwnership"
            });
        }
        else if (this.empire is MinorEmpire)
        {
            this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateNeighbourEmpiresCount", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateNeighbourEmpiresCount), new string[0]);
        }
        this.empire.RegisterPass("GameServerState_Turn_Ended", "SendSpaceportPopulations", new global::Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Ended_SendSpaceportPopulations), new string[0]);
        this.empire.RegisterPass("GameServerState_Turn_Ended", "ComputeMigration", new global::Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Ended_ComputeMigration), new string[0]);
        // ComputeOutpostMigration names the ComputeMigration pass registered on the line above as
        // its dependency.
        this.empire.RegisterPass("GameServerState_Turn_Ended", "ComputeOutpostMigration", new global::Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Ended_ComputeOutpostMigration), new string[]
        {   "ComputeMigration"
        });
        base.Empire.RegisterPass("GameServerState_Turn_Ended", "SendInteriorPendingOrders", new global::Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Ended_SendInteriorPendingOrders), new string[0]);
        this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        // This assertion covers the weak reference being non-null and alive before its Target is
        // dereferenced on the next line.
        global::Game.Assert(this.endTurnService != null && this.endTurnService.IsAlive);
        this.endTurnService.Target.RegisterValidator(new Func<bool, bool>(this.EndTurnValidator));
        // Both lists start empty here. OnLoad recreates AssimilatedPopulationAffinities only when
        // it is null, so it keeps a non-null list that is already present.
        this.AssimilatedPopulationAffinities = new List<StaticString>();
        this.CommandsWaitingForHomeSystem = new List<FactionTrait.Command>();
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // Reads the delay from the runtime registry and falls back to 5 when the key is not set.
        this.delayBetweenInfluenceEvents = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(DepartmentOfTheInterior.DelayBetweenInfluenceEventsRegistryKey, 5);
        // The owned-system list is rebuilt only when saved GUIDs exist. A null GUID list leaves
        // starSystems exactly as it was.
        if(this.starSystemGuids != null)
        {
            this.starSystems.Clear();
            for(int index = 0; index < this.starSystemGuids.Count; index++)
            {
                GameEntityGUID gameEntityGUID = this.starSystemGuids[index];
                ColonizedStarSystem colonizedStarSystem = null;
                // A valid GUID is resolved through the entity repository. An entity of the wrong
                // type is logged and left out, and a missing entity is logged and its GUID is
                // dropped from the saved list.
                if (gameEntityGUID.IsValid)
                {
                    IGameEntity gameEntity;
                    if (this.gameEntityRepository.Target.TryGetValue(gameEntityGUID, out gameEntity))
                    {
                        colonizedStarSystem = (gameEntity as ColonizedStarSystem);
                        if (colonizedStarSystem == null)
                        {
                            Diagnostics.LogError("Empire #{0} is trying to load ColonizedStarSystem #{1} but that GameEntity is not a ColonizedStarSystem", new object[]
                            {
                                this.empire.Index,
                                gameEntityGUID
                            });
                        }
                    }
                    else
                    {
                        global::Game.LogError("ColonizedStarSystem {0} could not be retrieved for Empire #{1}. It will be removed from the starSystemGuids list.", new object[] {
                            gameEntityGUID, empire.Index
                        });
                        // After RemoveAt the later entries shift down, so decrementing the index
                        // makes the loop re-check the same slot. For example, with [A,B,C] and A
                        // missing, the list becomes [B,C] and the index goes to -1 and then back
                        // to 0, which is B.
                        this.starSystemGuids.RemoveAt(index);
                        index--;
                    }
                }
                else
                {
                    // An invalid GUID is looked up in the colonized-system repository instead. If
                    // a system is found there, it is removed with its planets and the loop moves
                    // on without adding it.
                    colonizedStarSystem = this.colonizedStarSystemRepository.Target.GetValue(gameEntityGUID);
                    if (colonizedStarSystem != null)
                    {
                        this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
                        continue;
                    }
                }
                // Only resolved systems are kept, and each one is both listed and parented under
                // the empire simulation object.
                if(colonizedStarSystem != null)
                {
                    this.starSystems.Add(colonizedStarSystem);
                    base.Empire.AddChild(colonizedStarSystem);
                }
            }
        }
        if (this.starSystemsLostGuids != null)
        {
            this.starSystemsLost.Clear();
            for (int index2 = 0; index2 < this.starSystemsLostGuids.Count; index2++)
            {
                ColonizedStarSystem lostStarSystem;
                // Unlike the owned list, an unresolved lost GUID is only logged and stays in
                // starSystemsLostGuids.
                if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(this.starSystemsLostGuids[index2], out lostStarSystem))
                {
                    global::Game.LogError("ColonizedStarSystem#{0} is not in the game entity repository!", new object[]
                    {
                        this.starSystemsLostGuids[index2]
                    });
                }
                else
                {
                    // A system found in the lost list but in a different state is logged and then
                    // forced to Lost, so that the list and the state agree.
                    if (lostStarSystem.State != StarSystemState.Lost)
                    {
                        global::Game.LogError("ColonizedStarSystem {0} is in the lost list, but is in state {1}! ({2})", new object[]
                        {
                            this.starSystemsLostGuids[index2],
                            lostStarSystem.State,
                            base.Empire
                        });
                        lostStarSystem.SetState(StarSystemState.Lost);
                    }
                    this.starSystemsLost.Add(lostStarSystem);
                    // Lost systems are parented under the LostSystems wrapper, and that wrapper is
                    // itself a child of the empire.
                    this.lostSystemsSimulationWrapper.AddChild(lostStarSystem);
                }
            }
        }
        this.LoadExplorationProgress();
        // Each population is loaded and then bound to the empire, in that order, with the binding
        // argument set to true.
        foreach (Population population in this.PopulationsByAffinity.Values)
        {
            population.Load(base.Empire);
            population.Bind(base.Empire, true);
        }
        if (this.AssimilatedPopulationAffinities == null)
        {
            this.AssimilatedPopulationAffinities = new List<StaticString>();
        }
        // The assimilation threshold is recomputed after populations are rebound. The empire
        // refresh that follows is the last step of loading.
        this.ComputeAssimilationThreshold();
        this.empire.Refresh(false);
        yield break;
    }

    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        // The incoming game is cast to Game, and that typed reference is used for the empire
        // enumerations and the game speed below.
        this.Game = (Game)game;
        // GameEntityGUID.Zero marks the case where no home system node was saved, and the home
        // node is then left unset.
        if (this.serializeHomeSystemNodeGUID != GameEntityGUID.Zero)
        {
            StarSystemNode starSystemNode = this.gameEntityRepository.Target[this.serializeHomeSystemNodeGUID] as StarSystemNode;
            this.HomeSystemNode = starSystemNode;
            // Only minor empires subscribe to changes in which system influences their home node.
            if (this.empire is MinorEmpire)
            {
                this.HomeSystemNode.SystemWhichInfluencesChanged += this.MinorHomeSystemNode_SystemWhichInfluencesChanged;
            }
        }
        // The major empires are captured into an array once, at load time.
        this.majorEmpires = this.Game.EnumerableMajorEmpires.ToArray<MajorEmpire>();
        // Each owned system is refreshed first, and its happiness status is then recomputed from
        // that refreshed state.
        for (int index = 0; index < this.ColonizedStarSystems.Count; index++)
        {
            this.ColonizedStarSystems[index].Refresh(false);
            this.ColonizedStarSystems[index].RefreshHappinessStatus(false);
        }
        // Every improvement on every owned system is registered in the entity repository so it can
        // be looked up by GUID.
        for (int index2 = 0; index2 < this.ColonizedStarSystems.Count; index2++)
        {
            ReadOnlyCollection<StarSystemImprovement> starSystemImprovements = this.ColonizedStarSystems[index2].StarSystemImprovements;
            for (int index3 = 0; index3 < starSystemImprovements.Count; index3++)
            {
                StarSystemImprovement value = starSystemImprovements[index3];
                this.gameEntityRepository.Target.Register(value);
            }
        }
        // For each pirate empire that has an interior agency, populations are created for this
        // empire's major affinity and for every minor affinity. Null affinity data is skipped.
        foreach (PirateEmpire pirateEmpire in this.Game.EnumerablePirateEmpires)
        {
            DepartmentOfTheInterior agency = pirateEmpire.GetAgency<DepartmentOfTheInterior>();
            if (agency == null)
            {
                continue;
            }
            if (this.empire.Faction.MajorPopulationAffinity != null)
            {
                agency.CreatePopulation(this.empire.Faction.MajorPopulationAffinity.Affinity);
            }
            if (this.empire.Faction.MinorPopulationAffinities != null)
            {
                for (int index4 = 0; index4 < this.empire.Faction.MinorPopulationAffinities.Length; index4++)
                {
                    agency.CreatePopulation(this.empire.Faction.MinorPopulationAffinities[index4].Affinity);
                }
            }
        }
        // Population collection bonuses are recomputed after populations are in place, with a true
        // argument.
        this.UpdatePopulationCollectionBonuses(true);
        this.LoadTimeBubbles();
        this.LoadRoots((Game)game);
        // Iterating backwards keeps indexes valid as corrupted systems are removed.
        for (int index6 = this.ColonizedStarSystems.Count - 1; index6 >= 0; index6--)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[index6];
            // A system counts as corrupted only if it is in the Colony state, has no colonized
            // planets and is exactly of type ColonizedStarSystem. The exact GetType comparison
            // exempts derived system types.
            if (colonizedStarSystem.PlanetsColonized.Count == 0 && colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.GetType() == typeof(ColonizedStarSystem))
            {
                Diagnostics.LogError("Star system {0} of empire {1} is corrupted", new object[]
                {
                    colonizedStarSystem.LocalizedName,
                    colonizedStarSystem.EmpireIndex
                });
                this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
            }
        }

        IDatabase<SimulationDescriptor> descriptorsDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        global::Game.AssertNotNull<IDatabase<SimulationDescriptor>>(descriptorsDatabase);
        SimulationDescriptor simulationDescriptor;
        // The descriptor name is built from the game speed. A speed that formats as "Fast", for
        // instance, gives "PlanetGameSpeedFast", and if that name is absent no planet is touched.
        if (descriptorsDatabase.TryGetValue(string.Format("PlanetGameSpeed{0}", ((Game)game).GameSpeed), out simulationDescriptor))
        {
            foreach (ColonizedStarSystem colonizedStarSystem in this.AllColonizedStarSystems)
            {
                for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
                {
                    // Every colonized planet has its descriptor swapped for the speed descriptor,
                    // and each system is refreshed once after all its planets are updated.
                    colonizedStarSystem.PlanetsColonized[i].SwapDescriptor(simulationDescriptor);
                }
                colonizedStarSystem.Refresh(false);
            }
        }
        yield break;
    }
}
