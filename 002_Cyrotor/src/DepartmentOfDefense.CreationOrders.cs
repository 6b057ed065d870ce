/*
 * Preprocessors and processors for the defense agency's orders that create fleets, ships and ship
 * designs, apply a new design to an existing ship, bind a play to a deck slot, toggle
 * manpower-empty events, and check that a design can be deleted. Each preprocessor returns false
 * on the first failed check and writes generated values onto the order: entity GUIDs, design model
 * numbers and revisions, and fleet descriptions. The matching processor is a coroutine that reads
 * those values back, re-checks the entities it needs, and only logs when something is missing.
 * Processors therefore depend on their preprocessor having run first; most of them check the GUIDs
 * for validity and stop with a warning if they are not set. State shared across these methods
 * includes the entity and ship design repositories, the owning empire, its list of available
 * designs, and the static ShipDesign.NextModel counter.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
    /// <summary>
    /// Checks the slot index, resolves the play by name in the EncounterPlayDefinition database,
    /// and checks that the play may be registered in the deck before binding it. Each failure is
    /// only logged, and the coroutine ends without yielding anything.
    /// </summary>
    private IEnumerator BindPlayToDeckSlotProcessor(OrderBindPlayToDeckSlot order)
    {
        if (!this.IsSlotIndexValid(order.DeckSlotIndex))
        {
            Diagnostics.LogError(Diagnostics.Flags.Exceptions, "The deck slot index is not valid");
        }
        else
        {
            // If the database is unavailable, the method falls through to the final yield break
            // and logs nothing.
            IDatabase<EncounterPlayDefinition> encounterPlayDefinitions = Databases.GetDatabase<EncounterPlayDefinition>(false);
            if (encounterPlayDefinitions != null)
            {
                EncounterPlayDefinition encounterPlayDefinition = null;
                if (!encounterPlayDefinitions.TryGetValue(order.PlayName, out encounterPlayDefinition))
                {
                    Diagnostics.LogError(Diagnostics.Flags.Exceptions, "The play {0} does not exist", new object[]
                    {
                        order.PlayName
                    });
                }
                else if (!this.CanPlayBeRegisteredInDeck(encounterPlayDefinition))
                {
                    Diagnostics.LogError(Diagnostics.Flags.Exceptions, "The play cannot be registered in the deck");
                }
                else
                {
                    // With no deck controller, the order ends here as if it had succeeded, but
                    // nothing is bound.
                    if (this.playDeckController != null)
                    {
                        this.playDeckController.BindPlayToDeckSlot(order.DeckSlotIndex, encounterPlayDefinition);
                    }
                    yield break;
                }
            }
        }
        yield break;
    }

    private IEnumerator BlockManpowerEmptyEventsProcessor(OrderBlockManpowerEmptyEvents order)
    {
        // Fails loudly on a null order before anything is changed.
        Game.AssertNotNull<OrderBlockManpowerEmptyEvents>(order);
        order.Log();
        this.BlockManpowerEmptyEvents = order.Block;
        // Setting the dirty flag after storing the block setting lets code that reads
        // ManpowerRefillDirty pick up the new value.
        this.ManpowerRefillDirty = true;
        yield break;
    }

    /// <summary>
    /// Runs the design-creation checks first, then checks the target of the retrofit. It builds a
    /// throwaway design from the order's hull, role and layout so it can test the layout's validity
    /// and whether the empire can pay for the retrofit.
    /// </summary>
    private bool CreateAndApplyShipDesignPreprocessor(OrderCreateAndApplyShipDesign order)
    {
        if (!this.CreateShipDesignPreprocessor(order))
        {
            return false;
        }
        Game.Assert(this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive, "GameEntityRepositoryService isn't ready");
        IGameEntity gameEntity;
        if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUID, out gameEntity))
        {
            Game.LogError("{0} preprocessor failed: Could not retrieve entity #{1}", new object[]
            {
                order.GetType(),
                order.ShipGUID
            });
            return false;
        }
        Ship ship = gameEntity as Ship;
        if (ship == null)
        {
            Game.LogError("{0} preprocessor failed: Entity #{1} is not a Ship", new object[]
            {
                order.GetType(),
                order.ShipGUID
            });
            return false;
        }
        HullDefinition hullDefinition = null;
        IDatabase<HullDefinition> database = Databases.GetDatabase<HullDefinition>(false);
        // When the hull database is missing, the lookup is skipped and hullDefinition stays null
        // when it is passed to SetLayout.
        if ((database != null) && !database.TryGetValue(order.HullName, out hullDefinition))
        {
            Game.LogError("{0} preprocessor failed: The hull {1} could not be found", new object[]
            {
                order.GetType(),
                order.HullName
            });
            return false;
        }
        ShipRoleDefinition definition = null;
        IDatabase<ShipRoleDefinition> roleDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
        if ((roleDatabase != null) && !roleDatabase.TryGetValue(order.RoleName, out definition))
        {
            Game.LogError("{0} preprocessor failed: The role {1} could not be found", new object[]
            {
                order.GetType(),
                order.RoleName
            });
            return false;
        }
        // The test design uses GameEntityGUID.Zero and is never registered; it exists only for the
        // IsValid and CanRetrofitShip checks. The processor creates the real design under the
        // order's generated GUID.
        ShipDesign newShipDesign = new ShipDesign(GameEntityGUID.Zero, order.Model, order.Revision);
        newShipDesign.SetLayout(hullDefinition, definition, order.Layout);
        if (!newShipDesign.IsValid)
        {
            Game.LogError("{0} preprocessor failed: The role {1} could not be found", new object[]
            {
                order.GetType(),
                order.RoleName
            });
            return false;
        }
        // CanRetrofitShip fills this list with failure reasons, and only the Flag of the first
        // entry is reported.
        List<FailureInfo> list = new List<FailureInfo>();
        List<RetrofitCost> retrofitCosts;
        // The retrofit costs computed here are discarded. The processor calls CanRetrofitShip
        // again and charges the costs it gets back at that point.
        if (!DepartmentOfDefense.CanRetrofitShip(this.empire, ship, newShipDesign, out retrofitCosts, list))
        {
            Game.LogError("{0} preprocessor failed: Impossible to retrofit {1}: '{2}'", new object[]
            {
                order.GetType(),
                ship.Name,
                (list != null) ? list[0].Flag.ToString() : "Unknown error"
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates the design through CreateShipDesignProcessor, then fetches both the ship and the new
    /// design by their GUIDs. It re-checks that the retrofit is possible, charges the costs to the
    /// treasury, and binds the design to the ship. Each lookup failure logs a warning and ends the
    /// coroutine, leaving the ship unchanged.
    /// </summary>
    private IEnumerator CreateAndApplyShipDesignProcessor(OrderCreateAndApplyShipDesign order)
    {
        DepartmentOfTheTreasury treasury;
        yield return this.CreateShipDesignProcessor(order);
        Game.Assert(this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive, "GameEntityRepositoryService isn't ready");
        IGameEntity shipEntity;
        if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUID, out shipEntity))
        {
            Game.LogWarning("{0} processor failed: Could not retrieve entity #{1}", new object[]
            {
                order.GetType(),
                order.ShipGUID
            });
        }
        else
        {
            Ship ship = shipEntity as Ship;
            if (ship == null)
            {
                Game.LogWarning("{0} processor failed: Entity #{1} is not a Ship", new object[]
                {
                    order.GetType(),
                    order.ShipGUID
                });
            }
            else
            {
                IGameEntity shipDesignEntity;
                if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipDesignGUID, out shipDesignEntity))
                {
                    Game.LogWarning("{0} processor failed: Could not retrieve the entity #{1}", new object[]
                    {
                        order.GetType(),
                        order.ShipDesignGUID
                    });
                }
                else
                {
                    ShipDesign newShipDesign = shipDesignEntity as ShipDesign;
                    if (newShipDesign == null)
                    {
                        Game.LogWarning("{0} processor failed: Entity #{1} is not a ship design", new object[]
                        {
                            order.GetType(),
                            order.ShipDesignGUID
                        });
                    }
                    else
                    {
                        List<FailureInfo> failureInfos = new List<FailureInfo>();
                        List<RetrofitCost> costs;
                        // The retrofit is checked again at processing time, and the costs returned
                        // here are the ones actually charged.
                        if (!DepartmentOfDefense.CanRetrofitShip(this.empire, ship, newShipDesign, out costs, failureInfos))
                        {
                            Game.LogWarning("{0} processor failed: Impossible to retrofit {1}: '{2}'", new object[]
                            {
                                order.GetType(),
                                ship.Name,
                                (failureInfos != null) ? failureInfos[0].Flag.ToString() : "Unknown error"
                            });
                        }
                        else
                        {
                            // Each cost is sent to TryTransferResources as a negative amount. For
                            // example, a cost of 30 of one resource becomes a transfer of -30. If
                            // a transfer fails partway through the loop, the transfers made before
                            // it have already happened and the coroutine exits before the design
                            // is bound.
                            treasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
                            // With no treasury agency, or with a null cost list, no resources are
                            // charged and the design is still applied.
                            if (treasury != null)
                            {
                                if (costs != null)
                                {
                                    for (int index = 0; index < costs.Count; index++)
                                    {
                                        RetrofitCost cost = costs[index];
                                        float signedCost = -cost.Value;
                                        if (!treasury.TryTransferResources(this.empire, cost.ResourceName, signedCost))
                                        {
                                            Game.LogError("{0} processor failed because it could not transfer -{1} {2}.", new object[]
                                            {
                                                order.GetType(),
                                                cost.Value,
                                                cost.ResourceName
                                            });
                                            yield break;
                                        }
                                    }
                                }
                            }
                            // These steps run only after every cost has been transferred. The ship
                            // takes the new design, its Movement base value is set to 0, and then
                            // the ship and its garrison, if it has one, are refreshed.
                            ship.BindShipDesign(newShipDesign);
                            ship.SetPropertyBaseValue(SimulationProperties.Ship.Movement, 0f);
                            ship.Refresh(false);
                            if (ship.Garrison != null)
                            {
                                ship.Garrison.Refresh(false);
                            }
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// For each ship descriptor, checks the design GUID and the design's existence, then stores a
    /// newly generated ship GUID in the descriptor. It then makes sure the fleet has a GUID and
    /// that the target position is an unlocked game node.
    /// </summary>
    private bool CreateFleetPreprocessor(OrderCreateFleet order)
    {
        for (int index = 0; index < order.ShipDescriptors.Length; index++)
        {
            if (!order.ShipDescriptors[index].ShipDesignGUID.IsValid)
            {
                Game.LogError("One of the ship design GUID is invalid", new object[0]);
                return false;
            }
            ShipDesign shipDesign = null;
            if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipDescriptors[index].ShipDesignGUID, out shipDesign))
            {
                Game.LogError("One of the ship design could not be found", new object[0]);
                return false;
            }
            // Ship GUIDs are generated here and stored in the order, so the processor creates the
            // ships under exactly these IDs.
            order.ShipDescriptors[index].ShipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.ShipDescriptors[index].ShipGUID.IsValid)
            {
                Game.LogError("One of the ship GUID generation failed", new object[0]);
                return false;
            }
        }
        // A FleetGUID that the sender already set is kept; a new one is generated only when it is
        // invalid.
        if (!order.FleetGUID.IsValid)
        {
            order.FleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.FleetGUID.IsValid)
            {
                Game.LogError("The fleet GUID generation failed.", new object[0]);
                return false;
            }
        }
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        // A position with no game node, or a node that is locked, rejects the whole order.
        GameNode gameNode = positioningService.GetGameNode(order.Position);
        if (gameNode == null)
        {
            Game.LogError("Node position is invalid", new object[0]);
            return false;
        }
        if (gameNode.IsLocked)
        {
            Game.LogError("Game node is locked", new object[0]);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates the fleet first, then creates one ship per descriptor inside it. If a descriptor
    /// fails its checks, the coroutine stops, but the fleet and the ships already created stay in
    /// place.
    /// </summary>
    private IEnumerator CreateFleetProcessor(OrderCreateFleet order)
    {
        if (!order.FleetGUID.IsValid)
        {
            Game.LogWarning("The fleet GUID is not valid", new object[0]);
            yield break;
        }
        Fleet fleet = this.CreateFleet(order.FleetGUID, order.Position, false, null);
        for (int index = 0; index < order.ShipDescriptors.Length; index++)
        {
            if (!order.ShipDescriptors[index].ShipDesignGUID.IsValid)
            {
                Game.LogWarning("One of the ship design GUID is invalid", new object[0]);
                yield break;
            }
            ShipDesign shipDesign = null;
            if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipDescriptors[index].ShipDesignGUID, out shipDesign))
            {
                Game.LogWarning("One of the ship design could not be found", new object[0]);
                yield break;
            }
            if (!order.ShipDescriptors[index].ShipGUID.IsValid)
            {
                Game.LogWarning("One of the ship GUID is not valid", new object[0]);
                yield break;
            }
            // Only the last ship is created with false as the fourth argument. For three
            // descriptors, indices 0 and 1 pass true and index 2 passes false.
            bool isLastShip = index == order.ShipDescriptors.Length - 1;
            Ship ship = this.CreateShipInGarrison(order.ShipDescriptors[index].ShipGUID, shipDesign, fleet, !isLastShip);
            // For a PirateEmpire, the ship's manpower stock is filled to its MaximumShipManpower.
            // The maximum is read after the ship exists, so it reflects the created ship's
            // properties.
            if (this.empire is PirateEmpire)
            {
                float maximumManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
                ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, maximumManpower);
            }
            // Boarding happens after the pirate manpower is set, so it sees the filled stock.
            this.BoardPopulationOnShip(ship, fleet);
        }
        yield break;
    }

    /// <summary>
    /// Checks that the garrison exists and, if it is a fleet, that it can be modified. Every listed
    /// ship must exist, must be a Ship, must not be a HeroShip and must not be an attached
    /// mothership. It then computes the fleet split and stores it in order.Fleets for the
    /// processor.
    /// </summary>
    private bool CreateFleetsFromGarrisonPreprocessor(OrderCreateFleetsFromGarrison order)
    {
        IGameEntity gameEntity;
        if (!this.gameEntityRepositoryService.Target.TryGetValue(order.GarrisonGUID, out gameEntity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.GarrisonGUID
            });
            return false;
        }
        Garrison garrison = gameEntity as Garrison;
        if (garrison == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Garrison.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        // A garrison that is not a Fleet skips the CanBeModified check entirely.
        Fleet fleet = gameEntity as Fleet;
        if (fleet != null && !fleet.CanBeModified)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, or readonly).", new object[]
            {
                this.empire,
                order.GetType(),
                fleet
            });
            return false;
        }
        // An empty ShipGUIDs list passes this loop, and CreateFleetDescriptions then decides
        // whether the order is accepted.
        foreach (GameEntityGUID guid in order.ShipGUIDs)
        {
            IGameEntity shipEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(guid, out shipEntity))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    guid
                });
                return false;
            }
            Ship ship = shipEntity as Ship;
            if (ship == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    shipEntity
                });
                return false;
            }
            if (shipEntity is HeroShip)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is a HeroShip!", new object[]
                {
                    this.empire,
                    order.GetType(),
                    shipEntity
                });
                return false;
            }
            if (AttachMothershipFleetAction.IsMothershipAttached(ship))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is an attached mothership.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    ship
                });
                return false;
            }
        }
        // A null result from CreateFleetDescriptions means no valid split exists, and the order is
        // rejected.
        OrderCreateFleetsFromGarrison.FleetDescription[] array = this.CreateFleetDescriptions(garrison, order.ShipGUIDs);
        if (array == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: CreateFleetDescriptions failed", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        // The processor does not recompute the descriptions; it only uses this stored array.
        order.Fleets = array;
        return true;
    }

    /// <summary>
    /// Unlike the other processors here, this one throws on a null order. It requires the Fleets
    /// array set by the preprocessor, fetches the garrison again, and creates the fleets at
    /// order.Position.
    /// </summary>
    private IEnumerator CreateFleetsFromGarrisonProcessor(OrderCreateFleetsFromGarrison order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        // Fleets is null when the preprocessor did not run or did not get as far as storing the
        // descriptions.
        if (order.Fleets == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: There is no fleet description.", new object[]
            {
                this.empire,
                order.GetType()
            });
        }
        else
        {
            IGameEntity gameEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.GarrisonGUID, out gameEntity))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.GarrisonGUID
                });
            }
            else
            {
                Garrison garrison = gameEntity as Garrison;
                if (garrison == null)
                {
                    Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Garrison.", new object[]
                    {
                        this.empire,
                        order.GetType(),
                        gameEntity
                    });
                }
                else
                {
                    this.CreateFleetsFromDescriptions(garrison, order.Fleets, order.Position);
                    order.Log();
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Always overwrites order.FleetGUID with a fresh GUID, even one the sender supplied, unlike
    /// CreateFleetPreprocessor.
    /// </summary>
    private bool CreateFleetFromHeroPreprocessor(OrderCreateFleetFromHero order)
    {
        order.FleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
        if (!order.FleetGUID.IsValid)
        {
            Game.LogError("The fleet GUID generation failed.", new object[0]);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates the fleet at order.Position and then gives the hero a HeroRole tied to that fleet.
    /// </summary>
    private IEnumerator CreateFleetFromHeroProcessor(OrderCreateFleetFromHero order)
    {
        if (!order.FleetGUID.IsValid)
        {
            Game.LogWarning("The fleet GUID is not valid", new object[0]);
        }
        else
        {
            Fleet fleet = this.CreateFleet(order.FleetGUID, order.Position, false, null);
            Game.Assert(this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive);
            Hero hero;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero))
            {
                Game.LogError("Could not retrieve game entity #{0}", new object[]
                {
                    order.HeroGUID
                });
            }
            else
            {
                hero.SetRole(new HeroRole(fleet), false);
            }
        }
        yield break;
    }

    /// <summary>
    /// Fills in every generated value the order needs: one GUID per ship slot, a GUID and model per
    /// named design, the fleet GUID, and the hero GUIDs when a hero is named. It also checks that
    /// the minigame team exists when a minigame is given.
    /// </summary>
    private bool CreateFleetFromShipDesignNamePreprocessor(OrderCreateFleetFromShipDesignName order)
    {
        // Every entry of ShipGUIDs is overwritten, so the sender only sets the array's length,
        // which fixes how many ship GUIDs are made.
        for (int index = 0; index < order.ShipGUIDs.Length; index++)
        {
            order.ShipGUIDs[index] = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.ShipGUIDs[index].IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
        }
        // These two arrays run in parallel with ShipDesigns, with one entry per design at the same
        // index.
        order.ShipDesignGUIDs = new GameEntityGUID[order.ShipDesigns.Length];
        order.ShipDesignModels = new uint[order.ShipDesigns.Length];
        for (int designIndex = 0; designIndex < order.ShipDesigns.Length; designIndex++)
        {
            // There are three cases. With no available design of that name, the entry gets a new
            // GUID and a new model. With an existing design whose Revision is above 0, it gets a
            // new GUID but keeps that design's model. With an existing Revision 0 design, both
            // entries keep their default values. For example, if A is absent and B has revision 2
            // and model 7, A gets the next model and B gets model 7.
            ShipDesign shipDesignByDefinitionName = GetShipDesignByDefinitionName(this.AvailableShipDesigns, order.ShipDesigns[designIndex].Name);
            if (shipDesignByDefinitionName == null)
            {
                order.ShipDesignGUIDs[designIndex] = this.gameEntityRepositoryService.Target.GenerateGUID();
                order.ShipDesignModels[designIndex] = ShipDesign.NextModel++;
            }
            else if (shipDesignByDefinitionName.Revision > 0u)
            {
                order.ShipDesignGUIDs[designIndex] = this.gameEntityRepositoryService.Target.GenerateGUID();
                order.ShipDesignModels[designIndex] = shipDesignByDefinitionName.Model;
            }
        }
        if (!order.FleetGUID.IsValid)
        {
            order.FleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.FleetGUID.IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
        }
        // Hero values are produced only when a hero definition name is given, and that name must
        // exist in the HeroDefinition database.
        if (!StaticString.IsNullOrEmpty(order.HeroDefinitionName))
        {
            IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
            Game.AssertNotNull<IDatabase<HeroDefinition>>(database);
            HeroDefinition heroDefinition;
            if (!database.TryGetValue(order.HeroDefinitionName, out heroDefinition))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HeroDefinition {2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.HeroDefinitionName
                });
                return false;
            }
            // The hero, its ship design and its ship each get their own GUID, and the hero ship
            // also takes a fresh model number.
            order.HeroGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.HeroGUID.IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
            order.HeroShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.HeroShipDesignGUID.IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
            order.HeroShipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!order.HeroShipGUID.IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
            order.HeroShipModel = ShipDesign.NextModel++;
        }
        // The minigame checks apply only when a valid minigame GUID is given; the named team must
        // then exist in that minigame.
        if (order.MinigameGUID.IsValid)
        {
            Minigame minigame;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Minigame>(order.MinigameGUID, out minigame))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.MinigameGUID
                });
                return false;
            }
            MinigameTeam team = minigame.GetTeam(order.MinigameTeamName);
            if (team == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no team '{3}'", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    minigame,
                    order.MinigameTeamName
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks that the design GUID is valid and the design exists, generates the ship GUID, and
    /// checks that the target is a Garrison and that the design defines a ship. When the garrison
    /// is a fleet, it also enforces the fleet's command-point capacity.
    /// </summary>
    private bool CreateShipPreprocessor(OrderCreateShip order)
    {
        if (!order.ShipDesignGUID.IsValid)
        {
            Game.LogError("The ship design GUID is invalid", new object[0]);
            return false;
        }
        ShipDesign shipDesign = null;
        if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipDesignGUID, out shipDesign))
        {
            Game.LogError("The ship design could not be found", new object[0]);
            return false;
        }
        order.ShipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
        if (!order.ShipGUID.IsValid)
        {
            Game.LogError("The ship GUID generation failed.", new object[0]);
            return false;
        }
        // The garrison is looked up through the service locator rather than the
        // gameEntityRepositoryService field; the processor does the same.
        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity;
        if (!entityRepositoryService.TryGetValue(order.GarrisonGUID, out gameEntity))
        {
            Game.LogError("The garrison couldn't be fetched from the entity repository.", new object[0]);
            return false;
        }
        Garrison garrison = gameEntity as Garrison;
        if (garrison == null)
        {
            Game.LogError("The garrison game entity is not a Garrison.", new object[0]);
            return false;
        }
        if (shipDesign.Ship == null)
        {
            Game.LogError("The ship design does not define a ship.", new object[0]);
            return false;
        }
        Fleet fleet = garrison as Fleet;
        if (fleet != null)
        {
            // Reaching the maximum exactly is allowed. For example, a fleet at 8 of 10 points
            // accepts a ship costing 2 (total 10) but rejects one costing 3 (total 11).
            float commandPoints = shipDesign.Ship.CommandPoints;
            float fleetCommandPoints = fleet.CommandPoints;
            float maximumCommandPoints = fleet.MaximumCommandPoints;
            if (fleetCommandPoints + commandPoints > maximumCommandPoints)
            {
                Game.LogError("Preprocessor failed because the ship has to much command points ({0}) to fit the fleet ({1}/{2}).", new object[]
                {
                    commandPoints,
                    fleetCommandPoints,
                    maximumCommandPoints
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Re-checks both GUIDs, fetches the garrison and the design, creates the ship in the garrison,
    /// boards population onto it, and raises EventShipConstructed. Every failure is only logged,
    /// and no ship is created.
    /// </summary>
    private IEnumerator CreateShipProcessor(OrderCreateShip order)
    {
        if (!order.ShipGUID.IsValid)
        {
            Game.LogWarning("Preprocessor failed: The ship GUID is not valid.", new object[0]);
        }
        else if (!order.ShipDesignGUID.IsValid)
        {
            Game.LogWarning("Preprocessor failed: The ship design GUID is invalid", new object[0]);
        }
        else
        {
            IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity garrisonEntity;
            if (!entityRepositoryService.TryGetValue(order.GarrisonGUID, out garrisonEntity))
            {
                Game.LogError("Processor failed: The garrison couldn't be fetched from the entity repository.", new object[0]);
            }
            else
            {
                Garrison garrison = garrisonEntity as Garrison;
                if (garrison == null)
                {
                    Game.LogError("Processor failed: The garrison game entity is not a Garrison.", new object[0]);
                }
                else
                {
                    IGameEntity shipDesignEntity = null;
                    // Here the design is fetched from the game entity repository, while the
                    // preprocessor used the ship design repository; both use the same GUID.
                    if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipDesignGUID, out shipDesignEntity))
                    {
                        Game.LogError("Processor failed: Could not retrieve ship design from repository.", new object[0]);
                    }
                    else
                    {
                        ShipDesign shipDesign = shipDesignEntity as ShipDesign;
                        if (shipDesign == null)
                        {
                            Game.LogError("Processor failed: The ship design entity is not of type ShipDesign.", new object[0]);
                        }
                        else
                        {
                            // Unlike CreateFleetProcessor, this always passes false as the fourth
                            // argument, because only a single ship is created.
                            Ship ship = this.CreateShipInGarrison(order.ShipGUID, shipDesign, garrison, false);
                            this.BoardPopulationOnShip(ship, garrison);
                            IEventService eventService = Services.GetService<IEventService>();
                            eventService.Notify(new EventShipConstructed(base.Empire as Empire, ship));
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Always generates a new design GUID and works out the model and revision. An invalid model
    /// takes the next model number, with revision 0 and displayed revision 1. A known model gets
    /// its existing revision plus 1, and its displayed revision goes up only if
    /// IncrementDisplayedRevision is set; for example, revision 2 and displayed 3 without the flag
    /// become 3 and 3. A model that is set but not found keeps the sender's model number, with
    /// revision 0 and displayed revision 1. Hull and role must exist whenever their databases are
    /// present.
    /// </summary>
    private bool CreateShipDesignPreprocessor(OrderCreateShipDesign order)
    {
        order.ShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
        if (!order.ShipDesignGUID.IsValid)
        {
            Game.LogError("The ship design GUID generation failed", new object[0]);
            return false;
        }
        if (order.Model == ShipDesign.ModelInvalid)
        {
            order.Model = ShipDesign.NextModel++;
            order.Revision = 0u;
            order.DisplayedRevision = 1u;
        }
        else
        {
            ShipDesign shipDesignByModel = GetShipDesignByModel(this.availableShipDesigns, order.Model);
            if (shipDesignByModel != null)
            {
                order.Revision = shipDesignByModel.Revision + 1u;
                order.DisplayedRevision = shipDesignByModel.DisplayedRevision + ((!order.IncrementDisplayedRevision) ? 0u : 1u);
            }
            else
            {
                order.Revision = 0u;
                order.DisplayedRevision = 1u;
            }
        }
        IDatabase<HullDefinition> database = Databases.GetDatabase<HullDefinition>(false);
        if (database != null)
        {
            HullDefinition hullDefinition = null;
            if (!database.TryGetValue(order.HullName, out hullDefinition))
            {
                Game.LogError("The hull {0} could not be found", new object[]
                {
                    order.HullName
                });
                return false;
            }
        }
        IDatabase<ShipRoleDefinition> roleDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
        if (roleDatabase != null)
        {
            ShipRoleDefinition shipRoleDefinition = null;
            if (!roleDatabase.TryGetValue(order.RoleName, out shipRoleDefinition))
            {
                Game.LogError("The role {0} could not be found", new object[]
                {
                    order.RoleName
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Builds the design under the GUID, model and revisions chosen by the preprocessor, copies the
    /// naming, tags and visibility flags from the order, and then applies the hull, role and
    /// layout.
    /// </summary>
    private IEnumerator CreateShipDesignProcessor(OrderCreateShipDesign order)
    {
        if (!order.ShipDesignGUID.IsValid)
        {
            Game.LogWarning("The ship design GUID is not valid", new object[0]);
        }
        else
        {
            HullDefinition hullDefinition = null;
            IDatabase<HullDefinition> hullDefinitions = Databases.GetDatabase<HullDefinition>(false);
            if (hullDefinitions != null && !hullDefinitions.TryGetValue(order.HullName, out hullDefinition))
            {
                Game.LogWarning("The hull {0} could not be found", new object[]
                {
                    order.HullName
                });
            }
            else
            {
                ShipRoleDefinition roleDefinition = null;
                IDatabase<ShipRoleDefinition> roleDefinitions = Databases.GetDatabase<ShipRoleDefinition>(false);
                if (roleDefinitions != null && !roleDefinitions.TryGetValue(order.RoleName, out roleDefinition))
                {
                    Game.LogWarning("The role {0} could not be found", new object[]
                    {
                        order.RoleName
                    });
                }
                else
                {
                    ShipDesign shipDesign = this.CreateShipDesign(order.ShipDesignGUID, order.Model, order.Revision, order.DisplayedRevision);
                    shipDesign.UserName = order.UserName;
                    shipDesign.DefaultName = order.DefaultName;
                    shipDesign.Tags = order.Tags;
                    shipDesign.Hidden = order.Hidden;
                    shipDesign.Editable = order.Editable;
                    shipDesign.SetLayout(hullDefinition, roleDefinition, order.Layout);
                    // An invalid layout means the design is disposed and never registered, added
                    // or announced, so lookups of its GUID find nothing.
                    if (!shipDesign.IsValid)
                    {
                        Game.LogWarning("The created ship design is not valid", new object[0]);
                        shipDesign.Dispose();
                    }
                    else
                    {
                        // Only a valid design is registered, added to the empire's designs in the
                        // Available state, and announced with EventShipDesignCreated.
                        this.RegisterShipDesign(shipDesign);
                        this.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Available);
                        IEventService eventService = Services.GetService<IEventService>();
                        if (eventService != null)
                        {
                            eventService.Notify(new EventShipDesignCreated(this.empire, shipDesign));
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Accepts the deletion only when the GUID is valid, the design exists in the ship design
    /// repository, and the design is in this empire's AvailableShipDesigns. This means an empire
    /// can only delete a design from its own list.
    /// </summary>
    private bool DeleteShipDesignPreprocessor(OrderDeleteShipDesign order)
    {
        if (!order.ShipDesignGUID.IsValid)
        {
            Game.LogError("The ship design GUID is not valid", new object[0]);
            return false;
        }
        IShipDesignRepositoryService designRepositoryService = Services.GetService<IShipDesignRepositoryService>();
        ShipDesign shipDesign;
        if (!designRepositoryService.TryGetValue(order.ShipDesignGUID, out shipDesign))
        {
            Game.LogError("The ship design couldn't be fetched from the repository.", new object[0]);
            return false;
        }
        if (!this.AvailableShipDesigns.Contains(shipDesign))
        {
            Game.LogError("The ship design is not owned by the empire that requested he destruction.", new object[0]);
            return false;
        }
        return true;
    }
}
