// Summary:
//     Provides some state and services about military capabilities and wars of an
//     empire.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Base.Simulation.Game.Orders.DepartmentOfLabour;

// SerializeAttributes and SerializeElements check versions up to 4. Data below version 1 skips
// LastSelectedEncounterShipDistributionMethod, below 2 skips LowManpowerNotified, below 3 skips
// AutoUpgradedUnlockableShipDesigns, and below 4 skips StartingShipsUpgraded. Each OrderProcessor
// attribute pairs an order type with the name it is registered under.
[Cyrotor.Serialization.SerializationVersion(4u)]
[OrderProcessor(typeof(OrderBindPlayToDeckSlot), "BindPlayToDeckSlot")]
[OrderProcessor(typeof(OrderBlockManpowerEmptyEvents), "BlockManpowerEmptyEvents")]
[OrderProcessor(typeof(OrderCreateAndApplyShipDesign), "CreateAndApplyShipDesign")]
[OrderProcessor(typeof(OrderCreateFleet), "CreateFleet")]
[OrderProcessor(typeof(OrderCreateFleetFromHero), "CreateFleetFromHero")]
[OrderProcessor(typeof(OrderCreateFleetFromShipDesignName), "CreateFleetFromShipDesignName")]
[OrderProcessor(typeof(OrderCreateFleetsFromGarrison), "CreateFleetsFromGarrison")]
[OrderProcessor(typeof(OrderCreateShip), "CreateShip")]
[OrderProcessor(typeof(OrderCreateShipDesign), "CreateShipDesign")]
[OrderProcessor(typeof(OrderDeleteShipDesign), "DeleteShipDesign")]
[OrderProcessor(typeof(OrderDisbandShips), "DisbandShips")]
[OrderProcessor(typeof(OrderManageManpower), "ManageManpower")]
[OrderProcessor(typeof(OrderMergeFleets), "MergeFleets")]
[OrderProcessor(typeof(OrderRenameFleet), "RenameFleet")]
[OrderProcessor(typeof(OrderRenameShip), "RenameShip")]
[OrderProcessor(typeof(OrderRepairShips), "RepairShips")]
[OrderProcessor(typeof(OrderRetrofitMinorFleet), "RetrofitMinorFleet")]
[OrderProcessor(typeof(OrderRetrofitShips), "RetrofitShips")]
[OrderProcessor(typeof(OrderScrapShips), "ScrapShips")]
[OrderProcessor(typeof(OrderSendAutomatedShip), "SendAutomatedShip")]
[OrderProcessor(typeof(OrderTransferShips), "TransferShips")]
[OrderProcessor(typeof(OrderUnbindPlayFromDeckSlot), "UnbindPlayFromDeckSlot")]
[OrderProcessor(typeof(OrderUnlockShipDesign), "UnlockShipDesign")]
[OrderProcessor(typeof(OrderUpdatePlayDeck), "UpdatePlayDeck")]
[OrderProcessor(typeof(OrderUpgradeStartingShips), "UpgradeStartingShips")]
[OrderProcessor(typeof(OrderWreckMothership), "WreckMothership")]
public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
    // Actions available in battle. AddBattleAction(BattleActionDefinition) skips entries already
    // present, so one entry stands for every source that granted it. A single RemoveBattleAction
    // call therefore takes the action out even if another active law also grants it.
    private List<BattleActionDefinition> battleActions = new List<BattleActionDefinition>();
    // Scratch buffer for RefreshManpowerRefill. That method fills it, distributes manpower across
    // its entries and clears it before returning, so it is empty between calls.
    private List<DepartmentOfDefense.ManpowerRefillableEntity> entitiesWithManpower = new List<DepartmentOfDefense.ManpowerRefillableEntity>();
    // One cached formula per troop type, indexed by the troop type's integer value. A slot starts
    // null and gets the tokenized reverse-Polish form of the registry formula the first time
    // ComputeWeightUnitaryManpowerCost needs it. It then stays filled for the life of this object.
    private object[][] costFormulasByTroopType = new object[GroundBattle.TroopTypeCount][];
    private InterpreterContext playDeckCostInterpreterContext = new InterpreterContext();

    // Summary:
    //     Saved properties
    private Dictionary<StaticString, int> playSelectionsCount = new Dictionary<StaticString, int>();
    // Saved under the element name "PlaySelectionsCountByEmpire", with one list of counters per
    // integer empire index.
    private Dictionary<int, List<PlaySelectionCounter>> playSelectionsCountByEmpireIndex = new Dictionary<int, List<PlaySelectionCounter>>();
    // Only the GUIDs of these designs are saved. SerializeElements converts them to GUID lists and
    // keeps the GUIDs it reads in availableShipDesignsGuids and outdatedShipDesignsGuids; it does
    // not rebuild this list itself.
    private List<ShipDesign> availableShipDesigns = new List<ShipDesign>();
    private List<ShipDesign> outdatedShipDesigns = new List<ShipDesign>();
    private List<Fleet> fleets = new List<Fleet>();
    private List<Probe> probes = new List<Probe>();
    // Each hangar value is also used as a Garrison. Its ships join the manpower refill
    // distribution, and on load each hangar is added as a child of the empire.
    private Dictionary<GameEntityGUID, Hangar> hangarsByGameEntityGUID = new Dictionary<GameEntityGUID, Hangar>();
    private List<ShipConditionalConstructionEffectDefinition> shipBonusEffectDefinitions = new List<ShipConditionalConstructionEffectDefinition>();
    // Shared by every ComputeWeightUnitaryManpowerCost call, which clears it and registers the
    // empire again before each evaluation.
    private InterpreterContext interpreterContext = new InterpreterContext();
    private List<GameEntityGUID> autoUpgradedUnlockableShipDesigns = new List<GameEntityGUID>();

    // Buffer for the GUIDs written or read under "AvailableShipDesigns". After a read it holds the
    // loaded GUIDs.
    private List<GameEntityGUID> availableShipDesignsGuids;
    private List<GameEntityGUID> outdatedShipDesignsGuids;

    // Summary:
    //     If true, will set the DepartmentOfDefense.LocalManpowerRefillRate of each
    //     entity to be the right amount in order to reach the maximum EmpireManpowerStock.
    public bool ManpowerRefillDirty;

    // Summary:
    //     Indicates if some events should be raised in case the manpower is empty.
    public bool BlockManpowerEmptyEvents;

    // Latch for the low-manpower notification. It is set when EventLowEmpireManpower is triggered
    // and reset only once stock climbs past the hysteresis ratio. It is saved from version 2 on,
    // so a reload does not re-raise the event.
    private bool lowManpowerNotified;

    // Summary:
    //     The set of technologies related to GroundBattleTroops.
    private IDatabase<ManpowerUpgradeDefinition> manpowerUpgradeDatabase;

    // Summary:
    //     The deck representation of the current empire.
    private EncounterPlayDeckController playDeckController;

    // Summary:
    //     count for all cards played (used for cost)
    private int playSelectionsCountOverall;

    private Cyrotor.WeakReference<IShipDesignRepositoryService> shipDesignRepositoryService;

    private ReadOnlyCollection<Fleet> cachedFleets = null;

    private ReadOnlyCollection<Probe> cachedProbes = null;

    // Summary:
    //     Gets the DepartmentOfIndustry of this empire.
    private DepartmentOfIndustry departmentOfIndustry = null;

    private DepartmentOfScience departmentOfScience = null;

    // Summary:
    //     Gets the DepartmentOfTheInterior of this empire.
    private DepartmentOfTheInterior departmentOfTheInterior = null;

    // Summary:
    //     Gets the Senate of this empire.
    private Senate senate = null;

    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepositoryService;
    private Cyrotor.WeakReference<IMinigamesManagementService> minigamesManagementService;
    private FleetNameGenerator fleetNameGenerator;

    // Saved under the element name "CanEditShips", not under the field's own name.
    private bool privateMilitaryScreenGameplayUnlocked;

    // Saved from version 4. SerializeAttributes forces it to true when it loads older data.
    private bool startingShipsUpgraded;

    // All state is set up by field initializers and the serialization methods; the constructor
    // only hands the empire to Agency.
    public DepartmentOfDefense(Empire empire) : base(empire)
    {
    }

    // Summary:
    //     Gets the collection of battle actions that are available to this empire in
    //     battle.
    public IEnumerable<BattleActionDefinition> GetBattleActions()
    {
        // Walks the live list by index rather than through the list's enumerator. If the list
        // changes while a caller is still enumerating, no exception is raised, but items may shift
        // or be skipped.
        for (int i = 0; i < this.battleActions.Count; i++)
        {
            yield return this.battleActions[i];
        }
    }

    public void AddBattleAction(StaticString battleActionName)
    {
        // Resolves the name through the BattleActionDefinition database. A missing database or an
        // unknown name leaves the list unchanged without any log.
        IDatabase<BattleActionDefinition> database = Databases.GetDatabase<BattleActionDefinition>(false);
        if (database != null)
        {
            BattleActionDefinition battleActionDefinition = null;
            if (database.TryGetValue(battleActionName, out battleActionDefinition))
            {
                this.AddBattleAction(battleActionDefinition);
            }
        }
    }

    public void AddBattleAction(BattleActionDefinition battleActionDefinition)
    {
        // Contains uses the list's default equality, so adding the same definition twice keeps a
        // single entry.
        if (!this.battleActions.Contains(battleActionDefinition))
        {
            this.battleActions.Add(battleActionDefinition);
        }
    }

    public void RemoveBattleAction(BattleActionDefinition battleActionDefinition)
    {
        // List.Remove drops the first matching entry and does nothing when the definition is
        // absent.
        this.battleActions.Remove(battleActionDefinition);
    }

    // Empties the whole list, whatever granted each action.
    private void ReleaseBattleActions()
    {
        this.battleActions.Clear();
    }

    // Keeps battle actions in step with the senate's active laws. Adding a law grants every action
    // its definition lists, and removing a law takes them out. Other change kinds, and elements
    // that are not ActiveLaw, are ignored.
    private void Senate_OnActiveLawCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs collectionChangeEventArgs)
    {
        ActiveLaw activeLaw = collectionChangeEventArgs.Element as ActiveLaw;
        if (activeLaw == null)
        {
            return;
        }

        // Only Add and Remove are handled; a Refresh action changes nothing here.
        if (collectionChangeEventArgs.Action == System.ComponentModel.CollectionChangeAction.Add)
        {
            foreach (BattleActionDefinition battleActionDefinition in activeLaw.LawDefinition.GetBattleActions())
            {
                this.AddBattleAction(battleActionDefinition);
            }
        }
        else if (collectionChangeEventArgs.Action == System.ComponentModel.CollectionChangeAction.Remove)
        {
            foreach (BattleActionDefinition battleActionDefinition in activeLaw.LawDefinition.GetBattleActions())
            {
                this.RemoveBattleAction(battleActionDefinition);
            }
        }
    }

    // Summary:
    //     Raised when a TroopDistribution order has been processed.
    public event System.Action RepartitionUpdated;

    // Writes one text line per fleet and then one per probe, after the base agency's dump.
    public override void DumpAsText(System.Text.StringBuilder content, string indent)
    {
        base.DumpAsText(content, indent);

        for (int i = 0; i < fleets.Count; i++)
        {
            var fleet = fleets[i];

            // The placeholders are out of order: {6} is the influencing system's GUID and {3} is
            // the node. Coordinates use the "R" round-trip format so two dumps compare exactly.
            content.AppendFormat("{0}[Fleet#{1}] {2} (from System#{6}) @Node#{3} @({4},{5})\r\n",
                indent,
                fleet.GUID,
                fleet.InfluenceState,
                fleet.NodePosition.IsValid ? fleet.NodePosition.NodeIndex.ToString() : "INVALID_NODE_POSITION",
                fleet.GalaxyPosition.X.ToString("R"),
                fleet.GalaxyPosition.Y.ToString("R"),
                fleet.SystemWhichInfluences != null ? fleet.SystemWhichInfluences.GUID.ToString() : "NULL");
        }

        for (int i = 0; i < probes.Count; i++)
        {
            var probe = probes[i];

            content.AppendFormat("{0}[Probe#{1}] {4} turns remaining @({2},{3})\r\n",
                indent,
                probe.GUID,
                probe.GalaxyPosition.X.ToString("R"),
                probe.GalaxyPosition.Y.ToString("R"),
                probe.RemainingLifetime);
        }
    }

    // Binary counterpart of DumpAsText. It writes the base bytes, then a fixed-size record per
    // fleet and one per probe. No counts are written, so a reader must know both list lengths to
    // split the records.
    public override byte[] DumpAsBytes()
    {
        var stream = new System.IO.MemoryStream();
        using (var wr = new System.IO.BinaryWriter(stream))
        {
            // BinaryWriter.Write(byte[]) copies the raw bytes without a length prefix, so the base
            // dump simply comes first.
            wr.Write(base.DumpAsBytes());

            for (int i = 0; i < fleets.Count; i++)
            {
                var fleet = fleets[i];

                // Each fleet record holds the GUID as a ulong, the influence state as an int, the
                // node index or 0 when the position is invalid, X, Y, and then the influencing
                // system's GUID or 0 when there is none.
                wr.Write((ulong)fleet.GUID);
                wr.Write((int)fleet.InfluenceState);
                wr.Write(fleet.NodePosition.IsValid ? fleet.NodePosition.NodeIndex : (short)0);
                wr.Write(fleet.GalaxyPosition.X);
                wr.Write(fleet.GalaxyPosition.Y);
                wr.Write(fleet.SystemWhichInfluences != null ? (ulong)fleet.SystemWhichInfluences.GUID : 0);
            }

            for (int i = 0; i < probes.Count; i++)
            {
                var probe = probes[i];

                // Each probe record holds the GUID as a ulong, X, Y and the remaining lifetime.
                wr.Write((ulong)probe.GUID);
                wr.Write(probe.GalaxyPosition.X);
                wr.Write(probe.GalaxyPosition.Y);
                wr.Write(probe.RemainingLifetime);
            }
        }

        // Disposing the writer closed the MemoryStream, but MemoryStream.ToArray still returns the
        // buffer after the stream is closed.
        var result = stream.ToArray();
        stream.Close();
        return result;
    }

    // Reads or writes the attribute-level state through the same calls. Each field is touched only
    // when the data's version reaches its gate.
    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // This is the version of the data being read or written, not the version on the class
        // attribute.
        uint versionNumber = versionProvider.GetVersionNumber();

        if (versionNumber >= 1u)
        {
            this.LastSelectedEncounterShipDistributionMethod = serializer.SerializeAttribute<EncounterGroupSetup.ShipsDistributionMethod>("LastSelectedEncounterShipDistributionMethod", this.LastSelectedEncounterShipDistributionMethod);
        }

        if (versionNumber >= 4u)
        {
            this.startingShipsUpgraded = serializer.SerializeAttribute<bool>("StartingShipsUpgraded", this.startingShipsUpgraded);
        }
        else
        {
            // Existing empires from before version 4 must not be processed for Starting fleets
            this.startingShipsUpgraded = true;
        }
    }

    // One method handles both directions: each SerializeElement call returns the written value or
    // the one read. On read it ends by attaching fleets, probes and hangars to the empire.
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.fleetNameGenerator = serializer.SerializeElement<FleetNameGenerator>("FleetNameGenerator", this.fleetNameGenerator);
        this.fleets = serializer.SerializeElement<Fleet>("Fleets", this.fleets, "Fleet");
        this.probes = serializer.SerializeElement<Probe>("Probes", this.probes, "Probe");
        this.hangarsByGameEntityGUID = serializer.SerializeElement<GameEntityGUID, Hangar>("Hangars", this.hangarsByGameEntityGUID);
        // ConvertAll runs in both modes. On write it supplies the GUIDs to save; on read its
        // result is replaced by what the serializer returns.
        this.availableShipDesignsGuids = this.availableShipDesigns.ConvertAll<GameEntityGUID>(new Converter<ShipDesign, GameEntityGUID>(match => match.GUID));
        this.availableShipDesignsGuids = serializer.SerializeElement<GameEntityGUID>("AvailableShipDesigns", this.availableShipDesignsGuids, "GUID");
        this.outdatedShipDesignsGuids = this.outdatedShipDesigns.ConvertAll<GameEntityGUID>(new Converter<ShipDesign, GameEntityGUID>(match => match.GUID));
        this.outdatedShipDesignsGuids = serializer.SerializeElement<GameEntityGUID>("OutdatedShipDesigns", this.outdatedShipDesignsGuids, "GUID");
        // The name buffer is cleared first so names from an earlier call never leak in. It is
        // filled from battleActions only when writing.
        battleActionsSerializationList.Clear();
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Write)
        {
            for (int i = 0; i < this.battleActions.Count; i++)
            {
                battleActionsSerializationList.Add(this.battleActions[i].Name);
            }
        }

        battleActionsSerializationList = serializer.SerializeElement<StaticString>("BattleActions", battleActionsSerializationList, "BattleAction");
        // On read, each saved name is looked up in the database and appended to battleActions with
        // no Contains check. Names the database does not know are dropped.
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            IDatabase<BattleActionDefinition> database = Databases.GetDatabase<BattleActionDefinition>(false);
            BattleActionDefinition item = null;
            for (int i = 0; i < battleActionsSerializationList.Count; i++)
            {
                StaticString battleActionName = battleActionsSerializationList[i];
                if (database != null && database.TryGetValue(battleActionName, out item))
                {
                    this.battleActions.Add(item);
                }
            }
        }

        // The element name "CanEditShips" is the saved key for this field.
        this.privateMilitaryScreenGameplayUnlocked = serializer.SerializeElement<bool>("CanEditShips", this.privateMilitaryScreenGameplayUnlocked);
        this.playSelectionsCount = serializer.SerializeElement<StaticString, int>("PlaySelectionsCount", this.playSelectionsCount);
        this.playSelectionsCountOverall = serializer.SerializeElement<int>("PlaySelectionCountOverall", this.playSelectionsCountOverall);
        this.playSelectionsCountByEmpireIndex = serializer.SerializeElement<int, List<PlaySelectionCounter>>("PlaySelectionsCountByEmpire", this.playSelectionsCountByEmpireIndex);
        this.playDeckController = serializer.SerializeElement<EncounterPlayDeckController>("PlayDeckController", this.playDeckController);

        // Gives the same version as earlier in this method. LowManpowerNotified is read from
        // version 2 and AutoUpgradedUnlockableShipDesigns from version 3; older data keeps the
        // field initial values.
        uint newversionNumber = versionProvider.GetVersionNumber();
        if (newversionNumber >= 2u)
        {
            this.lowManpowerNotified = serializer.SerializeElement<bool>("LowManpowerNotified", this.lowManpowerNotified);
        }

        if (newversionNumber >= 3u)
        {
            autoUpgradedUnlockableShipDesigns = serializer.SerializeElement<GameEntityGUID>(
                "AutoUpgradedUnlockableShipDesigns", autoUpgradedUnlockableShipDesigns);
        }

        // Only on read: the loaded fleets, probes and hangars are added as children of the empire,
        // after every collection has been deserialized.
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            for (int i = 0; i < this.Fleets.Count; i++)
            {
                base.Empire.AddChild(this.Fleets[i]);
            }

            for (int i = 0; i < this.Probes.Count; i++)
            {
                base.Empire.AddChild(this.Probes[i]);
            }

            foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.HangarsByGameEntityGUID)
            {
                base.Empire.AddChild(hangarEntry.Value);
            }
        }
    }

    // Fetches the database on first use and caches it. If the lookup returns null the assertion
    // fires, and the next access tries again because the field is still null.
    public IDatabase<ManpowerUpgradeDefinition> ManpowerUpgradesDatabase
    {
        get
        {
            if (this.manpowerUpgradeDatabase == null)
            {
                this.manpowerUpgradeDatabase = Databases.GetDatabase<ManpowerUpgradeDefinition>(false);
                Game.AssertNotNull<IDatabase<ManpowerUpgradeDefinition>>(this.manpowerUpgradeDatabase);
            }

            return this.manpowerUpgradeDatabase;
        }
    }

    // Summary:
    //     Gets the collection of GroundBattleTroops related technologies
    public ManpowerUpgradeDefinition[] ManpowerUpgrades
    {
        get
        {
            // GetValues is called on every access, so loops that read ManpowerUpgrades repeatedly
            // fetch the array each time.
            return this.ManpowerUpgradesDatabase.GetValues();
        }
    }

    public float GetTroopWeight(GroundBattleTroopType troopType)
    {
        // Each troop property name is built by inserting the troop type's name into a format
        // string from SimulationProperties.Empire. The same pattern is used by the other troop
        // getters below.
        return base.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerWeight, troopType.ToString()));
    }

    //     Gets the sum of all weights type multiplied by the custom weights
    public float GetTroopTotalWeight()
    {
        return base.Empire.GetPropertyValue(SimulationProperties.Empire.TroopTypeManpowerTotalWeight);
    }

    // Summary:
    //     Gets the value of the Custom Weight
    public float GetTroopCustomWeight(GroundBattleTroopType troopType)
    {
        return base.Empire.GetPropertyValue(
            string.Format(SimulationProperties.Empire.TroopTypeManpowerCustomWeight, troopType.ToString()));
    }

    // Summary:
    //     Gets the damage envelop of a given troop type.
    //
    // Parameters:
    //   troopType:
    //     The troop type to get the damages of.
    //
    //   min:
    //     The minimum damage.
    //
    //   max:
    //     The maximum damage.
    public void GetTroopDamage(GroundBattleTroopType troopType, out float min, out float max)
    {
        min = base.Empire.GetPropertyValue(
            string.Format(SimulationProperties.Empire.TroopTypeMinDamages, troopType.ToString()));
        max = base.Empire.GetPropertyValue(
            string.Format(SimulationProperties.Empire.TroopTypeMaxDamages, troopType.ToString()));
    }

    // Summary:
    //     Gets the health of a given troop type.
    //
    // Parameters:
    //   troopType:
    //     The troop type to get the health of.
    public float GetTroopHealth(GroundBattleTroopType troopType)
    {
        return base.Empire.GetPropertyValue(
            string.Format(SimulationProperties.Empire.TroopTypeMaxHealth, troopType.ToString()));
    }

    // Summary:
    //     Gets the manpower cost of a given troop type.
    //
    // Parameters:
    //   troopType:
    //     The troop type to get the manpower cost of.
    public float GetTroopCost(GroundBattleTroopType troopType)
    {
        return base.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCost,
            troopType.ToString()));
    }

    // Summary:
    //     Determines if an empire can build a specific troop type.
    //
    // Parameters:
    //   troopType:
    //     The troop type to check.
    //
    //   failureInfos:
    //     A list of reasons that make the empire unable to build the provided troop type.
    public bool HasUnlockedTroopType(GroundBattleTroopType troopType,
        List<FailureInfo> failureInfos = null)
    {
        // A troop type counts as unlocked only when its property is strictly above 0.
        bool isUnlocked = base.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeUnlocked,
            troopType.ToString())) > 0f;
        // On failure the caller's list is cleared and receives one MustHaveTechnology entry. For a
        // troop type named T the parameter is "TechnologyTUnlock". When the type is unlocked the
        // list is left untouched.
        if (!isUnlocked && failureInfos != null)
        {
            string failureParameter = "Technology" + troopType + "Unlock";
            FailureInfo item =
                new FailureInfo(FailureFlags.MustHaveTechnology, failureParameter);
            failureInfos.Clear();
            failureInfos.Add(item);
        }

        return isUnlocked;
    }

    // Summary:
    //     Computes the manpower cost of a troop with a weight of 1. To whis value we'll
    //     need to multiply to find the real cost according to the troop weight of the
    //     empire.
    //
    // Parameters:
    //   troopType:
    //     The troop type to computes the cost of.
    public float ComputeWeightUnitaryManpowerCost(GroundBattleTroopType troopType)
    {
        // The enum value indexes an array of GroundBattle.TroopTypeCount slots, so a value at or
        // above that count throws.
        int index = (int)troopType;
        if (costFormulasByTroopType[index] == null)
        {
            string path = string.Format(CostFormulaPath, troopType.ToString());
            // The registry path comes from CostFormulaPath with the troop type name. An empty
            // formula triggers the assertion before tokenizing.
            string strFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(path);
            Game.Assert(!string.IsNullOrEmpty(strFormula), "No formula available for {0}", new object[]
            {
                troopType
            });
            costFormulasByTroopType[index] = Interpreter.TokenizeToReversePolishNotation(strFormula);
        }

        // Clearing first removes variables from a previous call. Registering the empire's
        // simulation object under EmpireVarName lets the formula read empire properties. The
        // interpreter result is then cast to float.
        this.interpreterContext.Clear();
        this.interpreterContext.Register(DepartmentOfDefense.EmpireVarName, base.Empire.SimulationObject);
        return (float)Interpreter.Execute(this.costFormulasByTroopType[index], this.interpreterContext);
    }

    // Summary:
    //     Refreshes the repartition of the weights of the TroopTypes.
    //
    // Parameters:
    //   deltas:
    //     The deltas to apply in the Custom Weight, per troop-type index
    public void DistributeManpowerCreation(Cyrotor.Collections.Pair<GroundBattleTroopType, float>[] deltas)
    {
        // Each delta is added to the troop type's current custom weight and written back as the
        // property's base value. For example, a current value of 2 with a delta of 0.5 sets the
        // base to 2.5.
        for (int i = 0; i < deltas.Length; i++)
        {
            Cyrotor.Collections.Pair<GroundBattleTroopType, float> pair = deltas[i];

            string strTroopName = pair.First.ToString();
            float newcustomweightvalue = GetTroopCustomWeight(pair.First) + pair.Second;

            base.Empire.SetPropertyBaseValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCustomWeight,
                strTroopName.ToString()), newcustomweightvalue);
        }

        // The empire is refreshed once after all deltas are applied. RepartitionUpdated is raised
        // afterwards, so handlers read the refreshed weights; with no subscribers nothing is
        // raised.
        base.Empire.Refresh(false);
        if (this.RepartitionUpdated != null)
        {
            this.RepartitionUpdated();
        }
    }

    // Summary:
    //     Unlocks a manpower upgrade by applying its descriptors to the empire.
    public void UnlockManpowerUpgrade(StaticString upgradeName)
    {
        // Three outcomes: an unknown name logs an error, an upgrade already unlocked logs a
        // warning and adds nothing, and otherwise every descriptor is added to the empire. A null
        // Descriptors array adds nothing.
        ManpowerUpgradeDefinition manpowerUpgradeDefinition = null;
        if (this.ManpowerUpgradesDatabase.TryGetValue(upgradeName, out manpowerUpgradeDefinition))
        {
            if (manpowerUpgradeDefinition.IsUnlocked((Empire)base.Empire))
            {
                Game.LogWarning("Trying to apply the same ManpowerUpgrade twice ({0})", new object[]
                {
                    upgradeName
                });
            }
            else
            {
                if (manpowerUpgradeDefinition.Descriptors != null)
                {
                    for (int i = 0; i < manpowerUpgradeDefinition.Descriptors.Length; i++)
                    {
                        base.Empire.AddDescriptor(manpowerUpgradeDefinition.Descriptors[i], false);
                    }
                }
            }
        }
        else
        {
            Game.LogError("ManpowerUpgrade {0} is unknown", new object[]
            {
                upgradeName
            });
        }
    }

    // Summary:
    //     Tries to get the definition of a specific manpower upgrade.
    //
    // Parameters:
    //   troopType:
    //     The TroopType to upgrade.
    //
    //   rank:
    //     The rank of the upgrade.
    //
    //   upgrade:
    //     The definition of the upgrade.
    public bool TryGetManpowerUpgrade(GroundBattleTroopType troopType, int rank,
        out ManpowerUpgradeDefinition upgrade)
    {
        // UpgradeNameFormat receives the troop type name and the rank, and the resulting name goes
        // through the database lookup below.
        return this.TryGetManpowerUpgrade(string.Format(UpgradeNameFormat, troopType.ToString(), rank),
            out upgrade);
    }

    // Summary:
    //     Tries to get the definition of a specific manpower upgrade.
    //
    // Parameters:
    //   name:
    //     The name of the definition.
    //
    //   upgrade:
    //     The definition of the upgrade.
    public bool TryGetManpowerUpgrade(StaticString name, out ManpowerUpgradeDefinition upgrade)
    {
        return ManpowerUpgradesDatabase.TryGetValue(name, out upgrade);
    }

    // The main-turn and turn-finished client states both run the same ClientUpdate.
    void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    private void ClientUpdate()
    {
        // The flag is cleared before the refresh, so a request raised during RefreshManpowerRefill
        // stays set and runs on the next update instead of being lost.
        if (this.ManpowerRefillDirty)
        {
            this.ManpowerRefillDirty = false;
            this.RefreshManpowerRefill();
        }
    }

    // Summary:
    //     Will automatically unlock Manpower upgrades of type: level N-1 + AutoUnlock
    private void CheckManpowerUpgradeAutoUnlock()
    {
        // Unlocks each upgrade whose computed state is AutoUnlocked, going through
        // UnlockManpowerUpgrade so already-unlocked upgrades only log a warning.
        for (int i = 0; i < this.ManpowerUpgrades.Length; i++)
        {
            ManpowerUpgradeDefinition manpowerUpgradeDefinition = this.ManpowerUpgrades[i];
            ManpowerUpgradeDefinition.State state = manpowerUpgradeDefinition.ComputeState(base.Empire, null);
            if (state == ManpowerUpgradeDefinition.State.AutoUnlocked)
            {
                this.UnlockManpowerUpgrade(manpowerUpgradeDefinition.Name);
            }
        }
    }

    // Spreads this turn's available manpower over every ship in hangars and fleets and every
    // colonized star system. Each one is raised toward its maximum refill rate, and the total
    // handed out is recorded as empire manpower upkeep.
    private void RefreshManpowerRefill()
    {
        // Upkeep is reset to 0 and the empire refreshed before anything is read, so the stock and
        // net values below reflect that reset.
        base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.EmpireManpowerUpkeep, 0f);
        base.Empire.Refresh(true);
        foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.HangarsByGameEntityGUID)
        {
            Garrison garrison = hangarEntry.Value;
            for (int i = 0; i < garrison.Ships.Count; i++)
            {
                this.entitiesWithManpower.Add(new DepartmentOfDefense.ManpowerRefillableEntity(garrison.Ships[i]));
            }
        }

        for (int j = 0; j < this.Fleets.Count; j++)
        {
            Garrison fleetGarrison = this.Fleets[j];
            for (int k = 0; k < fleetGarrison.Ships.Count; k++)
            {
                this.entitiesWithManpower.Add(new DepartmentOfDefense.ManpowerRefillableEntity(fleetGarrison.Ships[k]));
            }
        }

        DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
        if (departmentOfTheInterior != null)
        {
            for (int l = 0; l < departmentOfTheInterior.ColonizedStarSystems.Count; l++)
            {
                this.entitiesWithManpower.Add(
                    new DepartmentOfDefense.ManpowerRefillableEntity(departmentOfTheInterior.ColonizedStarSystems[l]));
            }
        }

        // With nothing to refill, the method returns here. Upkeep stays at 0 and no low-manpower
        // check runs.
        if (this.entitiesWithManpower.Count == 0)
        {
            return;
        }

        float manpowerStock = base.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        float netManpower = base.Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireManpower);
        // The budget is the stock plus the net change, clamped at 0 so a negative net never
        // produces negative grants.
        float remainingBudget = System.Math.Max(0f, manpowerStock + netManpower);
        float distributedManpower = 0f;
        int openEntityCount = 0;
        for (int m = 0; m < this.entitiesWithManpower.Count; m++)
        {
            DepartmentOfDefense.ManpowerRefillableEntity manpowerRefillableEntity =
                this.entitiesWithManpower[m];
            if (manpowerRefillableEntity.ManpowerRefillRate < manpowerRefillableEntity.MaximumManpowerRefillRate)
            {
                openEntityCount++;
            }
        }

        // Each round splits the remaining budget evenly among entities still below their maximum.
        // Each gets the smaller of its share and its gap, and those within 0.001 of the maximum
        // are counted as closed. With a budget of 10 and gaps 2, 5 and 8, round one gives 3.33
        // shares: the first takes 2 and closes, the others take 3.33, and 1.33 remains. Round two
        // gives the two open entities 0.67 each, for final grants of 2, 4 and 4.
        float tolerance = 0.001f;
        while (remainingBudget > tolerance && openEntityCount > 0)
        {
            float share = remainingBudget;
            // With a single open entity it receives the whole remaining budget; the while
            // condition already rules out dividing by zero.
            if (openEntityCount > 1)
            {
                share /= openEntityCount;
            }

            for (int n = 0; n < this.entitiesWithManpower.Count; n++)
            {
                DepartmentOfDefense.ManpowerRefillableEntity openEntity =
                    this.entitiesWithManpower[n];
                if (openEntity.ManpowerRefillRate <
                    openEntity.MaximumManpowerRefillRate)
                {
                    float gap = openEntity.MaximumManpowerRefillRate -
                                 openEntity.ManpowerRefillRate;
                    float granted = System.Math.Min(share, gap);
                    openEntity.ManpowerRefillRate += granted;
                    if (gap - granted < tolerance)
                    {
                        openEntityCount--;
                    }

                    remainingBudget -= granted;
                    distributedManpower += granted;
                }
            }
        }

        // The computed rates are written back to the entities only after the whole distribution is
        // finished.
        for (int entityIndex = 0; entityIndex < this.entitiesWithManpower.Count; entityIndex++)
        {
            this.entitiesWithManpower[entityIndex].ApplyLocalManpowerRefillRate();
        }

        // The upkeep now equals the sum of all grants, and the refresh makes it visible before the
        // low-manpower check reads empire values.
        base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.EmpireManpowerUpkeep, distributedManpower);
        base.Empire.Refresh(false);

        this.NotifyLowManpower();

        // Emptied so the next refresh starts from a clean buffer.
        this.entitiesWithManpower.Clear();
    }

    // Summary:
    //     Notify when we reach a low manpower situation. It uses an histerisis mechanism
    //     to avoid sending this event too close to the refill frontier.
    private void NotifyLowManpower()
    {
        // While events are blocked, the latch is neither set nor reset.
        if (this.BlockManpowerEmptyEvents)
        {
            return;
        }

        float manpowerStock = base.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        float maximumManpowerStock =
            base.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
        float netManpower = base.Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireManpower);
        // The trigger uses the projected stock, meaning stock plus net change, while the reset
        // below uses the current stock alone.
        float projectedStock = manpowerStock + netManpower;
        if (!this.lowManpowerNotified)
        {
            float thresholdRatio = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(LowManpowerRelativeThresholdPath);
            // If the registry gives a threshold of 0.2 and a hysteresis of 0.3 with a maximum of
            // 100, a projected stock of 15 triggers the event once. No further event fires until
            // the stock rises above 30 and a later drop crosses the threshold again.
            if (projectedStock < maximumManpowerStock * thresholdRatio)
            {
                IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                if (eventService != null)
                {
                    eventService.Notify(new EventLowEmpireManpower(base.Empire));
                }

                // The latch is set even when no event service exists, so the event is not retried
                // later.
                this.lowManpowerNotified = true;
            }
        }
        else
        {
            float hysteresisRatio = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(LowManpowerRelativeHisteresisPath);
            if (manpowerStock > maximumManpowerStock * hysteresisRatio)
            {
                this.lowManpowerNotified = false;
            }
        }
    }

    //   order:
    //     The BindPlayToDeckSlot order.
    private bool BindPlayToDeckSlotPreprocessor(OrderBindPlayToDeckSlot order)
    {
        // Validates the order before it runs and may rewrite it. It refuses the order if the play
        // database is missing, the play is unknown or cannot be registered, or no slot is free. An
        // invalid slot index is replaced with the controller's first available slot, and later
        // processing uses that substituted slot.
        IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
        if (database == null)
        {
            return false;
        }

        EncounterPlayDefinition encounterPlayDefinition = null;
        if (!database.TryGetValue(order.PlayName, out encounterPlayDefinition))
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Orders, "The play {0} does not exist", new object[]
            {
                order.PlayName
            });
            return false;
        }

        if (!this.CanPlayBeRegisteredInDeck(encounterPlayDefinition))
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Orders, "The play cannot be registered in the deck");
            return false;
        }

        if (!this.IsSlotIndexValid(order.DeckSlotIndex))
        {
            if (this.playDeckController != null)
            {
                order.DeckSlotIndex =
                    this.playDeckController.GetFirstAvailableDeckSlotIndex();
            }

            // A negative index means no free slot was found, and the order is refused.
            if (order.DeckSlotIndex < 0)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Orders, "No remaining empty slot in the deck");
                return false;
            }
        }

        return true;
    }
}
