/*
 * Runs the market as a game ancillary registered as ITradingManagementService. It keeps a tree of
 * tradable categories, subcategories and tradables, a capped transaction history, advertisements
 * and timed market events, and stores its numeric state (cooldowns, tax rates, conflict counts,
 * blockade and siege time) as properties on one SimulationObject. On the server, ServerEndTurn
 * decides what to list and which event to start, but only posts orders; purchases, returns to the
 * market and event starts come in through the service methods. On each client, ClientBeginTurn and
 * ClientEndTurn advance counters, expire advertisements and events, tick cooldowns and recompute
 * where the marketplace is and who owns it. The lifecycle runs BindServices, Ignite, Load and
 * LoadGame, and Releasing tears it all down.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Game service that handles all the market trades.
/// </summary>
[SerializationVersion(1)]
public class Marketplace : GameAncillary, ISerializable, ITradingManagementService, IService
{
    /// <summary>
    /// Registry key for the integer array of demand thresholds that Ignite loads into
    /// demandThresholds, falling back to "0;2;4".
    /// </summary>
    private static readonly StaticString DemandFeedbackThresholdsRegistryKey = "Gameplay/Marketplace/DemandFeedbackThresholds";

    /// <summary>
    /// Registry key for the cap on stored transactions, read in Ignite with a fallback of 50 and
    /// asserted positive.
    /// </summary>
    private static readonly StaticString MaximumTransactionCountRegistryKey = "Gameplay/Marketplace/MaximumTransactionCount";

    /// <summary>
    /// Name of the simulation descriptor that BuildSimulationObject looks up and attaches to the
    /// marketplace's simulation object.
    /// </summary>
    private static readonly StaticString ReadonlyClass = "ClassMarketplace";

    /// <summary>
    /// Event definitions grouped by PassIndex and filled by LoadEvents.
    /// ServerStartNewMarketplaceEvent walks keys 0, 1, 2 and so on, and stops at the first missing
    /// key, so a pass after a gap is never reached.
    /// </summary>
    private readonly Dictionary<int, List<MarketplaceEventDefinition>> eventDefinitions = new Dictionary<int, List<MarketplaceEventDefinition>>();

    /// <summary>
    /// Running events. Each one has applied its effects to simulationObject, and
    /// TerminateMarketplaceEvent removes it together with those effects once RemainingTurns reaches
    /// zero in ClientEndTurn. The list is serialized only from version 1 onward.
    /// </summary>
    private List<MarketplaceEvent> activeEvents = new List<MarketplaceEvent>();

    /// <summary>
    /// Created in Ignite around the marketplace's own simulation object and used to check event
    /// prerequisites; UnbindServices detaches and drops it.
    /// </summary>
    private PrerequisiteContext prerequisiteContext;

    /// <summary>
    /// One interpreter context shared by the resource refill formula and the tax-change cost
    /// formula. Both lock on it and Clear it before registering their variables, so neither sees
    /// the other's leftover bindings.
    /// </summary>
    private readonly InterpreterContext interpreterContext = new InterpreterContext();

    /// <summary>
    /// Demand buckets for GetEventFeedback. The first entry that the demand does not exceed is
    /// reported, so ascending values give the tightest bucket. The last entry serves the "more
    /// than" case, which is why Ignite asserts that the array is non-empty.
    /// </summary>
    private int[] demandThresholds;

    /// <summary>
    /// Top of the category, subcategory and tradable tree; serialized, then completed in Load with
    /// any category definitions the save lacks.
    /// </summary>
    private List<TradableCategory> tradableCategories = new List<TradableCategory>();

    /// <summary>
    /// Transaction history, oldest first, trimmed from the front in
    /// NotifyTradableTransactionComplete once it exceeds maximumTransactionsCount.
    /// </summary>
    private List<TradableTransaction> tradableTransactions = new List<TradableTransaction>();

    /// <summary>
    /// Posted advertisements. PostAdvertisement replaces an existing one with the same empire index
    /// and anonymity flag, and ClientEndTurn drops those whose lifetime falls below zero.
    /// </summary>
    private List<MarketplaceAdvertisement> activeAdvertisements = new List<MarketplaceAdvertisement>();

    /// <summary>
    /// Next tradable UID to hand out. It starts at 1 and is serialized, so UIDs keep increasing
    /// across save and load.
    /// </summary>
    private ulong nextAvailableTradableUID = 1UL;

    /// <summary>
    /// Persisted form of the owner. The Owner setter keeps it in step, and LoadGame uses it to look
    /// the Empire up again.
    /// </summary>
    private GameEntityGUID ownerGUID;

    /// <summary>
    /// Owning empire, which is not serialized itself. The Owner property normally sets it so that
    /// ownerGUID and OwnerChanged follow; LoadGame writes it directly from ownerGUID.
    /// </summary>
    private Empire owner;

    /// <summary>
    /// Node of the colony system that holds the marketplace, or NodePosition.Invalid when there is
    /// none; recomputed by UpdateMarketplaceLocation.
    /// </summary>
    private NodePosition location = NodePosition.Invalid;

    /// <summary>
    /// Carries all the marketplace's numeric state as simulation properties, and Load adds the
    /// tradable categories to it as children. Property writes here are followed by Refresh before
    /// values are read back.
    /// </summary>
    private SimulationObject simulationObject;

    /// <summary>
    /// Bound in BindServices and cleared in UnbindServices; used to find the marketplace system and
    /// its owner.
    /// </summary>
    private IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService;

    /// <summary>
    /// Cap on tradableTransactions, read in Ignite.
    /// </summary>
    private int maximumTransactionsCount;

    public Marketplace()
        : base()
    {
    }

    /// <summary>
    /// Value that starting an event resets EventCooldown to.
    /// </summary>
    public float BaseEventCooldown
    {
        get
        {
            return this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.BaseEventCooldown);
        }
    }

    /// <summary>
    /// Turns left before ServerEndTurn may try to start an event. The getter rounds the computed
    /// property up, so 2.3 reads as 3. The setter writes the base value and refreshes, so the next
    /// read includes modifiers again.
    /// </summary>
    public float EventCooldown
    {
        get
        {
            return (float)Math.Ceiling(this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.EventCooldown));
        }

        set
        {
            this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.EventCooldown, value);
            this.simulationObject.Refresh();
        }
    }

    /// <summary>
    /// Per-turn change that ClientEndTurn adds to EventCooldown. The computed value is rounded up
    /// and truncated to an integer before it is returned as a float.
    /// </summary>
    public float NetEventCooldown
    {
        get
        {
            return (int)Math.Ceiling(this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.NetEventCooldown));
        }
    }

    #region Load text from definitions

    /// <summary>
    /// Groups every event definition by its pass and restores the saved events. LoadGame calls it
    /// last, after the game-speed modifiers are in place.
    /// </summary>
    public void LoadEvents()
    {
        var marketplaceEventDefinitiondatabase = Databases.GetDatabase<MarketplaceEventDefinition>();

        Game.AssertNotNull(marketplaceEventDefinitiondatabase);

        MarketplaceEventDefinition[] marketplaceEventDefinitionValues = marketplaceEventDefinitiondatabase.GetValues();
        // minPassIndex starts at 0, so it can only drop below zero when some definition has a
        // negative PassIndex.
        int maxPassIndex = 0, minPassIndex = 0;

        // Caching all event definitions per pass, while finding the max index in the process.
        for (int valuesIndex = 0; valuesIndex < marketplaceEventDefinitionValues.Length; valuesIndex++)
        {
            MarketplaceEventDefinition marketplaceEventDefinition = marketplaceEventDefinitionValues[valuesIndex];

            if (eventDefinitions.ContainsKey(marketplaceEventDefinition.PassIndex) == false)
            {
                eventDefinitions[marketplaceEventDefinition.PassIndex] = new List<MarketplaceEventDefinition>();
            }

            eventDefinitions[marketplaceEventDefinition.PassIndex].Add(marketplaceEventDefinition);

            maxPassIndex = Math.Max(maxPassIndex, marketplaceEventDefinition.PassIndex);
            minPassIndex = Math.Min(minPassIndex, marketplaceEventDefinition.PassIndex);
        }

        if (eventDefinitions.Count > 0)

        {
            // Passes are consistent only when they run from 0 to Count-1 without gaps. For passes
            // 0, 1 and 3, Count is 3 but the maximum is 3 rather than 2, so the error is logged,
            // and ServerStartNewMarketplaceEvent never reaches pass 3.
            if (minPassIndex != 0 || maxPassIndex != eventDefinitions.Count - 1)
            {
                Data.LogError("There are inconsistent PassIndexes in MarketplaceEventDefinitions. Passes that are not directly after another are ignored.");
            }
        }

        // Walks backwards so that RemoveAt does not shift entries not yet visited. Events whose
        // Load fails are dropped; the rest apply their effects to the simulation object again.
        for (int activeEventIndex = this.activeEvents.Count - 1; activeEventIndex >= 0; activeEventIndex--)
        {
            if (this.activeEvents[activeEventIndex].Load())
            {
                this.activeEvents[activeEventIndex].ApplyEffects(simulationObject);
            }
            else
            {
                this.activeEvents.RemoveAt(activeEventIndex);
            }
        }
    }

    /// <summary>
    /// Starts the named event for the given number of turns and applies its effects at once. It
    /// then resets EventCooldown to BaseEventCooldown, so the next attempt waits a full cooldown,
    /// and notifies the event service.
    /// </summary>
    void ITradingManagementService.StartMarketplaceEvent(MarketplaceEventDefinition eventDefinition, int turns)
    {
        var marketplaceEvent = new MarketplaceEvent(eventDefinition.Name, turns, eventDefinition.Target);
        marketplaceEvent.Load();
        marketplaceEvent.ApplyEffects(this.simulationObject);
        this.activeEvents.Add(marketplaceEvent);
        this.EventCooldown = BaseEventCooldown;

        //Notify that an event was spawned
        var eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventMarketplaceEventStarted(marketplaceEvent));
    }

    /// <summary>
    /// Appends to the caller's list without clearing it: one pair of element name and feedback key
    /// for every feedback entry at each level, whether category, subcategory or tradable. The type
    /// string becomes the suffix of the demand keys, so the same demand yields a different key at
    /// each level.
    /// </summary>
    void ITradingManagementService.GetEventsFeedback(List<KeyValuePair<StaticString, StaticString>> affectedElements)
    {
        for (int tradableCategoryIndex = 0; tradableCategoryIndex < this.tradableCategories.Count; tradableCategoryIndex++)
        {
            var type = "TradableCategory";
            var tradableCategory = this.tradableCategories[tradableCategoryIndex];
            foreach (var eventFeedback in this.GetEventFeedback(tradableCategory, type))
            {
                affectedElements.Add(new KeyValuePair<StaticString, StaticString>(tradableCategory.Definition.Name, eventFeedback));
            }

            for (int tradableSubCategoryIndex = 0; tradableSubCategoryIndex < tradableCategory.TradableSubCategories.Count; tradableSubCategoryIndex++)
            {
                type = "TradableSubCategory";
                var tradableSubCategory = tradableCategory.TradableSubCategories[tradableSubCategoryIndex];

                foreach (var eventFeedback in this.GetEventFeedback(tradableSubCategory, type))
                {
                    affectedElements.Add(new KeyValuePair<StaticString, StaticString>(tradableSubCategory.Definition.Name, eventFeedback));
                }

                for (int tradableIndex = 0; tradableIndex < tradableSubCategory.Tradables.Count; tradableIndex++)
                {
                    type = "Tradable";
                    var tradable = tradableSubCategory.Tradables[tradableIndex];

                    foreach (var eventFeedback in this.GetEventFeedback(tradable, type))
                    {
                        affectedElements.Add(new KeyValuePair<StaticString, StaticString>(tradable.Definition.Name, eventFeedback));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear search by definition name; any running instance with that name counts.
    /// </summary>
    bool ITradingManagementService.IsEventActive(StaticString eventDefinitionName)
    {
        for (int index = 0; index < this.activeEvents.Count; index++)
        {
            var activeEvent = this.activeEvents[index];
            if (activeEvent.Definition.Name == eventDefinitionName)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Events Management

    /// <summary>
    /// Effects are removed from the simulation object before the event leaves the list and is
    /// released, while the event is still loaded.
    /// </summary>
    private void TerminateMarketplaceEvent(MarketplaceEvent marketplaceEvent)
    {
        marketplaceEvent.RemoveEffects(this.simulationObject);
        this.activeEvents.Remove(marketplaceEvent);
        marketplaceEvent.Release();
    }

    /// <summary>
    /// Chooses at most one event per call and posts an order for it instead of starting it
    /// directly. The generator is seeded with the galaxy seed plus the turn, so the choice repeats
    /// for a given turn.
    /// </summary>
    private void ServerStartNewMarketplaceEvent(PlayerController serverPlayerController)
    {
        // We can't use the UnityEngine.Random class since we are inside a thread.
        var random = new Cyrotor.Utilities.Random(((int)this.Game.Galaxy.Seed) + this.Game.Turn);
        var simulationGameSpeedMultiplier = this.simulationObject.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);

        // Each pass rolls on its own. A roll above the pass's chance property
        // (MarketplaceEventChance formatted with the pass index) skips the pass; with a chance of
        // 30, a roll of 45 moves on to the next pass. Within a pass that succeeds, the first
        // eligible definition after shuffling wins and the method returns.
        var passIndex = 0;
        while (this.eventDefinitions.ContainsKey(passIndex))
        {
            var possibleEventDefinitions = this.eventDefinitions[passIndex];
            var chance = random.Next(100);
            var passProperty = string.Format(SimulationProperties.Marketplace.MarketplaceEventChance, passIndex);

            if (chance > this.simulationObject.GetPropertyValue(passProperty))
            {
                passIndex++;
                continue;
            }

            possibleEventDefinitions.Shuffle(random);

            for (int eventDefinitionIndex = 0; eventDefinitionIndex < possibleEventDefinitions.Count; eventDefinitionIndex++)
            {
                // Minimum turns scale with game speed: a MinimumTurn of 20 with a multiplier of
                // 1.5 requires turn 30 or later.
                if (this.Game.Turn < possibleEventDefinitions[eventDefinitionIndex].MinimumTurn * simulationGameSpeedMultiplier)
                {
                    continue;
                }

                // Prerequisites are checked against the marketplace's own context, built in
                // Ignite.
                if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.prerequisiteContext, possibleEventDefinitions[eventDefinitionIndex]) == false)
                {
                    continue;
                }

                var order = new OrderStartMarketplaceEvent(possibleEventDefinitions[eventDefinitionIndex].Name);
                serverPlayerController.PostOrder(order);
                return;
            }

            // When no definition in the pass qualifies, the next pass is tried.
            passIndex++;
        }
    }

    /// <summary>
    /// Gets all feedback from the given element
    /// </summary>
    /// <param name="context">The simulation object: a tradable definition, sub category definition or category definition</param>
    /// <param name="suffix">The textual reference suffix that is specific to the object provided</param>
    private IEnumerable<StaticString> GetEventFeedback(SimulationObject context, StaticString suffix)
    {
        // Yields text keys lazily. A demand of 0 yields no demand key. Otherwise, with thresholds
        // 0;2;4 and suffix "Tradable", a demand of 3 yields
        // "%MarketplaceEventDemand4OrLessTradable" and -1 yields the "0OrLess" key. A demand of 7
        // falls through to "%MarketplaceEventDemandMoreThan4Tradable".
        var demand = context.GetPropertyValue(SimulationProperties.Tradable.Demand);
        if (demand != 0)
        {
            bool thresholdReached = false;
            int thresholdIndex = 0;
            while (thresholdIndex < this.demandThresholds.Length)
            {
                if (demand <= this.demandThresholds[thresholdIndex])
                {
                    yield return string.Format("%MarketplaceEventDemand{0}OrLess{1}", this.demandThresholds[thresholdIndex], suffix);
                    thresholdReached = true;
                    break;
                }
                thresholdIndex++;
            }

            if (!thresholdReached)
            {
                yield return string.Format("%MarketplaceEventDemandMoreThan{0}{1}", this.demandThresholds[this.demandThresholds.Length - 1], suffix);
            }
        }

        // Stock change per turn adds one more key: increase when positive, decrease when negative,
        // and none at zero.
        var stockIncreasePerTurn = context.GetPropertyValue(SimulationProperties.TradableResource.StockIncreasePerTurn);
        if (stockIncreasePerTurn > 0)
        {
            yield return "%MarketplaceEventStockIncrease";
        }
        else if (stockIncreasePerTurn < 0)
        {
            yield return "%MarketplaceEventStockDecrease";
        }
    }
    #endregion


    #region object Serializable members

    /// <summary>
    /// Only the UID counter and the owner GUID are stored as attributes; LoadGame resolves the
    /// Owner object again from the GUID.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.nextAvailableTradableUID = serializer.SerializeAttribute("NextAvailableTradableUID", this.nextAvailableTradableUID);
        this.ownerGUID = serializer.SerializeAttribute("OwnerGUID", this.ownerGUID);
    }

    /// <summary>
    /// Refresh follows the simulation object so that its computed values are current right after it
    /// is read. ActiveEvents is read only for version 1 and later; for older data the field keeps
    /// its initial empty list.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.tradableTransactions = serializer.SerializeElement("Transactions", this.tradableTransactions);
        this.tradableCategories = serializer.SerializeElement("TradableCategories", this.tradableCategories);
        this.simulationObject = serializer.SerializeElement("SimulationObject", this.simulationObject);
        this.simulationObject.Refresh();
        this.activeAdvertisements = serializer.SerializeElement("ActiveAdvertisements", this.activeAdvertisements);

        var version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            this.activeEvents = serializer.SerializeElement("ActiveEvents", this.activeEvents);
        }
    }

    #endregion

    #region ITradingManagementService

    /// <summary>
    /// Raised after a tradable is added to a category or bought from one.
    /// </summary>
    public event EventHandler<TradableCategoryUpdatedEventArgs> TradableCategoryUpdated;

    /// <summary>
    /// Raised once for each transaction recorded.
    /// </summary>
    public event EventHandler<TradableTransactionCompleteEventArgs> TransactionComplete;

    /// <summary>
    /// Raised with true when an advertisement is added, and with false when one is replaced or
    /// expires.
    /// </summary>
    public event Action<MarketplaceAdvertisement, bool> ActiveAdvertisementsChanged;

    /// <summary>
    /// Exposes the list object itself, so callers see later changes.
    /// </summary>
    IEnumerable<TradableCategory> ITradingManagementService.TradableCategories
    {
        get
        {
            return this.tradableCategories;
        }
    }

    IEnumerable<TradableTransaction> ITradingManagementService.TradableTransactions
    {
        get
        {
            return this.tradableTransactions;
        }
    }

    IEnumerable<MarketplaceAdvertisement> ITradingManagementService.ActiveAdvertisements
    {
        get
        {
            return this.activeAdvertisements;
        }
    }

    int ITradingManagementService.ActiveAdvertisementsCount
    {
        get
        {
            return this.activeAdvertisements.Count;
        }
    }

    /// <summary>
    /// Flattens the tradables of every category lazily, in category order. The UID and
    /// definition-name lookups and the resource refill use it.
    /// </summary>
    public IEnumerable<Tradable> Tradables
    {
        get
        {
            int categoryIndex = 0;
            while (categoryIndex < this.tradableCategories.Count)
            {
                foreach (Tradable tradable in this.tradableCategories[categoryIndex].Tradables)
                {
                    yield return tradable;
                }
                categoryIndex++;
            }
        }
    }

    /// <summary>
    /// Hero and ship cooldowns follow the EventCooldown pattern: getters round the computed value
    /// up, setters write the base value and refresh, ClientEndTurn adds the Net values, and
    /// ServerEndTurn acts at zero or below.
    /// </summary>
    float ITradingManagementService.BaseHeroSpawnCooldown
    {
        get
        {
            return this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.BaseHeroSpawnCooldown);
        }
    }
    float ITradingManagementService.HeroSpawnCooldown
    {
        get
        {
            return (float)Math.Ceiling(this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.HeroSpawnCooldown));
        }
        set
        {
            this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.HeroSpawnCooldown, value);
            this.simulationObject.Refresh();
        }
    }
    float ITradingManagementService.NetHeroSpawnCooldown
    {
        get
        {
            return (int)Math.Ceiling(this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.NetHeroSpawnCooldown));
        }
    }
    float ITradingManagementService.BaseShipSpawnCooldown
    {
        get
        {
            return this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.BaseShipSpawnCooldown);
        }
    }
    float ITradingManagementService.ShipSpawnCooldown
    {
        get
        {
            return (float)Math.Ceiling(this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.ShipSpawnCooldown));
        }
        set
        {
            this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.ShipSpawnCooldown, value);
            this.simulationObject.Refresh();
        }
    }
    float ITradingManagementService.NetShipSpawnCooldown
    {
        get
        {
            return (int)Math.Ceiling(this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.NetShipSpawnCooldown));
        }
    }
    /// <summary>
    /// Tax bounds are read straight from the simulation object; no code in this class clamps
    /// OwnerTaxRate to them.
    /// </summary>
    float ITradingManagementService.MinimumOwnerTaxRate
    {
        get
        {
            return this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.MinimumOwnerTaxRate);
        }
    }

    float ITradingManagementService.MaximumOwnerTaxRate
    {
        get
        {
            return this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.MaximumOwnerTaxRate);
        }
    }

    /// <summary>
    /// Lazily yields the strategic and luxury resource definitions from the database, for
    /// ServerEndTurn.
    /// </summary>
    private IEnumerable<ResourceDefinition> StrategicAndLuxuries
    {
        get
        {
            var resourceDefinitionDatabase = Databases.GetDatabase<ResourceDefinition>();
            Game.AssertNotNull(resourceDefinitionDatabase);
            foreach (var resourceDefinition in resourceDefinitionDatabase.GetValues())
            {
                if (resourceDefinition.ResourceType != ResourceDefinition.Type.Strategic
                    && resourceDefinition.ResourceType != ResourceDefinition.Type.Luxury)
                {
                    continue;
                }
                yield return resourceDefinition;
            }
        }
    }

    /// <summary>
    /// Post-increment: returns the current counter, then advances it, so 5 is returned and 6
    /// stored.
    /// </summary>
    ulong ITradingManagementService.GenerateUID()
    {
        return this.nextAvailableTradableUID++;
    }

    /// <summary>
    /// Hands out a contiguous block. With the counter at 5, a count of 3 returns 5, 6 and 7 and
    /// leaves 8. A count of 0 returns an empty array and leaves the counter as it was.
    /// </summary>
    ulong[] ITradingManagementService.GenerateUID(int count)
    {
        ulong[] generatedUIDs = new ulong[count];
        for (var index = 0; index < count; index++)
        {
            generatedUIDs[index] = this.nextAvailableTradableUID++;
        }

        return generatedUIDs;
    }

    /// <summary>
    /// Checks the ship category's prerequisites against a fresh context for the given empire rather
    /// than the marketplace's own, and passes failureInfos on to the helper. Returns false without
    /// adding failures when no category is named "TradableCategoryShip".
    /// </summary>
    bool ITradingManagementService.CanSellShips(Empire empire, List<FailureInfo> failureInfos)
    {
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(empire.SimulationObject);
        prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);

        var shipTradableCategory = this.tradableCategories.FirstOrDefault(match => match.Definition.Name == "TradableCategoryShip");
        return shipTradableCategory != null && PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(
                prerequisiteContext,
                shipTradableCategory.Definition,
                shipTradableCategory.Definition,
                failureInfos);
    }

    /// <summary>
    /// Records the turn number and the sum of NetEmpireMoney over the major empires, refreshing
    /// once after both writes. ClientEndTurn later copies this sum into
    /// DustGlobalProductionLastTurn.
    /// </summary>
    void ITradingManagementService.ClientBeginTurn()
    {
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.Turn, this.Game.Turn);

        var gDustProduction = 0f;
        foreach (MajorEmpire empire in this.Game.EnumerableMajorEmpires)
        {
            gDustProduction += empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
        }
        simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.DustGlobalProduction, gDustProduction);

        this.simulationObject.Refresh();
    }

    /// <summary>
    /// Server-side turn end; every change it decides is posted as an order. Each strategic or
    /// luxury resource that has a tradable definition and is not yet listed gets put on the market
    /// as soon as some non-eliminated major empire holds positive stock or net income of it. The
    /// break limits this to one order per resource.
    /// </summary>
    void ITradingManagementService.ServerEndTurn(PlayerController serverPlayerController)
    {
        foreach (var ressourceDefinition in StrategicAndLuxuries)
        {
            var tradableResourceDefiinition = TradableResourceDefinition.GetTradableDefinition(ressourceDefinition.Name);

            if (tradableResourceDefiinition == null)
            {
                continue;
            }

            // Resources already listed are skipped.
            if (((ITradingManagementService)this).TryGetTradableByDefinitionName(tradableResourceDefiinition.Name, out var tradable) == true)
            {
                continue;
            }

            foreach (var empire in this.Game.EnumerableNonEliminatedMajorEmpires)
            {
                var departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
                Game.AssertNotNull(departmentOfTheTreasury);
                // Empires whose treasury does not report the resource are ignored.
                if (departmentOfTheTreasury.TryGetResourceStockAndNet(empire, ressourceDefinition.Name, out var stock, out var net) == false)
                {
                    continue;
                }

                if (stock > 0 || net > 0)
                {
                    var order = new OrderPutResourceOnMarket(ressourceDefinition.Name);
                    serverPlayerController.PostOrder(order);
                    break;
                }
            }
        }

        // The resource refill runs every turn; heroes, ships and events run only when their
        // cooldown has reached zero or below.
        this.ServerRefillResourcesStock(serverPlayerController);

        if (((ITradingManagementService)this).HeroSpawnCooldown <= 0)
        {
            this.ServerRefillHeroesStock(serverPlayerController);
        }

        if (((ITradingManagementService)this).ShipSpawnCooldown <= 0)
        {
            this.ServerRefillShipsStock(serverPlayerController);
        }

        if (this.EventCooldown <= 0)
        {
            // An exception during event selection is logged rather than propagated out of the turn
            // end.
            try
            {
                this.ServerStartNewMarketplaceEvent(serverPlayerController);
            }
            catch (Exception e)
            {
                Game.LogException(e);
            }
        }
    }

    /// <summary>
    /// Posts the dust inflation update as an order once the turn has ended.
    /// </summary>
    void ITradingManagementService.ServerTurnEnded(PlayerController serverPlayerController)
    {
        var order = new OrderUpdateDustInflation();
        serverPlayerController.PostOrder(order);
    }

    /// <summary>
    /// Client-side turn end, where order matters. Location is recomputed before ownership because
    /// ownership reads Location. Each conflict count's previous value is saved before the new value
    /// is written.
    /// </summary>
    void ITradingManagementService.ClientEndTurn()
    {
        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            TradableCategory tradableCategory = this.tradableCategories[index];
            // Each category runs its own per-turn update with the current turn.
            tradableCategory.EndTurn(this.Game.Turn);
        }

        // Saves this turn's global dust production as last turn's value before ClientBeginTurn
        // overwrites it.
        var gDustProduction = this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.DustGlobalProduction);
        simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.DustGlobalProductionLastTurn, gDustProduction);
        simulationObject.Refresh();

        // remove expired Advertisements
        for (int index = this.activeAdvertisements.Count - 1; index >= 0; index--)
        {
            // Backward iteration keeps RemoveAt from skipping entries. The lifetime is decremented
            // first and only values below zero expire: an advertisement with RemainingLifetime 1
            // survives this turn end at 0 and is removed at the next.
            MarketplaceAdvertisement advertisement = this.activeAdvertisements[index];
            advertisement.RemainingLifetime -= 1;
            if (advertisement.RemainingLifetime < 0)
            {
                this.activeAdvertisements.RemoveAt(index);
                this.ActiveAdvertisementsChanged?.Invoke(advertisement, false);
            }
        }

        UpdateMarketplaceLocation();
        UpdateMarketplaceOwnership();

        // Counts the turns since the owner last changed the tax rate; the OwnerTaxRate setter
        // resets it to 0.
        this.TurnsSinceLastTaxRateChange += 1;

        // Runs backwards because TerminateMarketplaceEvent removes from activeEvents. An event
        // started with 2 turns ends at the second turn end.
        for (int activeEventsIndex = activeEvents.Count - 1; activeEventsIndex >= 0; activeEventsIndex--)
        {
            this.activeEvents[activeEventsIndex].RemainingTurns--;
            if (this.activeEvents[activeEventsIndex].RemainingTurns <= 0)
            {
                this.TerminateMarketplaceEvent(this.activeEvents[activeEventsIndex]);
            }
        }

        // Adds each net rate to its cooldown.
        this.EventCooldown += this.NetEventCooldown;
        ((ITradingManagementService)this).HeroSpawnCooldown += ((ITradingManagementService)this).NetHeroSpawnCooldown;
        ((ITradingManagementService)this).ShipSpawnCooldown += ((ITradingManagementService)this).NetShipSpawnCooldown;

        // Compares only the first MajorEmpiresCount entries of Game.Empires, each unordered pair
        // once and from the lower-index empire's side. With 3 majors, the pairs 0-1, 0-2 and 1-2
        // give 3 relations. Relations with no state, or with a state other than the four listed,
        // are not counted.
        var numberOfMajors = this.Game.MajorEmpiresCount;
        int empireConflictCount = 0; // Empires at cold war
        int empireWarCount = 0; // Empires at war
        int empirePeaceCount = 0; // Empires at peace
        int empireAllianceCount = 0; // Empires at alliance 

        // Determine the amount of conflicts between the major empires.      
        for (int empireIndex = 0; empireIndex < numberOfMajors; empireIndex++)
        {
            var empire = this.Game.Empires[empireIndex];
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(departmentOfForeignAffairs);

            for (int empireComparisonIndex = empireIndex + 1; empireComparisonIndex < numberOfMajors; empireComparisonIndex++)
            {
                var empireComparison = this.Game.Empires[empireComparisonIndex];
                var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireComparison);
                if (diplomaticRelation.State == null)
                {
                    continue;
                }

                if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.ColdWar)
                {
                    empireConflictCount++;
                }
                else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.War)
                {
                    empireWarCount++;
                }
                else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.Peace)
                {
                    empirePeaceCount++;
                }
                else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.Alliance)
                {
                    empireAllianceCount++;
                }
            }
        }

        // Set marketplace propertys regarding conflict.
        var oldColdWarPropertyValue = simulationObject.GetPropertyValue(SimulationProperties.Marketplace.ColdWarCount);
        // Each count's previous value moves into its LastTurn property before the new count is
        // written, so both the previous and the current count are available as properties.
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.ColdWarCountLastTurn, oldColdWarPropertyValue);
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.ColdWarCount, empireConflictCount);

        var oldWarPropertyValue = simulationObject.GetPropertyValue(SimulationProperties.Marketplace.WarCount);
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.WarCountLastTurn, oldWarPropertyValue);
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.WarCount, empireWarCount);

        var oldPeacePropertyValue = simulationObject.GetPropertyValue(SimulationProperties.Marketplace.PeaceCount);
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.PeaceCountLastTurn, oldPeacePropertyValue);
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.PeaceCount, empirePeaceCount);

        var oldAlliancePropertyValue = simulationObject.GetPropertyValue(SimulationProperties.Marketplace.AllianceCount);
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.AllianceCountLastTurn, oldAlliancePropertyValue);
        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.AllianceCount, empireAllianceCount);

        // Blockade and siege times count consecutive turn ends: each turn under blockade or siege
        // adds 1. A turn without it, or the lack of a marketplace system, resets the count to 0.
        var colonizedStarSystem = this.GetColonizedStarSystem();
        if (colonizedStarSystem != null)
        {
            if (colonizedStarSystem.IsBeingBlockaded)
            {
                var blockadeValue = this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.MarketplaceBlockadeTime);
                this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.MarketplaceBlockadeTime, blockadeValue + 1);
            }
            else
            {
                this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.MarketplaceBlockadeTime, 0);
            }

            if (colonizedStarSystem.IsUnderSiege)
            {
                var siegeValue = this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.MarketplaceSiegeTime);
                this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.MarketplaceSiegeTime, siegeValue + 1);
            }
            else
            {
                this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.MarketplaceSiegeTime, 0);
            }
        }
        else
        {
            this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.MarketplaceBlockadeTime, 0);
            this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.MarketplaceSiegeTime, 0);
        }

        // One Refresh covers all the property writes above.
        this.simulationObject.Refresh();
    }

    /// <summary>
    /// Out-of-range indices return null instead of throwing.
    /// </summary>
    MarketplaceAdvertisement ITradingManagementService.GetAdvertisement(int index)
    {
        if (0 <= index && index < this.activeAdvertisements.Count)
        {
            return this.activeAdvertisements[index];
        }

        return null;
    }

    /// <summary>
    /// An empire keeps one advertisement per anonymity flag. A matching existing one is removed
    /// first and announced with false, then the new one is added and announced with true. The event
    /// service is told only when the advertisement asks for a notification.
    /// </summary>
    void ITradingManagementService.PostAdvertisement(MarketplaceAdvertisement advertisement)
    {
        for (int index = 0; index < this.activeAdvertisements.Count; index++)
        {
            MarketplaceAdvertisement marketplaceAdvertisement = this.activeAdvertisements[index];
            if (marketplaceAdvertisement.EmpireIndex != advertisement.EmpireIndex)
            {
                continue;
            }

            if (marketplaceAdvertisement.IsAnonymous != advertisement.IsAnonymous)
            {
                continue;
            }

            this.activeAdvertisements.RemoveAt(index);
            this.ActiveAdvertisementsChanged?.Invoke(marketplaceAdvertisement, false);
            break;
        }

        this.activeAdvertisements.Add(advertisement);

        this.ActiveAdvertisementsChanged?.Invoke(advertisement, true);

        if (advertisement.HasNotification == false)
        {
            return;
        }

        var eventService =
            Services.GetService<IEventService>();

        Game.AssertNotNull(eventService);

        eventService.Notify(new EventMarketplaceAdvertisementPosted(advertisement));
    }

    /// <summary>
    /// Puts a tradable into its category. Category and subcategory are found by name; if either is
    /// missing, or AddTradable refuses, it returns false and no sale is counted. Quantity is read
    /// before AddTradable runs, and that value is added to QuantitySoldThisTurn.
    /// </summary>
    bool ITradingManagementService.TryCollectTradable(Tradable tradable)
    {
        TradableCategory tradableCategory;
        if (((ITradingManagementService)this).TryGetTradableCategory(tradable.Category.Name, out tradableCategory) == false)
        {
            return false;
        }

        TradableSubCategory tradableSubCategory;
        if (((ITradingManagementService)this).TryGetTradableSubCategory(tradable.SubCategory.Name, out tradableSubCategory) == false)
        {
            return false;
        }

        var tradableQuantity = tradable.Quantity;
        if (tradableCategory.AddTradable(tradable) == false)
        {
            return false;
        }

        tradableSubCategory.QuantitySoldThisTurn += tradableQuantity;

        this.simulationObject.Refresh();
        this.OnTradableCategoryUpdated(new TradableCategoryUpdatedEventArgs(tradableCategory));

        return true;
    }

    /// <summary>
    /// Price after currency conversion and tax. With a converted base of 100, owner tax 0.1 and
    /// abstract tax 0.05, a non-owner buys at 115 and the owner at 105; a non-owner sells for 85
    /// and the owner for 95. The owner is exempt from OwnerTaxRate only.
    /// </summary>
    float ITradingManagementService.GetTradablePrice(TradableTransactionType transactionType, StaticString resourceName, Empire empire, float basePrice)
    {
        basePrice = GetConvertedBasePrice(transactionType, basePrice, empire, resourceName);
        if (transactionType == TradableTransactionType.Buy)
        {
            if (empire != this.owner)
            {
                return basePrice * (1 + this.OwnerTaxRate + this.AbstractTaxRate);
            }
            return basePrice * (1 + this.AbstractTaxRate);
        }

        if (empire != this.owner)
        {
            return basePrice * (1 - this.OwnerTaxRate - this.AbstractTaxRate);
        }

        return basePrice * (1 - this.AbstractTaxRate);
    }

    /// <summary>
    /// The owner's share of another empire's trade is basePrice times OwnerTaxRate, e.g. 10 on 100
    /// at 0.1. The owner's own trades give 0.
    /// </summary>
    float ITradingManagementService.GetTradablePriceShareForOwner(TradableTransactionType transactionType, Empire empire, float basePrice)
    {
        if (empire == this.owner)
        {
            return 0;
        }

        return basePrice * this.OwnerTaxRate;
    }

    /// <summary>
    /// A listed tradable is priced by its own GetValue for the quantity. An unlisted resource falls
    /// back to base value times quantity, and a resource with no tradable definition is worth 0.
    /// </summary>
    float ITradingManagementService.GetTradableResourceValue(TradableTransactionType transactionType, StaticString resourceName, int quantity)
    {
        var tradableDefinition = TradableResourceDefinition.GetTradableDefinition(resourceName);
        if (tradableDefinition == null)
        {
            return 0;
        }

        if (((ITradingManagementService)this).TryGetTradableByDefinitionName(tradableDefinition.Name, out var tradable) == true)
        {
            return tradable.GetValue(transactionType, quantity);
        }
        return tradableDefinition.GetTradableBaseValue(resourceName) * quantity;
    }

    /// <summary>
    /// Ships whose role has no tradable definition are worth 0.
    /// </summary>
    float ITradingManagementService.GetTradableShipValue(ShipDesign shipDesign)
    {
        var tradableDefinition = TradableShipDefinition.GetTradableDefinition(shipDesign.Role);
        if (tradableDefinition == null)
        {
            return 0;
        }

        return tradableDefinition.GetTradableBaseValue(shipDesign.Ship);
    }

    float ITradingManagementService.GetTradableShipValue(Ship ship)
    {
        var tradableDefinition = TradableShipDefinition.GetTradableDefinition(ship.ShipDesign.Role);
        if (tradableDefinition == null)
        {
            return 0;
        }

        return tradableDefinition.GetTradableBaseValue(ship);
    }

    /// <summary>
    /// Heroes must have a tradable definition; a missing one trips the assertion.
    /// </summary>
    float ITradingManagementService.GetTradableHeroValue(Hero hero)
    {
        var tradableDefinition = TradableHeroDefinition.GetTradableDefinition(hero.Definition);

        Game.AssertNotNull(tradableDefinition);

        return tradableDefinition.GetTradableBaseValue(hero);
    }

    float ITradingManagementService.GetTradableHeroValue(HeroDefinition heroDefinition)
    {
        TradableDefinition tradableDefinition = TradableHeroDefinition.GetTradableDefinition(heroDefinition);

        Game.AssertNotNull(tradableDefinition);

        return tradableDefinition.GetTradableBaseValue(heroDefinition);
    }

    /// <summary>
    /// Sells part or all of a tradable to an empire. The tradable and its category come from a UID
    /// search, and the subcategory from the definition's subcategory name. A quantity above what is
    /// listed is refused with an error. The bought quantity is counted on the subcategory, and
    /// tradables flagged DisposeWhenBought leave the category before they are disposed.
    /// </summary>
    bool ITradingManagementService.TryConsumeAndAllocateTradable(ulong uid, int quantity, Empire empire, GameEntityGUID generatedGUID, NodePosition nodePosition)
    {
        TradableCategory tradableCategory;
        TradableSubCategory tradableSubCategory;
        Tradable tradable;

        if (TryGetTradableAndCategory(uid, out tradable, out tradableCategory) == false)
        {
            Game.LogError("Could not retrieve Tradable #{0}", uid);
            return false;
        }

        if (((ITradingManagementService)this).TryGetTradableSubCategory(tradable.Definition.SubCategory.Name, out tradableSubCategory) == false)
        {
            Game.LogError("Could not retrieve TradableSubCategory {0}", tradable.Definition.SubCategory.Name);
            return false;
        }

        if (quantity > tradable.Quantity)
        {
            Game.LogError("Cannot consume {0} {1}: Quantity = {2}", quantity, tradable.Quantity, tradable);
            return false;
        }

        tradable.TryAllocateTo(empire, quantity, generatedGUID, nodePosition);

        tradableSubCategory.QuantityBoughtThisTurn += quantity;

        if (tradable.DisposeWhenBought)
        {
            tradableCategory.RemoveTradable(tradable);

            tradable.Dispose();
        }

        this.simulationObject.Refresh();

        this.OnTradableCategoryUpdated(new TradableCategoryUpdatedEventArgs(tradableCategory));

        return true;
    }

    /// <summary>
    /// Linear search over Tradables that returns the first match; any later duplicate is never
    /// returned.
    /// </summary>
    bool ITradingManagementService.TryGetTradableByUID(ulong uid, out Tradable tradable)
    {
        foreach (Tradable candidate in this.Tradables)
        {
            if (candidate.UID != uid)
            {
                continue;
            }

            tradable = candidate;
            return true;
        }

        tradable = null;
        return false;
    }

    /// <summary>
    /// Returns the first tradable with that definition name; ServerEndTurn uses it to tell whether
    /// a resource is already listed.
    /// </summary>
    bool ITradingManagementService.TryGetTradableByDefinitionName(StaticString tradableDefinitionName, out Tradable tradable)
    {
        foreach (Tradable candidate in this.Tradables)
        {
            if (candidate.Definition.Name != tradableDefinitionName)
            {
                continue;
            }

            tradable = candidate;
            return true;
        }

        tradable = null;
        return false;
    }

    /// <summary>
    /// Matches against the category's Name, whereas GetTradablesByCategory matches against
    /// Definition.Name.
    /// </summary>
    bool ITradingManagementService.TryGetTradableCategory(StaticString name, out TradableCategory category)
    {
        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            if (this.tradableCategories[index].Name != name)
            {
                continue;
            }

            category = this.tradableCategories[index];
            return true;
        }

        category = null;
        return false;
    }

    /// <summary>
    /// Searches the subcategories of every category and returns the first one with that name.
    /// </summary>
    bool ITradingManagementService.TryGetTradableSubCategory(StaticString name, out TradableSubCategory subCategory)
    {
        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            for (int index2 = 0; index2 < this.tradableCategories[index].TradableSubCategories.Count; index2++)
            {
                if (this.tradableCategories[index].TradableSubCategories[index2].Name != name)
                {
                    continue;
                }

                subCategory = this.tradableCategories[index].TradableSubCategories[index2];
                return true;
            }
        }

        subCategory = null;
        return false;
    }

    /// <summary>
    /// Lazily yields the tradables of every category whose definition name matches.
    /// </summary>
    IEnumerable<Tradable> ITradingManagementService.GetTradablesByCategory(StaticString category)
    {
        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            if (this.tradableCategories[index].Definition.Name != category)
            {
                continue;
            }

            foreach (var tradable in this.tradableCategories[index].Tradables)
            {
                yield return tradable;
            }
        }
    }

    /// <summary>
    /// Yields the tradables of every matching subcategory across all categories; subcategories
    /// without a definition are skipped.
    /// </summary>
    IEnumerable<Tradable> ITradingManagementService.GetTradablesBySubCategory(StaticString subCategory)
    {
        int index = 0;
        while (index < this.tradableCategories.Count)
        {
            var tradableCategory = this.tradableCategories[index];
            for (int index2 = 0; index2 < tradableCategory.TradableSubCategories.Count; index2++)
            {
                var tradableSubCategory = tradableCategory.TradableSubCategories[index2];

                if (tradableSubCategory.Definition == null)
                {
                    continue;
                }

                if (tradableSubCategory.Definition.Name != subCategory)
                {
                    continue;
                }

                int tradableIndex = 0;
                while (tradableIndex < tradableSubCategory.Tradables.Count)
                {
                    var tradable = tradableSubCategory.Tradables[tradableIndex];
                    yield return tradable;
                    tradableIndex++;
                }
            }
            index++;
        }
    }

    /// <summary>
    /// Records a transaction with the current turn and the empire's index. Once the history exceeds
    /// the cap, the oldest entry at index 0 is dropped, so with a cap of 50 the 51st addition
    /// removes the first.
    /// </summary>
    void ITradingManagementService.NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, string tradableReferenceName, int quantity, float price, string currencyName)
    {
        Game.AssertNotNull(empire);

        var tradableTransaction = new TradableTransaction(transactionType, empire.Index, this.Game.Turn, tradableReferenceName, quantity, price, currencyName);
        this.tradableTransactions.Add(tradableTransaction);
        if (this.tradableTransactions.Count > this.maximumTransactionsCount)
        {
            this.tradableTransactions.RemoveAt(0);
        }
        this.OnTransactionComplete(new TradableTransactionCompleteEventArgs(tradableTransaction));
    }

    /// <summary>
    /// Recomputes only the owner; the location stays as it is until the next ClientEndTurn or
    /// LoadGame.
    /// </summary>
    void ITradingManagementService.NotifyColonizationChanged()
    {
        UpdateMarketplaceOwnership();
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Converts through the treasury using the key "Marketplace" plus the resource name, with
    /// "Buyout" for buys and "Sellout" for any other type. The empire serves as the cost context.
    /// </summary>
    private static float GetConvertedBasePrice(TradableTransactionType transactionType, float value, ICostResolutionContext context, StaticString resourceName)
    {
        if (transactionType == TradableTransactionType.Buy)
        {
            return DepartmentOfTheTreasury.ConvertCostsTo("Marketplace" + resourceName, "Buyout", value, context);
        }
        return DepartmentOfTheTreasury.ConvertCostsTo("Marketplace" + resourceName, "Sellout", value, context);
    }

    /// <summary>
    /// Rolls once for each resource tradable that is below its maximum stock and has a positive
    /// refill chance; a roll above the chance skips it. The generator is seeded with three times
    /// the turn plus the galaxy seed, which differs from the event and ship seeds.
    /// </summary>
    private void ServerRefillResourcesStock(PlayerController serverPlayerController)
    {
        // We can't use the UnityEngine.Random class since we are inside a thread.
        var random = new Cyrotor.Utilities.Random((this.Game.Turn * 3) + ((int)this.Game.Galaxy.Seed));

        object[] tokenizedFormula = null;

        foreach (var tradable in this.Tradables)
        {
            var tradableResource = tradable as TradableResource;
            if (tradableResource == null)
            {
                continue;
            }

            if (tradableResource.Quantity >= tradableResource.MaximumQuantity)
            {
                continue;
            }

            var chanceToRefill = tradableResource.ChancesToRefill;
            if (chanceToRefill <= 0)
            {
                continue;
            }

            var chance = random.Next(0, 100);
            if (chance > chanceToRefill)
            {
                continue;
            }

            // The quantity formula is read and tokenized at most once per call, and only when the
            // first tradable needs it. If that fails, the whole refill stops for this turn.
            if (tokenizedFormula == null)
            {
                try
                {
                    var resourceQttyFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Marketplace/ResourcesAutoRefillQuantity");
                    tokenizedFormula = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(resourceQttyFormula);
                }
                catch (Exception e)
                {
                    Game.LogException(e);
                    return;
                }
            }

            // A second roll goes into the formula as RandomNumber, beside the tradable's
            // simulation object.
            float quantityRandom = random.Next(0, 100);

            // Lock keeps this use of the shared interpreterContext apart from
            // GetTaxRateChangeCost.
            lock (this.interpreterContext)
            {
                this.interpreterContext.Clear();
                this.interpreterContext.Register("Tradable", tradableResource.SimulationObject);
                this.interpreterContext.Register("RandomNumber", quantityRandom);

                try
                {
                    // The result is rounded to the nearest integer and posted as an order. A
                    // failed evaluation is logged and the loop moves on to the next tradable.
                    var result = Mathf.RoundToInt((float)Cyrotor.Unity.Framework.Interpreter.Execute(tokenizedFormula, this.interpreterContext));

                    var order = new OrderAddTradableQuantity(tradableResource.UID, result);
                    serverPlayerController.PostOrder(order);
                }
                catch (Exception e)
                {
                    Game.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Offers one hero per call: the available hero the academy reports as having the lowest
    /// instance number.
    /// </summary>
    private void ServerRefillHeroesStock(PlayerController serverPlayerController)
    {
        var academy = this.Game.Academy;
        var heroDefinition = academy.GetAnyAvailableHeroWithLowestInstanceNumber();
        if (heroDefinition == null)
        {
            return;
        }

        TradableCategory tradableCategory;
        var heroTradableDefinition = TradableHeroDefinition.GetTradableDefinition(heroDefinition);
        if (((ITradingManagementService)this).TryGetTradableCategory(heroTradableDefinition.Category.Name, out tradableCategory) == false)
        {
            return;
        }

        // A full category can still take a hero while it holds fewer than half the non-eliminated
        // major empires. With a maximum of 2 and 2 heroes listed, 6 empires (threshold 3) allow
        // another, but 4 empires (threshold 2) do not.
        if (tradableCategory.TradableCount >= tradableCategory.MaximumTradableCount)
        {
            if (tradableCategory.TradableCount >= this.Game.NonEliminatedMajorEmpiresCount / 2f)
            {
                return;
            }
        }

        var order = new OrderPutHeroOnMarket(heroDefinition);
        serverPlayerController.PostOrder(order);
    }

    /// <summary>
    /// Puts ships from one randomly chosen non-integrated minor empire on the market. The generator
    /// is seeded with the turn plus the galaxy seed plus 10.
    /// </summary>
    private void ServerRefillShipsStock(PlayerController serverPlayerController)
    {
        // We can't use the UnityEngine.Random class since we are inside a thread.
        var random = new Cyrotor.Utilities.Random(this.Game.Turn + ((int)this.Game.Galaxy.Seed) + 10);

        int nonIntegratedMinorsEmpiresCount = this.Game.NonIntegratedMinorEmpiresCount;
        if (nonIntegratedMinorsEmpiresCount == 0)
        {
            return;
        }

        MinorEmpire sellerEmpire = null;
        // minorIndex is a position in the enumeration, and the loop walks forward to that
        // position.
        int minorIndex = random.Next(0, nonIntegratedMinorsEmpiresCount);
        int nonCountIndex = 0;
        foreach (MinorEmpire self in this.Game.EnumerableNonIntegratedMinorEmpires)
        {
            if (nonCountIndex != minorIndex)
            {
                nonCountIndex++;
                continue;
            }

            sellerEmpire = self;
            break;
        }

        if (sellerEmpire == null)
        {
            return;
        }

        var minorDepartmentOfDefense =
            sellerEmpire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(minorDepartmentOfDefense);

        var minorFleetManagementService =
            Cyrotor.Unity.Framework.Services.GetService<IMinorManagementService>();

        Game.AssertNotNull(minorFleetManagementService);

        MinorFleetMissionData minorFleetMissionData = minorFleetManagementService.PickMission(sellerEmpire);
        // Needed ships are copied so that removing the designs already tried leaves the mission
        // data intact. Designs are drawn at random until one exists among the minor's available
        // designs or none remain.
        List<ShipDesignDefinition> neededShips = new List<ShipDesignDefinition>(minorFleetMissionData.NeededShips);
        if (neededShips.Count == 0)
        {
            return;
        }

        ShipDesign shipDesign = null;
        while (shipDesign == null && neededShips.Count > 0)
        {
            ShipDesignDefinition nextNeeded = neededShips[random.Next(0, neededShips.Count)];
            neededShips.Remove(nextNeeded);
            shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(minorDepartmentOfDefense.AvailableShipDesigns, nextNeeded.Name);
        }

        if (shipDesign == null)
        {
            return;
        }

        TradableCategory tradableCategory;
        var shipTradableDefinition = TradableShipDefinition.GetTradableDefinition(shipDesign.Role);
        if (shipTradableDefinition == null)
        {
            return;
        }

        if (((ITradingManagementService)this).TryGetTradableCategory(shipTradableDefinition.Category.Name, out tradableCategory) == false)
        {
            return;
        }

        // A full ship category gets nothing; ships have no extra allowance as heroes do.
        if (tradableCategory.TradableCount >= tradableCategory.MaximumTradableCount)
        {
            return;
        }

        // The batch size is drawn between the ShipSpawnMinimumCount and ShipSpawnMaximumCount
        // properties, both truncated to integers.
        int minimumShipsCount = (int)this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.ShipSpawnMinimumCount);
        int maximumShipsCount = (int)this.simulationObject.GetPropertyValue(SimulationProperties.Marketplace.ShipSpawnMaximumCount);
        int shipsCount = random.Next(minimumShipsCount, maximumShipsCount);

        var order = new OrderPutShipOnMarket(sellerEmpire.Index, shipDesign, 1, shipsCount);
        serverPlayerController.PostOrder(order);
    }

    /// <summary>
    /// Returns the first category holding the UID; both out values are null when none does.
    /// </summary>
    private bool TryGetTradableAndCategory(ulong uid, out Tradable tradable, out TradableCategory category)
    {
        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            category = this.tradableCategories[index];
            tradable = category.GetTradableByUID(uid);
            if (tradable != null)
            {
                return true;
            }
        }

        tradable = null;
        category = null;
        return false;
    }

    /// <summary>
    /// Same search as TryGetTradableAndCategory, returning only the category, or null.
    /// </summary>
    private TradableCategory GetTradableCategory(Tradable tradable)
    {
        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            TradableCategory tradableCategory = this.tradableCategories[index];
            if (tradableCategory.GetTradableByUID(tradable.UID) != null)
            {
                return tradableCategory;
            }
        }

        return null;
    }

    /// <summary>
    /// Both raisers check for subscribers first so that an empty event is never invoked.
    /// </summary>
    private void OnTradableCategoryUpdated(TradableCategoryUpdatedEventArgs e)
    {
        if (this.TradableCategoryUpdated != null)
        {
            this.TradableCategoryUpdated(this, e);
        }
    }

    private void OnTransactionComplete(TradableTransactionCompleteEventArgs e)
    {
        if (this.TransactionComplete != null)
        {
            this.TransactionComplete(this, e);
        }
    }

    #endregion

    public event EventHandler<System.EventArgs> TaxValueChanged;
    public event EventHandler<System.EventArgs> OwnerChanged;

    /// <summary>
    /// The getter returns the computed property. The setter resets TurnsSinceLastTaxRateChange only
    /// when the new value differs from the current one, but it always writes, refreshes and raises
    /// TaxValueChanged.
    /// </summary>
    public float OwnerTaxRate
    {
        get { return simulationObject.GetPropertyValue(SimulationProperties.Marketplace.OwnerTaxRate); }
        set
        {
            if (OwnerTaxRate != value)
                TurnsSinceLastTaxRateChange = 0;

            simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.OwnerTaxRate, value);
            simulationObject.Refresh();
            if (TaxValueChanged != null)
                TaxValueChanged.Invoke(this, new System.EventArgs());
        }
    }
    /// <summary>
    /// Tax that GetTradablePrice applies to every empire, the owner included.
    /// </summary>
    public float AbstractTaxRate { get { return simulationObject.GetPropertyValue(SimulationProperties.Marketplace.AbstractTaxRate); } }
    /// <summary>
    /// Stored as a simulation property and truncated to int when read.
    /// </summary>
    public int TurnsSinceLastTaxRateChange
    {
        get { return (int)simulationObject.GetPropertyValue(SimulationProperties.Marketplace.TurnsSinceLastTaxRateChange); }
        set
        {
            simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.TurnsSinceLastTaxRateChange, value);
            simulationObject.Refresh();
        }
    }
    public NodePosition Location { get { return location; } }
    /// <summary>
    /// Setting the owner also updates ownerGUID, using Zero for null, and raises OwnerChanged even
    /// when the empire is unchanged.
    /// </summary>
    public Empire Owner
    {
        get { return owner; }
        set
        {
            owner = value;
            if (value != null)
                ownerGUID = value.GUID;
            else
                ownerGUID = GameEntityGUID.Zero;
            NotifyOwnerChanged();
        }
    }

    /// <summary>
    /// Cost of moving the tax rate, computed by the registry formula from Marketplace, Empire and
    /// TaxRateDifference. Going from 0.10 to 0.15 registers a difference of 0.05, and lowering the
    /// rate gives a negative one. The formula is read and tokenized on every call, and any failure
    /// returns 0.
    /// </summary>
    public float GetTaxRateChangeCost(float newTaxRate, Empire empire)
    {
        var difference = newTaxRate - OwnerTaxRate;

        object[] formula = null;

        try
        {
            var registry = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Marketplace/TaxRateChangeCostFormula");
            formula = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(registry);
        }
        catch (Exception e)
        {
            Game.LogException(e);
            return 0;
        }

        lock (this.interpreterContext)
        {
            this.interpreterContext.Clear();
            interpreterContext.Register("Marketplace", this.simulationObject);
            interpreterContext.Register("Empire", empire.SimulationObject);
            interpreterContext.Register("TaxRateDifference", difference);
            try
            {

                var result = (float)(Cyrotor.Unity.Framework.Interpreter.Execute(formula, this.interpreterContext));
                return result;
            }
            catch (Exception e)
            {
                Game.LogException(e);
                return 0;
            }
        }
    }

    /// <summary>
    /// Clears the owner, then sets it to the empire of the first system at Location that is in
    /// Colony state. OwnerChanged can therefore fire twice in one call, and the owner stays null
    /// when Location is invalid.
    /// </summary>
    private void UpdateMarketplaceOwnership()
    {
        this.Owner = null;

        if (this.Location.IsValid == true)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(this.Location))
            {
                if (colonizedStarSystem.State == StarSystemState.Colony)
                {
                    this.Owner = colonizedStarSystem.Empire;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Scans every colonized system without breaking, so the last colony whose HoldsMarketplace is
    /// at least 1 sets the location. When there is none, the location stays Invalid.
    /// </summary>
    private void UpdateMarketplaceLocation()
    {
        this.location = NodePosition.Invalid;

        foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystemRepositoryService.GetValues())
        {
            if (colonizedStarSystem.State != StarSystemState.Colony)
            {
                continue;
            }

            if (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.HoldsMarketplace) < 1)
            {
                continue;
            }

            this.location = colonizedStarSystem.NodePosition;
        }
    }

    private void NotifyOwnerChanged()
    {
        if (this.OwnerChanged != null)
            this.OwnerChanged.Invoke(this, new System.EventArgs());
    }

    /// <summary>
    /// Gets the StarSystem that is home to the current Marketplace, assuming there is one.
    /// </summary>
    private ColonizedStarSystem GetColonizedStarSystem()
    {
        // Needs both an owner and a valid location; ClientEndTurn treats a null result as no
        // blockade and no siege.
        if (Owner is null || !Location.IsValid)
        {
            return null;
        }
        colonizedStarSystemRepositoryService.TryGetValue(Owner, Location, out var starSystem);
        return starSystem;
    }

    #region ITradingManagementService
    /// <summary>
    /// Exposes the live simulation object to service consumers.
    /// </summary>
    SimulationObject ITradingManagementService.SimulationObject
    {
        get { return simulationObject; }
    }

    #endregion

    #region GameAncillary

    /// <summary>
    /// Fetched in BindServices, asserted in Load and cleared in Releasing.
    /// </summary>
    private IDatabase<TradableCategoryDefinition> TradableCategoryDatabase { get; set; }

    private IDatabase<TradableDefinition> TradableDatabase { get; set; }

    /// <summary>
    /// Binds the services.
    /// </summary>
    /// <param name="serviceContainer">The service container.</param>
    /// <returns>The enumerator.</returns>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        // The service is registered before the colonized star system repository is awaited; the
        // binding callback stores that repository in its field.
        yield return base.BindServices(serviceContainer);

        serviceContainer.AddService<ITradingManagementService>(this);

        yield return this.BindService<IColonizedStarSystemRepositoryService>((IColonizedStarSystemRepositoryService service) => this.colonizedStarSystemRepositoryService = service);

        this.TradableCategoryDatabase = Databases.GetDatabase<TradableCategoryDefinition>(false);
        Game.AssertNotNull(this.TradableCategoryDatabase);

        this.TradableDatabase = Databases.GetDatabase<TradableDefinition>(false);
        Game.AssertNotNull(this.TradableDatabase);

    }

    /// <summary>
    /// Drops the repository and the prerequisite context before removing the service registration.
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);

        this.colonizedStarSystemRepositoryService = null;

        if (this.prerequisiteContext != null)
        {
            this.prerequisiteContext.SimulationObject = null;
            this.prerequisiteContext.InterpreterContext.Clear();
            this.prerequisiteContext = null;
        }

        serviceContainer.RemoveService<ITradingManagementService>();
    }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);

        // The simulation object is built first, because the prerequisite context created next
        // wraps it.
        this.BuildSimulationObject();

        this.prerequisiteContext = new PrerequisiteContext(this.simulationObject);
        this.prerequisiteContext.Register(InterpreterContext.ContextName, this.simulationObject);

        // Extracting demand feedback thresholds
        this.demandThresholds = Cyrotor.Unity.Runtime.Runtime.Registry.GetArrayValue<int>(DemandFeedbackThresholdsRegistryKey, "0;2;4");

        // At least one threshold is required because GetEventFeedback reads the last entry.
        Data.Assert(this.demandThresholds.Length > 0);

        this.maximumTransactionsCount = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(MaximumTransactionCountRegistryKey, 50);
        Data.Assert(this.maximumTransactionsCount > 0, "Invalid MaximumTransactionsCount for Marketplace");
    }

    /// <summary>
    /// Fills in the categories: those restored from the save are reused, and any definition not yet
    /// present gets a new category. Each is attached as a child of the simulation object and then
    /// loaded.
    /// </summary>
    public override IEnumerator Load(Archive archive)
    {
        yield return base.Load(archive);

        Game.AssertNotNull(this.TradableCategoryDatabase);

        foreach (var tradableCategoryDefinition in this.TradableCategoryDatabase.GetValues())
        {
            if (((ITradingManagementService)this).TryGetTradableCategory(tradableCategoryDefinition.Name, out var tradableCategory) == false)
            {
                tradableCategory = new TradableCategory(tradableCategoryDefinition);
                this.tradableCategories.Add(tradableCategory);
            }

            this.simulationObject.AddChild(tradableCategory);
            tradableCategory.Load();
        }
    }

    /// <summary>
    /// Sequence: categories load against the game and the major empire count is published. The
    /// owner is then resolved from ownerGUID, with an error if it is missing. Location and
    /// ownership are recomputed from the current colonies, replacing that resolved owner.
    /// Game-speed modifiers are applied, and events are restored last.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            TradableCategory tradableCategory = this.tradableCategories[index];
            tradableCategory.LoadGame(game);
        }

        this.simulationObject.SetPropertyBaseValue(SimulationProperties.Marketplace.MajorEmpiresCount, this.Game.MajorEmpiresCount);
        this.simulationObject.Refresh();

        if (this.ownerGUID.IsValid)
        {
            var entityRepositoryService =
                Services.GetService<IGameEntityRepositoryService>();

            Game.AssertNotNull(entityRepositoryService);

            if (entityRepositoryService.TryGetValue(this.ownerGUID, out this.owner) == false)
            {
                Game.LogError("Could not retrieve entity #{0}", this.ownerGUID);
            }
        }

        this.UpdateMarketplaceLocation();
        this.UpdateMarketplaceOwnership();
        this.UpdateGameModifiers(game);

        this.LoadEvents();
    }

    /// <summary>
    /// Disposes the simulation object and every category, and clears the shared interpreter context
    /// and the static interpreters held by TradableDefinition, before the base release runs.
    /// </summary>
    protected override void Releasing()
    {
        this.simulationObject.Dispose();
        this.simulationObject = null;

        this.TradableDatabase = null;
        this.TradableCategoryDatabase = null;

        interpreterContext?.Clear();

        TradableDefinition.ClearStaticInterpreters();

        for (int index = 0; index < this.tradableCategories.Count; index++)
        {
            this.tradableCategories[index].Dispose();
        }

        this.tradableCategories.Clear();
        this.tradableCategories = null;

        base.Releasing();
    }

    /// <summary>
    /// Removes any existing GameSpeed descriptors before adding "GameSpeed" plus the game's speed,
    /// so repeated calls do not stack. When that descriptor is missing, the error is logged and the
    /// object is left with none.
    /// </summary>
    private void UpdateGameModifiers(Game game)
    {
        this.simulationObject.RemoveDescriptorsByType("GameSpeed");
        var simulationDescriptorDatabase =
            Databases.GetDatabase<SimulationDescriptor>(false);

        Game.AssertNotNull(simulationDescriptorDatabase);

        if (simulationDescriptorDatabase.TryGetValue("GameSpeed" + game.GameSpeed, out SimulationDescriptor simulationDescriptor) == false)
        {
            Game.LogError("Could not retrieve descriptor GameSpeed{0}", game.GameSpeed);
            return;
        }

        this.simulationObject.AddDescriptor(simulationDescriptor);
        this.simulationObject.Refresh();
    }

    /// <summary>
    /// Creates the object named "Marketplace" and gives it the ClassMarketplace descriptor,
    /// refreshing once it is attached.
    /// </summary>
    private void BuildSimulationObject()
    {
        this.simulationObject = new SimulationObject("Marketplace");

        var simulationDescriptorDatabase =
            Databases.GetDatabase<SimulationDescriptor>(false);

        Game.AssertNotNull(simulationDescriptorDatabase);

        SimulationDescriptor descriptor = simulationDescriptorDatabase.GetValue(Marketplace.ReadonlyClass);
        Game.AssertNotNull(descriptor);

        simulationObject.AddDescriptor(descriptor);

        this.simulationObject.Refresh();
    }

    #endregion
}
