/*
 * Runs the pirate empire's side of the game. It tracks lairs, picks a power level from the
 * pirates' power points stock, chooses the next fleet spawn, and keeps a phantom garrison that
 * mirrors that fleet. The server turn hooks post orders: a phantom update at turn begin, retrofit
 * and fleet spawn at turn end, and queued lair spawns once the turn has ended. The Client methods
 * apply those orders from the data the server generated. The selected spawn pair (power level name
 * and index) is state shared across most methods and is serialized. Relation points with each
 * major empire form a bounded pool whose total is kept at zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using Cyrotor.Path;
using AI;

[SerializationVersion(2)]
public class PiratesManager : GameAncillary, IPiratesManagementService
{
    /// <summary>
    /// Bounds for one empire's relation points with the pirates. TransferRelationPoints clamps
    /// every change to them.
    /// </summary>
    public static readonly int MinimumRelationPoints = -100;
    /// <summary>
    /// Expected mean of the pool. The total over all major empires must equal this times the major
    /// empire count, which is zero.
    /// </summary>
    public static readonly int AverageRelationPoints = 0;
    public static readonly int MaximumRelationPoints = 100;

    /// <summary>
    /// Registry key for the lower distance passed to FillMajorNeighbours when OnPowerLevelChanged
    /// looks for nodes to place new lairs.
    /// </summary>
    private static readonly string MinimumDistanceToSystemsRegistryKey = "Gameplay/Pirates/MinimumSpawnDistanceToSystems";

    /// <summary>
    /// Registry key for the upper distance of that same neighbour search.
    /// </summary>
    private static readonly string MaximumDistanceToSystemsRegistryKey = "Gameplay/Pirates/MaximumSpawnDistanceToSystems";

    /// <summary>
    /// Registry key for a list of pirate empire property names set back to 0 after each fleet
    /// spawn. The default list is "SabotagePirateActionCount".
    /// </summary>
    private static readonly string ResetPropertiesRegistryKey = "Gameplay/Pirates/PropertiesResetOnFleetSpawn";

    /// <summary>
    /// Registry key for a formula string, tokenized in LoadGame, that gives the reinforcements
    /// stock lost when a lair is invaded. The default is "10".
    /// </summary>
    private static readonly string ReinforcementsLostOnLairDestructionRegistryKey = "Gameplay/Pirates/ReinforcementsLostOnLairDestruction";

    /// <summary>
    /// Registry key for the formula that gives the relation change after a lair invasion. It is
    /// evaluated with "RelationPoints" registered in the interpreter context, and the default is
    /// "-10".
    /// </summary>
    private static readonly string RelationPointsChangeOnLairDestructionRegistryKey = "Gameplay/Pirates/RelationPointsChangeOnLairDestruction";

    /// <summary>
    /// Registry key for the radius within which ServerUpdateFleetRetrofit looks for a lair to send
    /// an outdated fleet to.
    /// </summary>
    private static readonly string MaximumFleetRetrofitDistanceRegistryKey = "Gameplay/Pirates/MaximumFleetRetrofitDistance";

    /// <summary>
    /// Fleet mission posted by ServerUpdateFleetRetrofit. It has no waypoints, and the chosen lair
    /// node is its only target.
    /// </summary>
    private static readonly StaticString RetrofitMissionName = "GotoAndAttack";

    /// <summary>
    /// Raised at the end of TransferRelationPoints. It is not raised when the clamped gain is zero.
    /// </summary>
    public event EventHandler OnRelationPointsChanged;

    /// <summary>
    /// Raised by RegisterPirateMark with Add and by UnregisterPirateMark with Remove, with the mark
    /// as the element.
    /// </summary>
    public event CollectionChangeEventHandler MarksByEmpireCollectionChanged;

    public PirateEmpire PirateEmpire { get; private set; }

    /// <summary>
    /// Garrison whose ships match the next spawn's composition, base ships plus affordable
    /// reinforcements. ServerGenerateFleetSpawnData copies its ships and reinforcement descriptors
    /// into every new fleet. It is created in ClientUpdatePiratePhantomGarrison or restored from a
    /// save.
    /// </summary>
    public Garrison PiratePhantomGarrison { get; private set; }

    /// <summary>
    /// Created on first access and then reused. ReadOnlyCollection wraps the list rather than
    /// copying it, so later additions to and removals from lairs show through.
    /// </summary>
    public ReadOnlyCollection<PirateLair> Lairs
    {
        get
        {
            if (this.readOnlyLairs == null)
            {
                this.readOnlyLairs = this.lairs.AsReadOnly();
            }
            return this.readOnlyLairs;
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy. The fleet collection handlers add and remove
    /// entries as pirate fleets appear and disappear.
    /// </summary>
    public Dictionary<GameEntityGUID, PirateFleetData> FleetDataByGUID
    {
        get { return this.fleetDataByGUID; }
    }

    public float PowerPointsStock
    {
        // Power points stock from the pirate empire's properties. UpdatePowerLevel compares it
        // against each definition's MinimumPowerPointsStock.
        get { return this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.PowerPointsStock); }
    }

    public int MaximumLairsByEmpire
    {
        get { return (int)this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.MaximumLairsByEmpire); }
    }

    public int TurnsBeforeFleetSpawn
    {
        // Rounded up, so a property value of 1.2 reads as 2. ServerEndTurn only spawns once this
        // reads 1 or less.
        get { return (int)Math.Ceiling(this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.TurnsBeforeFleetSpawn)); }
    }

    public float PirateReinforcementsStock
    {
        get
        {
            // Reads the PirateReinforcements resource of the pirate empire through its treasury.
            // The stock decides how many reinforcements of the selected spawn are affordable.
            Game.AssertNotNull(this.departmentOfTheTreasury);
            float reinforcementsStock;
            this.departmentOfTheTreasury.TryGetResourceStockValue(this.PirateEmpire, DepartmentOfTheTreasury.Resources.PirateReinforcements, out reinforcementsStock, true);
            return reinforcementsStock;
        }
    }

    /// <summary>
    /// Linear search by name through the difficulty-filtered definitions. It returns null when the
    /// selected name is empty or matches none, and callers treat null as "no pending spawn".
    /// </summary>
    public PiratePowerLevelDefinition SelectedPowerLevelDefinition
    {
        get
        {
            for (int i = 0; i < this.powerLevelDefinitions.Length; i++)
            {
                if (this.powerLevelDefinitions[i].Name == this.selectedFleetSpawnPowerLevelName)
                {
                    return this.powerLevelDefinitions[i];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Returns null when there is no selected definition or when the index is past its FleetSpawns.
    /// The int.MaxValue index set by SelectNewFleetToCreate therefore reads as "nothing to spawn".
    /// </summary>
    public PirateFleetSpawn SelectedPirateFleetSpawn
    {
        get
        {
            PiratePowerLevelDefinition selectedPowerLevelDefinition = this.SelectedPowerLevelDefinition;
            if (selectedPowerLevelDefinition == null)
            {
                return null;
            }
            if (selectedPowerLevelDefinition.FleetSpawns.Length <= this.selectedFleetSpawnIndex)
            {
                return null;
            }
            return selectedPowerLevelDefinition.FleetSpawns[this.selectedFleetSpawnIndex];
        }
    }

    /// <summary>
    /// Lazily yields the selected spawn's base ship designs, then walks its reinforcements in order
    /// while the stock covers each cost. Example: stock 25 and costs 10, 20, 5 take the first one
    /// (stock 15) and stop at the second, so the third is never offered even though it is cheap
    /// enough.
    /// </summary>
    public IEnumerable<ShipDesignDefinition> EstimatedFleetSpawn
    {
        get
        {
            PirateFleetSpawn fleetSpawn = this.SelectedPirateFleetSpawn;
            if (fleetSpawn == null)
            {
                yield break;
            }
            for (int shipDesignIndex = 0; shipDesignIndex < fleetSpawn.ShipDesignDefinitions.Length; shipDesignIndex++)
            {
                yield return fleetSpawn.ShipDesignDefinitions[shipDesignIndex];
            }
            // Read once, before walking the reinforcements, so each affordable cost is subtracted
            // from a local copy and the real stock is not spent.
            float stock = this.PirateReinforcementsStock;
            for (int additionalShipIndex = 0; additionalShipIndex < fleetSpawn.Reinforcements.Length; additionalShipIndex++)
            {
                PirateFleetReinforcement reinforcement = fleetSpawn.Reinforcements[additionalShipIndex];
                if (reinforcement.Cost <= stock)
                {
                    if (reinforcement.ShipDesignDefinitions != null)
                    {
                        for (int i = 0; i < reinforcement.ShipDesignDefinitions.Length; i++)
                        {
                            yield return reinforcement.ShipDesignDefinitions[i];
                        }
                    }
                    // Deducted only after the reinforcement's ships have been yielded, so the next
                    // reinforcement is tested against what is left.
                    stock -= reinforcement.Cost;
                }
                else
                {
                    // Stops at the first unaffordable reinforcement instead of skipping it, which
                    // keeps the list an ordered prefix.
                    yield break;
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Same affordability walk as EstimatedFleetSpawn, but it yields the simulation descriptors of
    /// the affordable reinforcements and skips base ships. Null descriptor entries are skipped.
    /// </summary>
    public IEnumerable<SimulationDescriptor> FleetDescriptors
    {
        get {
            PirateFleetSpawn fleetSpawn = this.SelectedPirateFleetSpawn;
            if (fleetSpawn == null)
            {
                yield break;
            }
            float stock = this.PirateReinforcementsStock;
            for (int additionalShipIndex = 0; additionalShipIndex < fleetSpawn.Reinforcements.Length; additionalShipIndex++)
            {
                PirateFleetReinforcement reinforcement = fleetSpawn.Reinforcements[additionalShipIndex];
                if (reinforcement.Cost <= stock)
                {
                    if (reinforcement.SimulationDescriptors != null)
                    {
                        for (int i = 0; i < reinforcement.SimulationDescriptors.Length; i++)
                        {
                            if (reinforcement.SimulationDescriptors[i] == null)
                            {
                                continue;
                            }
                            // A descriptor of the wrong type is logged but still yielded. Only
                            // descriptors of PirateFleetReinforcement.DescriptorType are removed
                            // again by RemoveDescriptorByType on the phantom garrison.
                            if (reinforcement.SimulationDescriptors[i].Type != PirateFleetReinforcement.DescriptorType)
                            {
                                Data.LogError("Descriptor {0}'s type must be '{1}' as it is used for Pirate reinforcements.", new object[]
                                {
                                    reinforcement.SimulationDescriptors[i],
                                    PirateFleetReinforcement.DescriptorType
                                });
                            }
                            yield return reinforcement.SimulationDescriptors[i];
                        }
                    }
                    stock -= reinforcement.Cost;
                }
                else
                {
                    yield break;
                }
            }
            yield break;
        }
    }

    public PiratePowerLevelDefinition PowerLevel { get; private set; }

    public PirateRelationThresholdDefinition[] RelationThresholds
    {
        get { return this.relationThresholds; }
    }

    /// <summary>
    /// Counts the selected spawn's ships by design name against a caller-supplied stock rather than
    /// the live one. Example: base designs A, A, B plus one affordable reinforcement holding B give
    /// {A:2, B:2} and totalShipCount 4. The result is false with null outputs when there is no
    /// selected spawn.
    /// </summary>
    bool IPiratesManagementService.TryGetEstimatedSpawn(float reinforcementsStock, out Dictionary<StaticString, int> shipAmountsByName, out StaticString[] descriptorNames, out int totalShipCount)
    {
        PirateFleetSpawn fleetSpawn = this.SelectedPirateFleetSpawn;
        if (fleetSpawn == null)
        {
            shipAmountsByName = null;
            descriptorNames = null;
            totalShipCount = 0;
            return false;
        }

        shipAmountsByName = new Dictionary<StaticString, int>();
        totalShipCount = 0;

        // Base ships of the spawn are always included, whatever the stock.
        for (int shipDesignIndex = 0; shipDesignIndex < fleetSpawn.ShipDesignDefinitions.Length; shipDesignIndex++)
        {
            StaticString shipDesignName = fleetSpawn.ShipDesignDefinitions[shipDesignIndex].Name;
            if (!shipAmountsByName.ContainsKey(shipDesignName))
            {
                shipAmountsByName[shipDesignName] = 0;
            }
            shipAmountsByName[shipDesignName]++;
            totalShipCount++;
        }

        List<StaticString> descriptorNamesList = new List<StaticString>();
        for (int additionalShipIndex = 0; additionalShipIndex < fleetSpawn.Reinforcements.Length; additionalShipIndex++)
        {
            PirateFleetReinforcement reinforcement = fleetSpawn.Reinforcements[additionalShipIndex];
            // Same ordered-prefix rule as EstimatedFleetSpawn: the first reinforcement costing
            // more than the remaining stock ends the walk.
            if (reinforcement.Cost > reinforcementsStock)
            {
                break;
            }

            if (reinforcement.ShipDesignDefinitions != null)
            {
                for (int i = 0; i < reinforcement.ShipDesignDefinitions.Length; i++)
                {
                    StaticString shipDesignName = reinforcement.ShipDesignDefinitions[i].Name;
                    if (!shipAmountsByName.ContainsKey(shipDesignName))
                    {
                        shipAmountsByName[shipDesignName] = 0;
                    }
                    shipAmountsByName[shipDesignName]++;
                    totalShipCount++;
                }
            }

            if (reinforcement.SimulationDescriptors != null)
            {
                for (int i = 0; i < reinforcement.SimulationDescriptors.Length; i++)
                {
                    // Unlike FleetDescriptors, this loop collects names without a null or type
                    // check.
                    descriptorNamesList.Add(reinforcement.SimulationDescriptors[i].Name);
                }
            }

            // The parameter is used as the running stock, so each accepted cost reduces what the
            // next reinforcement is compared to.
            reinforcementsStock -= reinforcement.Cost;
        }

        descriptorNames = descriptorNamesList.ToArray();
        return true;
    }

    /// <summary>
    /// Creates the lair through the pirate interior department and records it. The
    /// ColonizedStarSystemCollectionChange handler only handles removals, so additions reach the
    /// list here and in LoadGame.
    /// </summary>
    void IPiratesManagementService.SpawnPirateLair(GameEntityGUID lairGUID, GameEntityGUID hangarGUID, int targetEmpireIndex, StarSystemNode node)
    {
        PirateLair pirateLair = this.departmentOfTheInterior.CreatePirateLair(node, lairGUID, hangarGUID, targetEmpireIndex);
        this.lairs.Add(pirateLair);
    }

    void IPiratesManagementService.ServerBeginTurn(PlayerController serverPlayerController)
    {
        // Without a selected power level there is no next fleet to mirror, so no phantom update is
        // posted.
        if (this.SelectedPowerLevelDefinition == null)
        {
            return;
        }

        // Clears the in-progress flag that PirateEmpire_Refreshed checks, so refresh-driven
        // updates can be posted again this turn, and then posts an update without comparing
        // stocks.
        this.isUpdatingPhantomGarrison = false;
        OrderUpdatePiratePhantomGarrison order = new OrderUpdatePiratePhantomGarrison();
        serverPlayerController.PostOrder(order);
    }

    void IPiratesManagementService.ServerEndTurn(PlayerController serverPlayerController)
    {
        // Nothing is spawned or retrofitted once the pirates are eliminated.
        if (this.PirateEmpire.PiratesEliminated)
        {
            return;
        }

        if (StaticString.IsNullOrEmpty(this.selectedFleetSpawnPowerLevelName))
        {
            // No existing fleet left
            return;
        }

        // Runs every turn before the spawn timer check, so fleets built at an older power level
        // keep being retrofitted even on turns with no spawn.
        this.ServerUpdateFleetRetrofit(serverPlayerController);

        // Spawning waits until the rounded-up timer reaches 1. Example: a property of 1.5 reads 2
        // and returns here, while 1.0 reads 1 and goes on.
        if (this.TurnsBeforeFleetSpawn > 1)
        {
            return;
        }

        // Check for available lairs
        bool lairAvailable = false;
        for (int i = 0; i < this.Lairs.Count; i++)
        {
            PirateLair pirateLair = this.Lairs[i];
            // A lair has room while its PirateFleetCount is below its MaximumPirateFleetCount.
            // ServerGenerateFleetSpawnData uses the same test to pick which lairs receive fleets.
            if (pirateLair.PirateFleetCount < pirateLair.MaximumPirateFleetCount)
            {
                lairAvailable = true;
                break;
            }
        }

        // Send the spawn order
        if (lairAvailable)
        {
            OrderSpawnPirateFleets order = new OrderSpawnPirateFleets();
            serverPlayerController.PostOrder(order);
        }
        else
        {
            Game.Log("Skipping Pirate fleets spawn: no lair is available.");
            // Nothing to do, reset the TurnsBeforeFleetSpawn to the initial value.
            float baseTurnsBeforeFleetSpawn = this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.BaseTurnsBeforeFleetSpawn);
            // Posts a resource transfer for the pirate empire on "TurnsBeforeFleetSpawn" with the
            // base turn count, instead of setting the property directly as ClientSpawnFleets does.
            var order = new OrderTransferResource(this.PirateEmpire.Index, "TurnsBeforeFleetSpawn", baseTurnsBeforeFleetSpawn);
            serverPlayerController.PostOrder(order);
        }
    }

    void IPiratesManagementService.ServerTurnEnded(PlayerController serverPlayerController)
    {
        if (this.PirateEmpire.PiratesEliminated)
        {
            return;
        }

        // Posts the lair spawns that OnPowerLevelChanged queued while the client was in the
        // turn-end state. The list is cleared afterwards so each spawn is posted once.
        for (int i = 0; i < this.pendingLairSpawns.Count; i++)
        {
            OrderSpawnPirateLair order = new OrderSpawnPirateLair(this.pendingLairSpawns[i].Key, this.pendingLairSpawns[i].Value);
            serverPlayerController.PostOrder(order);
        }

        this.pendingLairSpawns.Clear();
    }

    /// <summary>
    /// Shapes the phantom garrison to the estimated spawn. It creates the garrison once, grows or
    /// shrinks its ship list to shipGUIDs.Length, binds designs in dictionary order, and replaces
    /// its reinforcement descriptors. The design counts in shipAmountsByName are expected to add up
    /// to shipGUIDs.Length, since each counted ship takes the next garrison slot.
    /// </summary>
    void IPiratesManagementService.ClientUpdatePiratePhantomGarrison(Dictionary<StaticString, int> shipAmountsByName, GameEntityGUID fleetGUID, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames)
    {
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDescriptorDatabase);

        if (this.PiratePhantomGarrison == null)
        {
            // The fleet GUID from the order becomes the garrison's GUID. The garrison is set up
            // the same way LoadGame restores a saved one, after adding the garrison fleet class
            // descriptor.
            this.PiratePhantomGarrison = new Garrison(fleetGUID, "PiratePhantomGarrison", ModifierForwardType.Center);

            SimulationDescriptor descriptor;
            if (!simulationDescriptorDatabase.TryGetValue("ClassGarrisonFleet", out descriptor))
            {
                Data.LogError("The descriptor 'ClassGarrisonFleet' cannot be found in the database");
            }
            this.PiratePhantomGarrison.AddDescriptor(descriptor);
            this.PiratePhantomGarrison.Load();
            this.PiratePhantomGarrison.Empire = this.PirateEmpire;
            this.PirateEmpire.AddChild(this.PiratePhantomGarrison);
            this.PirateEmpire.Refresh();
            this.entityRepositoryService.Register(this.PiratePhantomGarrison);
        }

        // Ships are removed from the end, so the surviving ships keep their indices and existing
        // GUIDs. Each removed ship is unregistered before it is disposed.
        if (this.PiratePhantomGarrison.Ships.Count > shipGUIDs.Length)
        {
            // Remove the phantom ships
            for (int shipIndex = this.PiratePhantomGarrison.Ships.Count - 1; shipIndex >= shipGUIDs.Length; shipIndex--)
            {
                Ship ship = this.PiratePhantomGarrison.Ships[shipIndex];
                this.entityRepositoryService.Unregister(ship);
                this.PiratePhantomGarrison.RemoveShip(ship, true, false);
                ship.Dispose();
            }
        }
        else if (this.PiratePhantomGarrison.Ships.Count < shipGUIDs.Length)
        {
            // Add new phantom ships
            for (int shipIndex = this.PiratePhantomGarrison.Ships.Count; shipIndex < shipGUIDs.Length; shipIndex++)
            {
                // New slots get empty ships with the server-generated GUIDs. Their designs are
                // bound in the loop below.
                Ship ship = this.departmentOfDefense.CreateEmptyShip(shipGUIDs[shipIndex]);
                this.PiratePhantomGarrison.AddShip(ship, false);
            }
        }

        // Assign ship designs to phantom ships
        int phantomShipIndex = 0;
        foreach (KeyValuePair<StaticString, int> shipAmount in shipAmountsByName)
        {
            StaticString shipDesignName = shipAmount.Key;
            // Designs are resolved by definition name among the pirate designs available to the
            // pirate empire.
            ShipDesign shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(this.departmentOfDefense.AvailableShipDesigns, shipAmount.Key);

            for (int j = 0; j < shipAmount.Value; j++)
            {
                Ship ship = this.PiratePhantomGarrison.Ships[phantomShipIndex];
                // A ship is only rebound when its design differs, so unchanged slots keep their
                // current binding.
                if (ship.ShipDesign != shipDesign)
                {
                    ship.BindShipDesign(shipDesign);
                }
                phantomShipIndex++;
            }
        }

        // All reinforcement-type descriptors are removed before the new names are added.
        // Reinforcements that are no longer affordable therefore drop off, and names missing from
        // the database are logged and skipped.
        this.PiratePhantomGarrison.RemoveDescriptorByType(PirateFleetReinforcement.DescriptorType);
        for (int i = 0; i < descriptorNames.Length; i++)
        {
            SimulationDescriptor descriptor;
            if (!simulationDescriptorDatabase.TryGetValue(descriptorNames[i], out descriptor))
            {
                Data.LogError("Could not find {0} in Descriptor database.", new object[]
                {
                    descriptorNames[i]
                });
                continue;
            }
            this.PiratePhantomGarrison.AddDescriptor(descriptor);
        }
        // Refresh is called once after all ships and descriptors have changed, rather than per
        // change.
        this.PiratePhantomGarrison.Refresh(false);
    }

    /// <summary>
    /// Server side of a fleet spawn. Each lair with room gets one fleet that copies the phantom
    /// garrison's ships by design GUID, and enough GUIDs are generated for every fleet, mission and
    /// ship. The next selection is computed here but only applied by ClientSpawnFleets. On a false
    /// return the outputs keep the current selection, so nothing changes.
    /// </summary>
    bool IPiratesManagementService.ServerGenerateFleetSpawnData(out Dictionary<GameEntityGUID, int> shipAmountsByName, out GameEntityGUID[] lairGUIDs, out GameEntityGUID[] fleetGUIDs, out GameEntityGUID[] missionGUIDs, out GameEntityGUID[] shipGUIDs, out StaticString[] descriptorNames, out StaticString missionName, out StaticString nextFleetSpawnPowerLevelName, out int nextFleetSpawnIndex)
    {
        shipAmountsByName = null;
        lairGUIDs = null;
        fleetGUIDs = null;
        missionGUIDs = null;
        shipGUIDs = null;
        descriptorNames = null;
        missionName = null;
        // Defaults to the current selection, so an early false return tells clients to keep the
        // same spawn.
        nextFleetSpawnPowerLevelName = this.selectedFleetSpawnPowerLevelName;
        nextFleetSpawnIndex = this.selectedFleetSpawnIndex;

        PiratePowerLevelDefinition powerLevelDefinition = this.SelectedPowerLevelDefinition;
        Game.AssertNotNull(powerLevelDefinition);
        if (powerLevelDefinition.FleetSpawns.Length <= this.selectedFleetSpawnIndex)
        {
            return false;
        }

        // Retrieve lair GUIDs;
        List<GameEntityGUID> lairGUIDList = new List<GameEntityGUID>();
        for (int i = 0; i < this.Lairs.Count; i++)
        {
            PirateLair pirateLair = this.Lairs[i];
            if (pirateLair.PirateFleetCount < pirateLair.MaximumPirateFleetCount)
            {
                lairGUIDList.Add(pirateLair.GUID);
            }
        }
        // One fleet per lair with room. Example: three lairs, one of them full, give a fleetCount
        // of 2.
        int fleetCount = lairGUIDList.Count;
        if (fleetCount == 0)
        {
            return false;
        }
        lairGUIDs = lairGUIDList.ToArray();

        // Get ships in the phantom fleet
        int shipCount = 0;
        shipAmountsByName = new Dictionary<GameEntityGUID, int>();
        // The phantom garrison's ships, hero included, are counted by design GUID. The same
        // composition is repeated in every fleet.
        foreach (Ship ship in this.PiratePhantomGarrison.ShipsIncludingHero)
        {
            GameEntityGUID shipDesignGUID = ship.ShipDesign.GUID;
            if (!shipAmountsByName.ContainsKey(shipDesignGUID))
            {
                shipAmountsByName[shipDesignGUID] = 0;
            }
            shipAmountsByName[shipDesignGUID]++;
            shipCount++;
        }

        // Example: a phantom of 3 ships with 2 receiving lairs needs 6 ship GUIDs, 2 fleet GUIDs
        // and 2 mission GUIDs.
        int totalShipCount = shipCount * fleetCount;

        // Generate GUID for new entities
        Game.AssertNotNull(this.entityRepositoryService);
        fleetGUIDs = this.entityRepositoryService.GenerateGUID(fleetCount);
        missionGUIDs = this.entityRepositoryService.GenerateGUID(fleetCount);
        shipGUIDs = this.entityRepositoryService.GenerateGUID(totalShipCount);

        // Generate descriptor names
        List<StaticString> descriptorNamesList = new List<StaticString>();
        // Only reinforcement-type descriptors are copied from the phantom garrison to the new
        // fleets.
        this.PiratePhantomGarrison.FillDescriptorNameListFromType(PirateFleetReinforcement.DescriptorType, ref descriptorNamesList);
        descriptorNames = descriptorNamesList.ToArray();

        missionName = powerLevelDefinition.FleetMissionDefinition.Name;

        // Selected the new fleets definition accordingly to the provided weights
        this.SelectNewFleetToCreate(out nextFleetSpawnPowerLevelName, out nextFleetSpawnIndex);

        return true;
    }

    /// <summary>
    /// Client side of a fleet spawn. It builds one fleet per lair, adds the shared descriptors,
    /// creates ships from the GUID array in order and assigns a new mission to each fleet. Then it
    /// resets the spawn timer, empties the reinforcement stock and switches to the next selection.
    /// Lairs that cannot be resolved are skipped, and the remaining lairs use the ship GUIDs in
    /// order.
    /// </summary>
    void IPiratesManagementService.ClientSpawnFleets(Dictionary<GameEntityGUID, int> shipAmountsByShipDesignGUID, GameEntityGUID[] lairGUIDs, GameEntityGUID[] fleetGUIDs, GameEntityGUID[] missionGUIDs, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames, StaticString missionName, StaticString nextFleetSpawnPowerLevelName, int nextFleetSpawnIndex)
    {
        IDatabase<FleetMissionDefinition> fleetMissionDatabase = Databases.GetDatabase<FleetMissionDefinition>();
        Game.AssertNotNull(fleetMissionDatabase);
        FleetMissionDefinition fleetMissionDefinition = null;
        if (!fleetMissionDatabase.TryGetValue(missionName, out fleetMissionDefinition))
        {
            Game.LogError("Could not find FleetMissionDefinition '{0}'", new object[]
            {
                missionName
            });
            return;
        }

        // The same empty array is passed for both GUID arrays of the mission, so the fleets start
        // without waypoints or targets.
        GameEntityGUID[] waypointGUIDs = new GameEntityGUID[0];

        IFleetMissionManagementService fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionManagementService);
        IFleetMissionRepositoryService fleetMissionRepositoryService = Services.GetService<IFleetMissionRepositoryService>();
        Game.AssertNotNull(fleetMissionRepositoryService);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDescriptorDatabase);

        // Retrieve descriptors
        SimulationDescriptor[] descriptors = new SimulationDescriptor[descriptorNames.Length];
        for (int descriptorIndex = 0; descriptorIndex < descriptorNames.Length; descriptorIndex++)
        {
            SimulationDescriptor descriptor;
            if (!simulationDescriptorDatabase.TryGetValue(descriptorNames[descriptorIndex], out descriptor))
            {
                Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
                {
                    descriptorNames[descriptorIndex]
                });
            }
            // A descriptor that is not found still takes its slot as the value the database lookup
            // returned, after the error is logged.
            descriptors[descriptorIndex] = descriptor;
        }

        int shipIndex = 0;
        for (int lairIndex = 0; lairIndex < lairGUIDs.Length; lairIndex++)
        {
            PirateLair pirateLair;
            if (!this.entityRepositoryService.TryGetValue(lairGUIDs[lairIndex], out pirateLair))
            {
                Game.LogError("Could not retrieve entity #{0}", new object[]
                {
                    lairGUIDs[lairIndex],
                });
                continue;
            }

            // CreateFleet is expected to raise FleetsCollectionChange, whose handler creates this
            // fleet's PirateFleetData with the still-current selection and reinforcement stock.
            // The assert checks that this happened.
            Fleet fleet = this.departmentOfDefense.CreateFleet(fleetGUIDs[lairIndex], pirateLair.NodePosition, false, null);
            Game.Assert(this.fleetDataByGUID.ContainsKey(fleet.GUID), "Fleet data was not generated for Fleet#{0}", fleet.GUID);
            PirateFleetData fleetMetrics = this.fleetDataByGUID[fleet.GUID];
            fleetMetrics.OriginLair = pirateLair;
            // Counts the new fleet against the lair's capacity, which decides whether the lair can
            // receive fleets in later spawns.
            pirateLair.PirateFleetCount++;

            for (int i = 0; i < descriptors.Length; i++)
            {
                fleet.AddDescriptor(descriptors[i]);
            }

            // Create ships
            foreach (KeyValuePair<GameEntityGUID, int> shipAmount in shipAmountsByShipDesignGUID)
            {
                ShipDesign shipDesign;
                if (!this.entityRepositoryService.TryGetValue(shipAmount.Key, out shipDesign))
                {
                    Game.LogError("Could not retrieve ShipDesign #{0}", new object[]
                    {
                        shipAmount.Key,
                    });
                    continue;
                }

                for (int count = 0; count < shipAmount.Value; count++)
                {
                    // shipIndex carries across fleets, so the second fleet starts where the first
                    // one stopped in shipGUIDs.
                    GameEntityGUID shipGUID = shipGUIDs[shipIndex];
                    Ship ship = this.departmentOfDefense.CreateShipInGarrison(shipGUID, shipDesign, fleet);
                    shipIndex++;
                }
            }

            // Refresh and composition notification happen once, after all ships are created.
            fleet.Refresh();
            fleet.OnCompositionChanged();

            FleetMission fleetMission = new FleetMission(fleetMissionDefinition, fleet.Empire.GUID, missionGUIDs[lairIndex], waypointGUIDs, waypointGUIDs);
            // The fleet is unassigned first so that AssignFleet starts from a clean state, then
            // the mission is registered and the fleet is assigned to it.
            fleetMissionManagementService.UnassignFleet(fleet.GUID);
            fleetMissionRepositoryService.Register(fleetMission);
            fleetMissionManagementService.AssignFleet(fleet.GUID, fleetMission.GUID);
        }

        // Reset before next spawn properties
        float baseTurnsBeforeFleetSpawn = this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.BaseTurnsBeforeFleetSpawn);
        // The spawn timer goes back to its base value. Reinforcements are emptied by transferring
        // the negative of the current stock, so the next fleet starts counting from zero.
        this.PirateEmpire.SetPropertyBaseValue(SimulationProperties.PirateEmpire.TurnsBeforeFleetSpawn, baseTurnsBeforeFleetSpawn);
        this.departmentOfTheTreasury.TryTransferResources(this.PirateEmpire, DepartmentOfTheTreasury.Resources.PirateReinforcements, -this.PirateReinforcementsStock);

        // Each registry-listed property, for example SabotagePirateActionCount by default, goes
        // back to 0 after a spawn.
        for (int i = 0; i < this.propertiesToResetOnFleetSpawn.Length; i++)
        {
            this.PirateEmpire.SetPropertyBaseValue(this.propertiesToResetOnFleetSpawn[i], 0f);
        }

        // Setup for next round
        selectedFleetSpawnPowerLevelName = nextFleetSpawnPowerLevelName;
        selectedFleetSpawnIndex = nextFleetSpawnIndex;
    }

    /// <summary>
    /// Looks for pirate fleets using more command points than their maximum and raises the empire's
    /// additional maximum by the single largest excess. Example: fleets at 12/10 and 15/14 overflow
    /// by 2 and 1, so the additional maximum grows by 2.
    /// </summary>
    void IPiratesManagementService.ClientBeginTurn()
    {
        if (this.PirateEmpire.PiratesEliminated)
        {
            return;
        }

        Game.AssertNotNull(this.departmentOfDefense);

        // Starting the turn, check the command points used by the pirate fleets
        float maximumCommandPointsOverflow = 0f;
        for (int fleetIndex = 0; fleetIndex < this.departmentOfDefense.Fleets.Count; fleetIndex++)
        {
            Fleet fleet = this.departmentOfDefense.Fleets[fleetIndex];

            float commandPointsOverflow = fleet.CommandPoints - fleet.MaximumCommandPoints;

            if (commandPointsOverflow > maximumCommandPointsOverflow)
            {
                maximumCommandPointsOverflow = commandPointsOverflow;
            }
        }

        // The next CP maximum must cover the overflow
        if (maximumCommandPointsOverflow > 0)
        {
            float additionalMaximumCommandPoints = this.PirateEmpire.GetPropertyValue(SimulationProperties.PirateEmpire.AdditionalMaximumCommandPoints);
            this.PirateEmpire.SetPropertyBaseValue(SimulationProperties.PirateEmpire.AdditionalMaximumCommandPoints, additionalMaximumCommandPoints + maximumCommandPointsOverflow);
            this.PirateEmpire.Refresh(false);
        }
    }

    float IPiratesManagementService.GetRelationPoints(Empire empire)
    {
        // diplomaticRelations is indexed by empire index. It was filled in major empire
        // enumeration order in LoadGame, so major empire indices are expected to follow that order
        // from 0.
        Game.Assert(empire.Index < this.diplomaticRelations.Count, "Invalid empire index");
        return this.diplomaticRelations[empire.Index].RelationPoints;
    }

    /// <summary>
    /// Moves relation points to one empire and takes the same amount from the other major empires
    /// so the total stays at zero. Example: A at 90 gaining 20 is clamped to +10; with others B at
    /// -95 and C at 0 the -10 is split as -5 each. Everyone else's states are recomputed, and
    /// OnRelationPointsChanged is raised.
    /// </summary>
    void IPiratesManagementService.TransferRelationPoints(Empire empire, float relationPointsGain)
    {
        // Without the content flag read in LoadGame, relation points never move.
        if (!this.isDLCEnabled)
        {
            return;
        }

        float initialRelationPoints = this.diplomaticRelations[empire.Index].RelationPoints;
        float overflowPointCount = 0;

        // Ensure to not exceed the bound
        if (initialRelationPoints + relationPointsGain > MaximumRelationPoints)
        {
            // The remaining points are shared with the other empires
            relationPointsGain = MaximumRelationPoints - initialRelationPoints;
        }
        else if (initialRelationPoints + relationPointsGain < MinimumRelationPoints)
        {
            // The remaining points are shared with the other empires
            relationPointsGain = MinimumRelationPoints - initialRelationPoints;
        }

        // A gain clamped to zero, such as a target already at the bound, changes nothing and
        // raises no event.
        if (relationPointsGain == 0)
        {
            return;
        }

        this.diplomaticRelations[empire.Index].RelationPoints += relationPointsGain;

        this.empiresAwaitingRelationPointsCache.Clear();
        // Every major empire except the target receives a share.
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
        {
            if (majorEmpire == empire)
            {
                continue;
            }
            this.empiresAwaitingRelationPointsCache.Add(majorEmpire.Index);
        }

        // The others receive the opposite of what the target got. The sign is used to compare the
        // remainder against the small tolerance whichever direction it runs.
        float remainingRelationPointsOffsetToShare = -relationPointsGain;
        // Ensure to not shift the initial point count by sharing the remaining points
        int offsetSign = (remainingRelationPointsOffsetToShare > 0) ? 1 : -1;

        // Some points will not be shared due to barriers
        int loopCount = 0;
        while (remainingRelationPointsOffsetToShare * offsetSign > 0.001f && this.empiresAwaitingRelationPointsCache.Count > 0)
        {
            // Each pass splits what is still left evenly among empires not yet at a bound.
            // Example: -30 with B at -90 and C at 0 gives -15 each. B can only take -10 and leaves
            // the pool, C takes -15, and the next pass gives C the last -5.
            float sharedRelationPointsOffsetPerEmpire = remainingRelationPointsOffsetToShare / this.empiresAwaitingRelationPointsCache.Count;

            // Iterating backwards lets the current entry be removed without skipping the next one.
            // Entries are unique, so Remove by value removes the current entry.
            for (int i = this.empiresAwaitingRelationPointsCache.Count - 1; i >= 0 ; i--)
            {
                int empireIndex = this.empiresAwaitingRelationPointsCache[i];
                PirateDiplomaticRelation diplomaticRelation = this.diplomaticRelations[empireIndex];

                float relationPointsOffset;
                if (sharedRelationPointsOffsetPerEmpire < MinimumRelationPoints - diplomaticRelation.RelationPoints)
                {
                    // It would exceed the barrier, remove the barrier as target
                    relationPointsOffset = MinimumRelationPoints - diplomaticRelation.RelationPoints;
                    this.empiresAwaitingRelationPointsCache.Remove(empireIndex);
                }
                else if (sharedRelationPointsOffsetPerEmpire > MaximumRelationPoints - diplomaticRelation.RelationPoints)
                {
                    // It would exceed the barrier, remove the barrier as target
                    relationPointsOffset = MaximumRelationPoints - diplomaticRelation.RelationPoints;
                    this.empiresAwaitingRelationPointsCache.Remove(empireIndex);
                }
                else
                {
                    relationPointsOffset = sharedRelationPointsOffsetPerEmpire;
                }

                diplomaticRelation.RelationPoints += relationPointsOffset;
                // The remainder shrinks by what was actually applied, so points refused at a bound
                // are carried into the next pass.
                remainingRelationPointsOffsetToShare -= relationPointsOffset;
            }

            loopCount++;
            // Avoid infinite loop
            if (loopCount > 1000)
            {
                Game.LogError("Can't share {0} relation points with pirate between {1} remaining empires", remainingRelationPointsOffsetToShare, this.empiresAwaitingRelationPointsCache.Count);
                break;
            }
        }

        // Fix potential barrier not being shared
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
        {
            int otherEmpireIndex = majorEmpire.Index;
            PirateDiplomaticRelation diplomaticRelation = this.diplomaticRelations[otherEmpireIndex];

            // Sums all major empires' points, target included, and updates each relation state
            // from the new values.
            overflowPointCount += diplomaticRelation.RelationPoints;

            ((IPiratesManagementService)this).UpdateRelationState(majorEmpire);
        }

        // The expected total is AverageRelationPoints times the major empire count, which is 0.
        float maximumPointCount = AverageRelationPoints * this.Game.MajorEmpiresCount;
        if (Math.Abs(overflowPointCount - maximumPointCount) >= 0.01f)
        {
            float delta = maximumPointCount - overflowPointCount;
            Game.LogWarning("Total relation points with pirates is invalid. Giving {0} to Empire#0", delta);
            // Any drift of 0.01 or more is pushed onto the relation at list index 0, without
            // clamping and after the states above were already updated.
            this.diplomaticRelations[0].RelationPoints += delta;
        }

        if (this.OnRelationPointsChanged != null)
        {
            this.OnRelationPointsChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Marks the pirates eliminated, which the turn hooks, LoadGame and the Refreshed handler
    /// check. It then removes every major empire's pirate marks by transferring their negated stock
    /// and notifies the event service if one is available.
    /// </summary>
    void IPiratesManagementService.Eliminate()
    {
        this.PirateEmpire.PiratesEliminated = true;

        // Get rid of pirate marks
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
        {
            DepartmentOfTheTreasury empireTreasury = majorEmpire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(empireTreasury);
            float pirateMarks;
            empireTreasury.TryGetResourceStockValue(majorEmpire, DepartmentOfTheTreasury.Resources.PirateMarks, out pirateMarks, false);
            float offset = -pirateMarks;
            empireTreasury.TryTransferResources(majorEmpire, DepartmentOfTheTreasury.Resources.PirateMarks, offset);
        }

        // Broadcast the event
        var eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            eventService.Notify(new EventPirateEmpireEliminated(this.PirateEmpire));
        }
    }

    /// <summary>
    /// Picks the diplomatic state for one empire from the sorted thresholds and sets it from both
    /// sides. The first threshold in array order whose minimum is reached wins, unless it is
    /// reserved for the empire with the single best relation.
    /// </summary>
    void IPiratesManagementService.UpdateRelationState(Empire empire)
    {
        PirateDiplomaticRelation diplomaticRelation = this.diplomaticRelations[empire.Index];

        // Pirates relation state is manually set by decree
        if (diplomaticRelation.IsStateLocked)
        {
            // A locked relation keeps its state whatever the points are.
            return;
        }

        float relationPoints = diplomaticRelation.RelationPoints;

        // Check if the empire has the best relation points with pirate
        bool hasBestRelation = true;
        for (int empireIndex = 0; empireIndex < this.diplomaticRelations.Count; empireIndex++)
        {
            if (empireIndex == empire.Index)
            {
                continue;
            }

            // Ties also disqualify. Example: two empires both at 20 each fail the best-relation
            // test, so neither can take a BestRelationOnly threshold.
            if (this.diplomaticRelations[empireIndex].RelationPoints >= relationPoints)
            {
                hasBestRelation = false;
                break;
            }
        }

        // Find the matching relation state according to the relation points
        for (int i = 0; i < this.relationThresholds.Length; i++)
        {
            PirateRelationThresholdDefinition threshold = this.relationThresholds[i];

            // Check if the threshold is not reached
            if (threshold.MinimumRelationPoints > relationPoints)
            {
                continue;
            }

            // Check if the empire is allowed to be Neutral or Ally with bonuses
            if (threshold.BestRelationOnly && !hasBestRelation)
            {
                continue;
            }

            // Update if needed
            if (diplomaticRelation.State == null || diplomaticRelation.State.Name != threshold.RelationStateName)
            {
                this.departmentOfForeignAffairs.SetDiplomaticRelationState(empire, threshold.RelationStateName);

                // Force relation state from the pirate POV
                DepartmentOfForeignAffairs dfa = empire.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(dfa);
                // Both sides are set to the same state name, the pirate department toward the
                // empire and the empire's department toward the pirates.
                dfa.SetDiplomaticRelationState(this.PirateEmpire, threshold.RelationStateName);
            }

            return;
        }

        // Reached only if no threshold's minimum is at or below the points, or if every reachable
        // threshold is best-only for an empire without the best relation.
        Data.LogError("Could not find a valid PirateRelationThresholdDefinition for {0} points", relationPoints);
    }

    /// <summary>
    /// Lazily yields roaming pirate fleets whose straight-line distance to the system is within the
    /// target empire's recruitment range. Fleets that are attacking or retrofitting are left out.
    /// Distances are compared squared, which avoids square roots.
    /// </summary>
    IEnumerable<Fleet> IPiratesManagementService.GetFleetsForAttack(Empire targetEmpire, StarSystemNode starSystemNode)
    {
        int maximumDistance = ((IPiratesManagementService)this).GetPirateMarksFleetRecruitmentRange(targetEmpire);
        int sqrMaximumDistance = maximumDistance * maximumDistance;
        foreach (KeyValuePair<GameEntityGUID, PirateFleetData> kvp in this.fleetDataByGUID)
        {
            PirateFleetData data = kvp.Value;
            if (data.CurrentState != PirateFleetData.State.Roaming)
            {
                continue;
            }

            float sqrDistance = GalaxyPosition.SqrDistance(data.Fleet.GalaxyPosition, starSystemNode.GalaxyPosition);
            if (sqrDistance > sqrMaximumDistance)
            {
                continue;
            }

            yield return data.Fleet;
        }
    }

    GameNode IPiratesManagementService.GetAttackFleetSpawnPoint(Empire targetEmpire, StarSystemNode starSystemNode)
    {
        int maximumDistance = ((IPiratesManagementService)this).GetPirateMarksFleetRecruitmentRange(targetEmpire);
        // The recruitment range is scaled by the phantom garrison's MaximumMovement to give a
        // distance. Example: a range of 3 with a movement of 4 searches within 12.
        float maximumDistanceToCatch = this.PiratePhantomGarrison.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement) * maximumDistance;

        // Check for lairs first
        PirateLair closestOutposts = this.GetClosestLair(starSystemNode.GalaxyPosition, maximumDistanceToCatch);
        if (closestOutposts != null)
        {
            return closestOutposts.Node;
        }

        // Search for a potential unexplored region close to it
        return this.GetClosestUnseenNode(starSystemNode, maximumDistanceToCatch);
    }

    void IPiratesManagementService.RegisterPirateMark(AttackSystemPirateDiplomaticAction mark)
    {
        // One mark per empire index; registering again for the same empire replaces the earlier
        // mark.
        this.marksByEmpireIndex[mark.Empire.Index] = mark;

        if (this.MarksByEmpireCollectionChanged != null)
        {
            this.MarksByEmpireCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, mark));
        }
    }

    void IPiratesManagementService.UnregisterPirateMark(AttackSystemPirateDiplomaticAction mark)
    {
        // Removal is by the mark's empire index, so it also removes a different mark registered
        // later for that same empire.
        this.marksByEmpireIndex.Remove(mark.Empire.Index);

        if (this.MarksByEmpireCollectionChanged != null)
        {
            this.MarksByEmpireCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, mark));
        }
    }

    AttackSystemPirateDiplomaticAction IPiratesManagementService.GetActivePirateMark(int empireIndex)
    {
        AttackSystemPirateDiplomaticAction mark;
        // Returns null when the empire has no active mark.
        this.marksByEmpireIndex.TryGetValue(empireIndex, out mark);
        return mark;
    }

    int IPiratesManagementService.GetPirateMarksFleetRecruitmentRange(Empire empire)
    {
        Game.AssertNotNull(this.PirateEmpire);

        // The protection ability returns -1 instead of a range.
        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, this.PirateEmpire, DiplomaticAbilityDefinition.Names.PirateMarksProtection))
        {
            // Pirate mark protection, don't be affraid of pirates
            return -1;
        }

        SimulationObjectWrapper actionProviderSimulationObject = this.departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(empire.Index);
        Game.AssertNotNull(actionProviderSimulationObject);
        // Math.Round defaults to banker's rounding, so a property of 2.5 gives 2 and 3.5 gives 4.
        return (int)Math.Round(actionProviderSimulationObject.GetPropertyValue(SimulationProperties.DiplomaticEmpire.PirateMarksFleetRecruitmentRange));
    }

    /// <summary>
    /// Forwards the losses of a simplified encounter to each registered pirate mark whose target
    /// colony's empire took part. Attacker or defender lists are chosen by that empire's role.
    /// Encounters without a pirate group, or fought at a SpecialNode orbit, are ignored.
    /// </summary>
    void IPiratesManagementService.NotifySimplifiedEncounterApplied(Encounter encounter, List<Ship> attackerDamagedShips, List<Ship> attackerDestroyedShips, List<Ship> defenderDamagedShips, List<Ship> defenderDestroyedShips)
    {
        // Check for the presence of pirates
        EncounterGroup pirateGroup = encounter.GetGroupByEmpireIndex(this.PirateEmpire.Index);
        if (pirateGroup == null)
        {
            return;
        }

        // Ignore encounter sound all Pirate lairs
        if (encounter.Orbit is SpecialNode)
        {
            return;
        }

        // Check if the pirates are attacking a registered action provider
        foreach (KeyValuePair<int, AttackSystemPirateDiplomaticAction> kvp in this.marksByEmpireIndex)
        {
            AttackSystemPirateDiplomaticAction mark = kvp.Value;
            // A mark without a target colony is skipped.
            ColonizedStarSystem colonizedStarSystem = mark.GetTargetColony();
            if (colonizedStarSystem == null)
            {
                continue;
            }
            EncounterGroup actionProviderGroup = encounter.GetGroupByEmpireIndex(colonizedStarSystem.Empire.Index);
            if (actionProviderGroup == null)
            {
                continue;
            }

            // Update the action
            if (actionProviderGroup.Role == EncounterGroupRole.Attacker)
            {
                mark.NotifySimplifiedEncounterApplied(attackerDamagedShips, attackerDestroyedShips);
            }
            else if (actionProviderGroup.Role == EncounterGroupRole.Defender)
            {
                mark.NotifySimplifiedEncounterApplied(defenderDamagedShips, defenderDestroyedShips);
            }
        }
    }

    /// <summary>
    /// Picks which pirate design a camouflaged ship appears as. Candidates must share the ship's
    /// size descriptor, designs with the same role are preferred over other roles, and the pick
    /// among them comes from the garrison GUID. Example: a seed of 7 with 3 candidates picks index
    /// 1. Ships that are not camouflaged, or with no same-size pirate design, show their own
    /// design.
    /// </summary>
    ShipDesign IPiratesManagementService.GetCamouflagedDesign(Ship ship)
    {
        if (!ship.IsCamouflaged)
        {
            return ship.ShipDesign;
        }

        // Both lists are shared scratch fields, cleared at the start of each call.
        this.camouflageCandidatesCache.Clear();
        this.camouflageFallbacksCache.Clear();

        // Search a matching ship design by both class and size
        StaticString classDescriptorName = ship.GetDescriptorNameFromType(Ship.ShipSizeDescriptorType);

        Game.AssertNotNull(ship.ShipDesign);
        Game.AssertNotNull(ship.ShipDesign.Role);

        // Looks among the pirate empire's designs, not those of the ship's owner.
        DepartmentOfDefense dpfDefense = this.PirateEmpire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(dpfDefense);
        for (int i = 0; i < dpfDefense.AvailableShipDesigns.Count; i++)
        {
            ShipDesign shipDesign = dpfDefense.AvailableShipDesigns[i];
            Game.AssertNotNull(shipDesign.Ship);
            Game.AssertNotNull(shipDesign.Role);

            StaticString otherDescriptorName = shipDesign.Ship.GetDescriptorNameFromType(Ship.ShipSizeDescriptorType);
            if (classDescriptorName != otherDescriptorName)
            {
                continue;
            }

            if (ship.ShipDesign.Role.Name == shipDesign.Role.Name)
            {
                this.camouflageCandidatesCache.Add(shipDesign);
            }
            else
            {
                this.camouflageFallbacksCache.Add(shipDesign);
            }
        }

        // Even if we don't have a matching candidate, take a random on from the fallback ones
        int deterministicSeed = ship.Garrison.GUID.ToInt32(null);
        if (this.camouflageCandidatesCache.Count > 0)
        {
            deterministicSeed %= this.camouflageCandidatesCache.Count;
            return this.camouflageCandidatesCache[deterministicSeed];
        }
        if (this.camouflageFallbacksCache.Count > 0)
        {
            deterministicSeed %= this.camouflageFallbacksCache.Count;
            return this.camouflageFallbacksCache[deterministicSeed];
        }

        // No pirate ship design of the same size is available
        return ship.ShipDesign;
    }

    /// <summary>
    /// Applies a lair invasion: the reinforcement stock drops by the loss formula's result, capped
    /// at the current stock, and the relation change formula's result is passed to
    /// TransferRelationPoints for the invading empire. Example: a loss of 10 with a stock of 6
    /// removes 6.
    /// </summary>
    void IPiratesManagementService.NotifyLairInvaded(Empire empire)
    {
        Game.AssertNotNull(this.reinforcementsLostOnLairDestructionTokens);
        Game.AssertNotNull(this.relationPointsChangeOnLairDestructionTokens);

        float stock = this.PirateReinforcementsStock;
        float reinforcementsLoss = 0f;

        try
        {
            // If the formula throws, the loss stays 0 after the error is logged.
            reinforcementsLoss = (float)Interpreter.Execute(this.reinforcementsLostOnLairDestructionTokens, this.interpreterContext);
        }
        catch (Exception exception)
        {
            Game.LogError("An exception was raised when executing the ReinforcementsLostOnLairDestruction formula.");
            Game.LogException(exception);
        }

        reinforcementsLoss = Math.Min(reinforcementsLoss, stock);

        // Update pirate stocks
        this.departmentOfTheTreasury.TryTransferResources(this.PirateEmpire, DepartmentOfTheTreasury.Resources.PirateReinforcements, -reinforcementsLoss);

        // Update relation points

        // Retrieve the relation points prior to formula execution
        float relationPoints = this.diplomaticRelations[empire.Index].RelationPoints;
        float relationGain = 0f;

        try
        {
            // The current points are registered under "RelationPoints" before the formula runs, so
            // the formula can scale with the existing relation. The registration stays in the
            // shared context afterwards.
            this.interpreterContext.Register("RelationPoints", relationPoints);
            relationGain = (float)Interpreter.Execute(this.relationPointsChangeOnLairDestructionTokens, this.interpreterContext);
        }
        catch (Exception exception)
        {
            Game.LogError("An exception was raised when executing the RelationPointsChangeOnLairDestruction formula.");
            Game.LogException(exception);
        }
        ((IPiratesManagementService)this).TransferRelationPoints(empire, relationGain);
    }

    /// <summary>
    /// Chooses the next spawn from the current PowerLevel. Several spawns are picked by weight, one
    /// spawn is picked directly, and no spawns gives an empty name with int.MaxValue, which
    /// SelectedPirateFleetSpawn reads as none.
    /// </summary>
    private void SelectNewFleetToCreate(out StaticString selectedFleetSpawnPowerLevelName, out int selectedFleetSpawnIndex)
    {
        if (this.PowerLevel.FleetSpawns.Length > 1)
        {
            selectedFleetSpawnPowerLevelName = this.PowerLevel.Name;
            selectedFleetSpawnIndex = 0;

            // Sum
            int summedWeight = 0;
            for (int i = 0; i < this.PowerLevel.FleetSpawns.Length; i++)
            {
                summedWeight += this.PowerLevel.FleetSpawns[i].Weight;
            }

            // Random
            Cyrotor.Utilities.Random generalRandom = new Cyrotor.Utilities.Random((int)this.Game.Galaxy.Seed + this.Game.Turn);
            int randomWeight = generalRandom.Next(0, summedWeight);

            // Pick fleet
            for (int i = 0; i < this.PowerLevel.FleetSpawns.Length; i++)
            {
                // Subtracting each weight in order maps the random value to an index. Example:
                // weights 3 and 1 give a sum of 4; a draw of 2 goes negative at index 0, while a
                // draw of 3 reaches 0, then -1 at index 1.
                randomWeight -= this.PowerLevel.FleetSpawns[i].Weight;
                if (randomWeight < 0)
                {
                    selectedFleetSpawnIndex = i;
                    break;
                }
            }
        }
        else if (this.PowerLevel.FleetSpawns.Length > 0)
        {
            selectedFleetSpawnPowerLevelName = this.PowerLevel.Name;
            selectedFleetSpawnIndex = 0;
        }
        else
        {
            selectedFleetSpawnPowerLevelName = StaticString.Empty;
            selectedFleetSpawnIndex = int.MaxValue;
        }
    }

    private ReadOnlyCollection<PirateLair> readOnlyLairs;

    /// <summary>
    /// Lower neighbour distance used when choosing lair nodes, read from the registry.
    /// </summary>
    private int minimumDistanceToSystems;

    private int maximumDistanceToSystems;

    /// <summary>
    /// Radius, read from the registry, within which an outdated fleet looks for a lair to retrofit
    /// at.
    /// </summary>
    private int maximumFleetRetrofitDistance;

    private DepartmentOfDefense departmentOfDefense;

    private DepartmentOfTheInterior departmentOfTheInterior;

    private DepartmentOfForeignAffairs departmentOfForeignAffairs;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    /// <summary>
    /// Power levels for the game's pirate difficulty, sorted strongest first in LoadGame.
    /// UpdatePowerLevel takes the first whose minimum stock is reached.
    /// </summary>
    private PiratePowerLevelDefinition[] powerLevelDefinitions;

    /// <summary>
    /// Relation thresholds in sorted order. UpdateRelationState takes the first reachable one.
    /// </summary>
    private PirateRelationThresholdDefinition[] relationThresholds;

    /// <summary>
    /// Reverse Polish tokens of the loss formula. They stay null if parsing failed in LoadGame.
    /// </summary>
    private object[] reinforcementsLostOnLairDestructionTokens;

    private object[] relationPointsChangeOnLairDestructionTokens;

    /// <summary>
    /// Interpreter context holding "PirateEmpire" and, after an invasion, "RelationPoints".
    /// </summary>
    private InterpreterContext interpreterContext;

    private StaticString[] propertiesToResetOnFleetSpawn;

    /// <summary>
    /// Power level name of the next spawn. Together with the index below it is serialized. Empty
    /// means no spawn, and UpdatePowerLevel fills it when empty.
    /// </summary>
    private StaticString selectedFleetSpawnPowerLevelName = StaticString.Empty;

    /// <summary>
    /// Index of the next spawn into that power level's FleetSpawns. int.MaxValue means no spawn.
    /// </summary>
    private int selectedFleetSpawnIndex = int.MaxValue;

    /// <summary>
    /// One relation per major empire, indexed by empire index.
    /// </summary>
    private List<PirateDiplomaticRelation> diplomaticRelations;

    /// <summary>
    /// Set while UpdatePowerLevel runs so that a refresh inside it cannot start a nested update.
    /// </summary>
    private bool isUpdatingPowerLevel;

    /// <summary>
    /// Set while a refresh-driven phantom update order is pending. It is cleared by the ticket
    /// callback and at server turn begin.
    /// </summary>
    private bool isUpdatingPhantomGarrison;

    /// <summary>
    /// Reinforcement stock seen at the last posted phantom update. A change triggers a new one, and
    /// -1 forces one after a power level change.
    /// </summary>
    private float lastObservedReinforcements;

    /// <summary>
    /// At most one active mark per empire index.
    /// </summary>
    private Dictionary<int, AttackSystemPirateDiplomaticAction> marksByEmpireIndex = new Dictionary<int, AttackSystemPirateDiplomaticAction>();

    private List<int> empiresAwaitingRelationPointsCache = new List<int>();

    private List<ShipDesign> camouflageCandidatesCache = new List<ShipDesign>();

    private List<ShipDesign> camouflageFallbacksCache = new List<ShipDesign>();

    private List<PirateLair> lairs = new List<PirateLair>();

    /// <summary>
    /// Lair spawns found while the client was in the turn-end state, posted later by
    /// ServerTurnEnded.
    /// </summary>
    private List<KeyValuePair<MajorEmpire, StarSystemNode>> pendingLairSpawns = new List<KeyValuePair<MajorEmpire, StarSystemNode>>();

    /// <summary>
    /// Per-fleet state: current power level, origin and retrofit lairs, and reinforcement stock at
    /// creation. It is kept in step with the pirate fleet collection by
    /// DepartmentOfDefense_FleetsCollectionChange.
    /// </summary>
    private Dictionary<GameEntityGUID, PirateFleetData> fleetDataByGUID = new Dictionary<GameEntityGUID, PirateFleetData>();

    /// <summary>
    /// Scratch stack and visited list for GetClosestUnseenNode, emptied at the end of each search.
    /// </summary>
    private Stack<GameNode> candidatesCache = new Stack<GameNode>();

    private List<NodePosition> evaluatedCandidatesCache = new List<NodePosition>();

    private IGameEntityRepositoryService entityRepositoryService;

    private IEndTurnControl endTurnControl;

    private Cyrotor.Unity.Session.ISessionService sessionService;

    /// <summary>
    /// Read in LoadGame from the downloadable content service. It gates TransferRelationPoints.
    /// </summary>
    private bool isDLCEnabled;

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // Only the spawn selection is stored as attributes. Lairs, relations and the power level
        // are rebuilt in LoadGame.
        this.selectedFleetSpawnPowerLevelName = serializer.SerializeAttribute<StaticString>("SelectedFleetSpawnPowerLevelName", this.selectedFleetSpawnPowerLevelName);
        this.selectedFleetSpawnIndex = serializer.SerializeAttribute<int>("SelectedFleetSpawnIndex", this.selectedFleetSpawnIndex);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Lairs are not stored in the save. LoadGame rebuilds them from the pirate colonized
        // systems.
        serializer.Skip("Lairs");

        uint version = versionProvider.GetVersionNumber();
        // Version 1 added the phantom garrison and version 2 the fleet data. Older saves keep the
        // defaults, and LoadGame adds data for fleets that lack it.
        if (version >= 1)
        {
            this.PiratePhantomGarrison = serializer.SerializeElement<Garrison>("PhantomGarrison", this.PiratePhantomGarrison);
        }
        if (version >= 2)
        {
            this.fleetDataByGUID = serializer.SerializeElement<GameEntityGUID, PirateFleetData>("FleetDataByGUID", this.fleetDataByGUID);
        }
    }

    public override System.Collections.IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        // Each BindService call runs its callback with the service, which is then asserted
        // present.
        yield return base.BindService<IGameEntityRepositoryService>(delegate (IGameEntityRepositoryService service)
        {
            this.entityRepositoryService = service;
        });
        Game.AssertNotNull(this.entityRepositoryService);

        yield return base.BindService<ISessionService>(delegate (ISessionService service)
        {
            this.sessionService = service;
        });
        Game.AssertNotNull(this.sessionService);

        IEndTurnService endTurnservice = null;
        yield return base.BindService<IEndTurnService>(delegate (IEndTurnService service)
        {
            endTurnservice = service;
        });
        // The end turn service is kept as IEndTurnControl, which gives LastGameClientState for the
        // turn-end checks.
        this.endTurnControl = endTurnservice as IEndTurnControl;
        Game.AssertNotNull(this.endTurnControl);

        // The manager makes itself available as the pirates service only after its own
        // dependencies are bound.
        serviceContainer.AddService<IPiratesManagementService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);

        this.entityRepositoryService = null;
        this.sessionService = null;
        this.endTurnControl = null;

        serviceContainer.RemoveService<IPiratesManagementService>();
    }

    /// <summary>
    /// Loads in dependency order. Registry settings and formulas come first, then the pirate empire
    /// and its departments and event subscriptions, then thresholds and power levels, then the
    /// power level. Lairs, relations, the restored phantom garrison, the interpreter context and
    /// fleet data follow.
    /// </summary>
    public override System.Collections.IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        IDownloadableContentService dlcManager = Services.GetService<IDownloadableContentService>();
        // The flag is checked in TransferRelationPoints, which returns early when it is false.
        this.isDLCEnabled = dlcManager.IsShared(DownloadableContent9.ReadOnlyName);

        this.maximumDistanceToSystems = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(MaximumDistanceToSystemsRegistryKey);
        this.minimumDistanceToSystems = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(MinimumDistanceToSystemsRegistryKey);
        this.maximumFleetRetrofitDistance = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(MaximumFleetRetrofitDistanceRegistryKey);

        string reinforcementLossFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(ReinforcementsLostOnLairDestructionRegistryKey, "10");
        string relationPointsChangeFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(RelationPointsChangeOnLairDestructionRegistryKey, "-10");
        // A parse error is only logged and leaves the token arrays unset. NotifyLairInvaded
        // asserts they are present.
        try
        {
            this.reinforcementsLostOnLairDestructionTokens = Interpreter.TokenizeToReversePolishNotation(reinforcementLossFormula);
            this.relationPointsChangeOnLairDestructionTokens = Interpreter.TokenizeToReversePolishNotation(relationPointsChangeFormula);
        }
        catch (Exception exception)
        {
            Game.LogError("An exception was raised when parsing pirate formulas.");
            Game.LogException(exception);
        }

        string[] propertiesToResetOnFleetSpawn = Cyrotor.Unity.Runtime.Runtime.Registry.GetArrayValue<string>(ResetPropertiesRegistryKey, "SabotagePirateActionCount");
        this.propertiesToResetOnFleetSpawn = new StaticString[propertiesToResetOnFleetSpawn.Length];
        // The registry strings are converted one by one into StaticString for
        // SetPropertyBaseValue.
        for (int i = 0; i < this.propertiesToResetOnFleetSpawn.Length; i++)
        {
            this.propertiesToResetOnFleetSpawn[i] = propertiesToResetOnFleetSpawn[i];
        }

        for (int i = 0; i < game.Empires.Length; i++)
        {
            // The first PirateEmpire in the empire array is used, together with its agencies.
            if (game.Empires[i] is PirateEmpire)
            {
                this.PirateEmpire = (PirateEmpire)game.Empires[i];
                this.departmentOfDefense = this.PirateEmpire.GetAgency<DepartmentOfDefense>();
                this.departmentOfTheInterior = this.PirateEmpire.GetAgency<DepartmentOfTheInterior>();
                this.departmentOfForeignAffairs = this.PirateEmpire.GetAgency<DepartmentOfForeignAffairs>();
                this.departmentOfTheTreasury = this.PirateEmpire.GetAgency<DepartmentOfTheTreasury>();
                break;
            }
        }

        Game.AssertNotNull(this.PirateEmpire);
        Game.AssertNotNull(this.departmentOfDefense);
        Game.AssertNotNull(this.departmentOfTheInterior);
        Game.AssertNotNull(this.departmentOfForeignAffairs);

        // These handlers keep the power level, lairs, fleet data and phantom updates current.
        // Releasing unsubscribes all four.
        this.PirateEmpire.Refreshed += this.PirateEmpire_Refreshed;

        // Register to collection changes
        this.departmentOfDefense.FleetsCollectionChange += this.DepartmentOfDefense_FleetsCollectionChange;
        this.departmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
        this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;

        // List bounds
        IDatabase<PirateRelationThresholdDefinition> relationThresholdsDatabase = Databases.GetDatabase<PirateRelationThresholdDefinition>();
        Game.AssertNotNull(relationThresholdsDatabase);

        List<PirateRelationThresholdDefinition> thresholdsList = new List<PirateRelationThresholdDefinition>(relationThresholdsDatabase.GetValues());
        thresholdsList.Sort();
        this.relationThresholds = thresholdsList.ToArray();

        Data.Assert(this.relationThresholds.Length > 0, "No valid PirateRelationThresholdDefinition could be found");
        // Requires the last sorted threshold to start below -100. The last threshold's minimum is
        // then at or below any in-range point value.
        Data.Assert(this.relationThresholds[this.relationThresholds.Length - 1].MinimumRelationPoints < MinimumRelationPoints, "At least one PirateRelationThresholdDefinition must have less than {0} as MinimumRelationPoints", MinimumRelationPoints);

        // List power levels
        IDatabase<PiratePowerLevelDefinition> powerLevelsDatabase = Databases.GetDatabase<PiratePowerLevelDefinition>();
        Game.AssertNotNull(powerLevelsDatabase);
        PiratePowerLevelDefinition[] powerLevelsArray = powerLevelsDatabase.GetValues();
        List<PiratePowerLevelDefinition> powerLevelsList = new List<PiratePowerLevelDefinition>();
        for (int i = 0; i < powerLevelsArray.Length; i++)
        {
            if (powerLevelsArray[i].Difficulty == game.PiratesDifficulty)
            {
                powerLevelsList.Add(powerLevelsArray[i]);
            }
        }
        // Strongest power level first, so a first-match scan on minimum stock finds the highest
        // level reached.
        powerLevelsList.Sort((a, b) => -a.PowerLevel.CompareTo(b.PowerLevel));
        this.powerLevelDefinitions = powerLevelsList.ToArray();
        Data.Assert(this.powerLevelDefinitions.Length > 0, "No valid PiratePowerLevelDefinition could be found for difficulty '{0}'.", game.PiratesDifficulty);

        // Runs with initialization set, so the power level and its descriptors are set without
        // running OnPowerLevelChanged's lair spawning. It also fills an empty spawn selection.
        this.UpdatePowerLevel(true);

        if (!this.PirateEmpire.PiratesEliminated)
        {
            // List existing lairs
            for (int i = 0; i < this.departmentOfTheInterior.ColonizedStarSystems.Count; i++)
            {
                var outpost = this.departmentOfTheInterior.ColonizedStarSystems[i] as PirateLair;
                if (outpost != null)
                {
                    this.lairs.Add(outpost);
                }
            }
        }

        // Create relations with pirates
        this.diplomaticRelations = new List<PirateDiplomaticRelation>();
        float totalRelationPoints = 0f;
        // Relations are added in major empire order, which must match empire indices. Each state
        // is refreshed as its relation is added.
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
        {
            PirateDiplomaticRelation diplomaticRelation = this.departmentOfForeignAffairs.GetDiplomaticRelation(majorEmpire) as PirateDiplomaticRelation;
            Game.AssertNotNull(diplomaticRelation);
            this.diplomaticRelations.Add(diplomaticRelation);

            // Update relation state
            ((IPiratesManagementService)this).UpdateRelationState(majorEmpire);

            totalRelationPoints += diplomaticRelation.RelationPoints;
        }

        // Checks that a loaded game still has the zero-sum total TransferRelationPoints maintains.
        Game.Assert(Math.Abs(totalRelationPoints - AverageRelationPoints * this.Game.MajorEmpiresCount) < 0.01f, "The average relation points with the pirate empire is not {0}", AverageRelationPoints);

        // Deserialized phantom garrison
        if (this.PiratePhantomGarrison != null)
        {
            this.PiratePhantomGarrison.Load();
            this.PiratePhantomGarrison.Empire = this.PirateEmpire;
            this.PirateEmpire.AddChild(this.PiratePhantomGarrison);
            this.PirateEmpire.Refresh();
            this.entityRepositoryService.Register(this.PiratePhantomGarrison);
        }

        this.interpreterContext = new InterpreterContext();
        this.interpreterContext.Register("PirateEmpire", this.PirateEmpire.SimulationObject);

        foreach (KeyValuePair<GameEntityGUID, PirateFleetData> kvp in fleetDataByGUID)
        {
            // Reload the actual fleet reference
            kvp.Value.LoadGame(game);
        }

        if (this.PowerLevel != null)
        {
            // Pirate fleets without data are given data at the current power level with a stock of
            // 0. They are then treated as built at that level by ServerUpdateFleetRetrofit.
            for (int fleetIndex = 0; fleetIndex < this.departmentOfDefense.Fleets.Count; fleetIndex++)
            {
                Fleet fleet = this.departmentOfDefense.Fleets[fleetIndex];
                if (!this.fleetDataByGUID.ContainsKey(fleet.GUID))
                {
                    this.fleetDataByGUID.Add(fleet.GUID, new PirateFleetData(fleet, this.PowerLevel.Name, 0f));
                }
            }
        }
    }

    /// <summary>
    /// Gives the power points needed for the next stronger level. It finds the first level whose
    /// minimum is reached, steps one level up and returns that level's minimum. At the top, or with
    /// no level reached, it returns the strongest level's minimum. Example: minimums 300, 100 and 0
    /// with 150 points match index 1 and return 300.
    /// </summary>
    public float GetNextPowerPointsThreshold()
    {
        float nextPowerPointsThreshold;
        float currentPowerPoints = this.PowerPointsStock;
        int powerLevelIndex = 0;
        for (int i = 0; i < this.powerLevelDefinitions.Length; i++)
        {
            if (currentPowerPoints >= this.powerLevelDefinitions[i].MinimumPowerPointsStock)
            {
                powerLevelIndex = i;
                break;
            }
        }
        powerLevelIndex = powerLevelIndex <= 0 ? 0 : powerLevelIndex - 1;
        nextPowerPointsThreshold = this.powerLevelDefinitions[powerLevelIndex].MinimumPowerPointsStock;
        return nextPowerPointsThreshold;
    }

    /// <summary>
    /// Unsubscribes every event hooked in LoadGame, disposes the phantom garrison's ships and the
    /// garrison itself, and releases all fleet data before the base release.
    /// </summary>
    protected override void Releasing()
    {
        if (this.PirateEmpire != null)
        {
            this.PirateEmpire.Refreshed -= this.PirateEmpire_Refreshed;
            this.PirateEmpire = null;
        }

        if (this.departmentOfDefense != null)
        {
            this.departmentOfDefense.FleetsCollectionChange -= this.DepartmentOfDefense_FleetsCollectionChange;
            this.departmentOfDefense = null;
        }

        if (this.departmentOfTheInterior != null)
        {
            this.departmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            this.departmentOfTheInterior = null;
        }

        if (this.departmentOfTheTreasury != null)
        {
            this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            this.departmentOfTheTreasury = null;
        }

        if (this.PiratePhantomGarrison != null)
        {
            // Ships are removed from the end before disposal, as in the shrink step of
            // ClientUpdatePiratePhantomGarrison.
            for (int shipIndex = this.PiratePhantomGarrison.Ships.Count - 1; shipIndex >= 0; shipIndex--)
            {
                Ship ship = this.PiratePhantomGarrison.Ships[shipIndex];
                this.PiratePhantomGarrison.RemoveShip(ship, true, false);
                ship.Dispose();
            }
            this.PiratePhantomGarrison.Empire = null;
            this.PiratePhantomGarrison.Dispose();
            this.PiratePhantomGarrison = null;
        }

        this.departmentOfForeignAffairs = null;

        this.powerLevelDefinitions = null;

        this.relationThresholds = null;

        this.lairs = null;

        if (this.interpreterContext != null)
        {
            this.interpreterContext.Clear();
            this.interpreterContext = null;
        }

        if (this.fleetDataByGUID != null)
        {
            foreach (KeyValuePair<GameEntityGUID, PirateFleetData> kvp in this.fleetDataByGUID)
            {
                kvp.Value.Release();
            }
            this.fleetDataByGUID.Clear();
            this.fleetDataByGUID = null;
        }

        base.Releasing();
    }

    /// <summary>
    /// Moves the pirates to the strongest level whose minimum power points stock is reached and
    /// swaps in that level's descriptors. When this is not initialization and the session is
    /// hosting, it also spawns any missing lairs. Without a reached level, PowerLevel is left as it
    /// was.
    /// </summary>
    private void UpdatePowerLevel(bool isBeingInitialized)
    {
        // The guard stops a nested call if the refresh below re-enters through
        // PirateEmpire_Refreshed.
        if (this.isUpdatingPowerLevel)
        {
            return;
        }
        this.isUpdatingPowerLevel = true;

        float currentPowerPoints = this.PowerPointsStock;
        for (int i = 0; i < this.powerLevelDefinitions.Length; i++)
        {
            if (currentPowerPoints >= this.powerLevelDefinitions[i].MinimumPowerPointsStock)
            {
                // An unchanged level stops the scan without swapping descriptors or refreshing.
                if (this.PowerLevel == this.powerLevelDefinitions[i])
                {
                    // No change required
                    break;
                }
                this.PowerLevel = this.powerLevelDefinitions[i];

                for (int j = 0; j < this.PowerLevel.Descriptors.Length; j++)
                {
                    this.PirateEmpire.SwapDescriptor(this.PowerLevel.Descriptors[j]);
                }

                this.PirateEmpire.Refresh(false);

                // Lair spawning happens only on the host, and not while the game is loading.
                if (!isBeingInitialized)
                {
                    if (this.sessionService.Session.IsHosting)
                    {
                        this.OnPowerLevelChanged();
                    }
                }
                break;
            }
        }

        this.isUpdatingPowerLevel = false;

        // Picks a first spawn, or a new one after the previous selection ran empty, as long as the
        // pirates are still active.
        if (StaticString.IsNullOrEmpty(this.selectedFleetSpawnPowerLevelName) && !this.PirateEmpire.PiratesEliminated)
        {
            this.SelectNewFleetToCreate(out this.selectedFleetSpawnPowerLevelName, out this.selectedFleetSpawnIndex);
        }
    }

    /// <summary>
    /// Tops each major empire up to MaximumLairsByEmpire lairs aimed at it. It scans galaxy nodes
    /// in order and requests at most one lair per usable node for the first nearby empire still
    /// short of lairs. Example: a limit of 2 with 3 empires needs 6; 4 lairs with valid targets
    /// leave 2 missing.
    /// </summary>
    private void OnPowerLevelChanged()
    {
        // Reset cached observed vailue to allow phantom fleet update
        this.lastObservedReinforcements = -1;

        // Number of player controlled
        int[] playerControlledEmpireByPirateLairsCount = new int[this.Game.MajorEmpiresCount];

        // Missing lairs
        int missingLairCount = this.MaximumLairsByEmpire * this.Game.MajorEmpiresCount;

        // Update empire lair counts
        for (int i = 0; i < this.lairs.Count; i++)
        {
            PirateLair lair = this.lairs[i];
            // Lairs whose target index is outside the major empire range count for nobody and do
            // not reduce the missing count.
            if (lair.TargetEmpireIndex >= 0 && lair.TargetEmpireIndex < playerControlledEmpireByPirateLairsCount.Length)
            {
                playerControlledEmpireByPirateLairsCount[lair.TargetEmpireIndex]++;
                missingLairCount--;
            }
        }

        // No spawn required
        if (missingLairCount == 0)
        {
            return;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        List<Empire> affectedEmpires = new List<Empire>();
        // Spawn missing colonies (brute force through all the nodes until the right amounts are filled)
        for (int galaxyNodeIndex = 0; galaxyNodeIndex < this.Game.Galaxy.GameNodes.Length; galaxyNodeIndex++)
        {
            StarSystemNode starSystemNode = this.Game.Galaxy.GameNodes[galaxyNodeIndex] as StarSystemNode;
            if (starSystemNode == null)
            {
                continue;
            }

            // Ignore unavailable systems
            if (starSystemNode.Visibility.IsInvisible(0))
            {
                continue;
            }

            // Ignore rooted
            if (starSystemNode.IsBeingRooted)
            {
                continue;
            }

            // Ignore occupied positions
            bool isPirateOccupied = false;
            // Any colonized system at the node that is not Lost blocks it, whoever owns it.
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(starSystemNode.NodePosition))
            {
                if (colonizedStarSystem.State != StarSystemState.Lost)
                {
                    isPirateOccupied = true;
                    break;
                }
            }
            if (isPirateOccupied)
            {
                continue;
            }

            // Ignore academy
            if (starSystemNode == this.Game.Academy.WorldAcademy)
            {
                continue;
            }

            // Fill potential connected empires
            colonizedStarSystemRepositoryService.FillMajorNeighbours(starSystemNode, this.minimumDistanceToSystems, this.maximumDistanceToSystems, affectedEmpires);

            // Check if a missing outpost must be spawn
            for (int affectedEmpireIndex = 0; affectedEmpireIndex < affectedEmpires.Count; affectedEmpireIndex++)
            {
                MajorEmpire affectedEmpire = affectedEmpires[affectedEmpireIndex] as MajorEmpire;
                if (affectedEmpire == null)
                {
                    continue;
                }

                // Per-empire quota; the count was raised when earlier requests were made, so an
                // empire never gets more requests than it lacks.
                int missingLairForEmpire = this.MaximumLairsByEmpire - playerControlledEmpireByPirateLairsCount[affectedEmpire.Index];
                if (missingLairForEmpire <= 0)
                {
                    continue;
                }

                // In the turn-end state the request is queued and then posted by ServerTurnEnded.
                // At other times it is posted at once through the empire's server controller.
                if (!(this.endTurnControl.LastGameClientState is GameClientState_Turn_End))
                {
                    // Ask for spawn
                    OrderSpawnPirateLair order = new OrderSpawnPirateLair(affectedEmpire, starSystemNode);
                    affectedEmpire.PlayerControllers.Server.PostOrder(order);
                }
                else
                {
                    pendingLairSpawns.Add(new KeyValuePair<MajorEmpire, StarSystemNode>(affectedEmpire, starSystemNode));
                }
                playerControlledEmpireByPirateLairsCount[affectedEmpire.Index]++;

                // One lair per node; the node goes to the first qualifying empire.
                break;
            }

            // The list is reused for the next node, so it is cleared here.
            affectedEmpires.Clear();

            // Check if we need to spawn lairs elsewhere
            if (missingLairCount == 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Sends fleets built at another power level to the nearest lair and retrofits them there.
    /// Roaming fleets get a GotoAndAttack mission to a lair within range. Retrofitting fleets that
    /// have reached their lair are switched to the selected level and given a retrofit order with
    /// their stored stock. Attacking fleets are left alone.
    /// </summary>
    private void ServerUpdateFleetRetrofit(PlayerController serverPlayerController)
    {
        if (this.Lairs.Count == 0)
        {
            return;
        }

        PiratePowerLevelDefinition powerLevelDefinition = this.SelectedPowerLevelDefinition;
        if (powerLevelDefinition == null)
        {
            return;
        }

        foreach (KeyValuePair<GameEntityGUID, PirateFleetData> kvp in this.fleetDataByGUID)
        {
            PirateFleetData fleetMetrics = kvp.Value;

            if (fleetMetrics.CurrentState == PirateFleetData.State.Attacking)
            {
                continue;
            }
            StaticString fleetPowerLevelName = fleetMetrics.PowerLevelName;

            // Fleets already at the selected power level need nothing.
            if (fleetPowerLevelName == selectedFleetSpawnPowerLevelName)
            {
                continue;
            }

            Fleet fleet = fleetMetrics.Fleet;
            Game.AssertNotNull(fleet);

            if (fleetMetrics.CurrentState == PirateFleetData.State.Retrofitting && fleetMetrics.RetrofitPirateLair != null)
            {
                if (fleet.NodePosition == fleetMetrics.RetrofitPirateLair.NodePosition)
                {
                    fleetMetrics.RetrofitPirateLair = null;
                    fleetMetrics.CurrentState = PirateFleetData.State.Roaming;
                    // Recording the new level before posting the order keeps this fleet out of
                    // later passes.
                    fleetMetrics.PowerLevelName = selectedFleetSpawnPowerLevelName;
                    OrderRetrofitPirateFleet order = new OrderRetrofitPirateFleet(fleet.GUID, fleetMetrics.ReinforcementsStock);
                    serverPlayerController.PostOrder(order);
                }
                // A fleet still travelling to its lair waits for arrival and is not given a new
                // mission.
                continue;
            }

            // Reached by roaming fleets, and by retrofitting fleets whose lair was cleared. No
            // lair within the registry radius leaves the fleet as it is.
            PirateLair closestLair = this.GetClosestLair(fleet.GalaxyPosition, this.maximumFleetRetrofitDistance);
            if (closestLair != null)
            {
                fleetMetrics.RetrofitPirateLair = closestLair;
                fleetMetrics.CurrentState = PirateFleetData.State.Retrofitting;
                OrderCreateFleetMission order = new OrderCreateFleetMission(RetrofitMissionName, fleet.GUID, new GameEntityGUID[0], new GameEntityGUID[] { closestLair.Node.GUID });
                serverPlayerController.PostOrder(order);
            }
        }
    }

    /// <summary>
    /// Returns the lair closest to the position within maximumDistance, or null if none is that
    /// close. The bound starts at the squared maximum and shrinks to each match. Because of &lt;=,
    /// of two lairs at equal distance the later one in the list wins.
    /// </summary>
    private PirateLair GetClosestLair(GalaxyPosition position, float maximumDistance)
    {
        PirateLair closestLair = null;
        float closestSqrDistance = maximumDistance * maximumDistance;
        for (int i = 0; i < this.Lairs.Count; i++)
        {
            PirateLair lair = this.Lairs[i];
            float sqrDistance = GalaxyPosition.SqrDistance(lair.GalaxyPosition, position);
            if (sqrDistance <= closestSqrDistance)
            {
                closestSqrDistance = sqrDistance;
                closestLair = lair;
            }
        }
        return closestLair;
    }

    /// <summary>
    /// Searches outward from gameNode for the nearest node no major empire has revealed, up to
    /// maximumDistance, with distances measured from gameNode. Revealed nodes are expanded through
    /// their neighbours, and unrevealed ones are only candidates. The start node itself is marked
    /// visited and never returned. The scratch stack and list start empty and are emptied again at
    /// the end.
    /// </summary>
    private GameNode GetClosestUnseenNode(GameNode gameNode, float maximumDistance)
    {
        this.evaluatedCandidatesCache.Add(gameNode.NodePosition);
        foreach (GameNode neighbour in gameNode.GetNeighbours(this.PirateEmpire))
        {
            this.candidatesCache.Push(neighbour);
            // Neighbours are marked visited as they are pushed, so a node enters the stack at most
            // once.
            this.evaluatedCandidatesCache.Add(neighbour.NodePosition);
        }

        GameNode closestCandidate = null;
        float closestSqrDistance = maximumDistance * maximumDistance;

        while (this.candidatesCache.Count > 0)
        {
            GameNode candidate = this.candidatesCache.Pop();

            float sqrDistance = GalaxyPosition.SqrDistance(candidate.GalaxyPosition, gameNode.GalaxyPosition);

            // Check if the node is too far, or farther than the closest candidate so far.
            // closestSqrDistance starts at the maximum distance squared and only shrinks.
            if (sqrDistance > closestSqrDistance)
            {
                continue;
            }

            // Check if the node has been seen by a player
            bool isSeen = false;
            // The scan stops at the first non-major entry, so it relies on all major empires
            // coming before minor ones in Game.Empires.
            for (int i = 0; i < Game.Empires.Length; i++)
            {
                MajorEmpire majorEmpire = Game.Empires[i] as MajorEmpire;
                if (majorEmpire == null)
                {
                    // Stop here as all the remaining ones are minors
                    break;
                }

                if (candidate.Visibility[majorEmpire] >= EntityVisibility.Layer.Revealed)
                {
                    isSeen = true;
                    break;
                }
            }

            if (isSeen)
            {
                // A revealed node can lead to unrevealed ones further out, so its unvisited
                // neighbours are queued.
                foreach (GameNode neighbour in candidate.GetNeighbours(this.PirateEmpire))
                {
                    if (!this.evaluatedCandidatesCache.Contains(neighbour.NodePosition))
                    {
                        this.candidatesCache.Push(neighbour);
                        this.evaluatedCandidatesCache.Add(neighbour.NodePosition);
                    }
                }
                continue;
            }
            else
            {
                // An unrevealed node within the bound becomes the best so far, and the bound
                // shrinks to its distance.
                closestSqrDistance = sqrDistance;
                closestCandidate = candidate;
            }
        }

        this.candidatesCache.Clear();
        this.evaluatedCandidatesCache.Clear();

        return closestCandidate;
    }

    /// <summary>
    /// Called whenever the pirate empire refreshes outside the turn-end state while the pirates are
    /// active. It updates the power level and, when the reinforcement stock changed since the last
    /// update, posts one phantom garrison update. Another is posted only after the order's ticket
    /// comes back.
    /// </summary>
    private void PirateEmpire_Refreshed(object sender)
    {
        if (this.endTurnControl.LastGameClientState is GameClientState_Turn_End)
        {
            return;
        }

        if (this.PirateEmpire.PiratesEliminated)
        {
            return;
        }

        if (!this.isUpdatingPowerLevel)
        {
            this.UpdatePowerLevel(false);
        }

        // Requires lairs, a selected spawn, no pending update and a server controller. The order
        // has to be posted through that controller.
        if (!this.isUpdatingPhantomGarrison && this.Lairs.Count > 0 &&  this.SelectedPowerLevelDefinition != null && this.PirateEmpire.PlayerControllers.Server != null)
        {
            float reinforcementsStock = this.PirateReinforcementsStock;
            if (reinforcementsStock != this.lastObservedReinforcements)
            {
                this.lastObservedReinforcements = reinforcementsStock;
                this.isUpdatingPhantomGarrison = true;

                OrderUpdatePiratePhantomGarrison order = new OrderUpdatePiratePhantomGarrison();
                Ticket ticket;
                // OnUpdatePiratePhantomGarrisonOrderProcessed runs when the order's ticket is
                // raised and clears the pending flag.
                this.PirateEmpire.PlayerControllers.Server.PostOrder(order, out ticket, this.OnUpdatePiratePhantomGarrisonOrderProcessed);
            }
        }
    }

    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        // Only lairs matter here; other colonized systems are ignored. Additions are handled by
        // SpawnPirateLair and LoadGame.
        PirateLair lair = e.Element as PirateLair;
        if (lair == null)
        {
            return;
        }
        if (e.Action == CollectionChangeAction.Remove)
        {
            this.lairs.Remove(lair);

            foreach (KeyValuePair<GameEntityGUID, PirateFleetData> kvp in this.fleetDataByGUID)
            {
                PirateFleetData fleetMetrics = kvp.Value;
                // A fleet heading to the removed lair goes back to roaming, so
                // ServerUpdateFleetRetrofit looks for another lair next turn.
                if (fleetMetrics.RetrofitPirateLair == lair)
                {
                    fleetMetrics.RetrofitPirateLair = null;
                    fleetMetrics.CurrentState = PirateFleetData.State.Roaming;
                }
                if (fleetMetrics.OriginLair == lair)
                {
                    fleetMetrics.OriginLair = null;
                }
            }
        }
    }

    /// <summary>
    /// Keeps fleetDataByGUID in step with the pirate fleets. A removed fleet's data is released and
    /// dropped. An added fleet gets data with the current selection name and the current
    /// reinforcement stock, which ClientSpawnFleets reads right after CreateFleet. Dictionary.Add
    /// throws if that fleet GUID already has data.
    /// </summary>
    private void DepartmentOfDefense_FleetsCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        Fleet fleet = e.Element as Fleet;
        Game.AssertNotNull(fleet);
        if (e.Action == CollectionChangeAction.Remove)
        {
            PirateFleetData fleetMetrics;
            if (this.fleetDataByGUID.TryGetValue(fleet.GUID, out fleetMetrics))
            {
                fleetMetrics.Release();
                this.fleetDataByGUID.Remove(fleet.GUID);
            }
        }
        else if (e.Action == CollectionChangeAction.Add)
        {
            this.fleetDataByGUID.Add(fleet.GUID, new PirateFleetData(fleet, this.selectedFleetSpawnPowerLevelName, this.PirateReinforcementsStock));
        }
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Only changes to the PowerPoints resource can change the power level.
        if (e.ResourceDefinition == null || e.ResourceDefinition.Name != DepartmentOfTheTreasury.Resources.PowerPoints)
        {
            return;
        }

        this.UpdatePowerLevel(false);
    }

    private void OnUpdatePiratePhantomGarrisonOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        // Lets PirateEmpire_Refreshed post the next phantom garrison update.
        this.isUpdatingPhantomGarrison = false;
    }
}
