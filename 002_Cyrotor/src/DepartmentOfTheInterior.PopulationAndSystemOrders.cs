/*
 * Holds the pre-processor and processor pairs for population, system and naming orders owned by
 * the empire's interior agency. Each preprocessor checks an order against the current game state,
 * logs a warning and returns false when it fails, and may write computed results back into the
 * order. Its processor is a coroutine that looks up the entities again, logs an error and stops
 * with yield break when a lookup fails, and then applies the change. Some processors read fields
 * that only their preprocessor fills in, such as DeliveryInfos or InfluenceCost. They therefore
 * need the preprocessor to have run on the same order object first. Shared state includes the
 * entity repository, the treasury agency, the queue of commands waiting for the home system and
 * the default star-system happiness set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;
using Base.Simulation.Game.Orders.GameClient;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
    /// <summary>
    /// Plans a delivery from the fleet into the colonized system, one ship at a time in
    /// ShipsIncludingHero order. Each ship's growth stock and population are capped by the capacity
    /// the system has left, and that capacity shrinks as earlier ships use it, so earlier ships
    /// take priority. The plan is stored in order.DeliveryInfos. The method fails if the fleet or
    /// system is missing or no ship has anything that fits.
    /// </summary>
    private bool DeliverPopulationPreprocessor(OrderDeliverPopulation order)
    {
        if (!this.gameEntityRepository.Target.TryGetValue<Fleet>(order.FleetGUID, out Fleet fleet))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.FleetGUID
            });
            return false;
        }
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.SystemGUID, out ColonizedStarSystem star))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.SystemGUID
            });
            return false;
        }
        List<OrderDeliverPopulation.DeliveryInfo> deliveryInfos = new List<OrderDeliverPopulation.DeliveryInfo>();
        List<TransitingPopulation> deliveredPopulations = new List<TransitingPopulation>();
        // Both budgets are shared by every ship in the loop below. For example, with
        // MaximumPopulationCount 10 and PopulationCount 7, 3 slots are free. If the count already
        // exceeds the maximum, the value is negative, and the deliveredCount > 0 test below then
        // skips every population.
        int freePopulationSlots = star.MaximumPopulationCount - star.PopulationCount;
        float freeGrowthStock = star.MaximumSystemGrowthStock - star.SystemGrowthStock;
        foreach (Ship ship in fleet.ShipsIncludingHero)
        {
            OrderDeliverPopulation.DeliveryInfo deliveryInfo = new OrderDeliverPopulation.DeliveryInfo();
            deliveryInfo.ShipGUID = ship.GUID;
            float automatedShipGrowthStock = ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock);
            // Worked example: 50 free growth and ships holding 30 then 40 deliver 30, then 20,
            // leaving a budget of 0 for any later ship.
            float deliveredGrowthStock = Math.Min(freeGrowthStock, automatedShipGrowthStock);
            deliveryInfo.GrowthStock = deliveredGrowthStock;
            freeGrowthStock -= deliveredGrowthStock;
            // One buffer is reused for every ship. The ToArray call after the loop gives each
            // DeliveryInfo its own array, so clearing the buffer here does not touch earlier
            // ships' results.
            deliveredPopulations.Clear();
            if (ship.PopulationOnBoard != null)
            {
                for (int i = 0; i < ship.PopulationOnBoard.Length; i++)
                {
                    TransitingPopulation transitingPopulation = ship.PopulationOnBoard[i];
                    // Example: with 3 free slots and a ship carrying affinity A ×2 and B ×4, the
                    // plan becomes A ×2 and then B ×1, and the slots fall to 0. Later entries and
                    // ships then compute 0 and add nothing.
                    int deliveredCount = Math.Min(freePopulationSlots, transitingPopulation.Count);
                    if (deliveredCount > 0)
                    {
                        freePopulationSlots -= deliveredCount;
                        // Only the affinity and the planned count go into the plan. The ship's own
                        // TransitingPopulation entries are not changed here; the processor
                        // decrements them.
                        deliveredPopulations.Add(new TransitingPopulation(transitingPopulation.Affinity, deliveredCount, false));
                    }
                }
            }
            deliveryInfo.Populations = deliveredPopulations.ToArray();
            // Ships that contribute neither growth nor population are left out, so every entry in
            // DeliveryInfos carries something to unload.
            if (deliveryInfo.GrowthStock > 0f || deliveryInfo.Populations.Length > 0)
            {
                deliveryInfos.Add(deliveryInfo);
            }
        }
        // An empty plan rejects the order, so the processor never runs with an empty DeliveryInfos
        // array.
        if (deliveryInfos.Count == 0)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There is nothing to deliver", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        order.DeliveryInfos = deliveryInfos.ToArray();
        return true;
    }

    /// <summary>
    /// Applies order.DeliveryInfos as the preprocessor computed them. For each ship it moves the
    /// planned populations into the system, reduces or removes the matching groups on board, and
    /// recomputes the ship's population count property. It then moves the planned growth stock and
    /// subtracts it from the ship. When all ships are done, the fleet is refreshed and the delivery
    /// flags on its automated delivery action are cleared.
    /// </summary>
    private IEnumerator DeliverPopulationProcessor(OrderDeliverPopulation order)
    {
        Game.AssertNotNull(order);
        order.Log();
        if (!this.gameEntityRepository.Target.TryGetValue<Fleet>(order.FleetGUID, out Fleet fleet))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.FleetGUID
            });
            yield break;
        }
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.SystemGUID, out ColonizedStarSystem star))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.SystemGUID
            });
            yield break;
        }
        DepartmentOfLabour departmentOfLabour = fleet.Empire.GetAgency<DepartmentOfLabour>();
        Game.AssertNotNull(departmentOfLabour);
        // The fleet may have no automated delivery action; every use of fleetAction below is
        // guarded against null.
        AutomatedDeliveryFleetAction fleetAction = departmentOfLabour.GetEntityActionByEntityAndType<AutomatedDeliveryFleetAction>(fleet);
        if (fleetAction != null)
        {
            // Set before any transfer and cleared only after every ship is handled, so the action
            // shows as delivering for the whole loop.
            fleetAction.IsDelivering = true;
        }
        // Working list reused for each ship. It is rebuilt from that ship's PopulationOnBoard
        // before being edited and then written back.
        List<TransitingPopulation> populationsOnBoard = new List<TransitingPopulation>();
        for (int i = 0; i < order.DeliveryInfos.Length; i++)
        {
            OrderDeliverPopulation.DeliveryInfo deliveryInfo = order.DeliveryInfos[i];
            if (!this.gameEntityRepository.Target.TryGetValue<Ship>(deliveryInfo.ShipGUID, out Ship ship))
            {
                Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    deliveryInfo.ShipGUID
                });
                yield break;
            }
            if (ship.PopulationOnBoard != null)
            {
                populationsOnBoard.Clear();
                // The list holds the same TransitingPopulation objects as the ship's array.
                // Decrementing Count below changes those objects, while removing an entry only
                // affects the list until it is written back.
                populationsOnBoard.AddRange(ship.PopulationOnBoard);
                for (int j = 0; j < deliveryInfo.Populations.Length; j++)
                {
                    TransitingPopulation deliveredPopulation = deliveryInfo.Populations[j];
                    TransitingPopulation transitingPopulation = null;
                    for (int k = 0; k < populationsOnBoard.Count; k++)
                    {
                        // The first group on board with a matching affinity is the one that gets
                        // reduced.
                        if (populationsOnBoard[k].Affinity == deliveredPopulation.Affinity)
                        {
                            transitingPopulation = populationsOnBoard[k];
                            break;
                        }
                    }
                    // A planned affinity no longer found on board stops the whole processor. Ships
                    // and groups handled earlier in this call keep their changes.
                    if (transitingPopulation == null)
                    {
                        Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve population {2} on {3}", new object[]
                        {
                            this.empire,
                            order.GetType(),
                            deliveredPopulation.Affinity,
                            ship
                        });
                        yield break;
                    }
                    // The system receives the planned count before the ship's group is reduced by
                    // the same amount on the next line.
                    TransferPopulationOnStarSystem(star, deliveredPopulation.Affinity, deliveredPopulation.Count, null, false);
                    transitingPopulation.Count -= deliveredPopulation.Count;
                    // Emptied groups are disposed and dropped, so the array written back below
                    // holds only groups with people left. Example: A ×2 fully delivered is
                    // removed, and B ×4 minus 1 stays as B ×3.
                    if (transitingPopulation.Count == 0)
                    {
                        transitingPopulation.Dispose();
                        populationsOnBoard.Remove(transitingPopulation);
                    }
                }
                // Sums the groups still on board so AutomatedShipPopulationCount matches
                // PopulationOnBoard. In the example above this gives 3.
                int populationOnBoardCount = 0;
                for (int m = 0; m < populationsOnBoard.Count; m++)
                {
                    populationOnBoardCount += populationsOnBoard[m].Count;
                }
                ship.PopulationOnBoard = populationsOnBoard.ToArray();
                ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipPopulationCount, (float)populationOnBoardCount);
            }
            // Growth is moved even for ships with no PopulationOnBoard array, since growth-only
            // entries are allowed by the preprocessor.
            star.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, deliveryInfo.GrowthStock, true);
            float automatedShipGrowthStock = ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock);
            // Takes the delivered growth off the ship's base value. Example: a ship holding 30
            // that delivered 30 is set to 0.
            ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipGrowthStock, automatedShipGrowthStock - deliveryInfo.GrowthStock);
        }
        // Refreshed once, after all ships have changed, so the fleet's derived values and visuals
        // reflect the whole delivery.
        fleet.Refresh(false);
        fleet.OnVisualChanged();
        if (fleetAction != null)
        {
            fleetAction.IsDelivering = false;
            fleetAction.HasPendingDeliveryOrder = false;
        }
    }

    /// <summary>
    /// Accepts the order only when the bubble GUID is valid, the bubble exists in the entity
    /// repository, and its empire has the same Index as this agency's empire.
    /// </summary>
    private bool DestroyTimeBubblePreprocessor(OrderDestroyTimeBubble order)
    {
        if (!order.TimeBubbleGUID.IsValid)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Time bubble GUID is invalid", new object[]
            {
                base.Empire,
                order.GetType()
            });
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.TimeBubbleGUID, out TimeBubble timeBubble))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.TimeBubbleGUID
            });
            return false;
        }
        // Ownership is compared by empire Index, not by object reference.
        if (timeBubble.Empire.Index != base.Empire.Index)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot destroy time bubbles from other empires", new object[]
            {
                this.empire,
                order.GetType(),
                order.TimeBubbleGUID
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs the same three checks as the preprocessor at processing time, logging errors instead of
    /// warnings. Only if all pass does it hand the bubble to DestroyTimeBubble.
    /// </summary>
    private IEnumerator DestroyTimeBubbleProcessor(OrderDestroyTimeBubble order)
    {
        Game.AssertNotNull(order);
        order.Log();
        if (!order.TimeBubbleGUID.IsValid)
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Time bubble GUID is invalid", new object[]
            {
                base.Empire,
                order.GetType()
            });
            yield break;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.TimeBubbleGUID, out TimeBubble timeBubble))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.TimeBubbleGUID
            });
            yield break;
        }
        if (timeBubble.Empire.Index != base.Empire.Index)
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot destroy time bubbles from other empires", new object[]
            {
                this.empire,
                order.GetType(),
                order.TimeBubbleGUID
            });
            yield break;
        }
        DestroyTimeBubble(timeBubble);
    }

    /// <summary>
    /// Rejects enrolment when manpower is already at or above the maximum. Otherwise
    /// CalculateEnrollCosts returns the manpower gain and fills in the influence cost and the
    /// growth cost per system. The influence cost must be affordable from the empire's
    /// EmpireEmpirePoint resource. All three results are stored in the order for EnrollProcessor.
    /// </summary>
    private bool EnrollPreprocessor(OrderEnroll order)
    {
        Game.AssertNotNull(order);
        float manpowerStock = this.empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        float maximumManpowerStock = this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
        // Stock equal to the maximum also counts as full, so an order is never accepted that could
        // only be clamped back to the same value.
        if (manpowerStock >= maximumManpowerStock)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Manpower is already full", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        float influenceCost = 0f;
        // Passed by ref together with influenceCost, and both are filled by CalculateEnrollCosts.
        // The dictionary is keyed by colonized star system GUID, with the growth each system pays.
        Dictionary<GameEntityGUID, float> dictionary = new Dictionary<GameEntityGUID, float>();
        float manpowerGain = this.CalculateEnrollCosts(ref influenceCost, ref dictionary);
        // A gain of zero or less is rejected, so the processor never pays costs for nothing.
        if (manpowerGain <= 0f)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Manpower gain = {2}", new object[]
            {
                this.empire,
                order.GetType(),
                manpowerGain
            });
            return false;
        }
        // A negative amount means a withdrawal. It is passed by ref, so the amount logged on
        // failure is whatever the call left in it.
        float signedInfluenceCost = -influenceCost;
        Game.AssertNotNull(departmentOfTheTreasury);
        if (!departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref signedInfluenceCost))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[]
            {
                this.empire,
                order.GetType(),
                signedInfluenceCost,
                DepartmentOfTheTreasury.Resources.EmpireEmpirePoint
            });
            return false;
        }
        // The processor uses these stored values as they are and does not call
        // CalculateEnrollCosts again.
        order.InfluenceCost = influenceCost;
        order.SystemGrowthCostByGUID = dictionary;
        order.ManpowerGain = manpowerGain;
        return true;
    }

    /// <summary>
    /// Pays the costs stored by EnrollPreprocessor: first the growth from each listed system, then
    /// the influence. It then adds the stored manpower gain, clamped to the current maximum.
    /// </summary>
    private IEnumerator EnrollProcessor(OrderEnroll order)
    {
        order.Log();
        Game.AssertNotNull(order.SystemGrowthCostByGUID);
        Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);
        // Systems are charged one by one. A missing system stops the processor, and systems
        // charged before it stay charged.
        foreach (KeyValuePair<GameEntityGUID, float> systemGrowthCost in order.SystemGrowthCostByGUID)
        {
            if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(systemGrowthCost.Key, out ColonizedStarSystem colonizedStarSystem))
            {
                Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    systemGrowthCost.Key
                });
                yield break;
            }
            // The negated value withdraws that system's share of the growth cost.
            colonizedStarSystem.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, -systemGrowthCost.Value, true);
        }
        Game.AssertNotNull(this.departmentOfTheTreasury);
        if (!this.departmentOfTheTreasury.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -order.InfluenceCost))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[]
            {
                this.empire,
                order.GetType(),
                -order.InfluenceCost,
                DepartmentOfTheTreasury.Resources.EmpireEmpirePoint
            });
            yield break;
        }
        float manpowerStock = this.empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        float maximumManpowerStock = this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
        manpowerStock += order.ManpowerGain;
        // Clamp example: stock 80, gain 30 and maximum 100 give 100, not 110.
        manpowerStock = Math.Min(manpowerStock, maximumManpowerStock);
        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.EmpireManpowerStock, manpowerStock);
        // Refreshes the empire after the base value changes, so properties derived from manpower
        // are recomputed.
        this.empire.Refresh(false);
        yield break;
    }

    /// <summary>
    /// Nothing is checked beyond the null assertion, so any non-null order is accepted.
    /// </summary>
    private bool ExecuteCommandsWaitingForHomeSystemPreprocessor(OrderExecuteCommandsWaitingForHomeSystem order)
    {
        Game.AssertNotNull(order);
        return true;
    }

    private IEnumerator ExecuteCommandsWaitingForHomeSystemProcessor(OrderExecuteCommandsWaitingForHomeSystem order)
    {
        order.Log();
        Game.AssertNotNull(this.CommandsWaitingForHomeSystem);
        // Runs every queued faction trait command for this empire, in queue order.
        for (int i = 0; i < this.CommandsWaitingForHomeSystem.Count; i++)
        {
            this.Game.ServerExecuteFactionTraitCommand(this.empire, this.CommandsWaitingForHomeSystem[i], false, false);
        }
        // The queue is cleared after all commands run, so a later order of this type does not run
        // them again.
        this.CommandsWaitingForHomeSystem.Clear();
        yield break;
    }

    /// <summary>
    /// Checks only that the GUID is valid, that it resolves to an entity, and that the entity is a
    /// Planet.
    /// </summary>
    private bool RenamePlanetPreprocessor(OrderRenamePlanet order)
    {
        if (!order.PlanetGUID.IsValid)
        {
            Game.LogError("The planet GUID is not valid", new object[0]);
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.PlanetGUID, out IGameEntity gameEntity))
        {
            Game.LogError("The planet couldn't be fetched from the entity repository.", new object[0]);
            return false;
        }
        Planet planet;
        if ((planet = (gameEntity as Planet)) == null)
        {
            Game.LogError("The game entity is not a Planet.", new object[0]);
            return false;
        }
        return true;
    }

    private IEnumerator RenamePlanetProcessor(OrderRenamePlanet order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.PlanetGUID, out IGameEntity gameEntity))
        {
            Game.LogWarning("The planet couldn't be fetched from the entity repository.", new object[0]);
            yield break;
        }
        Planet planet;
        if ((planet = (gameEntity as Planet)) == null)
        {
            Game.LogWarning("The game entity is not a Planet.", new object[0]);
            yield break;
        }
        // The order's name is stored as given; nothing in this method checks its content.
        planet.UserDefinedName = order.PlanetName;
        yield break;
    }

    /// <summary>
    /// Checks only that the GUID is valid, that it resolves to an entity, and that the entity is a
    /// StarSystemNode.
    /// </summary>
    private bool RenameStarSystemPreprocessor(OrderRenameStarSystem order)
    {
        if (!order.SystemGUID.IsValid)
        {
            Game.LogError("The system GUID is not valid", new object[0]);
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.SystemGUID, out IGameEntity gameEntity))
        {
            Game.LogError("The star system node couldn't be fetched from the entity repository.", new object[0]);
            return false;
        }
        StarSystemNode starSystemNode;
        if ((starSystemNode = (gameEntity as StarSystemNode)) == null)
        {
            Game.LogError("The game entity is not a StarSystemNode.", new object[0]);
            return false;
        }
        return true;
    }

    private IEnumerator RenameStarSystemProcessor(OrderRenameStarSystem order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.SystemGUID, out IGameEntity gameEntity))
        {
            Game.LogWarning("The star system couldn't be fetched from the entity repository.", new object[0]);
            yield break;
        }
        StarSystemNode starSystemNode;
        if ((starSystemNode = (gameEntity as StarSystemNode)) == null)
        {
            Game.LogWarning("The game entity is not a StarSystemNode.", new object[0]);
            yield break;
        }
        // The new name is written to the star system node, not to a ColonizedStarSystem.
        starSystemNode.Name = order.SystemName;
        yield break;
    }

    /// <summary>
    /// Accepts a full new layout of the system's populations. The system must be a
    /// ColonizedStarSystem of this empire, and the order must give at least one descriptor. Each
    /// descriptor must name a planet colonized in that system. The described counts must add up
    /// exactly to the current PopulationCount, so people are only moved between planets, never
    /// created or removed.
    /// </summary>
    private bool ReorganizePopulationsOnSystemPreprocessor(OrderReorganizePopulationsOnSystem order)
    {
        Game.AssertNotNull(order);
        if (!order.StarSystemGUID.IsValid)
        {
            Game.LogError("Preprocessor failed because the provided GUID is not valid.", new object[0]);
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        IGameEntity entity = null;
        if (!gameEntityRepositoryService.TryGetValue(order.StarSystemGUID, out entity))
        {
            Game.LogWarning("Preprocessor failed because the star system could not be retrieved from the repository.", new object[0]);
            return false;
        }
        ColonizedStarSystem colonizedStarSystem;
        if ((colonizedStarSystem = (entity as ColonizedStarSystem)) == null)
        {
            Game.LogError("Preprocessor failed because the star system is not of type ColonizedStarSystem.", new object[0]);
            return false;
        }
        // Ownership is a reference comparison between the system's empire and this agency's
        // empire.
        if (colonizedStarSystem.Empire != base.Empire)
        {
            Game.LogWarning("Preprocessor failed because the star system #{0} does not belong to this empire.", new object[]
            {
                colonizedStarSystem.GUID
            });
            return false;
        }
        if (order.PopulationDescriptors == null || order.PopulationDescriptors.Count == 0)
        {
            Game.LogWarning("Preprocessor failed because the order does not provide population descriptors.", new object[0]);
            return false;
        }
        int describedPopulationCount = 0;
        for (int i = 0; i < order.PopulationDescriptors.Count; i++)
        {
            if (colonizedStarSystem.GetColonizedPlanet(order.PopulationDescriptors[i].PlanetGUID) == null)
            {
                Game.LogWarning("Preprocessor failed because planet #{0} is not colonized or not present in the system #{1}.", new object[]
                {
                    order.PopulationDescriptors[i].PlanetGUID,
                    colonizedStarSystem.GUID
                });
                return false;
            }
            // Several descriptors may name the same planet; their counts simply add up. Example: a
            // system of 6 accepts planet A 4 and planet B 2, but rejects A 4 and B 3 (7).
            describedPopulationCount += order.PopulationDescriptors[i].Count;
        }
        if (describedPopulationCount != colonizedStarSystem.PopulationCount)
        {
            Game.LogWarning("Preprocessor failed because the number of new population ({0}) is different from the number of current populations ({1}).", new object[]
            {
                describedPopulationCount,
                colonizedStarSystem.PopulationCount
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the system from the descriptors. Every colonized planet first loses all its
    /// populations, then each descriptor adds its affinity and count to its planet. Here only the
    /// GUID, the repository lookup and the type are checked. Ownership and the total count are
    /// checked only by the preprocessor.
    /// </summary>
    private IEnumerator ReorganizePopulationsOnSystemProcessor(OrderReorganizePopulationsOnSystem order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        Game.AssertNotNull(order);
        if (!order.StarSystemGUID.IsValid)
        {
            Game.LogError("Processor failed because the provided GUID is not valid.", new object[0]);
            yield break;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        IGameEntity starSystem = null;
        if (!gameEntityRepositoryService.TryGetValue(order.StarSystemGUID, out starSystem))
        {
            Game.LogError("Processor failed because the star system could not be retrieved from the repository.", new object[0]);
            yield break;
        }
        ColonizedStarSystem colonizedStarSystem;
        if ((colonizedStarSystem = (starSystem as ColonizedStarSystem)) == null)
        {
            Game.LogError("Processor failed because the star system #{0} is not of type ColonizedStarSystem.", new object[]
            {
                order.StarSystemGUID
            });
            yield break;
        }
        for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
        {
            ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[i];
            // The planets are cleared first, so the descriptors give the complete final layout
            // rather than additions to it.
            colonizedPlanet.DestroyAllPopulations();
            colonizedPlanet.Refresh(true);
        }
        for (int j = 0; j < order.PopulationDescriptors.Count; j++)
        {
            ColonizedPlanet targetPlanet = colonizedStarSystem.GetColonizedPlanet(order.PopulationDescriptors[j].PlanetGUID);
            // A descriptor whose planet is gone is logged and skipped while the others are still
            // applied, so the system can end with fewer people than it had.
            if (targetPlanet == null)
            {
                Game.LogError("Processord failed because planet #{0} is not part of the system #{1}", new object[]
                {
                    order.PopulationDescriptors[j].PlanetGUID,
                    colonizedStarSystem.GUID
                });
            }
            else
            {
                targetPlanet.AddPopulation(order.PopulationDescriptors[j].AffinityName, order.PopulationDescriptors[j].Count);
            }
        }
        // Refreshed once, after every planet has been rebuilt.
        colonizedStarSystem.Refresh(false);
    }

    /// <summary>
    /// Accepts the order only for a MajorEmpire, and only when the happiness status set database
    /// exists and contains the given definition name.
    /// </summary>
    private bool SetDefaultHappinessStatusSetDefinitionPreprocessor(OrderSetDefaultHappinessStatusSetDefinition order)
    {
        Game.AssertNotNull(order);
        if (!(base.Empire is MajorEmpire))
        {
            Game.LogWarning("Preprocessor failed because the empire is not a major empire.", new object[0]);
            return false;
        }
        IDatabase<HappinessStatusSetDefinition> database = Databases.GetDatabase<HappinessStatusSetDefinition>(false);
        if (database == null)
        {
            Game.LogWarning("Preprocessor failed because the happiness status set database is not available.", new object[0]);
            return false;
        }
        HappinessStatusSetDefinition value;
        if (!database.TryGetValue(order.HappinessStatusSetDefinitionName, out value))
        {
            Game.LogWarning("Preprocessor failed because the happiness status set definition {0} is not in the database.", new object[]
            {
                order.HappinessStatusSetDefinitionName
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Looks up the definition again and applies it by its DefaultClass. If that is the empire
    /// class, it becomes the major empire's default set and, if OverrideCurrentStatus is set, its
    /// current set too. Otherwise it becomes this agency's default for colonized star systems. In
    /// that case each of the empire's systems takes it as its current set when overriding, and
    /// every system refreshes its happiness either way.
    /// </summary>
    private IEnumerator SetDefaultHappinessStatusSetDefinitionProcessor(OrderSetDefaultHappinessStatusSetDefinition order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        MajorEmpire majorEmpire;
        if ((majorEmpire = (base.Empire as MajorEmpire)) == null)
        {
            Game.LogError("Preprocessor failed because the empire is not a major empire.", new object[0]);
            yield break;
        }
        IDatabase<HappinessStatusSetDefinition> happinessStatusSetDefinitionDatabase = Databases.GetDatabase<HappinessStatusSetDefinition>(false);
        if (happinessStatusSetDefinitionDatabase == null)
        {
            Game.LogError("Preprocessor failed because the happiness status set database is not available.", new object[0]);
            yield break;
        }
        HappinessStatusSetDefinition newDefinition;
        if (!happinessStatusSetDefinitionDatabase.TryGetValue(order.HappinessStatusSetDefinitionName, out newDefinition))
        {
            Game.LogError("Preprocessor failed because the happiness status set definition {0} is not in the database.", new object[]
            {
                order.HappinessStatusSetDefinitionName
            });
            yield break;
        }
        // Any DefaultClass other than the empire's simulation class is handled as a star-system
        // definition.
        if (newDefinition.DefaultClass == global::Empire.SimulationObjectClass)
        {
            majorEmpire.DefaultHappinessStatusSet = newDefinition;
            if (order.OverrideCurrentStatus)
            {
                majorEmpire.CurrentHappinessStatusSet = newDefinition;
            }
            // Refreshed even when only the default changed, so the current status is re-evaluated
            // against the new default.
            majorEmpire.RefreshHappinessStatus();
        }
        else
        {
            this.DefaultColonizedStarSystemHappinessStatusSet = newDefinition;
            foreach (ColonizedStarSystem colonizedStarSystem in this.AllColonizedStarSystems)
            {
                if (order.OverrideCurrentStatus)
                {
                    colonizedStarSystem.CurrentHappinessStatusSet = newDefinition;
                }
                colonizedStarSystem.RefreshHappinessStatus(false);
            }
        }
        yield break;
    }

    /// <summary>
    /// Checks that the GUID is valid and resolves to a GameNode. The node must have a
    /// DiscoveryStatuses array, and EmpireIndex must be inside it; with 4 entries, only indices 0
    /// to 3 pass.
    /// </summary>
    private bool SetGameNodeDiscoveryStatusPreprocessor(OrderSetGameNodeDiscoveryStatus order)
    {
        if (!order.NodeGUID.IsValid)
        {
            Game.LogWarning("The game node GUID is not valid", new object[0]);
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.NodeGUID, out IGameEntity gameEntity))
        {
            Game.LogWarning("The game node couldn't be fetched from the entity repository.", new object[0]);
            return false;
        }
        GameNode gameNode;
        if ((gameNode = (gameEntity as GameNode)) == null)
        {
            Game.LogWarning("The game entity is not a GameNode.", new object[0]);
            return false;
        }
        if (gameNode.DiscoveryStatuses == null || order.EmpireIndex < 0 || order.EmpireIndex >= gameNode.DiscoveryStatuses.Length)
        {
            Game.LogWarning("The empire index {0} is out of range.", new object[]
            {
                order.EmpireIndex
            });
            return false;
        }
        return true;
    }

    private IEnumerator SetGameNodeDiscoveryStatusProcessor(OrderSetGameNodeDiscoveryStatus order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue(order.NodeGUID, out IGameEntity gameEntity))
        {
            Game.LogError("The game node couldn't be fetched from the entity repository.", new object[0]);
            yield break;
        }
        GameNode gameNode;
        if ((gameNode = (gameEntity as GameNode)) == null)
        {
            Game.LogError("The game entity is not a GameNode.", new object[0]);
            yield break;
        }
        if (gameNode.DiscoveryStatuses == null || order.EmpireIndex < 0 || order.EmpireIndex >= gameNode.DiscoveryStatuses.Length)
        {
            Game.LogError("The empire index {0} is out of range.", new object[]
            {
                order.EmpireIndex
            });
            yield break;
        }
        // Only the flag of the given empire on this node changes; all other empires' entries are
        // kept.
        gameNode.DiscoveryStatuses[order.EmpireIndex] = order.Discovered;
        yield break;
    }

    /// <summary>
    /// Checks only that the planet exists. The stock value in the order is not range-checked here.
    /// </summary>
    private bool SetPlanetDepletionPreprocessor(OrderSetPlanetDepletion order)
    {
        if (!this.gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out Planet planet))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.PlanetGUID
            });
            return false;
        }
        return true;
    }

    private IEnumerator SetPlanetDepletionProcessor(OrderSetPlanetDepletion order)
    {
        Game.AssertNotNull(order);
        order.Log();
        if (!this.gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out Planet planet))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.PlanetGUID
            });
            yield break;
        }
        // The same DepletionPoints base value goes on the planet and, if it has one, on its
        // ColonizedPlanet, and each is refreshed, so both entities report the same depletion.
        planet.SetPropertyBaseValue(SimulationProperties.Planet.DepletionPoints, order.Stock);
        planet.Refresh(true);
        if (planet.ColonizedPlanet != null)
        {
            planet.ColonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.DepletionPoints, order.Stock);
            planet.ColonizedPlanet.Refresh(true);
        }
        yield break;
    }
}
