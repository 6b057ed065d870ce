/*
 * Tracks an empire's play deck, its ship designs and the static rules that decide whether ships
 * can be grouped, moved, scrapped or repaired. Play selections are counted per opponent empire. A
 * deck change is charged through the treasury and starts a turn countdown that the turn-end
 * coroutine lowers. Ship designs are kept in an available list, with at most one per model when
 * added through AddShipDesign, and an outdated list; each available design's ship is parked in a
 * phantom garrison that CreatePhantomGarrison must build first. The Can* checks test their
 * conditions in a fixed order and report the first failure through FailureInfo.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
    /// <summary>
    /// Looks up the counter list for that opponent and returns the count of the first entry whose
    /// PlayName matches. It gives 0 when the opponent has no list yet or no entry for the play.
    /// </summary>
    public int GetPlaySelectionsCountAgainstEmpire(StaticString playName, int opponentEmpireIndex)
    {
        List<PlaySelectionCounter> value = null;
        if (playSelectionsCountByEmpireIndex.TryGetValue(opponentEmpireIndex, out value))
        {
            for (int i = 0; i < value.Count; i++)
            {
                if (value[i].PlayName == playName)
                {
                    return value[i].SelectionsCount;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Adds up the counters of every play used against that opponent, so it is the sum of what
    /// GetPlaySelectionsCountAgainstEmpire returns per play. It gives 0 when the opponent has no
    /// list.
    /// </summary>
    public int GetPlaySelectionsCountOverallAgainstEmpire(int opponentEmpireIndex)
    {
        int selectionsCount = 0;
        List<PlaySelectionCounter> value = null;
        if (playSelectionsCountByEmpireIndex.TryGetValue(opponentEmpireIndex, out value))
        {
            for (int i = 0; i < value.Count; i++)
            {
                selectionsCount += value[i].SelectionsCount;
            }
        }
        return selectionsCount;
    }

    /// <summary>
    /// Returns the first deck cost whose resource is the PlayDeck cost resource, evaluated in
    /// playDeckCostInterpreterContext. That context must have been filled by
    /// ResetPlayDeckCostInterpreterContext for the formula to see the empire. It gives 0 when no
    /// cost uses that resource.
    /// </summary>
    public float GetPlaydeckChangeCost()
    {
        ICost[] costs = playDeckController.Deck.Costs;
        for (int i = 0; i < costs.Length; i++)
        {
            if (costs[i].ResourceName == (StaticString)PlayDeck.GetCostRessourceName())
            {
                return costs[i].GetValue(playDeckCostInterpreterContext);
            }
        }
        return 0f;
    }

    /// <summary>
    /// Rebuilds the shared interpreter context with only the empire registered under
    /// "StockLocation". GetPlaydeckChangeCost and OnPlayDeckChanged both evaluate costs against
    /// this context.
    /// </summary>
    private void ResetPlayDeckCostInterpreterContext()
    {
        playDeckCostInterpreterContext.Clear();
        playDeckCostInterpreterContext.Register("StockLocation", empire.SimulationObject);
    }

    /// <summary>
    /// Without a deck controller no slot index is valid.
    /// </summary>
    private bool IsSlotIndexValid(int slotIndex)
    {
        if (playDeckController != null)
        {
            return playDeckController.IsSlotIndexValid(slotIndex);
        }
        return false;
    }

    /// <summary>
    /// Registers every unlock of the technology that is an EncounterPlayDefinition as a play on the
    /// deck; all other kinds of unlock are ignored. A null technology, controller or unlock list
    /// does nothing.
    /// </summary>
    private void CheckPlayUnlockedByTechnology(ScienceConstructibleElement technology)
    {
        if (technology != null && playDeckController != null)
        {
            List<ScienceConstructibleElement.Unlockable> unlocksByTechnology = technology.GetUnlocksByTechnology();
            if (unlocksByTechnology == null)
            {
                return;
            }
            for (int i = 0; i < unlocksByTechnology.Count; i++)
            {
                if (unlocksByTechnology[i].Element is EncounterPlayDefinition playDefinition)
                {
                    playDeckController.RegisterPlay(playDefinition);
                }
            }
        }
    }

    /// <summary>
    /// Charges each deck cost by passing its negated value to the treasury, so a cost of 30 becomes
    /// a transfer of -30 from the empire.
    /// </summary>
    private void OnPlayDeckChanged()
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        ICost[] costs = playDeckController.Deck.Costs;
        for (int i = 0; i < costs.Length; i++)
        {
            departmentOfTheTreasury.TryTransferResources(empire.SimulationObject, costs[i].ResourceName, 0f - costs[i].GetValue(playDeckCostInterpreterContext));
        }
        // Restarts the free-change countdown from PlayDeckChangeCostTurnsMax, and the refresh
        // makes the new value visible before the controller is told of the change.
        empire.SetPropertyBaseValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns, empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckChangeCostTurnsMax));
        empire.Refresh();
        if (playDeckController != null)
        {
            playDeckController.OnPlayDeckChanged();
        }
    }

    /// <summary>
    /// Turn-end coroutine that lowers the countdown by one, never below zero. Example: 1 becomes 0
    /// and the free-cost event fires; 0 stays 0, so previous equals current and nothing fires. It
    /// finishes all its work on the first MoveNext.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdatePlayDeckChangeCostRemainingTurns(string context, string name)
    {
        int remainingTurns = Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns));
        int previousRemainingTurns = remainingTurns;
        remainingTurns--;
        if (remainingTurns < 0)
        {
            remainingTurns = 0;
        }
        empire.SetPropertyBaseValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns, remainingTurns);
        empire.Refresh();
        // The second test limits the event to the turn the countdown reaches zero, so later turns
        // spent at zero stay silent.
        if (remainingTurns == 0 && remainingTurns != previousRemainingTurns)
        {
            IEventService s = Services.GetService<IEventService>();
            s.Notify(new EventPlayDeckFreeCost(base.Empire as Empire));
        }
        yield break;
    }

    /// <summary>
    /// Runs on each empire refresh and passes the rounded PlayDeckUnlockedSlotsCount to the
    /// controller, so the number of open slots follows the simulation property.
    /// </summary>
    private void Empire_Refreshed(object sender)
    {
        if (playDeckController != null)
        {
            playDeckController.RefreshUnlockedSlotsCount(Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckUnlockedSlotsCount)));
        }
    }

    public event CollectionChangeEventHandler ShipDesignsCollectionChange;

    public event EventHandler<EventArgs> ShipsRetrofitted;

    /// <summary>
    /// Built in CreatePhantomGarrison; the ship of each design added as available is bound to it,
    /// and RemoveShipDesign unbinds it again.
    /// </summary>
    public Garrison PhantomGarrison { get; private set; }

    public List<ShipDesign> AvailableShipDesigns => availableShipDesigns;

    /// <summary>
    /// Linear search by DefaultName that returns the first match. It returns null for a null name
    /// or when nothing matches.
    /// </summary>
    public static ShipDesign GetShipDesignByDefinitionName(List<ShipDesign> shipDesignsList, StaticString defaultName)
    {
        if (defaultName == null)
        {
            return null;
        }
        for (int i = 0; i < shipDesignsList.Count; i++)
        {
            if (shipDesignsList[i].DefaultName == defaultName)
            {
                return shipDesignsList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search returning the first design of the model, or null. In the available list the
    /// Available branch of AddShipDesign replaces a same-model entry, so through that path there is
    /// at most one match.
    /// </summary>
    public static ShipDesign GetShipDesignByModel(List<ShipDesign> shipDesignsList, uint shipDesignModel)
    {
        for (int i = 0; i < shipDesignsList.Count; i++)
        {
            if (shipDesignsList[i].Model == shipDesignModel)
            {
                return shipDesignsList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Up to date means this exact design is in the available list. A design of the same model that
    /// has been moved to the outdated list gives false.
    /// </summary>
    public bool IsShipDesignUpToDate(ShipDesign shipDesign)
    {
        return availableShipDesigns.Contains(shipDesign);
    }

    /// <summary>
    /// Picks the state by comparing with the stored design of the same model. With stored revision
    /// 3: incoming 2 goes to Outdated; incoming 3 takes the Available path, which warns and returns
    /// the stored design; incoming 4 replaces it.
    /// </summary>
    public ShipDesign AddShipDesign(ShipDesign shipDesign)
    {
        ShipDesign shipDesignByModel = GetShipDesignByModel(availableShipDesigns, shipDesign.Model);
        if (shipDesignByModel != null && shipDesignByModel.Revision > shipDesign.Revision)
        {
            return AddShipDesign(shipDesign, ShipDesignState.Outdated);
        }
        return AddShipDesign(shipDesign, ShipDesignState.Available);
    }

    public ShipDesign AddShipDesign(ShipDesign shipDesign, ShipDesignState shipDesignState)
    {
        switch (shipDesignState)
        {
            // The stored design is removed before the new one is added, so listeners get Remove
            // for the old design, which is also filed as outdated, and then Add for the new one.
            // The new ship is bound to the phantom garrison before that Add event.
            case ShipDesignState.Available:
            {
                ShipDesign shipDesignByModel = GetShipDesignByModel(availableShipDesigns, shipDesign.Model);
                if (shipDesignByModel != null)
                {
                    if (shipDesignByModel.Revision >= shipDesign.Revision)
                    {
                        Game.LogWarning("Trying to add an available ship design with a revision lower than the currently stored model. Operation aborted.");
                        return shipDesignByModel;
                    }
                    RemoveShipDesign(shipDesignByModel);
                }
                BindShipToPhantomGarrison(shipDesign.Ship);
                availableShipDesigns.Add(shipDesign);
                OnShipDesignsCollectionChange(CollectionChangeAction.Add, shipDesign);
                break;
            }
            // Outdated designs are only recorded, each one once. No event is raised and no ship is
            // bound.
            case ShipDesignState.Outdated:
                if (!outdatedShipDesigns.Contains(shipDesign))
                {
                    outdatedShipDesigns.Add(shipDesign);
                }
                break;
        }
        return shipDesign;
    }

    /// <summary>
    /// Takes a new GUID from the entity repository; UnlockShipDesign uses it only when it actually
    /// builds a design.
    /// </summary>
    public ShipDesign ServerAddShipDesign(StaticString shipDesignName)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        GameEntityGUID newShipDesignGUID = service.GenerateGUID();
        return UnlockShipDesign(shipDesignName, newShipDesignGUID);
    }

    /// <summary>
    /// Has three outcomes. With no available design of that name, or a unique one, it builds a
    /// revision 0 design under a new model number and files it as available. If the available
    /// design has a revision above 0, it builds a revision 0 design of the same model and files it
    /// as outdated. If the available design is already at revision 0, it is returned unchanged.
    /// </summary>
    public ShipDesign UnlockShipDesign(StaticString shipDesignName, GameEntityGUID newShipDesignGUID)
    {
        IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
        StaticString defaultName = shipDesignName;
        ShipDesign shipDesign = GetShipDesignByDefinitionName(AvailableShipDesigns, defaultName);
        if (shipDesign == null || shipDesign.IsUnique)
        {
            // The post-increment hands out the current NextModel and advances the static counter,
            // so the next new design gets a different model number.
            shipDesign = CreateShipDesignFromDefinitionName(newShipDesignGUID, ShipDesign.NextModel++, 0u, defaultName);
            if (shipDesign == null)
            {
                throw new Cyrotor.Diagnostics.Exception("The ship design {0} could not be created...", shipDesignName);
            }
            RegisterShipDesign(shipDesign);
            AddShipDesign(shipDesign, ShipDesignState.Available);
        }
        else if (shipDesign.Revision > 0)
        {
            // This keeps the model number, so the base version sits in the outdated list next to
            // the newer available revision.
            shipDesign = CreateShipDesignFromDefinitionName(newShipDesignGUID, shipDesign.Model, 0u, defaultName);
            if (shipDesign == null)
            {
                throw new Cyrotor.Diagnostics.Exception("The ship design {0} could not be created...", shipDesignName);
            }
            RegisterShipDesign(shipDesign);
            AddShipDesign(shipDesign, ShipDesignState.Outdated);
        }
        return shipDesign;
    }

    /// <summary>
    /// Acts only when the design was in the available list. It unbinds the design's ship, files the
    /// design as outdated and raises Remove. The design is neither disposed nor unregistered here.
    /// </summary>
    public void RemoveShipDesign(ShipDesign shipDesign)
    {
        if (availableShipDesigns.Remove(shipDesign))
        {
            UnbindShipFromPhantomGarrison(shipDesign.Ship);
            AddShipDesign(shipDesign, ShipDesignState.Outdated);
            OnShipDesignsCollectionChange(CollectionChangeAction.Remove, shipDesign);
        }
    }

    /// <summary>
    /// The displayed revision is one higher than the stored one, so revision 0 shows as 1.
    /// </summary>
    public ShipDesign CreateShipDesign(GameEntityGUID shipDesignGUID, uint model, uint revision)
    {
        return CreateShipDesign(shipDesignGUID, model, revision, revision + 1);
    }

    /// <summary>
    /// Loads the design and binds it to this empire before returning it.
    /// </summary>
    public ShipDesign CreateShipDesign(GameEntityGUID shipDesignGUID, uint model, uint revision, uint displayedRevision)
    {
        ShipDesign shipDesign = new ShipDesign(shipDesignGUID, model, revision, displayedRevision);
        shipDesign.Load();
        shipDesign.BindEmpire(empire);
        return shipDesign;
    }

    /// <summary>
    /// Fills the design from the database definition. When the definition is missing it only logs a
    /// warning and still returns the design without applying any definition.
    /// </summary>
    public ShipDesign CreateShipDesignFromDefinitionName(GameEntityGUID shipDesignGUID, uint model, uint revision, StaticString definitionName)
    {
        ShipDesign shipDesign = CreateShipDesign(shipDesignGUID, model, revision);
        if (shipDesign != null)
        {
            IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>();
            ShipDesignDefinition value = null;
            if (database.TryGetValue(definitionName, out value))
            {
                shipDesign.BuildShipDesignFromDefinition(value);
            }
            else
            {
                Diagnostics.LogWarning((Diagnostics.Flags)8, "The ship design definition {0} could not be found in the database.", definitionName);
            }
        }
        return shipDesign;
    }

    /// <summary>
    /// Registration happens only while the repository reference is alive; otherwise the design is
    /// not registered and nothing is reported.
    /// </summary>
    public void RegisterShipDesign(ShipDesign shipDesign)
    {
        if (shipDesignRepositoryService.IsAlive)
        {
            shipDesignRepositoryService.Target.Register(shipDesign);
        }
    }

    /// <summary>
    /// The latest design of a model is the one in the available list. The result is null when that
    /// model has no available design.
    /// </summary>
    public ShipDesign GetLatestShipDesignOfModel(uint model)
    {
        return GetShipDesignByModel(availableShipDesigns, model);
    }

    /// <summary>
    /// A ship is retrofittable when an available design of its model has a different revision.
    /// Example: ship at revision 1 with revision 2 available is included; a model with no available
    /// design is skipped.
    /// </summary>
    public List<Ship> GetRetrofittableShips(List<Ship> ships)
    {
        List<Ship> list = new List<Ship>();
        for (int i = 0; i < ships.Count; i++)
        {
            Ship ship = ships[i];
            ShipDesign latestShipDesignOfModel = GetLatestShipDesignOfModel(ship.ShipDesign.Model);
            if (latestShipDesignOfModel != null && latestShipDesignOfModel.Revision != ship.ShipDesign.Revision)
            {
                list.Add(ship);
            }
        }
        return list;
    }

    /// <summary>
    /// Skips null ships and ships already in the phantom garrison, so binding twice does not add
    /// the child twice. The silent flag is passed to the refresh.
    /// </summary>
    public void BindShipToPhantomGarrison(Ship ship, bool silent = false)
    {
        if (ship != null && ship.Garrison != PhantomGarrison)
        {
            PhantomGarrison.AddChild(ship);
            ship.SetGarrison(PhantomGarrison);
            PhantomGarrison.Refresh(silent);
        }
    }

    /// <summary>
    /// Unlike binding, this does not check which garrison the ship is in; it clears the ship's
    /// garrison and removes it from the phantom one.
    /// </summary>
    public void UnbindShipFromPhantomGarrison(Ship ship, bool silent = false)
    {
        if (ship != null && PhantomGarrison != null)
        {
            ship.SetGarrison(null);
            PhantomGarrison.RemoveChild(ship);
            PhantomGarrison.Refresh(silent);
        }
    }

    /// <summary>
    /// Uses the zero GUID, loads the garrison and sets its empire. The phantomGarrisonClass
    /// descriptor is attached when the database has it; otherwise an error is logged and setup
    /// continues without it. The garrison is then parented under the empire and the empire
    /// refreshed.
    /// </summary>
    private void CreatePhantomGarrison()
    {
        PhantomGarrison = new Garrison(GameEntityGUID.Zero, phantomGarrisonName, ModifierForwardType.Fleet);
        PhantomGarrison.Load();
        PhantomGarrison.Empire = empire;
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(database);
        SimulationDescriptor value = null;
        if (database.TryGetValue(phantomGarrisonClass, out value))
        {
            PhantomGarrison.AddDescriptor(value);
        }
        else
        {
            Data.LogError("The descriptor '{0}' cannot be found in the database", phantomGarrisonClass);
        }
        empire.AddChild(PhantomGarrison);
        empire.Refresh(true);
    }

    /// <summary>
    /// Detaches the garrison from the empire, disposes it and clears the property. A second call
    /// does nothing because of the null check.
    /// </summary>
    private void ReleasePhantomGarrison()
    {
        if (PhantomGarrison != null)
        {
            empire.RemoveChild(PhantomGarrison);
            PhantomGarrison.Dispose();
            PhantomGarrison = null;
        }
    }

    /// <summary>
    /// Only drops the references to both lists. Unregistering and disposing designs is left to
    /// ReleaseShipDesignsList.
    /// </summary>
    private void ReleaseShipDesigns()
    {
        if (availableShipDesigns != null)
        {
            availableShipDesigns = null;
        }
        if (outdatedShipDesigns != null)
        {
            outdatedShipDesigns = null;
        }
    }

    /// <summary>
    /// Unregisters each design while the repository is alive and disposes it even when it is not,
    /// then empties the list.
    /// </summary>
    private void ReleaseShipDesignsList(List<ShipDesign> shipDesignList)
    {
        for (int i = 0; i < shipDesignList.Count; i++)
        {
            if (shipDesignRepositoryService.IsAlive)
            {
                shipDesignRepositoryService.Target.Unregister(shipDesignList[i]);
            }
            shipDesignList[i].Dispose();
        }
        shipDesignList.Clear();
    }

    /// <summary>
    /// Raises the event with this agency as sender; with no subscribers nothing happens.
    /// </summary>
    private void OnShipDesignsCollectionChange(CollectionChangeAction action, ShipDesign element)
    {
        if (this.ShipDesignsCollectionChange != null)
        {
            this.ShipDesignsCollectionChange(this, new CollectionChangeEventArgs(action, element));
        }
    }

    /// <summary>
    /// On a repository Remove, the design is dropped from the available list, or from the outdated
    /// list if it was not available. Other actions are ignored. No ship is unbound and no
    /// collection event is raised here.
    /// </summary>
    private void ShipDesignRepositoryService_ShipDesignRepositoryChange(object sender, ShipDesignRepositoryChangeEventArgs e)
    {
        if (e.Action == ShipDesignRepositoryChangeAction.Remove)
        {
            ShipDesign shipDesign = e.ShipDesign;
            if (!availableShipDesigns.Remove(shipDesign))
            {
                outdatedShipDesigns.Remove(shipDesign);
            }
        }
    }

    public event CollectionChangeEventHandler FleetsCollectionChange;

    /// <summary>
    /// The read-only wrapper is built on first access and cached. AsReadOnly wraps the list rather
    /// than copying it, so later changes to fleets still show through.
    /// </summary>
    public ReadOnlyCollection<Fleet> Fleets => cachedFleets ?? (cachedFleets = fleets.AsReadOnly());

    public IEnumerable<Fleet> EnumerableFleets => fleets;

    /// <summary>
    /// Same cached read-only wrapper over probes.
    /// </summary>
    public ReadOnlyCollection<Probe> Probes => cachedProbes ?? (cachedProbes = probes.AsReadOnly());

    /// <summary>
    /// Rounded down, so a property of 7.9 gives 7 points.
    /// </summary>
    public int MaximumCommandPoints => Mathf.FloorToInt(empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));

    public Dictionary<GameEntityGUID, Hangar> HangarsByGameEntityGUID => hangarsByGameEntityGUID;

    public bool HasMotherships => empire.SimulationObject.Tags.Contains(HasMothershipsTag);

    /// <summary>
    /// Rounded to the nearest integer and compared with 1, so 0.6 counts as unlocked and 1.6 does
    /// not.
    /// </summary>
    public bool MilitaryScreenGameplayUnlocked => Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.MilitaryScreenGameplayUnlocked)) == 1;

    public static bool CanCreateFleet(List<Ship> ships, out FailureInfo failureInfo)
    {
        return CanCreateFleet(ships, null, out failureInfo);
    }

    /// <summary>
    /// Tests in order: something selected, hero free to leave its role, each ship movable and its
    /// fleet in orbit, no privateer mixing, command points within the empire maximum, and not
    /// simply recreating an existing fleet. The first failure found is returned.
    /// </summary>
    public static bool CanCreateFleet(List<Ship> ships, Hero hero, out FailureInfo failureInfo)
    {
        if (hero == null && ships.Count == 0)
        {
            failureInfo = new FailureInfo(FailureFlags.NoShipsSelected);
            return false;
        }
        // CanBeUnassignedFrom fills failureInfo with its own reason.
        if (hero != null && hero.IsAssigned && !hero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
        {
            return false;
        }
        // allFromFleets stays true only while every ship comes from a fleet. anyPrivateering records whether any of
        // those fleets is privateering.
        bool allFromFleets = true;
        bool anyPrivateering = false;
        for (int i = 0; i < ships.Count; i++)
        {
            if (ships[i].IsLockedInGarrison)
            {
                failureInfo = new FailureInfo(FailureFlags.ShipLockedInGarrison);
                return false;
            }
            if (ships[i] is HeroShip)
            {
                failureInfo = new FailureInfo(FailureFlags.CannotMoveHeroShip);
                return false;
            }
            if (AttachMothershipFleetAction.IsMothershipAttached(ships[i]))
            {
                failureInfo = new FailureInfo(FailureFlags.CannotDoThisOnAttachedMothership);
                return false;
            }
            if (ships[i].Garrison != null && ships[i].Garrison.IsInEncounter)
            {
                failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
                return false;
            }
            if (ships[i].Garrison != null && ships[i].Garrison.IsReadOnly)
            {
                failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
                return false;
            }
            if (ships[i].Garrison != null && ships[i].Garrison.IsLocked)
            {
                failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen, ships[i].Garrison.LocalizedName);
                return false;
            }
            if (ships[i].Garrison != null && ships[i].Garrison.IsDisbandOnly)
            {
                failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
                return false;
            }
            if (ships[i].AlwaysInSameFleet)
            {
                failureInfo = new FailureInfo(FailureFlags.ShipCannotBeReassigned, ships[i].ShipDesign.LocalizedName);
                return false;
            }
            if (ships[i].Garrison.IsLocked)
            {
                failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
                return false;
            }
            if (ships[i].Garrison is Fleet fleet)
            {
                if (fleet.Position.IsInMovement)
                {
                    failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
                    return false;
                }
                if (fleet.IsPrivateering)
                {
                    anyPrivateering = true;
                }
            }
            else
            {
                allFromFleets = false;
            }
        }
        // Ships from a privateering fleet cannot be mixed with ships from a garrison that is not a
        // fleet. Ships drawn only from fleets pass this test.
        if (anyPrivateering && !allFromFleets)
        {
            failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
            return false;
        }
        // Collects the distinct source garrisons while summing command points. Example: ships of
        // 3, 2 and 4 give 9, which fails against a maximum of 8 and reports 8.
        HashSet<Garrison> hashSet = new HashSet<Garrison>();
        int totalCommandPoints = 0;
        for (int j = 0; j < ships.Count; j++)
        {
            hashSet.Add(ships[j].Garrison);
            totalCommandPoints += ships[j].CommandPoints;
        }
        // The limit comes from the first ship's empire, or from the hero's empire when only a hero
        // is selected.
        Empire empire = ((ships.Count > 0) ? ships[0].Empire : hero.Empire);
        int maximumCommandPoints = empire.GetAgency<DepartmentOfDefense>().MaximumCommandPoints;
        if (totalCommandPoints > maximumCommandPoints)
        {
            failureInfo = new FailureInfo(FailureFlags.TooManyCommandPoints, maximumCommandPoints);
            return false;
        }
        // With no ships selected, the hero's current garrison counts as the single source.
        if (hashSet.Count == 0 && hero.IsAssigned && hero.Role.Assignation is Garrison item)
        {
            hashSet.Add(item);
        }
        // Refuses a new fleet that would equal an existing one. That happens when every ship of
        // one fleet is selected and either neither side has a hero or the hero is already in that
        // fleet. Example: selecting all 3 ships of a fleet without heroes returns DisableFlag;
        // selecting 2 of them passes.
        if (hashSet.Count == 1)
        {
            if (hashSet.First() is Fleet singleFleet)
            {
                bool selectsWholeFleet = singleFleet.ShipsCount == ships.Count;
                bool bothWithoutHero = hero == null && singleFleet.AssignedHero == null;
                bool heroAlreadyInFleet = hero != null && hero.IsAssigned && hero.Role.Assignation == singleFleet;
                if ((bothWithoutHero || heroAlreadyInFleet) && selectsWholeFleet)
                {
                    failureInfo = new FailureInfo(FailureInfo.DisableFlag);
                    return false;
                }
            }
        }
        failureInfo = null;
        return true;
    }

    public static bool CanTransferShips(Garrison destinationGarrison, List<Ship> ships, out FailureInfo failureInfo)
    {
        return CanTransferShips(destinationGarrison, ships, null, out failureInfo);
    }

    /// <summary>
    /// The destination must be modifiable and not frozen, and each ship must be free to leave. For
    /// a fleet destination, command points, privateering status and hero assignment are also
    /// checked. A hero cannot be sent to any other kind of garrison.
    /// </summary>
    public static bool CanTransferShips(Garrison destinationGarrison, List<Ship> ships, Hero hero, out FailureInfo failureInfo)
    {
        if (hero == null && ships.Count == 0)
        {
            failureInfo = new FailureInfo(FailureFlags.NoShipsSelected);
            return false;
        }
        if (destinationGarrison.IsReadOnly || destinationGarrison.IsDisbandOnly)
        {
            failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, destinationGarrison.LocalizedName);
            return false;
        }
        if (destinationGarrison.IsLocked)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
            return false;
        }
        for (int i = 0; i < ships.Count; i++)
        {
            if (ships[i].Garrison != null && ships[i].Garrison.IsInEncounter)
            {
                failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
                return false;
            }
            if (ships[i].Garrison != null && ships[i].Garrison.IsReadOnly)
            {
                failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
                return false;
            }
            // Ships from a disband-only garrison may still go into a hangar.
            if (ships[i].Garrison != null && ships[i].Garrison.IsDisbandOnly && !(destinationGarrison is Hangar))
            {
                failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
                return false;
            }
            if (ships[i].Garrison.IsLocked)
            {
                failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
                return false;
            }
            if (AttachMothershipFleetAction.IsMothershipAttached(ships[i]))
            {
                failureInfo = new FailureInfo(FailureFlags.FleetIsBusy);
                return false;
            }
            // Such ships never move; the reason given depends on whether the destination is a
            // fleet.
            if (ships[i].AlwaysInSameFleet)
            {
                if (destinationGarrison is Fleet)
                {
                    failureInfo = new FailureInfo(FailureFlags.ShipCannotBeReassigned, ships[i].ShipDesign.LocalizedName);
                }
                else
                {
                    failureInfo = new FailureInfo(FailureFlags.ShipCannotBeInHangar, ships[i].ShipDesign.LocalizedName);
                }
                return false;
            }
            // These ships may change fleet but may not enter a hangar.
            if (ships[i].AlwaysInAFleet && destinationGarrison is Hangar)
            {
                failureInfo = new FailureInfo(FailureFlags.ShipCannotBeInHangar, ships[i].ShipDesign.LocalizedName);
                return false;
            }
        }
        if (destinationGarrison is Fleet fleet)
        {
            // Starts from the destination's own points and adds only ships not already in it, so
            // reselecting its ships is not counted twice. Example: a fleet of 5 taking ships of 2
            // and 3 from elsewhere reaches 10.
            float totalCommandPoints = fleet.CommandPoints;
            for (int j = 0; j < ships.Count; j++)
            {
                if (ships[j].Garrison != destinationGarrison)
                {
                    totalCommandPoints += ships[j].CommandPoints;
                }
                // Privateering status must match. A ship from a non-fleet garrison cannot join a
                // privateering fleet, and a fleet-to-fleet move fails when the two flags differ.
                if (!(ships[j].Garrison is Fleet sourceFleet))
                {
                    if (fleet.IsPrivateering)
                    {
                        failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
                        return false;
                    }
                }
                else if ((sourceFleet.IsPrivateering && !fleet.IsPrivateering) || (!sourceFleet.IsPrivateering && fleet.IsPrivateering))
                {
                    failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
                    return false;
                }
            }
            float maximumCommandPoints = fleet.MaximumCommandPoints;
            if (totalCommandPoints > maximumCommandPoints)
            {
                failureInfo = new FailureInfo(FailureFlags.TooManyCommandPoints, maximumCommandPoints);
                return false;
            }
            // CanHeroBeAssignedTo fills failureInfo when it refuses.
            if (hero != null && !fleet.CanHeroBeAssignedTo(hero, out failureInfo))
            {
                return false;
            }
        }
        else if (hero != null)
        {
            // A hero travelling with ships can only be assigned to a fleet.
            failureInfo = new FailureInfo(FailureFlags.NotHeroAssignation);
            return false;
        }
        failureInfo = null;
        return true;
    }

    /// <summary>
    /// Checks in order that a ship in a fleet is in orbit, its garrison is neither frozen,
    /// read-only nor disband-only, the ship can be scrapped, and no encounter is under way.
    /// </summary>
    public static bool CanScrapShip(Ship ship, out FailureInfo failureInfo)
    {
        if (ship.Garrison is Fleet fleet && !fleet.Position.IsInOrbit)
        {
            failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
            return false;
        }
        if (ship.Garrison.IsLocked)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
            return false;
        }
        if (ship.Garrison.IsReadOnly || ship.Garrison.IsDisbandOnly)
        {
            failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ship.Garrison.LocalizedName);
            return false;
        }
        if (!ship.CanBeScrapped)
        {
            failureInfo = new FailureInfo(FailureFlags.ShipCannotBeScrapped, ship.ShipDesign.LocalizedName);
            return false;
        }
        if (ship.Garrison.IsInEncounter)
        {
            failureInfo = new FailureInfo(FailureFlags.ShipIsInEncounter);
            return false;
        }
        failureInfo = null;
        return true;
    }

    /// <summary>
    /// First applies the ship-only overload, leaving cost at 0 if that fails. Otherwise cost is set
    /// to the repair price even when it cannot be afforded. The negated price is tested as a
    /// withdrawal of EmpireMoney, and the reason is added only when failureInfos is supplied.
    /// </summary>
    public static bool CanRepairShip(Empire empire, Ship ship, out float cost, List<FailureInfo> failureInfos = null)
    {
        cost = 0f;
        if (!CanRepairShip(ship, failureInfos))
        {
            return false;
        }
        cost = DepartmentOfTheTreasury.GetRepairCost(empire, ship);
        float value = 0f - cost;
        DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);
        if (!departmentOfTheTreasury.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, ref value))
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.CannotAffordRepair, cost, failureInfos);
            }
            return false;
        }
        return true;
    }
}
