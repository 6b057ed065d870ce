/*
 * Handles game client orders, one coroutine method per order type, covering encounters, contextual
 * diplomacy, pirate fleet retrofits, revealing areas and entities, and encounter speed and mode.
 * Each processor looks up the services it needs through Services.GetService, checks the order's
 * identifiers against repositories or databases, and then changes the found game objects in place.
 * Checks that fail end the coroutine with yield break, some after logging through Diagnostics and
 * some silently. No processor yields a value, so each one runs to completion in a single step once
 * it is started.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Base.Simulation.Game.Orders.GameClient;

public partial class GameClient : GameInterface, IGameClient
{


    /// <summary>
    /// For every group that takes part (not Spectator, not Undefined, with a PlayDefinition), the
    /// status is worked out against every other such group, and the opposing flotillas are counted.
    /// The group is then marked ready. The encounter is told it can start only after all groups are
    /// handled. A missing repository, an invalid GUID or an unknown encounter ends the processor
    /// silently.
    /// </summary>
    private IEnumerator ResolveEncounterPlayStatusesProcessor(OrderResolveEncounterPlayStatuses order)
    {
        IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepository == null)
        {
            yield break;
        }

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        Encounter encounter = null;
        if (!encounterRepository.TryGetValue(order.EncounterGUID, out encounter))
        {
            yield break;
        }

        for (int iGroup = 0; iGroup < encounter.Groups.Length; iGroup++)
        {
            if (encounter.Groups[iGroup].Role == EncounterGroupRole.Spectator || encounter.Groups[iGroup].Role == EncounterGroupRole.Undefined)
            {
                continue;
            }
            if (encounter.Groups[iGroup].PlayDefinition == null)
            {
                continue;
            }

            // Starts at Counter and keeps the lowest value returned against any opponent, compared
            // by enum order. A group with no qualifying opponent keeps Counter.
            EncounterPlayStatusTags e = EncounterPlayStatusTags.Counter;

            int oppArmadas = 0;
            int oppArmadasSpawned = 0;

            int oppOldArmadas = 0;
            int oppOldArmadasSpawned = 0;

            // Spectator, Undefined and definition-less groups are skipped as opponents in the same
            // way they are skipped as subjects above.
            for (int i = 0; i < encounter.Groups.Length; i++)
            {
                if (iGroup == i)
                {
                    continue;
                }
                if (encounter.Groups[i].Role == EncounterGroupRole.Spectator || encounter.Groups[i].Role == EncounterGroupRole.Undefined)
                {
                    continue;
                }
                if (encounter.Groups[i].PlayDefinition == null)
                {
                    continue;
                }

                EncounterPlayStatusTags ret = encounter.Groups[iGroup].PlayDefinition.ResolveStatusTags(encounter.Groups[i].PlayDefinition);
                if (ret < e)
                {
                    e = ret;
                }

                // Flotillas without the Reinforcement flag go into the armada counts and
                // reinforcement flotillas go into the old-armada counts. A flotilla counts as
                // spawned once it has at least one ship. For example, an opponent with three
                // non-reinforcement flotillas, two of them with ships, plus one empty
                // reinforcement flotilla yields (3, 2, 1, 0).
                for (int j = 0; j < encounter.Groups[i].Flotillas.Length; j++)
                {
                    if (!encounter.Groups[i].Flotillas[j].Reinforcement)
                    {
                        oppArmadas++;
                        if (encounter.Groups[i].Flotillas[j].Ships.Length > 0)
                        {
                            oppArmadasSpawned++;
                        }
                    }
                    else
                    {
                        oppOldArmadas++;
                        if (encounter.Groups[i].Flotillas[j].Ships.Length > 0)
                        {
                            oppOldArmadasSpawned++;
                        }
                    }
                }
            }

            encounter.Groups[iGroup].SetOpponentFlotillasCount(oppArmadas, oppArmadasSpawned, oppOldArmadas, oppOldArmadasSpawned);
            encounter.Groups[iGroup].SetPlayStatus(e);
            encounter.Groups[iGroup].SetIsReady(true);
        }

        // Called even when no group qualified, so the encounter receives this notification on
        // every successful lookup.
        encounter.OnEncounterIsReadyToStart();
    }

    /// <summary>
    /// Records the chosen response on the exchange in every case. Only when the order is flagged
    /// Validate does it charge the listed costs to the active empire and then submit the response
    /// to the diplomacy service.
    /// </summary>
    private IEnumerator RespondToContextualDiplomaticExchangeProcessor(OrderRespondToContextualDiplomaticExchange order)
    {
        // Asserts
        global::Game.AssertNotNull(order);

        order.Log();

        IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
        global::Game.AssertNotNull(contextualDiplomacyService);

        ContextualDiplomaticExchange exchange = contextualDiplomacyService.GetExchangeByGUID(order.GUID);
        exchange.SelectedChoiceName = order.ChoiceName;
        exchange.MoodMessageOverride = order.MoodMessageOverride;

        if (order.Validate)
        {
            // The empire that pays is whichever side of the exchange is currently active.
            Empire empire = exchange.FirstEmpireIsActive ? exchange.FirstEmpire : exchange.SecondEmpire;

            DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            global::Game.AssertNotNull(departmentOfTheTreasury);

            // Costs are transferred one at a time in order. If a transfer fails, the processor
            // logs and stops before RespondToExchange, and transfers already made in earlier
            // iterations are not reversed here. The choice name set above also stays on the
            // exchange.
            for (int i = 0; i < order.Costs.Length; ++i)
            {
                StaticString resourceName = order.Costs[i].ResourceName;
                float stock = order.Costs[i].Stock;

                if (!departmentOfTheTreasury.TryTransferResources(empire, resourceName, stock))
                {
                    Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}.", new object[]
                    {
                        base.GetType(),
                        order.GetType(),
                        stock,
                        resourceName
                    });

                    yield break;
                }
            }

            contextualDiplomacyService.RespondToExchange(order.GUID, order.ChoiceName);
        }

        yield break;
    }

    /// <summary>
    /// Reshapes a fleet so it has exactly one ship per GUID in the order, binds ship designs to
    /// those ships, and replaces the fleet's mission with a new one. It then swaps its
    /// reinforcement descriptors for the ones named in the order and refreshes the fleet and its
    /// empire. Each lookup failure logs and stops at that point, keeping whatever changes were
    /// already made.
    /// </summary>
    private IEnumerator RetrofitPirateFleetProcessor(OrderRetrofitPirateFleet order)
    {
        global::Game.AssertNotNull(order);

        order.Log();

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);

        Fleet fleet;
        if (!gameEntityRepositoryService.TryGetValue<Fleet>(order.FleetGUID, out fleet))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.FleetGUID
                });

            yield break;
        }

        DepartmentOfDefense departmentOfDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
        global::Game.AssertNotNull(departmentOfDefense);

        List<Ship> shipsToAdd = null;
        List<Ship> shipsToBind = null;

        //Reset Ships
        if (fleet.Ships.Count > order.ShipGUIDs.Length)
        {
            // Removes surplus ships from the end of the list, unregistering each one before
            // removal and disposing it after. The last argument is false only on the final
            // removal, at the index equal to the target count. With 5 ships and 3 GUIDs, index 4
            // is removed with true and then index 3 with false.
            for (int i = fleet.Ships.Count - 1; i >= order.ShipGUIDs.Length; i--)
            {
                Ship ship = fleet.Ships[i];

                gameEntityRepositoryService.Unregister(ship);

                fleet.RemoveShip(ship, false, i != order.ShipGUIDs.Length);

                ship.Dispose();
            }

            shipsToBind = new List<Ship>(fleet.Ships);
        }
        //add ships
        else if (fleet.Ships.Count < order.ShipGUIDs.Length)
        {
            // Existing ships come first, followed by new empty ships made from the GUIDs past the
            // current count. With 2 ships and 5 GUIDs, ships are created for GUIDs 2, 3 and 4.
            shipsToBind = new List<Ship>(order.ShipGUIDs.Length);
            shipsToBind.AddRange(fleet.Ships);

            shipsToAdd = new List<Ship>(order.ShipGUIDs.Length - fleet.Ships.Count);

            for (int i = fleet.Ships.Count; i < order.ShipGUIDs.Length; i++)
            {
                Ship ship = departmentOfDefense.CreateEmptyShip(order.ShipGUIDs[i]);
                shipsToAdd.Add(ship);
            }

            shipsToBind.AddRange(shipsToAdd);
        }
        else
        {
            shipsToBind = new List<Ship>(fleet.Ships);
        }

        //bind shipDesign & count
        int currentIndex = 0;
        // Designs are assigned to consecutive ships in the dictionary's enumeration order. For
        // example, {A: 2, B: 1} binds ships 0 and 1 to A and ship 2 to B. The amounts must sum to
        // no more than the ships in shipsToBind, or the index runs past the list.
        foreach (KeyValuePair<StaticString, int> key in order.ShipAmountsByName)
        {
            StaticString shipDesignName = key.Key;
            ShipDesign shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, key.Key);

            for (int i = 0; i < key.Value; i++)
            {
                Ship ship = shipsToBind[currentIndex];

                ship.BindShipDesign(shipDesign);
                currentIndex++;
            }
        }

        //Add ships
        if (shipsToAdd != null)
        {
            for (int i = 0; i < shipsToAdd.Count; i++)
            {
                fleet.AddShip(shipsToAdd[i], i != shipsToAdd.Count - 1);
            }
        }

        IDatabase<FleetMissionDefinition> fleetMissionDefinitionDatabase = Databases.GetDatabase<FleetMissionDefinition>(false);
        global::Game.AssertNotNull(fleetMissionDefinitionDatabase);

        FleetMissionDefinition fleetMissionDefinition = null;
        // This lookup runs after the ships have already been changed, so a missing mission name
        // leaves the new composition in place without a mission change.
        if (!fleetMissionDefinitionDatabase.TryGetValue(order.MissionName, out fleetMissionDefinition))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve FleetMissionDefinition '{2}'", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.MissionName
                });

            yield break;
        }

        IFleetMissionManagementService fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        global::Game.AssertNotNull(fleetMissionManagementService);

        IFleetMissionRepositoryService fleetMissionRepositoryService = Services.GetService<IFleetMissionRepositoryService>();
        global::Game.AssertNotNull(fleetMissionRepositoryService);

        FleetMission fleetMission = new FleetMission(fleetMissionDefinition, fleet.Empire.GUID, order.MissionGUID);

        // The fleet is detached from its current mission first. The new mission is registered
        // before AssignFleet, which only receives the mission's GUID.
        fleetMissionManagementService.UnassignFleet(fleet.GUID);
        fleetMissionRepositoryService.Register(fleetMission);
        fleetMissionManagementService.AssignFleet(fleet.GUID, fleetMission.GUID);

        // The reinforcement descriptor is cleared before the order's descriptors are added.
        fleet.RemoveDescriptorByType(AI.PirateFleetReinforcement.DescriptorType);

        IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        global::Game.AssertNotNull(descriptorDatabase);

        SimulationDescriptor[] descriptors = new SimulationDescriptor[order.DescriptorNames.Length];
        for (int i = 0; i < order.DescriptorNames.Length; i++)
        {
            SimulationDescriptor descriptor;
            // A missing descriptor name stops the loop. Descriptors added in earlier iterations
            // stay on the fleet, and the refresh calls below are skipped.
            if (!descriptorDatabase.TryGetValue(order.DescriptorNames[i], out descriptor))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve SimulationDescriptor '{2}'", new object[]
                    {
                        base.GetType(),
                        order.GetType(),
                        order.DescriptorNames[i]
                    });

                yield break;
            }

            fleet.AddDescriptor(descriptor, false);
        }
        // The fleet is refreshed before its empire, after all composition and descriptor changes
        // are done.
        fleet.OnCompositionChanged();
        fleet.Refresh(false);
        fleet.Empire.Refresh(false);
    }

    /// <summary>
    /// Asks the visibility service to reveal the circle for the empire. It then also gives radar
    /// visibility to nearby game nodes that the empire can see but has not yet observed.
    /// </summary>
    private IEnumerator RevealAroundProcessor(OrderRevealAround order)
    {
        ///////////////////////////////////////////////////
        // Asset arguments integrities                  ///
        ///////////////////////////////////////////////////
        IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
        View.AssertNotNull(visibilityService);

        visibilityService.RevealAround((Vector2)order.Position, order.Range, order.EmpireIndex);

        IGameService gameService = Services.GetService<IGameService>();
        View.AssertNotNull(gameService);

        Game game = gameService.Game as Game;
        View.AssertNotNull(game);
        View.Assert(game.Galaxy != null && game.Galaxy.GameNodes != null);

        foreach (GameNode gameNode in game.Galaxy.GameNodes)
        {
            if (gameNode.Visibility.IsInvisible(order.EmpireIndex))
            {
                continue;
            }
            if (gameNode.Exploration.GetState(order.EmpireIndex) >= EntityExploration.State.Observed)
            {
                continue;
            }
            // Distance is measured to the edge of the node's visibility radius, not to its centre.
            // A node 10 units away with radius 3 gives 7, which is inside a range of 8, so it gets
            // the Radar layer.
            float distance = GalaxyPosition.Distance(order.Position, gameNode.GalaxyPosition) - gameNode.VisibilityRadius;
            if (distance < order.Range)
            {
                gameNode.Visibility.SetLayer(order.EmpireIndex, EntityVisibility.Layer.Radar, false);
            }
        }

        yield break;
    }

    /// <summary>
    /// Sets the exploration state of each target entity for each listed empire, and makes visible
    /// entities seen when the state is beyond Unexplored.
    /// </summary>
    private IEnumerator RevealEntitiesProcessor(OrderRevealEntities order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Orders, "The game entity repository cannot be found");
            yield break;
        }
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        // All empire indexes are checked before any entity is touched, so a bad index aborts with
        // no changes. Targets, by contrast, are checked one by one, so a bad later target stops
        // after earlier targets were already updated.
        for (int empireIndexIterator = 0; empireIndexIterator < order.EmpireIndexes.Length; empireIndexIterator++)
        {
            int empireIndex = order.EmpireIndexes[empireIndexIterator];
            if (empireIndex < 0 || empireIndex >= game.EmpiresCount)
            {
                Diagnostics.LogError(Diagnostics.Flags.Orders, "empire index {0} is invalid", empireIndex);
                yield break;
            }
        }
        for (int targetIterator = 0; targetIterator < order.Targets.Length; targetIterator++)
        {
            GameEntityGUID targetGUID = order.Targets[targetIterator];
            if (!targetGUID.IsValid)
            {
                Diagnostics.LogError(Diagnostics.Flags.Orders, "One of the targets has an invalid GUID #{0}.", targetGUID);
                yield break;
            }
            IGameEntity gameEntity = null;
            if (!gameEntityRepositoryService.TryGetValue(targetGUID, out gameEntity))
            {
                Diagnostics.LogError(Diagnostics.Flags.Orders, "The entity #{0} could not be found in the repository", targetGUID);
                yield break;
            }
            IExplorableEntity explorableEntity = gameEntity as IExplorableEntity;
            if (explorableEntity == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Orders, "The entity #{0} is not an explorable entity", targetGUID);
                yield break;
            }
            for (int targetEmpireIterator = 0; targetEmpireIterator < order.EmpireIndexes.Length; targetEmpireIterator++)
            {
                int empireIndex = order.EmpireIndexes[targetEmpireIterator];
                Empire empire = game.Empires[empireIndex];
                explorableEntity.Exploration.SetState(empire, order.ExplorationState);
                IVisibleEntity visibleEntity = explorableEntity as IVisibleEntity;
                // Raises the entity's layer to at least Visibility and clears its invisible flag
                // for that empire. It sets VisibilityDirty only when one of these actually changed
                // something.
                if (order.ExplorationState > EntityExploration.State.Unexplored && visibleEntity != null)
                {
                    if (visibleEntity.Visibility[empire] < EntityVisibility.Layer.Visibility)
                    {
                        visibleEntity.Visibility.SetLayer(empire, EntityVisibility.Layer.Visibility, false);
                        visibleEntity.VisibilityDirty = true;
                    }
                    if (visibleEntity.Visibility.IsInvisible(empire))
                    {
                        visibleEntity.Visibility.SetInvisible(empire.Index, false);
                        visibleEntity.VisibilityDirty = true;
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Applies the order's speed scale to the encounter, logging why if the repository, GUID or
    /// encounter is missing.
    /// </summary>
    private IEnumerator ScaleEncounterSpeedProcessor(OrderScaleEncounterSpeed order)
    {
        IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepository == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Orders, "The encounter repository cannot be found");
            yield break;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Orders, "The encounter GUID is not valid");
            yield break;
        }
        Encounter encounter = null;
        if (!encounterRepository.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Orders, "The encounter with GUID {0} is not registered", order.EncounterGUID);
            yield break;
        }
        encounter.SpeedScaleFactor = order.SpeedScaleFactor;
        yield break;
    }

    /// <summary>
    /// Forwards the phase report to the encounter. Lookup failures end the processor silently,
    /// without logging.
    /// </summary>
    private IEnumerator SendEncounterPhaseReportProcessor(OrderSendEncounterPhaseReport order)
    {
        IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepository == null)
        {
            yield break;
        }

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        Encounter encounter = null;
        if (!encounterRepository.TryGetValue(order.EncounterGUID, out encounter))
        {
            yield break;
        }

        encounter.OnPhaseReportReceived(order.PhaseReport);
    }

    /// <summary>
    /// Records on the node which empire is planning an encounter there, logging if the node cannot
    /// be found.
    /// </summary>
    private IEnumerator SetEmpirePlanningEncounterProcessor(OrderSetEmpirePlanningEncounter order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);

        GameNode gameNode;
        if (!gameEntityRepositoryService.TryGetValue<GameNode>(order.NodeGUID, out gameNode))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.NodeGUID
                });

            yield break;
        }

        gameNode.EmpirePlanningEncounterIndex = order.EmpireIndex;
    }

    /// <summary>
    /// Applies the order's mode to each listed contender. A Retreat order switches the whole
    /// encounter to Retreat immediately.
    /// </summary>
    private IEnumerator SetEncounterContendersModeProcessor(OrderSetEncounterContendersMode order)
    {
        IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepository == null)
        {
            yield break;
        }

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        Encounter encounter = null;
        if (!encounterRepository.TryGetValue(order.EncounterGUID, out encounter))
        {
            yield break;
        }

        if (order.EncounterMode == EncounterMode.Retreat)
        {
            encounter.EncounterMode = EncounterMode.Retreat;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();

        // An out-of-range group index or an empire with no contender in that group stops the loop,
        // leaving earlier contenders already updated.
        for (int dataIndex = 0; dataIndex < order.ContendersData.Count; dataIndex++)
        {
            OrderSetEncounterContendersMode.EncounterContenderData data = order.ContendersData[dataIndex];
            if (0 > data.GroupIndex || data.GroupIndex >= encounter.Groups.Length)
            {
                yield break;
            }

            EncounterGroup group = encounter.Groups[data.GroupIndex];

            EncounterContender contender = group.GetContenderByEmpireIndex(data.EmpireIndex);
            if (contender == null)
            {
                yield break;
            }

            contender.EncounterMode = order.EncounterMode;
            // Outside Retreat, the encounter's own mode follows only the contender owned by the
            // local active player's empire.
            if (encounter.EncounterMode != EncounterMode.Retreat && contender.Empire.Index == playerControllerRepositoryService.ActivePlayerController.Empire.Index)
            {
                encounter.EncounterMode = order.EncounterMode;
            }
        }
    }
}
