/*
 * Runs the server-side automation of minor empires. For each registered minor it gives missions to
 * idle fleets, spawns and buys planet improvements and colonizations, and builds new fleets for a
 * weighted-random mission. Each empire's state (current improvement list, picked improvement,
 * picked mission) lives in a MinorManagementData entry in minorDatas, which is saved with the
 * game. OnServerBeginTurn runs mission assignment, then improvement construction, then fleet
 * construction, and every change to the game is posted as an order to the empire's server
 * controller. Event handlers for fleet additions, minor state changes, mission collection changes,
 * integration and elimination keep missions and registrations in step between turns; registration
 * and the mission collection handler depend on isHosting, which Ignite reads from the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

/// <summary>
/// Holds the automation state of every registered minor empire and implements
/// IMinorManagementService; BindServices registers this instance as that service.
/// </summary>
public class MinorManager : GameAncillary, IMinorManagementService, IService
{
    /// <summary>
    /// Saved state for one minor empire, matched to it through EmpireIndex. EmpireIndex is written
    /// as an attribute and the other three members as child elements.
    /// </summary>
    public class MinorManagementData : ISerializable
    {
        /// <summary>
        /// Leaves EmpireIndex at zero until SerializeAttributes reads a saved value.
        /// </summary>
        public MinorManagementData()
        {
        }

        /// <summary>
        /// Starts with no improvement list and no picks, so PickImprovement and the turn update
        /// fill them on first use.
        /// </summary>
        public MinorManagementData(int empireIndex)
        {
            this.EmpireIndex = empireIndex;
            this.PickedImprovement = null;
            this.ImprovementList = null;
        }

        public int EmpireIndex { get; private set; }

        /// <summary>
        /// The list PickImprovement currently draws from; it is replaced by the next priority list
        /// once it is empty.
        /// </summary>
        public ImprovementList ImprovementList { get; set; }

        /// <summary>
        /// An improvement chosen but not yet paid for; it stays set across turns until the treasury
        /// can afford it.
        /// </summary>
        public IndustryConstructibleElement PickedImprovement { get; set; }

        /// <summary>
        /// The mission the next built fleet will get; its NeededShips decide which ships
        /// ServerUpdateFleetConstruction buys.
        /// </summary>
        public MinorFleetMissionData PickedMission { get; set; }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            this.ImprovementList = serializer.SerializeElement<ImprovementList>("ImprovementList", this.ImprovementList);
            // The picked improvement is wrapped in a DatabaseElementSerializer built over the
            // IndustryConstructibleElement database, and the returned wrapper is cast back to the
            // element on read.
            this.PickedImprovement = (IndustryConstructibleElement)serializer.SerializeElement<DatabaseElementSerializer<IndustryConstructibleElement>>("PickedImprovement", new DatabaseElementSerializer<IndustryConstructibleElement>(this.PickedImprovement, Databases.GetDatabase<IndustryConstructibleElement>(false)));
            this.PickedMission = serializer.SerializeElement<MinorFleetMissionData>("PickedMission", this.PickedMission);
        }
    }

    /// <summary>
    /// Static, so every instance shares it. PickMission locks it while clearing it, registering the
    /// empire and checking one prerequisite, and Releasing clears it.
    /// </summary>
    private static InterpreterContext interpreterContext = new InterpreterContext();

    /// <summary>
    /// Every ImprovementListDefinition sorted by ascending Priority. It is loaded once on a hosting
    /// peer in Ignite and set back to null in Releasing, so PickImprovement needs it loaded before
    /// it runs.
    /// </summary>
    private List<ImprovementListDefinition> improvementListByPriority;

    private IEventService eventService;

    private bool isHosting;

    /// <summary>
    /// Weak reference to the registered IMinorManagementService, fetched in Ignite. The event
    /// handler calls UnregisterMinorEmpire through it only while IsAlive holds.
    /// </summary>
    private Cyrotor.WeakReference<IMinorManagementService> minorManagementService;

    /// <summary>
    /// Set by the BindService callback. CancelMissions, the state-change handler, LoadGame and
    /// Releasing read its Target.
    /// </summary>
    private Cyrotor.WeakReference<IFleetMissionRepositoryService> fleetMissionRepositoryService;

    /// <summary>
    /// Fleets queued by AddFleetPendingTransfer to move to another empire. NotifyBattleFinished
    /// handles and removes the entries whose node hosted the finished battle.
    /// </summary>
    private List<MinorEmpire.FleetPendingTransfer> fleetsPendingTransfer = new List<MinorEmpire.FleetPendingTransfer>();

    /// <summary>
    /// One entry per registered minor empire. RegisterMinorEmpire adds entries,
    /// UnregisterMinorEmpire removes them, and SerializeElements saves and loads the list.
    /// </summary>
    private List<MinorManager.MinorManagementData> minorDatas = new List<MinorManager.MinorManagementData>();

    /// <summary>
    /// GUIDs of fleets that already have a mission order posted, while the repository has not yet
    /// reported the new mission. ServerUpdateMissionAssignment skips them so a fleet cannot get two
    /// missions, and the repository Add handler removes them.
    /// </summary>
    private List<GameEntityGUID> fleetsPendingMissionAssignment = new List<GameEntityGUID>();

    public MinorManager()
    {
    }

    /// <summary>
    /// Passes a fresh MinorManagementData and no fleet, so composition fit is not checked. The
    /// private overload only asserts that the data object is non-null and reads nothing else from
    /// it.
    /// </summary>
    public MinorFleetMissionData PickMission(MinorEmpire minorEmpire)
    {
        return this.PickMission(minorEmpire, new MinorManager.MinorManagementData(minorEmpire.Index), null);
    }

    /// <summary>
    /// Sorts ascending by Priority: the result is negative when list1 must come first. Example:
    /// priorities 2 and 5 give -3, so the list with 2 sorts first.
    /// </summary>
    private static int CompareImprovementListDefinitionsByPriority(ImprovementListDefinition list1, ImprovementListDefinition list2)
    {
        return list1.Priority - list2.Priority;
    }

    /// <summary>
    /// Does its work only once. Later calls keep the cached sorted list until Releasing sets it
    /// back to null.
    /// </summary>
    private void LoadImprovementListDefinitions()
    {
        if (this.improvementListByPriority == null)
        {
            IDatabase<ImprovementListDefinition> database = Databases.GetDatabase<ImprovementListDefinition>(false);
            this.improvementListByPriority = new List<ImprovementListDefinition>(database);
            this.improvementListByPriority.Sort(new Comparison<ImprovementListDefinition>(CompareImprovementListDefinitionsByPriority));
        }
    }

    /// <summary>
    /// Buys one new fleet for the picked mission when the spawn cooldown has run out, the designs
    /// are unlocked, the money suffices and a fleet slot is free or can be freed. The fleet is
    /// created at the home system and given the mission, its cost is withdrawn, and a new mission
    /// is picked for the next build.
    /// </summary>
    private void ServerUpdateFleetConstruction(MinorEmpire minorEmpire, MinorManager.MinorManagementData minorData)
    {
        Game.AssertNotNull(minorEmpire);
        Game.AssertNotNull(minorData);
        // The limit is rounded up, so a property value of 2.3 allows 3 fleets. A value of zero or
        // less stops fleet building altogether.
        int maximumFleetCount = (int)Math.Ceiling((double)minorEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumFleetCount));
        if (maximumFleetCount <= 0)
        {
            return;
        }
        // A stock above zero means the spawn cooldown is still running.
        if (minorEmpire.GetPropertyValue(SimulationProperties.Empire.MinorFleetSpawnCooldownStock) > 0f)
        {
            return;
        }
        // The cooldown stock is refilled with the base cooldown as soon as it runs out, before any
        // check below. The next attempt therefore waits a full cooldown even when this one returns
        // early without building.
        float baseMinorFleetSpawnCooldown = minorEmpire.GetPropertyValue(SimulationProperties.Empire.BaseMinorFleetSpawnCooldown);
        Order item = new OrderTransferResource(minorData.EmpireIndex, "MinorFleetSpawnCooldown", baseMinorFleetSpawnCooldown);
        minorEmpire.PlayerControllers.Server.PostOrder(item);
        DepartmentOfTheInterior departmentOfTheInterior = minorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        DepartmentOfTheTreasury departmentOfTheTreasury = minorEmpire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);
        DepartmentOfDefense departmentOfDefense = minorEmpire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        DepartmentOfAutomation departmentOfAutomation = minorEmpire.GetAgency<DepartmentOfAutomation>();
        Game.AssertNotNull(departmentOfAutomation);
        ColonizedStarSystem homeSystem = departmentOfTheInterior.HomeSystem;
        Game.AssertNotNull(homeSystem);
        MinorStateDefinition currentMinorState = departmentOfAutomation.CurrentMinorState;
        Game.AssertNotNull(currentMinorState);
        // When no mission is pending, one is picked now. If the current state offers none, nothing
        // is built.
        if (minorData.PickedMission == null)
        {
            minorData.PickedMission = this.PickMission(minorEmpire, minorData, null);
            if (minorData.PickedMission == null)
            {
                return;
            }
        }
        Hangar hangar = departmentOfDefense.GetHangar<ColonizedStarSystem>(homeSystem);
        Game.AssertNotNull(hangar);
        // Ships already in the home system's hangar count toward the mission, so only the missing
        // ones are bought. Example: a mission needing A, A and B, with one A in the hangar, buys
        // one A and one B.
        List<ShipDesignDefinition> missingShipsFromComposition = this.GetMissingShipsFromComposition(hangar.Ships, minorData.PickedMission.NeededShips);
        // Each buyout cost is subtracted, so shipsCost holds the signed amount the treasury would
        // withdraw.
        float shipsCost = 0f;
        bool allDesignsAvailable = true;
        for (int i = 0; i < missingShipsFromComposition.Count; i++)
        {
            ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, missingShipsFromComposition[i].Name);
            // A needed design the empire cannot build yet gets an unlock order, and the whole
            // purchase waits for a later turn.
            if (shipDesignByDefinitionName == null)
            {
                Game.LogWarning("[MinorManager] could not find ship design named {0} for empire {1}, unlocking it manually", new object[]
                {
                    missingShipsFromComposition[i].Name,
                    minorEmpire.LocalizedName
                });
                Order unlockOrder = new OrderUnlockShipDesign(minorEmpire.Index, missingShipsFromComposition[i].Name);
                minorEmpire.PlayerControllers.Server.PostOrder(unlockOrder);
                allDesignsAvailable = false;
            }
            else
            {
                shipsCost -= DepartmentOfTheTreasury.GetBuyoutCostWithBonus(homeSystem, shipDesignByDefinitionName, DepartmentOfAutomation.ShipMoneyResourceName);
            }
        }
        if (!allDesignsAvailable)
        {
            return;
        }
        // shipsCost is passed by ref, and whatever value it holds afterwards is the amount the
        // transfer order below withdraws.
        bool canAfford = departmentOfTheTreasury.IsTransferOfResourcePossible(minorEmpire.SimulationObject, DepartmentOfAutomation.ShipMoneyResourceName, ref shipsCost);
        if (!canAfford)
        {
            return;
        }
        int count = departmentOfDefense.Fleets.Count;
        // At the fleet limit one fleet is scrapped to make room: the first one in orbit, out of
        // combat and created under a minor state other than the current one. If none qualifies,
        // nothing is built this turn.
        if (count >= maximumFleetCount)
        {
            Fleet fleet = null;
            for (int j = 0; j < departmentOfDefense.Fleets.Count; j++)
            {
                Fleet candidateFleet = departmentOfDefense.Fleets[j];
                if (candidateFleet.Position.IsInOrbit && !candidateFleet.IsInEncounter)
                {
                    if (!(candidateFleet.EmpireStateAtCreation == currentMinorState.Name))
                    {
                        fleet = candidateFleet;
                        break;
                    }
                }
            }
            if (fleet != null)
            {
                // Gathers every ship GUID of the chosen fleet so the scrap order removes the whole
                // fleet.
                GameEntityGUID[] shipGuids = new GameEntityGUID[fleet.ShipsCount];
                int shipIndex = 0;
                foreach (Ship ship in fleet.Ships)
                {
                    shipGuids[shipIndex] = ship.GUID;
                    shipIndex++;
                }
                OrderScrapShips scrapOrder = new OrderScrapShips(minorEmpire.Index, shipGuids, false, true);
                minorEmpire.PlayerControllers.Server.PostOrder(scrapOrder);
            }
            else
            {
                return;
            }
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        // The GUID is generated here so the create-fleet order and the mission order below refer
        // to the same new fleet.
        GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
        Game.Assert(gameEntityGUID.IsValid);
        // Counts the missing ships per design name, the form the create-fleet order takes.
        // Example: missing names A, A, B become {A: 2, B: 1}.
        Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
        for (int k = 0; k < missingShipsFromComposition.Count; k++)
        {
            StaticString name = missingShipsFromComposition[k].Name;
            if (!dictionary.ContainsKey(name))
            {
                dictionary[name] = 0;
            }
            int shipCount = dictionary[name] + 1;
            dictionary[name] = shipCount;
        }
        // Added before the order is posted, so if mission assignment sees the new fleet before its
        // mission exists, it does not give it a different one.
        this.fleetsPendingMissionAssignment.Add(gameEntityGUID);
        OrderCreateFleetFromShipDesignName createFleetOrder = new OrderCreateFleetFromShipDesignName(minorData.EmpireIndex, homeSystem.NodePosition, dictionary, (ulong)gameEntityGUID, currentMinorState.Name);
        minorEmpire.PlayerControllers.Server.PostOrder(createFleetOrder);
        // Withdraws the cost computed above in the same pass that orders the fleet.
        OrderTransferResource transferOrder = new OrderTransferResource(minorEmpire.Index, DepartmentOfAutomation.ShipMoneyResourceName, shipsCost);
        minorEmpire.PlayerControllers.Server.PostOrder(transferOrder);
        // The mission is bound to the pre-generated GUID, with empty arrays for the two other GUID
        // lists.
        OrderCreateFleetMission missionOrder = new OrderCreateFleetMission(minorData.PickedMission.FleetMissionDefinition.Name, gameEntityGUID, new GameEntityGUID[0], new GameEntityGUID[0]);
        minorEmpire.PlayerControllers.Server.PostOrder(missionOrder);
        // The next mission is picked right away, so the next build aims at it.
        minorData.PickedMission = this.PickMission(minorEmpire, minorData, null);
    }

    /// <summary>
    /// Retrofits fleets built under an older minor state. Each fleet qualifies if this minor owns
    /// it, it is in orbit, it is out of combat and no major empire sees it at the Structure layer.
    /// Such a fleet gets a newly picked mission, its ships redesigned to that mission's needed
    /// ships, and an order onto the mission. Returns at once when no mission is pending.
    /// </summary>
    private void ServerUpdateFleetDesigns(MinorEmpire minorEmpire, MinorManager.MinorManagementData minorData)
    {
        Game.AssertNotNull(minorEmpire);
        Game.AssertNotNull(minorData);
        if (minorData.PickedMission == null)
        {
            return;
        }
        DepartmentOfDefense departmentOfDefense = minorEmpire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        DepartmentOfAutomation departmentOfAutomation = minorEmpire.GetAgency<DepartmentOfAutomation>();
        Game.AssertNotNull(departmentOfAutomation);
        StaticString name = departmentOfAutomation.CurrentMinorState.Name;
        for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
        {
            Fleet fleet = departmentOfDefense.Fleets[i];
            // BaseEmpire must be this minor itself, not another owner.
            if (!(fleet.BaseEmpire != minorEmpire) && fleet.Position.IsInOrbit && !fleet.IsInEncounter)
            {
                bool isSeenByMajorEmpire = false;
                foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
                {
                    // Any major empire seeing the fleet at the Structure layer or above rules it
                    // out.
                    if (fleet.Visibility.GetLayer(majorEmpire) >= EntityVisibility.Layer.Structure)
                    {
                        isSeenByMajorEmpire = true;
                        break;
                    }
                }
                if (!isSeenByMajorEmpire)
                {
                    // Only fleets created under a different state than the current one are
                    // retrofitted.
                    if (!(fleet.EmpireStateAtCreation == name))
                    {
                        // No fleet is passed, so the pick ignores this fleet's current ships. Each
                        // successful pick also overwrites PickedMission, so the last retrofitted
                        // fleet sets the next construction target.
                        MinorFleetMissionData minorFleetMissionData = this.PickMission(minorEmpire, minorData, null);
                        if (minorFleetMissionData == null)
                        {
                            continue;
                        }
                        minorData.PickedMission = minorFleetMissionData;
                        // Only as many design names as the fleet has ships are sent. Example: a
                        // mission needing 4 ships for a 3-ship fleet sends the first 3 names.
                        int retrofitShipCount = Math.Min(minorData.PickedMission.NeededShips.Length, fleet.ShipsCount);
                        StaticString[] neededShipNames = new StaticString[retrofitShipCount];
                        for (int j = 0; j < neededShipNames.Length; j++)
                        {
                            neededShipNames[j] = minorData.PickedMission.NeededShips[j].Name;
                        }
                        Order item = new OrderRetrofitMinorFleet(minorEmpire.Index, fleet.GUID, neededShipNames, name);
                        minorEmpire.PlayerControllers.Server.PostOrder(item);
                        OrderCreateFleetMission missionOrder = new OrderCreateFleetMission(minorData.PickedMission.FleetMissionDefinition.Name, fleet.GUID, new GameEntityGUID[0], new GameEntityGUID[0]);
                        minorEmpire.PlayerControllers.Server.PostOrder(missionOrder);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs in two phases. First, every colonized home planet without improvements gets the
    /// improvement that its planet type maps to, spawned with no resource transfer. Then, when the
    /// home system's population is full, the best affordable uncolonized planet is colonized;
    /// otherwise improvements are bought from the priority lists. Both share a single withdrawal at
    /// the end.
    /// </summary>
    private void ServerUpdateImprovementConstruction(MinorEmpire minorEmpire, MinorManager.MinorManagementData minorData)
    {
        Game.AssertNotNull(minorEmpire);
        Game.AssertNotNull(minorData);
        DepartmentOfTheInterior departmentOfTheInterior = minorEmpire.GetAgency<DepartmentOfTheInterior>();
        DepartmentOfTheTreasury departmentOfTheTreasury = minorEmpire.GetAgency<DepartmentOfTheTreasury>();
        DepartmentOfIndustry departmentOfIndustry = minorEmpire.GetAgency<DepartmentOfIndustry>();
        Game.AssertNotNull(departmentOfTheInterior);
        Game.AssertNotNull(departmentOfTheTreasury);
        Game.AssertNotNull(departmentOfIndustry);
        ColonizedStarSystem homeSystem = departmentOfTheInterior.HomeSystem;
        Game.AssertNotNull(homeSystem);
        for (int i = 0; i < homeSystem.PlanetsColonized.Count; i++)
        {
            ColonizedPlanet colonizedPlanet = homeSystem.PlanetsColonized[i];
            // Only planets with no improvement at all receive the mapped improvement.
            if (colonizedPlanet.PlanetImprovements.Count == 0)
            {
                IDatabase<PlanetImprovementMappingDefinition> database = Databases.GetDatabase<PlanetImprovementMappingDefinition>(false);
                Game.AssertNotNull(database);
                PlanetImprovementMappingDefinition planetImprovementMappingDefinition = null;
                // The mapping database is keyed by planet type, so every colonized planet of a
                // type shares one mapped improvement.
                if (!database.TryGetValue(colonizedPlanet.Planet.Type, out planetImprovementMappingDefinition))
                {
                    Data.LogError("Missing PlanetImprovementMappingDefinition for planet type {0}", new object[]
                    {
                        colonizedPlanet.Planet.Type
                    });
                }
                else
                {
                    IDatabase<IndustryConstructibleElement> industryDatabase = Databases.GetDatabase<IndustryConstructibleElement>(false);
                    Game.AssertNotNull(industryDatabase);
                    IndustryConstructibleElement industryConstructibleElement = null;
                    if (!industryDatabase.TryGetValue(planetImprovementMappingDefinition.ImprovementName, out industryConstructibleElement))
                    {
                        Data.LogError("PlanetImprovementMappingDefinition {0} references the improvement {1}, which does not exist in the database.", new object[]
                        {
                            planetImprovementMappingDefinition.Name,
                            planetImprovementMappingDefinition.ImprovementName
                        });
                    }
                    else if (industryConstructibleElement != null && minorEmpire.PlayerControllers.Server != null)
                    {
                        OrderSpawnImprovement item = new OrderSpawnImprovement(minorEmpire.Index, colonizedPlanet.GUID, industryConstructibleElement.Name);
                        minorEmpire.PlayerControllers.Server.PostOrder(item);
                    }
                }
            }
        }
        List<StaticString> boughtImprovementNames = new List<StaticString>();
        bool canBuyImprovements = true;
        float totalWithdrawal = 0f;
        // Colonization is considered only when the home system's population is at its maximum and
        // some planet in its node is still uncolonized.
        if (homeSystem.PopulationCount >= homeSystem.MaximumPopulationCount && homeSystem.PlanetsColonized.Count < homeSystem.Node.Planets.Count)
        {
            int bestPriority = int.MaxValue;
            Planet planet = null;
            for (int j = 0; j < homeSystem.Node.Planets.Count; j++)
            {
                Planet candidatePlanet = homeSystem.Node.Planets[j];
                if (!candidatePlanet.IsColonized)
                {
                    StaticString type = candidatePlanet.Type;
                    int colonizablePlanetPriority = minorEmpire.MinorFaction.GetColonizablePlanetPriority(type);
                    // A lower priority value is better, and bestPriority starts at int.MaxValue so the
                    // first candidate always qualifies. Ties keep the earlier planet. The priority
                    // test comes before the affordability test, so an unaffordable better planet
                    // leaves bestPriority unchanged and a worse planet that can be afforded may still win.
                    if (colonizablePlanetPriority < bestPriority)
                    {
                        PlanetColonizationConstructibleElement colonizationConstructible = candidatePlanet.GetColonizationConstructible(minorEmpire, null);
                        if (colonizationConstructible != null)
                        {
                            // Set as soon as any better-ranked candidate offers a colonization
                            // constructible, even when that one turns out unaffordable. The
                            // improvement loop below then does not run this turn.
                            canBuyImprovements = false;
                            // Negated, so colonizationCost is the signed withdrawal that the
                            // affordability check and the final transfer expect.
                            float colonizationCost = -DepartmentOfTheTreasury.GetBuyoutCostWithBonus(homeSystem, colonizationConstructible, DepartmentOfAutomation.ImprovementMoneyResourceName);
                            if (departmentOfTheTreasury.IsTransferOfResourcePossible(minorEmpire.SimulationObject, DepartmentOfAutomation.ImprovementMoneyResourceName, ref colonizationCost))
                            {
                                bestPriority = colonizablePlanetPriority;
                                planet = candidatePlanet;
                                totalWithdrawal = colonizationCost;
                            }
                        }
                    }
                }
            }
            if (planet != null)
            {
                OrderColonize orderColonize = new OrderColonize(minorEmpire.Index, planet.GUID);
                // This colonization is paid for by the final transfer out of totalWithdrawal.
                orderColonize.Context = ColonizationContext.ColonizationByImprovement;
                minorEmpire.PlayerControllers.Server.PostOrder(orderColonize);
            }
        }
        // Buys improvements one after another while the running total stays affordable. An
        // unaffordable pick stays in PickedImprovement and is tried first next turn. A null pick
        // means every list is exhausted and ends the loop.
        while (canBuyImprovements)
        {
            if (minorData.PickedImprovement == null)
            {
                minorData.PickedImprovement = this.PickImprovement(minorData);
            }
            if (minorData.PickedImprovement != null)
            {
                float newTotalWithdrawal = -DepartmentOfTheTreasury.GetBuyoutCostWithBonus(homeSystem, minorData.PickedImprovement, DepartmentOfAutomation.ImprovementMoneyResourceName);
                // newTotalWithdrawal is the total withdrawal so far, so the check covers every purchase already
                // committed this turn plus this one. Example: -30 committed and a 50 improvement
                // gives a check of -80.
                newTotalWithdrawal += totalWithdrawal;
                canBuyImprovements = departmentOfTheTreasury.IsTransferOfResourcePossible(minorEmpire.SimulationObject, DepartmentOfAutomation.ImprovementMoneyResourceName, ref newTotalWithdrawal);
                if (canBuyImprovements)
                {
                    totalWithdrawal = newTotalWithdrawal;
                    boughtImprovementNames.Add(minorData.PickedImprovement.Name);
                    minorData.PickedImprovement = null;
                }
            }
            else
            {
                break;
            }
        }
        // A single transfer withdraws the colonization cost kept in totalWithdrawal together with every
        // improvement in the list. Nothing is posted when totalWithdrawal is zero, which includes the case
        // where the colonization found nothing affordable.
        if (totalWithdrawal < 0f && minorEmpire.PlayerControllers.Server != null)
        {
            for (int k = 0; k < boughtImprovementNames.Count; k++)
            {
                StaticString name = boughtImprovementNames[k];
                // Bought improvements are spawned on the home system's GUID, not on a planet.
                OrderSpawnImprovement spawnOrder = new OrderSpawnImprovement(minorEmpire.Index, homeSystem.GUID, name);
                minorEmpire.PlayerControllers.Server.PostOrder(spawnOrder);
            }
            OrderTransferResource transferOrder = new OrderTransferResource(minorEmpire.Index, DepartmentOfAutomation.ImprovementMoneyResourceName, totalWithdrawal);
            minorEmpire.PlayerControllers.Server.PostOrder(transferOrder);
        }
    }

    /// <summary>
    /// Returns the next improvement from the current list, moving up through the priority-sorted
    /// definitions as lists run empty. Returns null when no definitions are loaded or every
    /// reachable list is empty.
    /// </summary>
    private IndustryConstructibleElement PickImprovement(MinorManager.MinorManagementData minorData)
    {
        Game.AssertNotNull(minorData);
        if (this.improvementListByPriority.Count > 0)
        {
            if (minorData.ImprovementList == null)
            {
                // On first use, picking starts from the definition with the lowest priority value.
                minorData.ImprovementList = new ImprovementList(this.improvementListByPriority[0]);
            }
            while (minorData.ImprovementList.IsEmpty())
            {
                // The next list is the first definition whose Priority is strictly greater than
                // that of the exhausted one, so no other definition with the same priority is
                // visited after it. Example: with priorities 1, 1, 3, the first list moves
                // straight to the one with 3.
                int i = minorData.ImprovementList.ImprovementListDefinition.Priority;
                int j = 0;
                for (; j < this.improvementListByPriority.Count; j++)
                {
                    if (this.improvementListByPriority[j].Priority > i)
                    {
                        break;
                    }
                }
                // When no higher priority exists, the loop stops with the empty list still in
                // place, and the check below returns null.
                if (j >= this.improvementListByPriority.Count)
                {
                    break;
                }
                minorData.ImprovementList = new ImprovementList(this.improvementListByPriority[j]);
            }
            if (!minorData.ImprovementList.IsEmpty())
            {
                return minorData.ImprovementList.Pick();
            }
        }
        return null;
    }

    /// <summary>
    /// Picks one mission item at random, weighted by Weight, and returns its first composition
    /// whose prerequisites all pass. When a fleet is given, that composition must also be fully
    /// matched by the fleet's ships. Returns null when the state has no items, when the chosen item
    /// has no compositions, or when none of them qualifies; other mission items are not tried.
    /// </summary>
    private MinorFleetMissionData PickMission(MinorEmpire minorEmpire, MinorManager.MinorManagementData minorData, Fleet fleet = null)
    {
        Game.AssertNotNull(minorEmpire);
        Game.AssertNotNull(minorData);
        DepartmentOfAutomation departmentOfAutomation = minorEmpire.GetAgency<DepartmentOfAutomation>();
        Game.AssertNotNull(departmentOfAutomation);
        Game.AssertNotNull(departmentOfAutomation.CurrentMinorState);
        MinorStateFleetMissionDefinition[] fleetMissionItems = departmentOfAutomation.CurrentMinorState.FleetMissionItems;

        if (fleetMissionItems != null)
        {
            if (fleetMissionItems.Length > 0)
            {
                int totalWeight = 0;
                int i = 0;
                MinorStateFleetMissionDefinition minorStateFleetMissionDefinition;
                while (i < fleetMissionItems.Length)
                {
                    minorStateFleetMissionDefinition = fleetMissionItems[i];
                    totalWeight += minorStateFleetMissionDefinition.Weight;
                    i++;
                }
                // The integer Range excludes its upper bound, so roll lies in 0 to totalWeight -
                // 1. Example: weights 3 and 1 give a total of 4. Rolls 0 to 2 pick the first item,
                // and roll 3 passes it (3 - 3 = 0) and picks the second.
                int roll = UnityEngine.Random.Range(0, totalWeight);
                i = 0;
                while (i < fleetMissionItems.Length && roll >= fleetMissionItems[i].Weight)
                {
                    roll -= fleetMissionItems[i].Weight;
                    i++;
                }
                Game.Assert(i < fleetMissionItems.Length);
                minorStateFleetMissionDefinition = fleetMissionItems[i];
                PrerequisiteContext prerequisiteContext = new PrerequisiteContext(minorEmpire.SimulationObject);
                if (minorStateFleetMissionDefinition.FleetCompositions != null)
                {
                    for (int j = 0; j < minorStateFleetMissionDefinition.FleetCompositions.Length; j++)
                    {
                        MinorStateFleetMissionDefinition.MinorStateFleetCompositionItem minorStateFleetCompositionItem = minorStateFleetMissionDefinition.FleetCompositions[j];
                        bool prerequisitesPassed = true;
                        if (minorStateFleetCompositionItem.Prerequisites != null)
                        {
                            // Stops at the first failing prerequisite, and that composition is
                            // skipped.
                            for (int k = 0; k < minorStateFleetCompositionItem.Prerequisites.Length && prerequisitesPassed; k++)
                            {
                                // The static context is shared, so it is cleared and given this
                                // empire under a lock before each check.
                                lock (interpreterContext)
                                {
                                    interpreterContext.Clear();
                                    interpreterContext.Register("Empire", minorEmpire);
                                    prerequisiteContext.InterpreterContext = interpreterContext;
                                    Prerequisite prerequisite = minorStateFleetCompositionItem.Prerequisites[k];
                                    prerequisitesPassed = prerequisite.Check(prerequisiteContext);
                                }
                            }
                        }
                        bool compositionFits = false;
                        if (prerequisitesPassed)
                        {
                            if (fleet != null)
                            {
                                // Given a fleet, the composition counts only if every needed slot
                                // is matched by a distinct ship of that fleet.
                                List<GameEntityGUID> shipsFittingComposition = this.GetShipsFittingComposition(fleet.Ships, minorStateFleetCompositionItem.NeededShips);
                                compositionFits = (shipsFittingComposition.Count == minorStateFleetCompositionItem.NeededShips.Length);
                            }
                            else
                            {
                                compositionFits = true;
                            }
                        }
                        if (compositionFits)
                        {
                            return new MinorFleetMissionData(minorStateFleetCompositionItem.NeededShips, minorStateFleetMissionDefinition.FleetMissionDefinition);
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Matches greedily, one ship to one slot: each composition slot takes the first remaining ship
    /// whose design DefaultName equals the slot's name, and that ship is removed so it cannot fill
    /// another slot. Ships without a design never match. The result holds the GUIDs of matched
    /// ships, and a count below composition.Length means the fit is incomplete.
    /// </summary>
    private List<GameEntityGUID> GetShipsFittingComposition(List<Ship> ships, ShipDesignDefinition[] composition)
    {
        Game.AssertNotNull(composition);
        // Works on a copy, so removing matched ships leaves the caller's list untouched.
        List<Ship> remainingShips = new List<Ship>(ships);
        List<GameEntityGUID> result = new List<GameEntityGUID>();
        for (int i = 0; i < composition.Length; i++)
        {
            ShipDesignDefinition shipDesignDefinition = composition[i];
            Game.AssertNotNull(shipDesignDefinition);
            for (int j = 0; j < remainingShips.Count; j++)
            {
                Ship ship = remainingShips[j];
                Game.AssertNotNull(ship);
                if (ship.ShipDesign != null)
                {
                    if (shipDesignDefinition.Name == ship.ShipDesign.DefaultName)
                    {
                        result.Add(remainingShips[j].GUID);
                        remainingShips.RemoveAt(j);
                        break;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the composition minus the ships already present, counted per entry: each ship
    /// cancels at most one matching entry. Example: composition A, A, B with ships A and C returns
    /// A, B.
    /// </summary>
    private List<ShipDesignDefinition> GetMissingShipsFromComposition(List<Ship> ships, ShipDesignDefinition[] composition)
    {
        List<ShipDesignDefinition> missingShips = new List<ShipDesignDefinition>(composition);
        for (int i = 0; i < ships.Count; i++)
        {
            ShipDesign shipDesign = ships[i].ShipDesign;
            for (int j = 0; j < missingShips.Count; j++)
            {
                ShipDesignDefinition shipDesignDefinition = missingShips[j];
                if (shipDesignDefinition.Name == shipDesign.DefaultName)
                {
                    missingShips.RemoveAt(j);
                    break;
                }
            }
        }
        return missingShips;
    }

    /// <summary>
    /// Handles each registered minor in this order: mission assignment, improvements, fleet
    /// construction. Minors integrated into another empire, or with no home system, are skipped.
    /// </summary>
    void IMinorManagementService.OnServerBeginTurn()
    {
        if (this.minorDatas != null)
        {
            for (int i = 0; i < this.minorDatas.Count; i++)
            {
                MinorEmpire minorEmpire = this.Game.Empires[this.minorDatas[i].EmpireIndex] as MinorEmpire;
                DepartmentOfTheInterior departmentOfTheInterior = minorEmpire.GetAgency<DepartmentOfTheInterior>();
                Game.AssertNotNull(departmentOfTheInterior);
                if (minorEmpire.OwnershipType != MinorEmpireOwnershipType.Integration && departmentOfTheInterior.HomeSystem != null)
                {
                    this.ServerUpdateMissionAssignment(minorEmpire, this.minorDatas[i]);
                    this.ServerUpdateImprovementConstruction(minorEmpire, this.minorDatas[i]);
                    this.ServerUpdateFleetConstruction(minorEmpire, this.minorDatas[i]);
                }
            }
        }
    }

    /// <summary>
    /// Only a hosting peer registers. An empire that already has data is ignored, so its handlers
    /// are subscribed only once.
    /// </summary>
    void IMinorManagementService.RegisterMinorEmpire(MinorEmpire minorEmpire)
    {
        if (this.isHosting)
        {
            MinorManager.MinorManagementData minorData = this.GetMinorData(minorEmpire);
            if (minorData == null)
            {
                this.minorDatas.Add(new MinorManager.MinorManagementData(minorEmpire.Index));
                DepartmentOfDefense departmentOfDefense = minorEmpire.GetAgency<DepartmentOfDefense>();
                Game.AssertNotNull(departmentOfDefense);
                DepartmentOfAutomation departmentOfAutomation = minorEmpire.GetAgency<DepartmentOfAutomation>();
                Game.AssertNotNull(departmentOfAutomation);
                departmentOfDefense.FleetsCollectionChange += this.Server_DefenseDepartment_FleetsCollectionChange;
                departmentOfAutomation.MinorStateChanged += this.Server_AutomationDepartment_MinorStateChanged;
            }
        }
    }

    /// <summary>
    /// Removes the empire's data and unsubscribes the two handlers added by RegisterMinorEmpire. An
    /// empire with no data does nothing.
    /// </summary>
    void IMinorManagementService.UnregisterMinorEmpire(MinorEmpire minorEmpire)
    {
        if (this.isHosting)
        {
            for (int i = 0; i < this.minorDatas.Count; i++)
            {
                if (this.minorDatas[i].EmpireIndex == minorEmpire.Index)
                {
                    this.minorDatas.RemoveAt(i);
                    DepartmentOfDefense departmentOfDefense = minorEmpire.GetAgency<DepartmentOfDefense>();
                    Game.AssertNotNull(departmentOfDefense);
                    DepartmentOfAutomation departmentOfAutomation = minorEmpire.GetAgency<DepartmentOfAutomation>();
                    Game.AssertNotNull(departmentOfAutomation);
                    departmentOfDefense.FleetsCollectionChange -= this.Server_DefenseDepartment_FleetsCollectionChange;
                    departmentOfAutomation.MinorStateChanged -= this.Server_AutomationDepartment_MinorStateChanged;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Completes the transfers that waited on a battle at this node. Each surviving fleet has its
    /// own actions cancelled, moves to the destination empire's defense department, loses its
    /// mission assignment and refreshes its influence.
    /// </summary>
    void IMinorManagementService.NotifyBattleFinished(GameNode gameNode)
    {
        IFleetMissionManagementService fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionManagementService);
        // Walks backwards so RemoveAt does not shift entries still to be visited.
        for (int i = this.fleetsPendingTransfer.Count - 1; i >= 0; i--)
        {
            MinorEmpire.FleetPendingTransfer fleetPendingTransfer = this.fleetsPendingTransfer[i];
            Fleet fleet = fleetPendingTransfer.Fleet;
            if (gameNode.NodePosition == fleetPendingTransfer.NodePosition)
            {
                // A destroyed fleet is dropped from the queue without any transfer.
                if (!fleet.Destroyed)
                {
                    DepartmentOfLabour departmentOfLabour = fleet.Empire.GetAgency<DepartmentOfLabour>();
                    Game.AssertNotNull(departmentOfLabour);
                    // Only actions this fleet initiated are cancelled before it changes owner.
                    departmentOfLabour.ClientCancelActions((EntityAction action) => action.Initiator == fleet);
                    DepartmentOfDefense departmentOfDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
                    Game.AssertNotNull(departmentOfDefense);
                    departmentOfDefense.RemoveFleet(fleet);
                    DepartmentOfDefense destinationDepartmentOfDefense = fleetPendingTransfer.DestinationEmpire.GetAgency<DepartmentOfDefense>();
                    Game.AssertNotNull(destinationDepartmentOfDefense);
                    destinationDepartmentOfDefense.AddFleet(fleet);
                    fleetMissionManagementService.UnassignFleet(fleet.GUID);
                    fleet.RefreshInfluence();
                }
                // Entries at other nodes stay queued for their own battles.
                this.fleetsPendingTransfer.RemoveAt(i);
            }
        }
    }

    void IMinorManagementService.AddFleetPendingTransfer(MinorEmpire.FleetPendingTransfer fleet)
    {
        this.fleetsPendingTransfer.Add(fleet);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // When a peer that is not hosting reads a save, the result is not stored and minorDatas
        // keeps its current contents. A write, or a read on the host, replaces minorDatas with the
        // serializer's result.
        if (serializer.Mode == Serializer.SerializationMode.Read && !this.isHosting)
        {
            serializer.SerializeElement<MinorManager.MinorManagementData>("MinorDatas", this.minorDatas);
        }
        else
        {
            this.minorDatas = serializer.SerializeElement<MinorManager.MinorManagementData>("MinorDatas", this.minorDatas);
        }
    }

    /// <summary>
    /// Posts a cancel order for each mission the empire owns, looping over an array snapshot of the
    /// repository. Nothing is posted when the empire has no server controller.
    /// </summary>
    private void CancelMissions(MinorEmpire minorEmpire)
    {
        FleetMission[] fleetMissions = Enumerable.ToArray<FleetMission>(this.fleetMissionRepositoryService.Target);
        for (int i = 0; i < fleetMissions.Length; i++)
        {
            FleetMission fleetMission = fleetMissions[i];
            if (fleetMission.OwnerEmpireGUID == minorEmpire.GUID)
            {
                OrderCancelFleetMission item = new OrderCancelFleetMission(fleetMission.GUID);
                if (minorEmpire.PlayerControllers.Server != null)
                {
                    minorEmpire.PlayerControllers.Server.PostOrder(item);
                }
            }
        }
    }

    /// <summary>
    /// Gives each fleet with no mission and no pending assignment a mission its ships fit, falling
    /// back to the current state's default mission. Fleets that fit no mission and have no default
    /// are left alone. An assigned fleet is marked pending before its order is posted, and the mark
    /// stays until the repository's Add event lists the fleet among the mission's assigned fleets.
    /// </summary>
    private void ServerUpdateMissionAssignment(MinorEmpire minorEmpire, MinorManager.MinorManagementData minorData)
    {
        Game.AssertNotNull(minorData);
        DepartmentOfDefense departmentOfDefense = minorEmpire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        IFleetMissionManagementService fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionManagementService);
        for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
        {
            Fleet fleet = departmentOfDefense.Fleets[i];
            if (!this.fleetsPendingMissionAssignment.Contains(fleet.GUID))
            {
                FleetMission fleetMission = fleetMissionManagementService.GetFleetMission(fleet.GUID);
                if (fleetMission == null)
                {
                    StaticString staticString = null;
                    MinorFleetMissionData minorFleetMissionData = this.PickMission(minorEmpire, minorData, fleet);
                    if (minorFleetMissionData != null)
                    {
                        staticString = minorFleetMissionData.FleetMissionDefinition.Name;
                    }
                    else
                    {
                        DepartmentOfAutomation departmentOfAutomation = minorEmpire.GetAgency<DepartmentOfAutomation>();
                        Game.AssertNotNull(departmentOfAutomation);
                        if (departmentOfAutomation.CurrentMinorState == null)
                        {
                            continue;
                        }
                        if (departmentOfAutomation.CurrentMinorState.DefaultFleetMissionDefinition == null)
                        {
                            continue;
                        }
                        staticString = departmentOfAutomation.CurrentMinorState.DefaultFleetMissionDefinition.Name;
                    }
                    // Without a server controller the fleet is neither marked pending nor ordered,
                    // so it is tried again on the next call.
                    if (minorEmpire.PlayerControllers.Server != null)
                    {
                        this.fleetsPendingMissionAssignment.Add(fleet.GUID);
                        OrderCreateFleetMission item = new OrderCreateFleetMission(staticString, fleet.GUID, new GameEntityGUID[0], new GameEntityGUID[0]);
                        minorEmpire.PlayerControllers.Server.PostOrder(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// On a state change, drops the pending mission if the new state forbids it, and cancels each
    /// owned mission it forbids. Fleets are reassigned at once only when nothing was cancelled;
    /// otherwise reassignment waits for the repository to report mission removals.
    /// </summary>
    private void Server_AutomationDepartment_MinorStateChanged(MinorEmpire empire, MinorStateDefinition stateDefinition)
    {
        MinorManager.MinorManagementData minorData = this.GetMinorData(empire);
        if (minorData != null)
        {
            if (minorData.PickedMission != null && !stateDefinition.AllowsMission(minorData.PickedMission.FleetMissionDefinition))
            {
                minorData.PickedMission = null;
            }
            bool noMissionCancelled = true;
            FleetMission[] fleetMissions = Enumerable.ToArray<FleetMission>(this.fleetMissionRepositoryService.Target);
            for (int i = 0; i < fleetMissions.Length; i++)
            {
                FleetMission fleetMission = fleetMissions[i];
                if (fleetMission.OwnerEmpireGUID == empire.GUID)
                {
                    if (!stateDefinition.AllowsMission(fleetMission.Definition))
                    {
                        OrderCancelFleetMission item = new OrderCancelFleetMission(fleetMission.GUID);
                        if (empire.PlayerControllers.Server != null)
                        {
                            empire.PlayerControllers.Server.PostOrder(item);
                        }
                        noMissionCancelled = false;
                    }
                }
            }
            if (noMissionCancelled)
            {
                this.ServerUpdateMissionAssignment(empire, minorData);
            }
        }
    }

    /// <summary>
    /// Only additions trigger assignment, so a new fleet gets a mission without waiting for the
    /// next turn. Fleets already marked pending are still skipped.
    /// </summary>
    private void Server_DefenseDepartment_FleetsCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Add)
        {
            DepartmentOfDefense departmentOfDefense = sender as DepartmentOfDefense;
            Game.AssertNotNull(departmentOfDefense);
            MinorEmpire minorEmpire = departmentOfDefense.Empire as MinorEmpire;
            Game.AssertNotNull(minorEmpire);
            MinorManager.MinorManagementData minorData = this.GetMinorData(minorEmpire);
            if (minorData != null)
            {
                this.ServerUpdateMissionAssignment(minorEmpire, minorData);
            }
        }
    }

    /// <summary>
    /// Reacts only to missions owned by a registered minor empire. A removal triggers reassignment,
    /// so freed fleets get new missions, and an addition clears the pending mark of every fleet the
    /// mission lists.
    /// </summary>
    private void Server_FleetMissionRepositoryService_OnFleetMissionCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        FleetMission fleetMission = e.Element as FleetMission;
        Game.AssertNotNull(fleetMission);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        IGameEntity gameEntity;
        // An owner GUID missing from the repository is logged, and the event is otherwise ignored.
        if (gameEntityRepositoryService.TryGetValue(fleetMission.OwnerEmpireGUID, out gameEntity))
        {
            MinorEmpire minorEmpire = gameEntity as MinorEmpire;
            if (minorEmpire != null)
            {
                if (e.Action == CollectionChangeAction.Remove)
                {
                    MinorManager.MinorManagementData minorData = this.GetMinorData(minorEmpire);
                    if (minorData != null)
                    {
                        this.ServerUpdateMissionAssignment(minorEmpire, minorData);
                    }
                }
                else if (e.Action == CollectionChangeAction.Add)
                {
                    ReadOnlyCollection<GameEntityGUID> assignedFleets = fleetMission.AssignedFleets;
                    for (int i = 0; i < assignedFleets.Count; i++)
                    {
                        this.fleetsPendingMissionAssignment.Remove(assignedFleets[i]);
                    }
                }
            }
        }
        else
        {
            Game.LogError("[FleetMission] a fleet mission references an empire with GUID {0} which is not in the repository", new object[]
            {
                fleetMission.OwnerEmpireGUID
            });
        }
    }

    /// <summary>
    /// Binds the fleet mission repository through a callback that stores the weak reference, then
    /// registers this instance as IMinorManagementService.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        yield return base.BindService<IFleetMissionRepositoryService>(delegate (Cyrotor.WeakReference<IFleetMissionRepositoryService> service)
        {
            this.fleetMissionRepositoryService = service;
        });
        serviceContainer.AddService<IMinorManagementService>(this);
        yield break;
    }

    /// <summary>
    /// Removes the service registration made in BindServices.
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        serviceContainer.RemoveService<IMinorManagementService>();
    }

    /// <summary>
    /// Fetches the service's own weak reference and reads isHosting from the session. LoadGame and
    /// the handlers depend on that flag, and on a hosting peer the sorted improvement lists are
    /// loaded here.
    /// </summary>
    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
        this.minorManagementService = Services.GetServiceWeakRef<IMinorManagementService>();
        Game.AssertNotNull(this.minorManagementService);
        ISessionService session = Services.GetService<ISessionService>();
        Game.AssertNotNull(session);
        Game.AssertNotNull(session.Session);
        this.isHosting = session.Session.IsHosting;
        if (this.isHosting)
        {
            this.LoadImprovementListDefinitions();
        }
        yield break;
    }

    /// <summary>
    /// Subscribes to raised events on every peer. Only a hosting peer also watches the mission
    /// repository and repairs loaded mission data through CheckDataConsistency.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        this.eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(this.eventService);
        this.eventService.EventRaised += this.EventService_EventRaised;
        if (this.isHosting)
        {
            this.fleetMissionRepositoryService.Target.OnFleetMissionCollectionChanged += this.Server_FleetMissionRepositoryService_OnFleetMissionCollectionChanged;
            this.CheckDataConsistency();
        }
        yield break;
    }

    /// <summary>
    /// Builds debug text for one minor. ShipsPrice is the positive total buyout cost of every ship
    /// the picked mission needs, not only the missing ones; designs the empire lacks, or a missing
    /// home system, add nothing. Fields with no data stay empty.
    /// </summary>
    public MinorDebugInfo RetrieveMinorDebugInfo(MinorEmpire minorEmpire)
    {
        DepartmentOfAutomation departmentOfAutomation = minorEmpire.GetAgency<DepartmentOfAutomation>();
        DepartmentOfTheInterior departmentOfTheInterior = minorEmpire.GetAgency<DepartmentOfTheInterior>();
        DepartmentOfTheTreasury departmentOfTheTreasury = minorEmpire.GetAgency<DepartmentOfTheTreasury>();
        DepartmentOfDefense departmentOfDefense = minorEmpire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfTheInterior);
        Game.AssertNotNull(departmentOfTheTreasury);
        Game.AssertNotNull(departmentOfDefense);
        Game.AssertNotNull(departmentOfAutomation);
        string stress = string.Empty;
        string stateName = string.Empty;
        string pickedImprovement = string.Empty;
        string[] pickedShipNames = new string[0];
        string pickedMission = string.Empty;
        float shipsPrice = 0f;
        if (departmentOfAutomation != null)
        {
            stress = departmentOfAutomation.GetStress().ToString();
            if (departmentOfAutomation.CurrentMinorState != null)
            {
                stateName = departmentOfAutomation.CurrentMinorState.Name;
            }
            else
            {
                stateName = string.Empty;
            }
        }
        MinorManager.MinorManagementData minorData = this.GetMinorData(minorEmpire);
        if (minorData != null)
        {
            if (minorData.PickedImprovement != null)
            {
                pickedImprovement = minorData.PickedImprovement.Name;
            }
            if (minorData.PickedMission != null && minorData.PickedMission.FleetMissionDefinition != null)
            {
                pickedMission = minorData.PickedMission.FleetMissionDefinition.Name;
            }
            if (minorData.PickedMission != null && minorData.PickedMission.NeededShips != null)
            {
                pickedShipNames = new string[minorData.PickedMission.NeededShips.Length];
                ColonizedStarSystem homeSystem = departmentOfTheInterior.HomeSystem;
                for (int i = 0; i < minorData.PickedMission.NeededShips.Length; i++)
                {
                    pickedShipNames[i] = minorData.PickedMission.NeededShips[i].Name;
                    if (homeSystem != null)
                    {
                        ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, pickedShipNames[i]);
                        if (shipDesignByDefinitionName != null)
                        {
                            shipsPrice += DepartmentOfTheTreasury.GetBuyoutCostWithBonus(homeSystem, shipDesignByDefinitionName, DepartmentOfAutomation.ShipMoneyResourceName);
                        }
                    }
                }
            }
        }
        MinorDebugInfo result = new MinorDebugInfo
        {
            Stress = stress,
            StateName = stateName,
            PickedImprovement = pickedImprovement,
            PickedMission = pickedMission,
            PickedShips = pickedShipNames,
            ShipsPrice = shipsPrice
        };
        return result;
    }

    /// <summary>
    /// Undoes the subscriptions made in LoadGame, drops the cached improvement lists on a hosting
    /// peer, and clears the shared interpreter context.
    /// </summary>
    protected override void Releasing()
    {
        if (this.isHosting)
        {
            this.fleetMissionRepositoryService.Target.OnFleetMissionCollectionChanged -= this.Server_FleetMissionRepositoryService_OnFleetMissionCollectionChanged;
            this.improvementListByPriority = null;
        }
        if (this.eventService != null)
        {
            this.eventService.EventRaised -= this.EventService_EventRaised;
            this.eventService = null;
        }
        if (MinorManager.interpreterContext != null)
        {
            MinorManager.interpreterContext.Clear();
        }
        base.Releasing();
    }

    /// <summary>
    /// Searches linearly by EmpireIndex and returns the first match, or null when the empire is not
    /// registered.
    /// </summary>
    private MinorManager.MinorManagementData GetMinorData(MinorEmpire empire)
    {
        MinorManager.MinorManagementData result = null;
        for (int i = 0; i < this.minorDatas.Count; i++)
        {
            MinorManager.MinorManagementData minorManagementData = this.minorDatas[i];
            if (minorManagementData.EmpireIndex == empire.Index)
            {
                result = minorManagementData;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// On a hosting peer, an integrated or eliminated minor has its missions cancelled and is
    /// unregistered through the service reference. The garrison handling below runs on every peer.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        if (this.isHosting)
        {
            if (e.RaisedEvent is EventMinorEmpireIntegrated)
            {
                EventMinorEmpireIntegrated eventMinorEmpireIntegrated = e.RaisedEvent as EventMinorEmpireIntegrated;
                MinorEmpire minorEmpire = eventMinorEmpireIntegrated.Empire as MinorEmpire;
                if (minorEmpire != null && this.minorManagementService.IsAlive)
                {
                    this.CancelMissions(minorEmpire);
                    this.minorManagementService.Target.UnregisterMinorEmpire(minorEmpire);
                }
            }
            else if (e.RaisedEvent is EventEmpireEliminated)
            {
                EventEmpireEliminated eventEmpireEliminated = e.RaisedEvent as EventEmpireEliminated;
                MinorEmpire eliminatedMinorEmpire = eventEmpireEliminated.EliminatedEmpire as MinorEmpire;
                if (eliminatedMinorEmpire != null && this.minorManagementService.IsAlive)
                {
                    this.CancelMissions(eliminatedMinorEmpire);
                    this.minorManagementService.Target.UnregisterMinorEmpire(eliminatedMinorEmpire);
                }
            }
        }
        // Discreet composition changes are ignored.
        if (e.RaisedEvent is EventGarrisonCompositionChanged)
        {
            EventGarrisonCompositionChanged eventGarrisonCompositionChanged = e.RaisedEvent as EventGarrisonCompositionChanged;
            if (!eventGarrisonCompositionChanged.Discreet)
            {
                MinorEmpire garrisonOwner = eventGarrisonCompositionChanged.Empire as MinorEmpire;
                Fleet fleet = eventGarrisonCompositionChanged.Garrison as Fleet;
                if (garrisonOwner != null && fleet != null)
                {
                    float commandPoints = fleet.CommandPoints;
                    float maximumCommandPoints = garrisonOwner.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints);
                    // A fleet over the empire's command point limit raises
                    // AdditionalMaximumCommandPoints by the excess. Example: a fleet of 12 points
                    // against a maximum of 10 adds 2, and Refresh recomputes the empire's
                    // properties.
                    float excessCommandPoints = commandPoints - maximumCommandPoints;
                    if (excessCommandPoints > 0f)
                    {
                        float additionalMaximumCommandPoints = garrisonOwner.GetPropertyValue(SimulationProperties.PirateEmpire.AdditionalMaximumCommandPoints);
                        garrisonOwner.SetPropertyBaseValue(SimulationProperties.PirateEmpire.AdditionalMaximumCommandPoints, additionalMaximumCommandPoints + excessCommandPoints);
                        garrisonOwner.Refresh(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks data after a load in two parts. First, a saved picked mission is cleared if its
    /// definition or ship list is null, or if any needed ship is null or has no available design;
    /// the turn update then picks a new one. Second, an assertion checks that every ship design
    /// referenced by any minor state composition resolved.
    /// </summary>
    private void CheckDataConsistency()
    {
        if (this.minorDatas != null)
        {
            for (int i = 0; i < this.minorDatas.Count; i++)
            {
                MinorManager.MinorManagementData minorManagementData = this.minorDatas[i];
                MinorEmpire minorEmpire = this.Game.Empires[minorManagementData.EmpireIndex] as MinorEmpire;
                DepartmentOfDefense departmentOfDefense = minorEmpire.GetAgency<DepartmentOfDefense>();
                if (minorManagementData.PickedMission != null)
                {
                    bool isCorrupted = minorManagementData.PickedMission.FleetMissionDefinition == null || minorManagementData.PickedMission.NeededShips == null;
                    if (!isCorrupted)
                    {
                        ShipDesignDefinition[] neededShips = minorManagementData.PickedMission.NeededShips;
                        for (int j = 0; j < neededShips.Length; j++)
                        {
                            if (neededShips[j] == null)
                            {
                                isCorrupted = true;
                                break;
                            }
                            ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, neededShips[j].Name);
                            if (shipDesignByDefinitionName == null)
                            {
                                isCorrupted = true;
                                break;
                            }
                        }
                    }
                    if (isCorrupted)
                    {
                        Game.LogWarning("[MinorManager] minor picked fleet mission data was corrupted on loading, removing mission.", new object[0]);
                        minorManagementData.PickedMission = null;
                    }
                }
            }
        }
        IDatabase<MinorStateDefinition> database = Databases.GetDatabase<MinorStateDefinition>(false);
        Game.AssertNotNull(database);
        foreach (MinorStateDefinition minorStateDefinition in database)
        {
            if (minorStateDefinition.FleetMissionItems != null)
            {
                for (int k = 0; k < minorStateDefinition.FleetMissionItems.Length; k++)
                {
                    MinorStateFleetMissionDefinition minorStateFleetMissionDefinition = minorStateDefinition.FleetMissionItems[k];
                    Game.AssertNotNull(minorStateFleetMissionDefinition);
                    if (minorStateFleetMissionDefinition.FleetCompositions != null)
                    {
                        for (int l = 0; l < minorStateFleetMissionDefinition.FleetCompositions.Length; l++)
                        {
                            MinorStateFleetMissionDefinition.MinorStateFleetCompositionItem minorStateFleetCompositionItem = minorStateFleetMissionDefinition.FleetCompositions[l];
                            Game.AssertNotNull(minorStateFleetCompositionItem);
                            ShipDesignDefinition[] compositionShips = minorStateFleetCompositionItem.NeededShips;
                            if (compositionShips != null)
                            {
                                for (int m = 0; m < compositionShips.Length; m++)
                                {
                                    // A ship that did not resolve leaves a null slot, so the
                                    // message names the entry at the same index in
                                    // XmlSerializableNeededShips.
                                    Data.Assert(compositionShips[m] != null, "[MinorManager] the ship design {0} referenced in minor state {1} does not exist.", new object[]
                                    {
                                        minorStateFleetCompositionItem.XmlSerializableNeededShips[m],
                                        minorStateDefinition.Name
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
