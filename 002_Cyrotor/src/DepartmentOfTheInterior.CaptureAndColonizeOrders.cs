/*
 * Order handlers for star system capture, outpost growth, system state changes and colonization,
 * each split into a preprocessor and a processor. The preprocessor returns false to reject an
 * order and may fill in order fields (GUIDs, the colonizer ship, the growth provider) or post
 * follow-up orders. The processor is a coroutine that looks the entities up again and applies the
 * change. Both capture processors raise loss and score events, hand the ownership change to
 * SwapColonizedStarSystemOwnerProcessor, and then find the new system through the winner's
 * department using the node position saved before the swap. Lookup failures in processors are
 * logged and end the coroutine without throwing.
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
using Cyrotor.Unity.Simulation;
using AI;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
    /// <summary>
    /// Runs on the losing empire's department: the system is searched only in this.starSystems.
    /// Afterwards it applies the ground battle's invasion effects to both sides and raises the
    /// matching gain event.
    /// </summary>
    private IEnumerator CaptureStarSystemWithGroundBattleProcessor(OrderCaptureStarSystemWithGroundBattle order)
    {
        global::Game.AssertNotNull(order);
        global::Game.AssertNotNull(this.starSystems);
        // Matching is by GUID. If no system matches, only an error is logged and nothing else
        // runs.
        ColonizedStarSystem colonizedStarSystem = this.starSystems.Find((ColonizedStarSystem match) => match.GUID == order.ColonizedStarSystemGUID);
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("Can't retrieve the colonized star system from the owner department of the interior.", new object[0]);
        }
        else
        {
            IGameService gameService = Services.GetService<IGameService>();
            global::Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            global::Game.AssertNotNull(game);
            // The index must fall in [0, Empires.Length). For example, with 8 empires, 8 or -1 is
            // rejected and logged.
            if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
            {
                global::Game.LogError("Invalid new owner empire index ({0}).", new object[] { order.NewOwnerEmpireIndex });
            }
            else
            {
                // The old owner and the node position are read before the swap, because after it
                // the system object may belong to another empire or be destroyed.
                Empire empire = colonizedStarSystem.Empire;
                Empire newOwner = game.Empires[order.NewOwnerEmpireIndex];
                NodePosition nodePosition = colonizedStarSystem.NodePosition;
                // Events are skipped without error when the event service is missing or no longer
                // alive; the ownership change itself still happens.
                if (this.eventService != null && this.eventService.IsAlive)
                {
                    this.eventService.Target.Notify(new EventSystemLostToGroundBattle(empire, colonizedStarSystem, newOwner));
                    // One PlanetLost score event per colonized planet, then one PlanetGained per
                    // planet for the winner. A system with 3 colonized planets sends 3 of each.
                    for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
                    {
                        this.eventService.Target.Notify(new ScoreProviderEvent(empire, ScoreProviderEvent.PlanetLost));
                    }
                    for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
                    {
                        this.eventService.Target.Notify(new ScoreProviderEvent(newOwner, ScoreProviderEvent.PlanetGained));
                    }
                }
                // War exhaust compensation is recorded only when the ability exists between the
                // two empires and a war between them is found. It goes to the war group that
                // contains the losing empire, keyed on the system's node.
                if (DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, newOwner, DiplomaticAbilityDefinition.Names.WarExhaustCompensation))
                {
                    IDiplomaticWarRepositoryService warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
                    WarInstance warInstance;
                    if (warRepositoryService.TryGetWarInstanceOpposingEmpires(empire, newOwner, out warInstance))
                    {
                        WarGroup warGroup = warInstance.GetWarGroup((WarGroup wg) => wg.Contains(empire));
                        warGroup.RecordWarExhaustCompensation(colonizedStarSystem.Node, empire);
                    }
                }
                if (colonizedStarSystem is PirateLair)
                {
                    // Read-modify-write of the winner's base counter. A value of 2 becomes 3, and
                    // Refresh recomputes the derived properties so the new count is visible at
                    // once.
                    float pirateLairsDestroyed = newOwner.GetPropertyValue(SimulationProperties.Empire.PirateLairsDestroyed);
                    newOwner.SetPropertyBaseValue(SimulationProperties.Empire.PirateLairsDestroyed, pirateLairsDestroyed + 1f);
                    newOwner.Refresh(false);
                    IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
                    global::Game.AssertNotNull(piratesManagementService);
                    piratesManagementService.NotifyLairInvaded(newOwner);
                }
                // On exploited systems the mothership remembers which empire wrecked it, by empire
                // index.
                ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
                if (exploitedStarSystem != null)
                {
                    exploitedStarSystem.Mothership.EmpireWhichWreckedIndex = newOwner.Index;
                }
                // Ownership transfer is delegated to the swap processor. All later steps read the
                // winner's department, so they depend on that swap having finished when the
                // coroutine resumes.
                yield return this.SwapColonizedStarSystemOwnerProcessor(order);
                DepartmentOfTheInterior newOwnerInterior = newOwner.GetAgency<DepartmentOfTheInterior>();
                // The captured system is found by position in the winner's department, not by the
                // old GUID. It can be null, which leads to the EventGroundBattleWon branch below.
                ColonizedStarSystem capturedSystem = newOwnerInterior.GetStarSystem(nodePosition, false);
                if (capturedSystem != null)
                {
                    capturedSystem.WasStolen = true;
                    if (newOwner.Faction.MajorPopulationAffinity != null)
                    {
                        // Population is transferred only when the winner's faction has a major
                        // population affinity; otherwise the captured population is left as it is.
                        newOwnerInterior.TransferPopulationOnStarSystem(capturedSystem, newOwner.Faction.MajorPopulationAffinity.Affinity, 0, null, false);
                    }
                }
                IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                if (capturedSystem != null)
                {
                    // Earlier invasion effect descriptors are removed first, so the attacker's
                    // descriptors from this battle replace them.
                    capturedSystem.RemoveDescriptorByType(DepartmentOfTheInterior.InvasionEffectDescriptorType);
                    for (int i = 0; i < order.AttackerDescriptors.Length; i++)
                    {
                        SimulationDescriptor simulationDescriptor;
                        // A descriptor name missing from the database is skipped with a warning,
                        // and the remaining names are still applied.
                        if (database.TryGetValue(order.AttackerDescriptors[i], out simulationDescriptor))
                        {
                            capturedSystem.AddDescriptor(simulationDescriptor, false);
                        }
                        else
                        {
                            Data.LogWarning("[GroundBattle] an InvasionEffect references the simulation descriptor {0}, which was not found in the database", new object[] { order.AttackerDescriptors[i] });
                        }
                    }
                    // A single Refresh after all descriptors are added recomputes the captured
                    // system's simulation once.
                    capturedSystem.Refresh(false);
                }
                // The defender's descriptors go on the old system object only while it still
                // exists and is not Destroyed.
                if (colonizedStarSystem != null && !colonizedStarSystem.Destroyed)
                {
                    colonizedStarSystem.RemoveDescriptorByType(DepartmentOfTheInterior.InvasionEffectDescriptorType);
                    for (int i = 0; i < order.DefenderDescriptors.Length; i++)
                    {
                        SimulationDescriptor defenderDescriptor;
                        if (database.TryGetValue(order.DefenderDescriptors[i], out defenderDescriptor))
                        {
                            colonizedStarSystem.AddDescriptor(defenderDescriptor, false);
                        }
                        else
                        {
                            Data.LogWarning("[GroundBattle] an InvasionEffect references the simulation descriptor {0}, which was not found in the database", new object[] { order.DefenderDescriptors[i] });
                        }
                    }
                    colonizedStarSystem.Refresh(false);
                    // After a successful capture the old system is expected to be in the Lost
                    // state. A mismatch is only logged.
                    if (colonizedStarSystem.State != StarSystemState.Lost)
                    {
                        Diagnostics.LogError("CaptureStarSystemWithGroundBattle: defending system #{0} seems to not have been destroyed", new object[] { colonizedStarSystem.GUID });
                    }
                }
                if (this.eventService != null && this.eventService.IsAlive)
                {
                    // Gaining a system raises EventSystemGainedFromGroundBattle. When the winner
                    // has no system at that position, the star system node is looked up by
                    // position and EventGroundBattleWon is raised instead.
                    if (capturedSystem != null)
                    {
                        this.eventService.Target.Notify(new EventSystemGainedFromGroundBattle(newOwner, capturedSystem, empire));
                    }
                    else
                    {
                        global::Game.Assert(this.positioningService != null && this.positioningService.IsAlive);
                        StarSystemNode starSystemNode = this.positioningService.Target.GetGameNode(nodePosition) as StarSystemNode;
                        global::Game.AssertNotNull(starSystemNode);
                        this.eventService.Target.Notify(new EventGroundBattleWon(newOwner, starSystemNode, empire));
                    }
                }
                yield break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Adds only a null assertion to the shared swap validation, so an influence capture is
    /// accepted exactly when the swap preprocessor accepts it.
    /// </summary>
    private bool CaptureStarSystemWithInfluencePreprocessor(OrderCaptureStarSystemWithInfluence order)
    {
        global::Game.AssertNotNull(order);
        return this.SwapColonizedStarSystemOwnerPreprocessor(order);
    }

    /// <summary>
    /// Same flow as the ground battle capture up to the swap. It has no pirate lair counter, no
    /// population transfer and no invasion descriptors, and it throws on a null order instead of
    /// asserting.
    /// </summary>
    private IEnumerator CaptureStarSystemWithInfluenceProcessor(OrderCaptureStarSystemWithInfluence order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        global::Game.AssertNotNull(this.starSystems);
        // The lookup is in this department's own systems, so the order must reach the current
        // owner's department.
        ColonizedStarSystem colonizedStarSystem = this.starSystems.Find((ColonizedStarSystem match) => match.GUID == order.ColonizedStarSystemGUID);
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("Can't retrieve the colonized star system from the owner department of the interior.", new object[0]);
        }
        else
        {
            IGameService gameService = Services.GetService<IGameService>();
            global::Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            global::Game.AssertNotNull(game);
            // Same index range check as the ground battle path; an invalid index only logs.
            if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
            {
                global::Game.LogError("Invalid new owner empire index ({0}).", new object[] { order.NewOwnerEmpireIndex });
            }
            else
            {
                Empire empire = colonizedStarSystem.Empire;
                Empire newOwner = game.Empires[order.NewOwnerEmpireIndex];
                NodePosition nodePosition = colonizedStarSystem.NodePosition;
                if (this.eventService != null && this.eventService.IsAlive)
                {
                    // The loss event is EventSystemLostToInfluence. The per-planet score events
                    // follow the same count rule as in the ground battle path.
                    this.eventService.Target.Notify(new EventSystemLostToInfluence(empire, colonizedStarSystem, newOwner));
                    for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
                    {
                        this.eventService.Target.Notify(new ScoreProviderEvent(empire, ScoreProviderEvent.PlanetLost));
                    }
                    for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
                    {
                        this.eventService.Target.Notify(new ScoreProviderEvent(newOwner, ScoreProviderEvent.PlanetGained));
                    }
                }
                // War exhaust compensation is recorded under the same conditions as after a ground
                // battle.
                if (DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, newOwner, DiplomaticAbilityDefinition.Names.WarExhaustCompensation))
                {
                    IDiplomaticWarRepositoryService warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
                    WarInstance warInstance;
                    if (warRepositoryService.TryGetWarInstanceOpposingEmpires(empire, newOwner, out warInstance))
                    {
                        WarGroup warGroup = warInstance.GetWarGroup((WarGroup wg) => wg.Contains(empire));
                        warGroup.RecordWarExhaustCompensation(colonizedStarSystem.Node, empire);
                    }
                }
                ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
                if (exploitedStarSystem != null)
                {
                    exploitedStarSystem.Mothership.EmpireWhichWreckedIndex = newOwner.Index;
                }
                // The swap runs before the new owner's department is queried, as in the ground
                // battle path.
                yield return this.SwapColonizedStarSystemOwnerProcessor(order);
                DepartmentOfTheInterior newOwnerInterior = newOwner.GetAgency<DepartmentOfTheInterior>();
                ColonizedStarSystem capturedSystem = newOwnerInterior.GetStarSystem(nodePosition, false);
                if (capturedSystem != null)
                {
                    capturedSystem.WasStolen = true;
                }
                // When the old system object survives the swap, SetFullOwnership(false) is called
                // on it.
                if (!colonizedStarSystem.Destroyed)
                {
                    colonizedStarSystem.SetFullOwnership(false);
                }
                // The gain event is sent only when a system was found for the winner. There is no
                // fallback event here.
                if (this.eventService != null && this.eventService.IsAlive && capturedSystem != null)
                {
                    this.eventService.Target.Notify(new EventSystemGainedFromInfluence(newOwner, capturedSystem, empire));
                }
                yield break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Four checks in order: the outpost exists, it is in the Outpost state, the colony exists, and
    /// the colony passes CanEmigrateToOutpost for it. The first failure logs a warning and rejects
    /// the order.
    /// </summary>
    private bool ChangeOutpostGrowthProviderPreprocessor(OrderChangeOutpostGrowthProvider order)
    {
        global::Game.AssertNotNull(order);
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.OutpostGUID, out colonizedStarSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.OutpostGUID
            });
            return false;
        }
        if (colonizedStarSystem.State != StarSystemState.Outpost)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not an Outpost", new object[]
            {
                this.empire,
                order.GetType(),
                colonizedStarSystem
            });
            return false;
        }
        ColonizedStarSystem growthProvider;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonyGUID, out growthProvider))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ColonyGUID
            });
            return false;
        }
        if (!growthProvider.CanEmigrateToOutpost(colonizedStarSystem, null))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not suitable for outpost migration", new object[]
            {
                this.empire,
                order.GetType(),
                growthProvider
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only the two lookups are repeated here. The state and suitability checks stay in the
    /// preprocessor.
    /// </summary>
    private IEnumerator ChangeOutpostGrowthProviderProcessor(OrderChangeOutpostGrowthProvider order)
    {
        global::Game.AssertNotNull(order);
        order.Log();
        ColonizedStarSystem outpost;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.OutpostGUID, out outpost))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.OutpostGUID
            });
        }
        else
        {
            ColonizedStarSystem colony;
            if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonyGUID, out colony))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ColonyGUID
                });
            }
            else
            {
                // Links the outpost to the colony that supplies its growth by migration, then
                // refreshes the outpost so the change takes effect in its simulation.
                outpost.SetColonyWhichProvidesGrowthViaMigration(colony);
                outpost.Refresh(false);
            }
        }
        yield break;
    }

    /// <summary>
    /// Rejects an invalid GUID, an unknown entity, an entity that is not a ColonizedStarSystem, and
    /// the target state None.
    /// </summary>
    private bool ChangeStarSystemStatePreprocessor(OrderChangeStarSystemState order)
    {
        global::Game.AssertNotNull(order);
        if (!order.ColonizedStarSystemGUID.IsValid)
        {
            global::Game.LogError("Preprocessor failed because the system GUID is not valid.", new object[0]);
            return false;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ColonizedStarSystemGUID, out gameEntity))
        {
            global::Game.LogError("Preprocessor failed because the entity couldn't be found in the repository.", new object[0]);
            return false;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("Preprocessor failed because the entity is not a ColonizedStarSystem.", new object[0]);
            return false;
        }
        if (order.StarSystemState == StarSystemState.None)
        {
            global::Game.LogError("Preprocessor failed because the state 'None' is not valid at this point.", new object[0]);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Repeats the GUID, repository and type checks, but not the None check. A failure logs an
    /// error and does nothing more.
    /// </summary>
    private IEnumerator ChangeStarSystemStateProcessor(OrderChangeStarSystemState order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        if (!order.ColonizedStarSystemGUID.IsValid)
        {
            global::Game.LogError("Processor failed because the system GUID is not valid.", new object[0]);
        }
        else
        {
            IGameEntity gameEntity;
            if (!this.gameEntityRepository.Target.TryGetValue(order.ColonizedStarSystemGUID, out gameEntity))
            {
                global::Game.LogError("Processor failed because the entity couldn't be found in the repository.", new object[0]);
            }
            else
            {
                ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
                if (colonizedStarSystem == null)
                {
                    global::Game.LogError("Processor failed because the entity is not a ColonizedStarSystem.", new object[0]);
                }
                else
                {
                    // After the state is set, migration is marked dirty and the node is notified,
                    // so that data depending on migration and colonization can react to the new
                    // state.
                    colonizedStarSystem.SetState(order.StarSystemState);
                    colonizedStarSystem.SetMigrationDirty();
                    colonizedStarSystem.Node.NotifyColonizationChanged();
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Validates a colonization and completes the order. It picks the colonizer ship, generates
    /// GUIDs unless told not to, picks an outpost growth provider, and for root colonization posts
    /// follow-up orders on the server controller.
    /// </summary>
    private bool ColonizePreprocessor(OrderColonize order)
    {
        if (!this.CanColonize)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the empire cannot colonize", new object[]
            {
                this.Empire,
                order.GetType()
            });
            return false;
        }
        Planet planet;
        if (!this.gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: could not retrieve entity #{2}", new object[]
            {
                this.Empire,
                order.GetType(),
                order.PlanetGUID
            });
            return false;
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        // Fleet colonization needs CanSettleOutpost. Quest colonization skips the colonizable
        // test. Every other context needs IsColonizable for this empire.
        if (order.Context == ColonizationContext.ColonizationByFleet)
        {
            if (!colonizedStarSystemRepositoryService.CanSettleOutpost(this.empire, planet, null))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot settle an outpost on {2}", new object[]
                {
                    this.Empire,
                    order.GetType(),
                    planet
                });
                return false;
            }
        }
        else if (order.Context != ColonizationContext.Quest && !planet.IsColonizable(this.empire, null))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not colonizable by the empire", new object[]
            {
                this.Empire,
                order.GetType(),
                planet
            });
            return false;
        }
        // With a valid fleet GUID, the fleet must contain a ship tagged ShipRoleColonizer. The
        // first such ship is stored as ColonyShipGUID, and the processor later consumes it.
        if (order.FleetGUID.IsValid)
        {
            Fleet fleet;
            if (!this.gameEntityRepository.Target.TryGetValue<Fleet>(order.FleetGUID, out fleet))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: could not retrieve entity #{2}", new object[]
                {
                    this.Empire,
                    order.GetType(),
                    order.FleetGUID
                });
                return false;
            }
            Ship ship = null;
            for (int i = 0; i < fleet.Ships.Count; i++)
            {
                if (fleet.Ships[i].SimulationObject.Tags.Contains((StaticString)"ShipRoleColonizer"))
                {
                    ship = fleet.Ships[i];
                    break;
                }
            }
            if (ship == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} does not contain a ship with tag 'ShipRoleColonizer'", new object[]
                {
                    this.Empire,
                    order.GetType(),
                    fleet
                });
                return false;
            }
            order.ColonyShipGUID = ship.GUID;
        }
        // When DoNotGenerateGUIDs is set, the caller must already have filled in the four GUIDs;
        // otherwise later steps see invalid GUIDs.
        if (!order.DoNotGenerateGUIDs)
        {
            GameEntityGUID colonizedStarSystemGUID;
            GameEntityGUID colonizedPlanetGUID;
            GameEntityGUID hangarGUID;
            GameEntityGUID propagandaGUID;
            if (!this.GetOrGenerateGUIDsForColonization(planet, out colonizedStarSystemGUID, out colonizedPlanetGUID, out hangarGUID, out propagandaGUID))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.Empire,
                    order.GetType()
                });
                return false;
            }
            order.ColonizedStarSystemGUID = colonizedStarSystemGUID;
            order.ColonizedPlanetGUID = colonizedPlanetGUID;
            order.HangarGUID = hangarGUID;
            order.PropagandaGUID = propagandaGUID;
        }
        // An outpost gets the most suitable colony in the same star system node as its growth
        // provider, if one exists. If none exists, GrowthProviderGUID is left unset.
        if (order.SystemState == StarSystemState.Outpost)
        {
            ColonizedStarSystem mostSuitableColonyForOutpostMigration = this.GetMostSuitableColonyForOutpostMigration(planet.StarSystemNode);
            if (mostSuitableColonyForOutpostMigration != null)
            {
                order.GrowthProviderGUID = mostSuitableColonyForOutpostMigration.GUID;
            }
        }
        // Root colonization needs a valid system GUID. If DoNotGenerateGUIDs was set and no GUID
        // was supplied, this whole block is skipped.
        if (order.ColonizedStarSystemGUID.IsValid && planet.CanBeRootColonized(this.empire, true, null, null))
        {
            IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(planet.StarSystemNode.NodePosition);
            foreach (ColonizedStarSystem colonizedStarSystem in values)
            {
                // Every outpost of another empire at this node gets a swap order that transfers it
                // to this empire.
                if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.Empire != this.Empire)
                {
                    OrderSwapColonizedStarSystemOwner swapOrder = new OrderSwapColonizedStarSystemOwner(colonizedStarSystem.Empire.Index, colonizedStarSystem, this.empire, this.empire, false, false, false, false);
                    this.empire.PlayerControllers.Server.PostOrder(swapOrder);
                }
            }
            // The new system is then ordered into the Colony state and given 1 population of the
            // faction's major affinity. All of these orders go through the server controller.
            OrderChangeStarSystemState changeStateOrder = new OrderChangeStarSystemState(this.empire.Index, order.ColonizedStarSystemGUID, StarSystemState.Colony);
            this.empire.PlayerControllers.Server.PostOrder(changeStateOrder);
            OrderTransferPopulationOnSystem transferOrder = new OrderTransferPopulationOnSystem(this.empire.Index, order.ColonizedStarSystemGUID, this.empire.Faction.MajorPopulationAffinity.Affinity, 1);
            this.empire.PlayerControllers.Server.PostOrder(transferOrder);
        }
        return true;
    }

    /// <summary>
    /// Looks up the planet and the optional colonizer ship, colonizes, and then applies ownership,
    /// ship consumption, the growth provider and the quest roots rules. Any failed lookup logs an
    /// error and ends the coroutine.
    /// </summary>
    private IEnumerator ColonizeProcessor(OrderColonize order)
    {
        global::Game.AssertNotNull(order);
        order.Log();
        Planet planet;
        if (!this.gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: could not retrieve entity #{2}", new object[]
            {
                this.Empire,
                order.GetType(),
                order.PlanetGUID
            });
        }
        else
        {
            Ship ship = null;
            // The ship is looked up only when a ship GUID was set. An invalid GUID leaves ship
            // null and is not an error.
            if (order.ColonyShipGUID.IsValid && !this.gameEntityRepository.Target.TryGetValue<Ship>(order.ColonyShipGUID, out ship))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: could not retrieve entity #{2}", new object[]
                {
                    this.Empire,
                    order.GetType(),
                    order.ColonyShipGUID
                });
            }
            else
            {
                TransitingPopulation[] populationToTransfer = order.PopulationToTransfer;
                // With UsePopulationOnBoard and a ship present, the ship's passengers replace the
                // population listed in the order.
                if (ship != null && order.UsePopulationOnBoard)
                {
                    global::Game.AssertNotNull(ship.PopulationOnBoard);
                    populationToTransfer = ship.PopulationOnBoard;
                }
                // All later steps run only when ColonizePlanetAndStarSystem reports success and
                // the new system can be found under the order's GUID.
                if (this.ColonizePlanetAndStarSystem(planet, order.ColonizedStarSystemGUID, order.ColonizedPlanetGUID, order.HangarGUID, populationToTransfer, order.SystemState, null, order.Context, false))
                {
                    ColonizedStarSystem colonizedStarSystem;
                    if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
                    {
                        Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                        {
                            this.empire,
                            order.GetType(),
                            order.ColonizedStarSystemGUID
                        });
                    }
                    else
                    {
                        if (order.SetFullOwnership)
                        {
                            colonizedStarSystem.SetFullOwnership(false);
                        }
                        // The colonizer ship is destroyed once the colony exists, so it is
                        // consumed by colonizing.
                        if (ship != null)
                        {
                            DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
                            departmentOfDefense.DestroyShip(ship, true, true, true, -1, false);
                        }
                        if (order.GrowthProviderGUID.IsValid)
                        {
                            ColonizedStarSystem growthProvider;
                            if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.GrowthProviderGUID, out growthProvider))
                            {
                                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                                {
                                    this.empire,
                                    order.GetType(),
                                    order.GrowthProviderGUID
                                });
                                // A missing growth provider ends the coroutine here, so the quest
                                // roots step below does not run.
                                yield break;
                            }
                            else
                            {
                                colonizedStarSystem.SetColonyWhichProvidesGrowthViaMigration(growthProvider);
                            }
                        }
                        // Quest colonization on a node whose roots have no owner: if the node
                        // connects to this empire's root network, the roots are bound and
                        // completed. Otherwise the empire is recorded as having caused decay and
                        // the system is unbound.
                        if (order.Context == ColonizationContext.Quest && this.CanUseRoots() && colonizedStarSystem.Node.Roots.Owner == null)
                        {
                            if (this.IsNodeConnectedToRootNetwork(colonizedStarSystem.Node))
                            {
                                SpaceRoots roots = colonizedStarSystem.Node.Roots;
                                roots.BindAndComplete(this.empire);
                            }
                            else
                            {
                                colonizedStarSystem.SetEmpireWhoCausedDecay(this.empire, this.empire, false);
                                this.UnbindStarSystem(colonizedStarSystem);
                            }
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Checks that the GUID refers to an uncolonized planet whose node holds this empire's
    /// ExploitedStarSystem, then generates the colonized planet GUID and writes it into the order.
    /// </summary>
    private bool ColonizeExploitedStarSystemPlanetPreprocessor(OrderColonizeExploitedStarSystemPlanet order)
    {
        if (!order.PlanetGUID.IsValid)
        {
            Diagnostics.LogError("Order preprocessing failed because the planet guid is not valid.");
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity;
        if (!gameEntityRepositoryService.TryGetValue(order.PlanetGUID, out gameEntity))
        {
            global::Game.LogError("Order preprocessing failed because the entity is not referenced.", new object[0]);
            return false;
        }
        Planet planet = gameEntity as Planet;
        if (planet == null)
        {
            global::Game.LogError("Order preprocessing failed because the entity is not a planet.", new object[0]);
            return false;
        }
        if (planet.IsColonized)
        {
            global::Game.LogError("Order preprocessing failed because the planet is already colonized.", new object[0]);
            return false;
        }
        ColonizedStarSystem colonizedStarSystem;
        // The system is looked up by this empire and the planet's node position. The node must
        // hold this empire's system, and that system must be exploited.
        if (this.colonizedStarSystemRepository.Target.TryGetValue(this.empire, planet.StarSystemNode.NodePosition, out colonizedStarSystem))
        {
            ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
            if (exploitedStarSystem == null)
            {
                global::Game.LogError("Preprocessor failed because the planet is not on an exploited star system.", new object[0]);
                return false;
            }
        }
        else
        {
            global::Game.LogError("Preprocessor failed because the planet is not on a colonized star system.", new object[0]);
            return false;
        }
        // The new GUID is written into the order here and checked for validity before the order is
        // accepted.
        order.ColonizedPlanetGUID = this.gameEntityRepository.Target.GenerateGUID();
        if (!order.ColonizedPlanetGUID.IsValid)
        {
            global::Game.LogError("Preprocessor failed because the generated GUID is not valid.", new object[0]);
            return false;
        }
        return true;
    }
}
