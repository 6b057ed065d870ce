/*
 * Validates and applies a set of fleet and play-deck orders for an empire, and keeps the empire's
 * encounter play deck and play-selection statistics. Each order kind has a preprocessor and a
 * processor. The preprocessor returns false to reject the order after logging a warning, and it
 * may write server-chosen data into the order: new GUIDs, the create-new-fleet flag, or the list
 * of ships to retrofit. The processor is a coroutine that reads that data back, checks again what
 * it needs, and logs an error and stops with yield break when a lookup fails. State shared across
 * the methods includes the game entity repository, the playDeckController and the play-selection
 * dictionaries.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Xna.Simulation;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
    #region TransferShips function

    /// <summary>
    /// Checks a ship transfer before it runs and returns false on the first failing check. When
    /// DestinationGarrisonGUID is unset, it also marks the order to create a new fleet and gives
    /// that fleet a fresh GUID. Ship checks cover existence, type, hero ships, attached
    /// motherships, whether the source fleet can be modified, and disband-only sources. It then
    /// checks the command point cap, posts privateer orders for a new fleet, and checks the hero
    /// assignment if the order carries a hero.
    /// </summary>
    private bool TransferShipsPreprocessor(OrderTransferShips order)
    {
        Game.AssertNotNull(order);

        // No transfer when there are no ships to transfer
        if (order.ShipGUIDs.Count == 0)
        {
            if (!order.HeroGUID.IsValid)
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: No ships were selected for transfer.", new object[] { this.empire, order.GetType() });
                return false;
            }
        }

        // garrison stays null when a new fleet is to be created, and the later checks read a null
        // garrison as "new fleet".
        Garrison garrison = null;
        if (order.DestinationGarrisonGUID.IsValid)
        {
            IGameEntity gameEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.DestinationGarrisonGUID, out gameEntity))
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { this.empire, order.GetType(), order.DestinationGarrisonGUID });
                return false;
            }

            garrison = (gameEntity as Garrison);
            if (garrison == null)
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is not of type Garrison.", new object[] { this.empire, order.GetType(), gameEntity });
                return false;
            }

            // A Hangar destination must stand on one of this empire's star systems whose state is
            // Colony. Otherwise the transfer is refused.
            Hangar destinationHangar = garrison as Hangar;
            if (destinationHangar != null)
            {
                Game.AssertNotNull(this.departmentOfTheInterior);
                ColonizedStarSystem starSystem = this.departmentOfTheInterior.GetStarSystem(destinationHangar.NodePosition, false);
                if (starSystem == null || starSystem.State != StarSystemState.Colony)
                {
                    Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a colony.", new object[] { this.empire, order.GetType(), starSystem });
                    return false;
                }
            }
        }
        else
        {
            // Both values are written back into the order, because the processor creates the fleet
            // under exactly this GUID.
            order.MustCreateDestinationFleet = true;
            order.DestinationGarrisonGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.DestinationGarrisonGUID.IsValid)
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate a valid GUID for the new Fleet.", new object[] { this.empire, order.GetType() });
                return false;
            }
        }

        // privateer records whether any source fleet is privateering. checkCommandPoints totals
        // the points the destination would hold after the transfer.
        bool privateer = false;
        float checkCommandPoints = 0f;
        for (int i = 0; i < order.ShipGUIDs.Count; i++)
        {
            IGameEntity shipEntity = null;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUIDs[i], out shipEntity))
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", new object[] { this.empire, order.GetType(), order.ShipGUIDs[i] });
                return false;
            }

            Ship ship = shipEntity as Ship;
            if (ship == null)
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship.", new object[] { this.empire, order.GetType(), shipEntity });
                return false;
            }

            if (ship is HeroShip) // Hero ships are not transferred
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is a Hero ship and cannot be transferred.", new object[] { this.empire, order.GetType(), ship });
                return false;
            }

            if (AttachMothershipFleetAction.IsMothershipAttached(ship))
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is an attached mothership and cannot be transferred.", new object[] { this.empire, order.GetType(), ship });
                return false;
            }

            // Ships already in the destination are not added here, since the destination's own
            // CommandPoints already counts them. Example: the destination holds 4 points and the
            // order lists ships of 2 and 3 points, where the 3-point ship is already inside it.
            // The total is then 2 + 4 = 6.
            if (ship.Garrison != garrison)
            {
                checkCommandPoints += ship.CommandPoints;
            }

            Fleet fleet = ship.Garrison as Fleet;
            if (fleet != null)
            {
                if (!fleet.CanBeModified)
                {
                    Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, or readonly).", new object[] { this.empire, order.GetType(), fleet });
                    return false;
                }

                privateer |= fleet.IsPrivateering;
            }

            // A disband-only garrison may hand its ships only to a Hangar. Moving them to any
            // other destination is refused.
            if (ship.Garrison != null && ship.Garrison.IsDisbandOnly && !(garrison is Hangar))
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} can only disband ships.", new object[] { this.empire, order.GetType(), ship.Garrison });
                return false;
            }
        }

        if (garrison != null)
        {
            checkCommandPoints += garrison.CommandPoints;
        }

        // The cap applies only when the result is a fleet, whether existing or new. For a new
        // fleet the garrison is null, so only the moved ships count toward the limit.
        if (garrison is Fleet || order.MustCreateDestinationFleet)
        {
            if (checkCommandPoints > this.MaximumCommandPoints)
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: Invalid MaximumCommandPoints (has {2}, needs {3})", new object[] { this.empire, order.GetType(), this.MaximumCommandPoints, checkCommandPoints });
                return false;
            }
        }

        // A new fleet built from privateering ships becomes privateering too. For each
        // PrivateerFleetAction known to the labour department, an OrderEntityAction aimed at the
        // new fleet's GUID is posted to the server controller.
        if (order.MustCreateDestinationFleet && privateer)
        {
            DepartmentOfLabour labour = this.empire.GetAgency<DepartmentOfLabour>();
            Game.AssertNotNull(labour);
            IEnumerator<PrivateerFleetAction> privateerActionEnumerator = labour.GetEntityActionsType<PrivateerFleetAction>().GetEnumerator();

            try
            {
                // The enumerator is walked and disposed by hand in try/finally, which is the same
                // as a foreach over the sequence.
                while (privateerActionEnumerator.MoveNext())
                {
                    EntityAction privateerAction = privateerActionEnumerator.Current;
                    Order privateerOrder = new OrderEntityAction(this.empire.Index, privateerAction.Definition.Name, order.DestinationGarrisonGUID);
                    this.empire.PlayerControllers.Server.PostOrder(privateerOrder);
                }
            }
            finally
            {
                if (privateerActionEnumerator != null)
                {
                    privateerActionEnumerator.Dispose();
                }
            }
        }

        // A hero already assigned elsewhere must allow unassignment and must stand on the node
        // given by order.Position. A hero with no assignment skips both checks.
        if (order.HeroGUID.IsValid)
        {
            FailureInfo failureInfo = null;
            Hero hero;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero))
            {
                Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a valid Hero GUID", new object[] { this.empire, order.GetType(), order.HeroGUID });
                return false;
            }

            if (hero.IsAssigned)
            {
              if (!hero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
              {
                    Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be unassigned ({3})", new object[] { this.empire, order.GetType(), order.HeroGUID, failureInfo });
                    return false;
                }

                GameNode gameNode = hero.Role.Assignation.GetGameNode();
                if (gameNode != null && gameNode.NodePosition != order.Position)
                {
                    Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is not on the same node as ships.", new object[] { this.empire, order.GetType(), order.HeroGUID });
                    return false;
                }
            }

            // When moving into an existing garrison, it must be a Fleet. garrison cannot be null
            // here, because a valid DestinationGarrisonGUID either resolved to a Garrison earlier
            // or the method already returned false.
            if (!order.MustCreateDestinationFleet)
            {
                Fleet destinationFleet = garrison as Fleet;
                if (destinationFleet == null)
                {
                    Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: {2} is not of type Fleet.", new object[] { this.empire, order.GetType(), garrison.GUID });
                    return false;
                }

                // Any hero already leading the destination fleet must be removable, and the new
                // hero must be accepted by that fleet.
                if (destinationFleet.AssignedHero != null && !destinationFleet.CanBeUnassignedFrom(out failureInfo))
                {
                    Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: Fleet {2}'s Hero cannot be unassigned ({3}).", new object[] { this.empire, order.GetType(), destinationFleet.GUID, failureInfo });
                    return false;
                }

                if (!destinationFleet.CanHeroBeAssignedTo(hero, out failureInfo))
                {
                    Diagnostics.LogWarning(OrderTransferShips.LogFlags, "[{0}] {1} preprocessor failed: Hero {2} cannot be assigned to Fleet {3} ({4}).", new object[] { this.empire, order.GetType(), hero.GUID, destinationFleet.GUID, failureInfo });
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Applies a validated transfer and needs the DestinationGarrisonGUID set by the preprocessor.
    /// It gathers the ships to move, creates or fetches the destination, moves the ships one at a
    /// time and finally gives the hero the fleet role. Nothing is yielded between steps, so the
    /// whole transfer finishes in the first MoveNext.
    /// </summary>
    private IEnumerator TransferShipsProcessor(OrderTransferShips order)
    {   
        if (order == null)
            throw new ArgumentNullException("order");
        
        order.Log();

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        if (!order.DestinationGarrisonGUID.IsValid)
        {
            Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: DestinationGarrisonGUID is unset.", new object[]{ this.empire, order.GetType() });
            yield break;
        }

        List<Ship> ships = new List<Ship>();
        for (int i = 0; i < order.ShipGUIDs.Count; i++)
        {
            IGameEntity gameEntity = null;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUIDs[i], out gameEntity))
            {
                Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: GameEntity {2} could not be found.", new object[] { this.empire, order.GetType(), order.ShipGUIDs[i] });
                yield break;
            }

            Ship ship = gameEntity as Ship;
            if (ship == null)
            {
                Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: GameEntity {2} is not a Ship.", new object[]{ this.empire, order.GetType(), order.ShipGUIDs[i]});
                yield break;
            }

            // Ships already in the destination are left out of the move list, so they are neither
            // removed nor added again.
            if (ship.Garrison != null && ship.Garrison.GUID == order.DestinationGarrisonGUID)
            {
                continue;
            }

            ships.Add(ship);
        }

        Garrison destinationGarrison = null;
        if (order.MustCreateDestinationFleet)
        {
            // The node is fetched only to confirm that order.Position exists. CreateFleet then
            // builds the fleet at that position under the GUID the preprocessor generated.
            GameNode gameNode = positioningService.GetGameNode(order.Position);
            if (gameNode == null)
            {
                Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: Cannot fetch GameNode from positioning service.", new object[] { this.empire, order.GetType() });
                yield break;
            }
           
            destinationGarrison = this.CreateFleet(order.DestinationGarrisonGUID, order.Position, false, null);
        }
        else
        {
            IGameEntity destinationEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.DestinationGarrisonGUID, out destinationEntity))
            {
                Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: Cannot fetch destination garrison from game entity repository.", new object[] { this.empire, order.GetType() });
                yield break;
            }

            destinationGarrison = destinationEntity as Garrison;
            if (destinationGarrison == null)
            {
                Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: Destination garrison entity is not a Garrison.", new object[] { this.empire, order.GetType() });
                yield break;
            }
        }

        Hangar hangarToDisbandShipsFrom = (destinationGarrison as Hangar);
        // Counts the moved ships per source garrison, so that each RemoveShip call can tell
        // whether it is removing the last of them. Example: two ships leave fleet A, so A starts
        // at 2. The first removal lowers it to 1 and passes true as the third argument. The second
        // lowers it to 0 and passes false.
        Dictionary<GameEntityGUID, int> garrisonsShipCount = new Dictionary<GameEntityGUID, int>();
        for (int j = 0; j < ships.Count; j++)
        {
            Ship countedShip = ships[j];
            if (countedShip.Garrison != null)
            {
                if (!garrisonsShipCount.ContainsKey(countedShip.Garrison.GUID))
                {
                    garrisonsShipCount.Add(countedShip.Garrison.GUID, 0);
                }
                garrisonsShipCount[countedShip.Garrison.GUID]++;
            }
        }

        IEventService eventService;
        eventService = Services.GetService<IEventService>();
        for (int k = 0; k < ships.Count; k++)
        {
            Ship movedShip = ships[k];
            if (movedShip.Garrison != null)
            {
                Fleet sourceFleet = movedShip.Garrison as Fleet;
                garrisonsShipCount[movedShip.Garrison.GUID]--;

                bool lastShip = garrisonsShipCount[movedShip.Garrison.GUID] == 0;
                // The third argument is true for every removal from a garrison except the final
                // one, in the same way AddShip below gets true for every ship except the last.
                movedShip.Garrison.RemoveShip(movedShip, true, !lastShip);

                if (sourceFleet != null)
                {
                    // An emptied source fleet is reported to the DepartmentOfDefense of that
                    // fleet's own empire, looked up through sourceFleet.Empire rather than assumed
                    // to be this instance.
                    if (sourceFleet.IsEmpty)
                    {
                        var department = sourceFleet.Empire.GetAgency<DepartmentOfDefense>();
                        department.OnFleetEmptied(sourceFleet);
                    }

                    if (hangarToDisbandShipsFrom != null && eventService != null) // Notify the disband so that the actual fleet size is accounted for
                    {
                        // This event fires only for ships leaving a Fleet. Ships taken from other
                        // garrison kinds into the hangar raise no event here.
                        eventService.Notify(new EventShipDisbanded(hangarToDisbandShipsFrom.Empire, movedShip, hangarToDisbandShipsFrom, sourceFleet));
                    }
                }
            }

            // Only the final ship in the list is added with false as the second argument.
            bool isLastShip = k == ships.Count - 1;
            destinationGarrison.AddShip(movedShip, !isLastShip);
        }

        // The hero is given the fleet role only after every ship has moved, so a newly created
        // fleet already holds its ships.
        if (order.HeroGUID.IsValid)
        {
            Hero hero;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero))
            {
                Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: {2} is not a valid Hero GUID", new object[] { this.empire, order.GetType(), order.HeroGUID });
                yield break;
            }

            Fleet heroFleet = destinationGarrison as Fleet;
            if (heroFleet == null)
            {
                Diagnostics.LogError(OrderTransferShips.LogFlags, "[{0}] {1} processor failed: {2} is not a valid Fleet GUID", new object[] { this.empire, order.GetType(), order.DestinationGarrisonGUID });
                yield break;
            }

            hero.SetRole(new HeroRole(heroFleet), false);
        }
    }

    #endregion

    #region UnbindPlayFromDeckSlot function

    /// <summary>
    /// Accepts an unbind only for a valid slot index and only when the play database is available.
    /// A missing database rejects the order without a log.
    /// </summary>
    private bool UnbindPlayFromDeckSlotPreprocessor(OrderUnbindPlayFromDeckSlot order)
    {
        if (!this.IsSlotIndexValid(order.DeckSlotIndex))
        {
            Diagnostics.LogWarning(OrderUnbindPlayFromDeckSlot.LogFlags, "The deck slot index is not valid", new object[0]);
            return false;
        }
        IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
        if (database == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Repeats the preprocessor checks, then clears the slot through the controller. When there is
    /// no controller, the order has no effect.
    /// </summary>
    private IEnumerator UnbindPlayFromDeckSlotProcessor(OrderUnbindPlayFromDeckSlot order)
    {
        if (!this.IsSlotIndexValid(order.DeckSlotIndex))
        {
            Diagnostics.LogError(OrderUnbindPlayFromDeckSlot.LogFlags, "The deck slot index is not valid");
            yield break;
        }
        IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
        if (database == null)
        {
            yield break;
        }

        if (this.playDeckController != null)
        {
            this.playDeckController.UnbindPlayFromDeckSlot(order.DeckSlotIndex);
        }
        yield break;
    }
    #endregion

    #region UnlockShipDesign function

    /// <summary>
    /// The design GUID is generated here and stored in the order, and the processor uses that same
    /// value. The definition name is checked only when the database exists. A missing database lets
    /// the order pass.
    /// </summary>
    private bool UnlockShipDesignPreprocessor(OrderUnlockShipDesign order)
    {
        order.ShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
        if (!order.ShipDesignGUID.IsValid)
        {
            Game.LogWarning("The ship design GUID generation failed", new object[0]);
            return false;
        }
        IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
        if (database != null)
        {
            ShipDesignDefinition shipDesignDefinition = null;
            if (!database.TryGetValue(order.ShipDesignDefinitionName, out shipDesignDefinition))
            {
                Game.LogWarning("The ship design definition {0} could not be found", new object[]
                {
                    order.ShipDesignDefinitionName
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Depends on the GUID the preprocessor stored, and repeats the definition lookup under the
    /// same rule. UnlockShipDesign then receives both the name and the GUID.
    /// </summary>
    private IEnumerator UnlockShipDesignProcessor(OrderUnlockShipDesign order)
    {
        if (!order.ShipDesignGUID.IsValid)
        {
            Game.LogError("The ship design GUID generation failed", new object[0]);
            yield break;
        }
        IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
        if (database != null)
        {
            ShipDesignDefinition shipDesignDefinition = null;
            if (!database.TryGetValue(order.ShipDesignDefinitionName, out shipDesignDefinition))
            {
                Game.LogError("The ship design definition {0} could not be found", new object[]
                {
                    order.ShipDesignDefinitionName
                });
                yield break;
            }
        }
        this.UnlockShipDesign(order.ShipDesignDefinitionName, order.ShipDesignGUID);
        yield break;
    }

    #endregion

    #region UpdatePlayDeck function

    /// <summary>
    /// Rejects the update when the empire cannot pay the cost for the current deck, as judged by
    /// DepartmentOfTheTreasury. Every binding must name an existing play or have an empty name, and
    /// must target a valid slot.
    /// </summary>
    private bool UpdatePlayDeckPreprocessor(OrderUpdatePlayDeck order)
    {
        if (!this.CanAffordPlayDeckChangeCost())
        {
            Diagnostics.LogWarning(OrderUpdatePlayDeck.LogFlags, "The empire {0} cannot afford play deck change", new object[]
            {
                order.EmpireIndex
            });
            return false;
        }
        IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
        if (database == null)
        {
            return false;
        }
        for (int i = 0; i < order.SlotBindings.Count; i++)
        {
            EncounterPlayDefinition encounterPlayDefinition = null;
            // An empty or null play name skips the lookup, so such a binding is accepted without a
            // definition.
            if (!StaticString.IsNullOrEmpty(order.SlotBindings[i].PlayName) && !database.TryGetValue(order.SlotBindings[i].PlayName, out encounterPlayDefinition))
            {
                Diagnostics.LogWarning(OrderUpdatePlayDeck.LogFlags, "The play {0} does not exist", new object[]
                {
                    order.SlotBindings[i].PlayName
                });
                return false;
            }
            if (!this.IsSlotIndexValid(order.SlotBindings[i].SlotIndex))
            {
                Diagnostics.LogWarning(OrderUpdatePlayDeck.LogFlags, "the slot index {0} is not valid", new object[]
                {
                    order.SlotBindings[i].SlotIndex
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Binds the slots in list order and calls OnPlayDeckChanged only after every binding has
    /// passed. For a binding with an empty play name, encounterPlayDefinition stays null and is
    /// handed to BindPlayToDeckSlot as is.
    /// </summary>
    private IEnumerator UpdatePlayDeckProcessor(OrderUpdatePlayDeck order)
    {
        IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
        if (database == null)
        {
            yield break;
        }
        for (int i = 0; i < order.SlotBindings.Count; i++)
        {
            EncounterPlayDefinition encounterPlayDefinition = null;
            if (!StaticString.IsNullOrEmpty(order.SlotBindings[i].PlayName) && !database.TryGetValue(order.SlotBindings[i].PlayName, out encounterPlayDefinition))
            {
                Diagnostics.LogError(OrderUpdatePlayDeck.LogFlags, "The play {0} does not exist", new object[]
                {
                    order.SlotBindings[i].PlayName
                });
                yield break;
            }
            if (!this.IsSlotIndexValid(order.SlotBindings[i].SlotIndex))
            {
                Diagnostics.LogError(OrderUpdatePlayDeck.LogFlags, "the slot index {0} is not valid", new object[]
                {
                    order.SlotBindings[i].SlotIndex
                });
                yield break;
            }
            if (this.playDeckController != null)
            {
                this.playDeckController.BindPlayToDeckSlot(order.SlotBindings[i].SlotIndex, encounterPlayDefinition);
            }
        }
        this.OnPlayDeckChanged();
        yield break;
    }

    #endregion

    #region UpgradeStartingShips function

    /// <summary>
    /// Fills the order with every ship in this empire's fleets whose model has a later design
    /// revision. Each entry pairs the ship GUID with the GUID of that latest design. The result may
    /// be empty, and the method always returns true.
    /// </summary>
    private bool UpgradeStartingShipsPreprocessor(OrderUpgradeStartingShips order)
    {
        Game.AssertNotNull(order);
        List<OrderUpgradeStartingShips.ShipRetrofitData> shipsToRetrofit = new List<OrderUpgradeStartingShips.ShipRetrofitData>();
        for (int i = 0; i < this.Fleets.Count; i++)
        {
            for (int j = 0; j < this.Fleets[i].Ships.Count; j++)
            {
                Ship ship = this.Fleets[i].Ships[j];
                // Example: a ship built on revision 1 of its model, with revision 3 as the latest
                // design of that model, is listed with the revision-3 design's GUID. A ship
                // already on revision 3 is left out.
                ShipDesign latestShipDesignOfModel = this.GetLatestShipDesignOfModel(ship.ShipDesign.Model);
                if (latestShipDesignOfModel != null && latestShipDesignOfModel.Revision > ship.ShipDesign.Revision)
                {
                    shipsToRetrofit.Add(new OrderUpgradeStartingShips.ShipRetrofitData(ship.GUID, latestShipDesignOfModel.GUID));
                }
            }
        }
        order.ShipsToRetrofit = shipsToRetrofit.ToArray();
        return true;
    }

    /// <summary>
    /// Retrofits each listed ship to its new design while keeping its manpower at the same fraction
    /// of the maximum. The empire is refreshed once after the loop. A failed ship or design lookup
    /// stops the loop at that entry.
    /// </summary>
    private IEnumerator UpgradeStartingShipsProcessor(OrderUpgradeStartingShips order)
    {
        Game.AssertNotNull(order);
        for (int i = 0; i < order.ShipsToRetrofit.Length; i++)
        {
            Ship ship;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsToRetrofit[i].ShipGUID, out ship))
            {
                Diagnostics.LogError(OrderUpgradeStartingShips.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipsToRetrofit[i].ShipGUID
                });
                yield break;
            }
            ShipDesign shipDesign;
            if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipsToRetrofit[i].NewShipDesignGUID, out shipDesign))
            {
                Diagnostics.LogError(OrderUpgradeStartingShips.LogFlags, "[{0}] {1} processor failed: Could not retrieve ship design #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipsToRetrofit[i].NewShipDesignGUID
                });
                yield break;
            }
            Game.Assert(ship.ShipDesign.Revision != shipDesign.Revision, "Ship is already at maximum revision");
            float maximumManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
            float manpowerStock = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            // Example: a stock of 50 against a maximum of 100 gives a ratio of 0.5. If the new
            // design's maximum is 120, the stock is then set to 60. A maximum of 0 gives a ratio
            // of 0, so the stock becomes 0.
            float manpowerRatio = ((maximumManpower > 0f) ? (manpowerStock / maximumManpower) : 0f);
            // The retrofit has to happen before the new maximum is read, because that maximum
            // comes from the new design.
            ship.RetrofitShipDesign(shipDesign);
            float newValue = manpowerRatio * ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
            ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, newValue);
            float newManpowerStock = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            float newMaximumManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
        }
        base.Empire.Refresh(false);
        yield break;
    }

    #endregion

    #region WreckMothership function

    /// <summary>
    /// Accepts the order only for a mothership that sits in a Fleet which has not been destroyed.
    /// It also generates the GUID that the processor gives to the wreck.
    /// </summary>
    private bool WreckMothershipPreprocessor(OrderWreckMothership order)
    {
        Game.AssertNotNull(this.gameEntityRepositoryService);
        IGameEntity gameEntity;
        if (!this.gameEntityRepositoryService.Target.TryGetValue(order.MothershipGUID, out gameEntity))
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.MothershipGUID
            });
            return false;
        }
        Mothership mothership = gameEntity as Mothership;
        Game.AssertNotNull(mothership);
        Fleet fleet = mothership.Garrison as Fleet;
        if (fleet == null || fleet.Destroyed)
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not in a valid Fleet", new object[]
            {
                this.empire,
                order.GetType(),
                mothership
            });
            return false;
        }
        order.WreckedMothershipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
        if (!order.WreckedMothershipGUID.IsValid)
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Turns the mothership into a WreckedMothership on its fleet's node, using the GUID from the
    /// preprocessor. If the fleet is then empty, it reports the fleet as emptied.
    /// </summary>
    private IEnumerator WreckMothershipProcessor(OrderWreckMothership order)
    {
        Game.AssertNotNull(this.gameEntityRepositoryService);
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        IGameEntity gameEntity;
        if (!this.gameEntityRepositoryService.Target.TryGetValue(order.MothershipGUID, out gameEntity))
        {
            Game.LogError("{0} processor failed: could not retrieve entity #{1}", new object[]
            {
                order.GetType(),
                order.MothershipGUID
            });
            yield break;
        }
        Mothership mothership = gameEntity as Mothership;
        Game.AssertNotNull(mothership);
        Fleet fleet = mothership.Garrison as Fleet;
        if (fleet == null || fleet.Destroyed)
        {
            Game.LogWarning("{0} preprocessor failed because mothership is not in a valid Fleet", new object[]
            {
                order.GetType()
            });
            yield break;
        }
        NodePosition nodePosition = fleet.NodePosition;
        // When the fleet has no valid node position, no wreck is created. The mothership is
        // instead taken off its council by the domestic affairs department and destroyed directly.
        if (nodePosition == NodePosition.Invalid)
        {
            DepartmentOfDomesticAffairs departmentOfDomesticAffairs = base.Empire.GetAgency<DepartmentOfDomesticAffairs>();
            departmentOfDomesticAffairs.RemoveCouncilFrom<Mothership>(mothership);
            this.DestroyShip(mothership, true, false, true, -1, false);
            yield break;
        }
        GameNode gameNode = positioningService.GetGameNode(nodePosition);
        if (gameNode == null)
        {
            Game.LogError("{0} processor failed because game node could not be retrieved", new object[]
            {
                order.GetType()
            });
            yield break;
        }
        // The wreck is added to the node before the mothership is told it was wrecked on that
        // node. The emptiness check comes afterwards, because the fleet may have become empty as a
        // result.
        WreckedMothership wreckedMothership = new WreckedMothership(order.WreckedMothershipGUID, mothership, gameNode);
        gameNode.AddWreckedMothership(wreckedMothership);
        mothership.OnMothershipWrecked(gameNode);
        if (fleet != null && fleet.IsEmpty)
        {
            this.OnFleetEmptied(fleet);
        }
        yield break;
    }

    #endregion

    #region PlayDeckController property accessor

    /// <summary>
    /// Exposes the controller that owns the play deck. It may be null, and every deck method below
    /// checks for that.
    /// </summary>
    public EncounterPlayDeckController PlayDeckController
    {
        get
        {
            return this.playDeckController;
        }
    }

    #endregion

    #region PlayDeck property accessor

    /// <summary>
    /// Returns null when there is no controller.
    /// </summary>
    public EncounterPlayDeck PlayDeck
    {
        get
        {
            if (this.playDeckController != null)
            {
                return this.playDeckController.Deck;
            }
            return null;
        }
    }

    #endregion

    #region PlaySelectionsCountOverall property accessor

    /// <summary>
    /// Counts every call to ValidatePlaySelectionAgainstEmpire, across all plays and all opponents.
    /// </summary>
    public int PlaySelectionsCountOverall
    {
        get
        {
            return this.playSelectionsCountOverall;
        }
    }

    #endregion

    #region Encounter settings

    public EncounterGroupSetup.ShipsDistributionMethod LastSelectedEncounterShipDistributionMethod { get; set; }

    #endregion

    /// <summary>
    /// Registers the play in the deck through the controller. Without a controller the call does
    /// nothing.
    /// </summary>
    public void UnlockPlay(EncounterPlayDefinition play)
    {
        if (this.playDeckController != null)
        {
            this.playDeckController.RegisterPlay(play);
        }
    }

    /// <summary>
    /// Looks the name up in the play database. An unknown name, or a missing database, is ignored
    /// without a log.
    /// </summary>
    public void UnlockPlay(StaticString playName)
    {
        IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
        if (database != null)
        {
            EncounterPlayDefinition play = null;
            if (database.TryGetValue(playName, out play))
            {
                this.UnlockPlay(play);
            }
        }
    }

    /// <summary>
    /// Returns false when there is no controller. Otherwise the treasury judges whether the empire
    /// can pay the cost of the deck in the cost interpreter context.
    /// </summary>
    public bool CanAffordPlayDeckChangeCost()
    {
        return this.playDeckController != null && DepartmentOfTheTreasury.CanAffordCosts(this.empire, this.playDeckController.Deck, this.playDeckCostInterpreterContext);
    }

    /// <summary>
    /// A play can be registered only when a controller exists and the play is not yet registered in
    /// its deck.
    /// </summary>
    public bool CanPlayBeRegisteredInDeck(EncounterPlayDefinition play)
    {
        return this.playDeckController != null && !this.playDeckController.Deck.IsPlayRegistered(play);
    }

    /// <summary>
    /// The slot count comes from the empire's unlocked-slots property, rounded to the nearest
    /// integer. For example, 3.6 gives 4 slots.
    /// </summary>
    public void ResetPlayDeck()
    {
        if (this.playDeckController != null)
        {
            int slotsCount = Mathf.RoundToInt(base.Empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckUnlockedSlotsCount));
            this.playDeckController.ResetDeck(slotsCount);
        }
    }

    /// <summary>
    /// Records one selection of a play against one opponent. It updates three counts: the per-play
    /// total, the opponent's per-play list, and the overall total.
    /// </summary>
    public void ValidatePlaySelectionAgainstEmpire(StaticString playName, int opponentEmpireIndex)
    {
        // Update global play selection counter
        if (!this.playSelectionsCount.ContainsKey(playName))
        {
            this.playSelectionsCount.Add(playName, 1);
        }
        else
        {
            this.playSelectionsCount[playName]++;
        }

        // Update specific play selection counter
        List<PlaySelectionCounter> playSelectionCounters = null;
        // The first selection against an opponent creates that opponent's list and stores it in
        // the dictionary.
        if (!this.playSelectionsCountByEmpireIndex.ContainsKey(opponentEmpireIndex))
        {
            playSelectionCounters = new List<PlaySelectionCounter>();
            this.playSelectionsCountByEmpireIndex.Add(opponentEmpireIndex, playSelectionCounters);
        }
        else
        {
            playSelectionCounters = this.playSelectionsCountByEmpireIndex[opponentEmpireIndex];
        }

        bool counterUpdated = false;
        for (int i = 0; i < playSelectionCounters.Count; i++)
        {
            if (playSelectionCounters[i].PlayName == playName)
            {
                // The matching entry is replaced with a new counter holding the count plus one,
                // rather than changed in place.
                playSelectionCounters[i] = new PlaySelectionCounter(playName, playSelectionCounters[i].SelectionsCount + 1);
                counterUpdated = true;
                break;
            }
        }

        if (!counterUpdated)
        {
            // A play not yet in this opponent's list gets a new counter built from its name alone.
            playSelectionCounters.Add(new PlaySelectionCounter(playName));
        }
        if (playSelectionCounters.Count > 1)
        {
            // The list is re-sorted after each update, using PlaySelectionCounter's own ordering,
            // so callers of GetPlaySelectionsDataAgainstEmpire see it in that order.
            playSelectionCounters.Sort();
        }
        this.playSelectionsCountOverall++;
    }

    /// <summary>
    /// Returns 0 for a play that has never been selected.
    /// </summary>
    public int GetPlaySelectionsCount(StaticString playName)
    {
        if (this.playSelectionsCount.ContainsKey(playName))
        {
            return this.playSelectionsCount[playName];
        }
        return 0;
    }

    /// <summary>
    /// Returns null for an opponent with no recorded selections. Otherwise it returns the stored
    /// list itself, so a caller that changes the list also changes these counts.
    /// </summary>
    public List<PlaySelectionCounter> GetPlaySelectionsDataAgainstEmpire(int opponentEmpireIndex)
    {
        List<PlaySelectionCounter> result = null;
        this.playSelectionsCountByEmpireIndex.TryGetValue(opponentEmpireIndex, out result);
        return result;
    }
}
