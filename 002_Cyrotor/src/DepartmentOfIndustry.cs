using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Serialization;
using UnityEngine;

/// <summary>
/// Each attribute pairs an order type with a string, and for each string the class declares a
/// matching private method pair below: NamePreprocessor returning bool and NameProcessor returning
/// IEnumerator.
/// </summary>
[OrderProcessor(typeof(OrderBuyoutConstruction), "BuyoutConstruction")]
[OrderProcessor(typeof(OrderCancelConstruction), "CancelConstruction")]
[OrderProcessor(typeof(OrderClearConstructionQueue), "ClearConstructionQueue")]
[OrderProcessor(typeof(OrderMoveConstruction), "MoveConstruction")]
[OrderProcessor(typeof(OrderQueueConstruction), "QueueConstruction")]
[OrderProcessor(typeof(OrderQueuePlanetColonizationConstruction), "QueuePlanetColonizationConstruction")]
[OrderProcessor(typeof(OrderQueuePlanetCuriosityExpedition), "QueuePlanetCuriosityExpedition")]
[OrderProcessor(typeof(OrderQueueSingleConstruction), "QueueSingleConstruction")]
[OrderProcessor(typeof(OrderScrapStarSystemImprovements), "ScrapStarSystemImprovements")]
[Cyrotor.Serialization.SerializationVersion(2)]
public class DepartmentOfIndustry : Agency
{
    /// <summary>
    /// Service references are filled as weak references in OnInitialize and set to null in
    /// OnRelease; every member that reads .Target assumes initialization has already run.
    /// </summary>
    Cyrotor.WeakReference<IGameService> gameService;
    Cyrotor.WeakReference<IEventService> eventService;
    Cyrotor.WeakReference<IEndTurnService> endTurnService;
    Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;
    Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
    Cyrotor.WeakReference<IConstructibleRepositoryService> constructibleRepository;
     /// <summary>
     /// Database of industry constructibles, looked up by name when GetBestConstructibleUpgrade and
     /// UpdateQueuedConstructions follow NextUpgradeName chains.
     /// </summary>
     IDatabase<IndustryConstructibleElement> constructibleElementsDatabase;
    /// <summary>
    /// Treasury agency of the same empire, fetched in OnInitialize. Resource checks and transfers
    /// for queueing, buyout, production and completion all go through it.
    /// </summary>
    DepartmentOfTheTreasury departmentOfTheTreasury;
    /// <summary>
    /// Scratch list used only by DumpAsText to sort the non-empty queues. It is emptied at the end
    /// of each dump, so it holds nothing between calls.
    /// </summary>
    List<KeyValuePair<GameEntityGUID, ConstructionQueue>> cachedConstructionQueues = new List<KeyValuePair<GameEntityGUID, ConstructionQueue>>();

    /// <summary>
    /// Maps each of the four wonder constructibles to a descriptor name. That descriptor is removed
    /// from this empire when the wonder completes for any empire, or when version 1 data lists the
    /// wonder.
    /// </summary>
    Dictionary<StaticString, StaticString> hackWonderLocker = new Dictionary<StaticString, StaticString>()
    {
        { "StarSystemImprovementWonder1", "StarSystemImprovementUnlockedWonder1" },
        { "StarSystemImprovementWonder2", "StarSystemImprovementUnlockedWonder2" },
        { "StarSystemImprovementWonder3", "StarSystemImprovementUnlockedWonder3" },
        { "StarSystemImprovementWonder4", "StarSystemImprovementUnlockedWonder4" }
    };

    /// <summary>
    /// One queue per owner, keyed by the owner's GUID. Queue orders find the queue through the cost
    /// context's StockLocation, so a construction whose context is a different entity still sits in
    /// the stock location's queue.
    /// </summary>
    readonly Dictionary<GameEntityGUID, ConstructionQueue> constructionQueues = new Dictionary<GameEntityGUID, ConstructionQueue>();
    /// <summary>
    /// Change listeners keyed by the exact runtime type of the constructible. OnConstructionChanged
    /// looks up ConstructibleElement.GetType(), so a handler registered for a base type or an
    /// interface is not called for derived element types.
    /// </summary>
    Dictionary<Type, List<ConstructionChangeEventHandler>> constructibleElementTypeHandlers = new Dictionary<Type, List<ConstructionChangeEventHandler>>();
    /// <summary>
    /// Shared prerequisite context reused by the turn passes. Before each check the code resets
    /// SimulationObject, clears the interpreter context and registers the current simulation object
    /// again, so no state carries over from one construction to the next.
    /// </summary>
    PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    /// <summary>
    /// Holds the last refund per constructible name, written by ClientCancelConstruction and
    /// SolveWonderTie. A later cancel of the same name overwrites the earlier amount, and nothing
    /// in this class removes entries.
    /// </summary>
    public Dictionary<StaticString, float> RefundAmountByCancelledConstructible = new Dictionary<StaticString, float>();

    /// <summary>
    /// Snapshot of one empire's queued copy of a once-per-world wonder. BuildConstructionCancelInfo
    /// builds it, FindBestWonderContestant ranks it, and IsFinished marks it as a possible winner.
    /// </summary>
    private class ConstructionCancelInfo
    {
        public ConstructionCancelInfo(Construction construction, IGameEntity context, DepartmentOfIndustry departmentOfIndustry, bool isFinished)
        {
            this.Construction = construction;
            this.Context = context;
            this.DepartmentOfIndustry = departmentOfIndustry;
            this.IsFinished = isFinished;
        }

        public Construction Construction { get; private set; }
        public IGameEntity Context { get; private set; }
        public DepartmentOfIndustry DepartmentOfIndustry { get; private set; }
        public bool IsFinished { get; private set; }
    }
    /// <summary>
    /// Raised by RemoveConstructionQueueEntityActions so that listeners can stop the entity action
    /// that ApplyConstructionQueueEntityActions posted for a construction.
    /// </summary>
    public event ConstructionEventHandler RequestConstructionQueueEntityActionsTermination;
    /// <summary>
    /// Raised once per improvement by the scrap processor, after the improvement has been removed
    /// from its system.
    /// </summary>
    public event EventHandler<StarSystemImprovementScrappedEventArgs> StarSystemImprovementScrapped;
    /// <summary>
    /// Raised by ComputeProduction after each successful transfer into a construction stock,
    /// carrying the amount actually moved.
    /// </summary>
    public event EventHandler<ResourceSpentOnConstructionEventArgs> ResourceSpentOnConstruction;
    /// <summary>
    /// True only when the empire property rounds to exactly 1. A value of 0.6 rounds to 1 and
    /// counts; 1.6 rounds to 2 and does not.
    /// </summary>
    public bool TerraformationGameplayUnlocked
    {
        get
        {
            return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.TerraformationGameplayUnlocked)) == 1;
        }
    }
    /// <summary>
    /// Signature of the per-type handlers kept in constructibleElementTypeHandlers and called from
    /// OnConstructionChanged.
    /// </summary>
    public delegate void ConstructionChangeEventHandler(object sender, ConstructionChangeEventArgs e);

    /// <summary>
    /// Signature of RequestConstructionQueueEntityActionsTermination; the construction passed is
    /// the one whose posted actions should stop.
    /// </summary>
    public delegate void ConstructionEventHandler(object sender, Construction construction);

    public DepartmentOfIndustry(Empire empire)
        : base(empire)
    {
    }

    /// <summary>
    /// Writes one block per non-empty queue, sorted by GUID so the text does not depend on
    /// dictionary order. Each construction gets one line with its queue index, its name padded to
    /// 40 characters, and its stocks.
    /// </summary>
    public override void DumpAsText(StringBuilder content, string indent)
    {
        base.DumpAsText(content, indent);
        foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
        {
            if (pair.Value.Length == 0)
            {
                continue;
            }
            this.cachedConstructionQueues.Add(pair);
        }
        if (this.cachedConstructionQueues.Count > 0)
        {
            this.cachedConstructionQueues.Sort((a, b) => a.Key.CompareTo(b.Key));
            for (int i = 0; i < this.cachedConstructionQueues.Count; i++)
            {
                GameEntityGUID key = this.cachedConstructionQueues[i].Key;
                ConstructionQueue value = this.cachedConstructionQueues[i].Value;
                content.AppendFormat("{0}[Queue#{1}]\r\n", indent, key);
                for (int j = 0; j < value.Length; j++)
                {
                    Construction construction = value.PeekAt(j);
                    // Builds "value name, " for each stock, using the round-trip "R" format so no
                    // float precision is lost. Stocks of 12.5 and 3 give "12.5 A, 3 B, ", and the
                    // next step trims the final two characters.
                    string stockInfo = construction.CurrentStocks.Aggregate<ResourceStock, string>(string.Empty, (string current, ResourceStock resourceStock) => current + string.Format("{0} {1}, ", resourceStock.Stock.ToString("R"), resourceStock.ResourceName));
                    if (stockInfo.Length > 0)
                    {
                        stockInfo = stockInfo.Substring(0, stockInfo.Length - 2);
                    }
                    content.AppendFormat("{0} [{1}] {2,-40} (stocks: {3})\r\n", new object[]
                    {
                        indent,
                        j,
                        construction.ConstructibleElement.Name,
                        stockInfo
                    });
                }
            }
            // Clearing here leaves the scratch list empty for the next dump; the list is only
            // filled when at least one queue is non-empty.
            this.cachedConstructionQueues.Clear();
        }
    }

    /// <summary>
    /// Binary counterpart of DumpAsText. It writes the base dump, then for each non-empty queue the
    /// owner GUID as a ulong, then for each construction its index, its name, and each stock's
    /// resource name and value. No counts are written, and queues follow dictionary enumeration
    /// order rather than being sorted.
    /// </summary>
    public override byte[] DumpAsBytes()
    {
        MemoryStream stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            // The base agency's bytes are written first, so queue data always follows them in the
            // stream.
            writer.Write(base.DumpAsBytes());
            foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
            {
                ConstructionQueue q = pair.Value;
                if (q.Length == 0)
                {
                    continue;
                }
                writer.Write((ulong)pair.Key);
                for (int i = 0; i < q.Length; i++)
                {
                    Construction construction = q.PeekAt(i);
                    writer.Write(i);
                    writer.Write((string)construction.ConstructibleElement.Name);
                    for (int j = 0; j < construction.CurrentStocks.Length; j++)
                    {
                        IStock stock = construction.CurrentStocks[j];
                        writer.Write((string)stock.ResourceName);
                        writer.Write(stock.Stock);
                    }
                }
            }
        }
        // The array is taken after the using block has disposed the writer and flushed everything
        // into the stream; MemoryStream.ToArray still works once the stream is closed.
        byte[] data = stream.ToArray();
        stream.Close();
        return data;
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// Queues are written and read under the "ConstructionQueues" element; each pending
    /// construction comes back through OnLoad and OnLoadGame afterward.
    /// </summary>
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        serializer.SerializeElement<GameEntityGUID, ConstructionQueue>("ConstructionQueues", constructionQueues);

        uint versionNumber = versionProvider.GetVersionNumber();
        // Data at version 1 also carries a name-to-int map under "ForbiddenConstrutibles". For
        // each listed name that hackWonderLocker maps, the mapped descriptor is removed from the
        // empire. Version 2 data neither writes nor reads this element.
        if (versionNumber == 1U)
        {
            var forbiddenConstructibles = new Dictionary<StaticString, int>();
            serializer.SerializeElement<StaticString, int>("ForbiddenConstrutibles", forbiddenConstructibles);
            foreach (var forbiddenConstructible in forbiddenConstructibles)
            {
                StaticString wonderUnlockedName = null;
                if (this.hackWonderLocker.TryGetValue(forbiddenConstructible.Key, out wonderUnlockedName))
                {
                    this.empire.RemoveDescriptorByName(wonderUnlockedName);
                }
            }
        }
    }

    /// <summary>
    /// Reached through OnEventRaised for the EventWonderCompleted addressed to this empire,
    /// whichever empire built the wonder. If the wonder is in hackWonderLocker, its mapped
    /// descriptor is removed; other wonders are only logged, and only while the game service is
    /// alive.
    /// </summary>
    private void OnWonderCompleted(EventWonderCompleted eventWonder)
    {
        if (this.gameService.IsAlive && this.gameService.Target != null)
        {
            Game game = this.gameService.Target.Game as Game;
            Game.Log("[WonderDebug] {0} finished {1} at turn {2}", eventWonder.Instigator.Name, eventWonder.ConstructibleElement.Name, game.Turn);
        }
        StaticString wonderUnlockedName = null;
        if (this.hackWonderLocker.TryGetValue(eventWonder.ConstructibleElement.Name, out wonderUnlockedName))
        {
            this.empire.RemoveDescriptorByName(wonderUnlockedName);
        }
    }

    /// <summary>
    /// Validates a buyout and fixes its price. The context must be a wrapper that owns a queue and
    /// is a cost context. The construction must be in that queue, must allow buyout, must not be
    /// marked for cancellation and must not already be bought out. For a paid buyout the computed
    /// BuyoutCost is stored on the order, so the processor charges exactly that amount.
    /// </summary>
    private bool BuyoutConstructionPreprocessor(OrderBuyoutConstruction order)
    {
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            return false;
        }
        if (gameEntity is SimulationObjectWrapper == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a SimulationObjectWrapper", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        ConstructionQueue constructionQueue = null;
        if (!this.constructionQueues.TryGetValue(gameEntity.GUID, out constructionQueue))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no construction queue", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        ICostResolutionContext costResolutionContext = gameEntity as ICostResolutionContext;
        if (costResolutionContext == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a ICostResolutionContext", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        // gameEntity is reused from here on for the construction, so the later warnings name the
        // construction instead of the context.
        if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out gameEntity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructionGameEntityGUID
            });
            return false;
        }
        if ((gameEntity is Construction) == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Construction", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        Construction construction = gameEntity as Construction;
        if (!constructionQueue.Contains(construction))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The construction queue does not contain {2}", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        if (construction.ConstructibleElement.Tags.Contains(ConstructibleTags.TagNoBuyout))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be bought out", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        if (construction.WillBeCancelled())
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is about to be cancelled", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        if (construction.IsAlreadyBoughtOut)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is already bought out", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        // A free buyout skips the resource-name and affordability checks, so BuyoutCost is left as
        // the order carries it.
        if (!order.Free)
        {
            if (StaticString.IsNullOrEmpty(order.ResourceName))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid resource name", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }

            // The price, bonuses included, is computed against the queue owner's cost context for
            // the resource the order names.
            order.BuyoutCost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(costResolutionContext, construction, order.ResourceName);
            // The amount is tested as a negative transfer because it withdraws from the empire;
            // the value passed by ref is not read afterward.
            float value = -order.BuyoutCost;
            if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire.SimulationObject, order.ResourceName, ref value))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.BuyoutCost,
                    order.ResourceName
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Charges the stored BuyoutCost to the empire. It then raises each progressive stock to its
    /// full bonus-adjusted cost, so the next ComputeBuildConstruction pass finds the construction
    /// stocked. Instant, on-completion and SystemTurnBased costs are left untouched.
    /// </summary>
    private IEnumerator BuyoutConstructionProcessor(OrderBuyoutConstruction order)
    {
        order.Log();
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            yield break;
        }
        ConstructionQueue constructionQueue = null;
        if (!this.constructionQueues.TryGetValue(gameEntity.GUID, out constructionQueue))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} has no construction queue", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            yield break;
        }
        ICostResolutionContext costResolutionContext = gameEntity as ICostResolutionContext;
        Game.AssertNotNull(costResolutionContext);
        if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out gameEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructionGameEntityGUID
            });
            yield break;
        }
        Construction construction = gameEntity as Construction;
        Game.AssertNotNull(construction);
        if (!order.Free)
        {
            if (!this.departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, order.ResourceName, -order.BuyoutCost))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.BuyoutCost,
                    order.ResourceName
                });
                yield break;
            }
        }
        // Set before any stock changes. ComputeBuildConstruction later reads it to withhold empire
        // points, and the preprocessor reads it to refuse a second buyout.
        construction.IsAlreadyBoughtOut = true;
        if (construction.ConstructibleElement.Costs != null && construction.ConstructibleElement.Costs.Length > 0)
        {
            for (int i = 0; i < construction.ConstructibleElement.Costs.Length; i++)
            {
                if (!construction.ConstructibleElement.Costs[i].Instant && !construction.ConstructibleElement.Costs[i].InstantOnCompletion)
                {
                    if (construction.ConstructibleElement.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemTurnBased)
                    {
                        continue;
                    }
                    // CurrentStocks is indexed in step with Costs. With a bonus-adjusted cost of
                    // 120, a stock of 40 is raised to 120, while a stock already at 130 stays at
                    // 130.
                    ResourceStock resourceStock = construction.CurrentStocks[i];
                    float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, construction.ConstructibleElement, construction.ConstructibleElement.Costs[i]);
                    if (cost > resourceStock.Stock)
                    {
                        resourceStock.Stock = cost;
                    }
                }
            }
        }
        // The bought construction moves to the front. Progress, in-progress descriptors and
        // actions are then recomputed for the whole queue, because the entry that was at the front
        // may have stopped being in progress.
        constructionQueue.Move(construction, 0);
        constructionQueue.UpdateConstructionsProgress();
        this.UpdateQueueDescriptorsAndActions(constructionQueue);
        this.OnConstructionChanged(construction.ConstructionContext, construction, ConstructionChangeEventAction.Buyout);
        yield break;
    }

    /// <summary>
    /// Checks that the context is a wrapper that owns a queue, and that the named entity is a
    /// Construction in that queue. Refunds and removal happen only in the processor.
    /// </summary>
    private bool CancelConstructionPreprocessor(OrderCancelConstruction order)
    {
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            return false;
        }
        if (gameEntity is SimulationObjectWrapper == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a SimulationObjectWrapper.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        ConstructionQueue constructionQueue = null;
        if (!this.constructionQueues.TryGetValue(gameEntity.GUID, out constructionQueue))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no construction queue.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        IGameEntity timp;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out timp))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructionGameEntityGUID
            });
            return false;
        }
        Construction construction = timp as Construction;
        if (construction == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Construction.", new object[]
            {
                this.empire,
                order.GetType(),
                timp
            });
            return false;
        }
        if (!constructionQueue.Contains(construction))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}'s queue doesn't include {3}.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity,
                timp
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Repeats the lookups in a different order, then passes the queue, the construction and the
    /// order's context entity to the private ClientCancelConstruction, which returns instant costs,
    /// pays the refund and removes the construction.
    /// </summary>
    private IEnumerator CancelConstructionProcessor(OrderCancelConstruction order)
    {
        order.Log();
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            yield break;
        }
        if (gameEntity is SimulationObjectWrapper == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a SimulationObjectWrapper.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            yield break;
        }

        IGameEntity temp;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out temp))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructionGameEntityGUID
            });
            yield break;
        }
        Construction construction = temp as Construction;
        if (construction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Construction.", new object[]
            {
                this.empire,
                order.GetType(),
                temp
            });
            yield break;
        }

        ConstructionQueue constructionQueue = null;
        if (!this.constructionQueues.TryGetValue(gameEntity.GUID, out constructionQueue))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2}'s queue doesn't include {3}.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity,
                temp
            });
            yield break;
        }

        ClientCancelConstruction(constructionQueue, construction, gameEntity);
    }

    /// <summary>
    /// Only checks that the GUID resolves; the processor checks that the entity is a
    /// ColonizedStarSystem.
    /// </summary>
    private bool ClearConstructionQueuePreprocessor(OrderClearConstructionQueue order)
    {
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ColonizedStarSystemGUID, out gameEntity))
        {
            Diagnostics.LogError("Order preprocessing failed because the target game entity is not valid.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Empties the system's queue through ClearConstructionQueue, so no refund is paid and no
    /// cancel event is raised for the removed entries.
    /// </summary>
    private IEnumerator ClearConstructionQueueProcessor(OrderClearConstructionQueue order)
    {
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ColonizedStarSystemGUID, out gameEntity))
        {
            Diagnostics.LogError("Order processing failed because the target game entity is not valid.");
            yield break;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            Diagnostics.LogError("Order processing failed because the target game entity is not a ColonizedStarSystem.");
            yield break;
        }
        this.ClearConstructionQueue<ColonizedStarSystem>(colonizedStarSystem, null);
        yield break;
    }

    /// <summary>
    /// Resolves the target index from IndexBase and IndexOffset and rejects the order unless the
    /// index lies between 0 and Length - 1 and the construction is in the owner's queue.
    /// </summary>
    private bool MoveConstructionPreprocessor(OrderMoveConstruction order)
    {
        Game.AssertNotNull(order);
        ConstructionQueue constructionQueue = this.GetConstructionQueue(order.ContextGUID);
        if (constructionQueue == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There is no queue linked to entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            return false;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGUID, out gameEntity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructionGUID
            });
            return false;
        }
        Construction construction = gameEntity as Construction;
        if (construction == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Construction", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        if (!constructionQueue.Contains(construction))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not in the ConstructionQueue", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        // Begin uses the offset as an absolute index, Current adds it to the construction's
        // position, and End counts from the last slot. With 5 entries and the construction at
        // index 2, Current with offset -1 gives 1, End with offset 0 gives 4, and Begin with
        // offset 5 gives 5, which fails the range check.
        int targetIndex;
        switch (order.IndexBase)
        {
            case OrderMoveConstruction.Base.Begin:
                targetIndex = order.IndexOffset;
                break;
            case OrderMoveConstruction.Base.Current:
                targetIndex = constructionQueue.IndexOf(construction) + order.IndexOffset;
                break;
            case OrderMoveConstruction.Base.End:
                targetIndex = constructionQueue.Length + order.IndexOffset - 1;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        if (targetIndex < 0 || targetIndex >= constructionQueue.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Index out of range", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Recomputes the index against the queue as it is now and moves the construction. It then
    /// refreshes the construction's own context and, when that differs, the order's context, so
    /// both recompute after the reorder.
    /// </summary>
    private IEnumerator MoveConstructionProcessor(OrderMoveConstruction order)
    {
        Game.AssertNotNull(order);
        order.Log();
        ConstructionQueue constructionQueue = this.GetConstructionQueue(order.ContextGUID);
        if (constructionQueue == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: There is no queue linked to entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            yield break;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGUID, out gameEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructionGUID
            });
            yield break;
        }
        Construction construction = gameEntity as Construction;
        if (construction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Construction", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            yield break;
        }
        int targetIndex;
        switch (order.IndexBase)
        {
            case OrderMoveConstruction.Base.Begin:
                targetIndex = order.IndexOffset;
                break;
            case OrderMoveConstruction.Base.Current:
                targetIndex = constructionQueue.IndexOf(construction) + order.IndexOffset;
                break;
            case OrderMoveConstruction.Base.End:
                targetIndex = constructionQueue.Length + order.IndexOffset - 1;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        if (targetIndex < 0 || targetIndex >= constructionQueue.Length)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Index out of range", new object[]
            {
                this.empire,
                order.GetType()
            });
            yield break;
        }
        if (!constructionQueue.Contains(construction))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not in the ConstructionQueue", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            yield break;
        }
        // Moving can change which constructions are in progress, so progress is updated and
        // descriptors and actions are resynchronized right after the move.
        constructionQueue.Move(construction, targetIndex);
        constructionQueue.UpdateConstructionsProgress();
        this.UpdateQueueDescriptorsAndActions(constructionQueue);
        SimulationObjectWrapper simulationObjectWrapper = construction.ConstructionContext as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            simulationObjectWrapper.Refresh(false);
        }
        IGameEntity orderContext;
        // The construction's context can be an entity other than the queue owner named by the
        // order; in that case both wrappers are refreshed.
        if (order.ContextGUID != construction.ConstructionContext.GUID && this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out orderContext))
        {
            SimulationObjectWrapper orderContextWrapper = orderContext as SimulationObjectWrapper;
            if (orderContextWrapper != null)
            {
                orderContextWrapper.Refresh(false);
            }
        }
        yield break;
    }

    /// <summary>
    /// Checks that the constructible exists, that its prerequisites hold on the context under
    /// EnqueuePrerequisites, that the stock location owns a queue, and that no duplicate is queued.
    /// It then computes the opening stocks and generates the construction GUID and any additional
    /// GUIDs, storing all of them on the order for the processor.
    /// </summary>
    private bool QueueConstructionPreprocessor(OrderQueueConstruction order)
    {
        IConstructible constructibleElement;
        Game.Assert(this.constructibleRepository.IsAlive);
        if (!this.constructibleRepository.Target.TryGetValue(order.ConstructibleElementName, out constructibleElement))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' could not be found in the Constructible repository.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            return false;
        }

        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            return false;
        }

        ICostResolutionContext costResolutionContext = gameEntity as ICostResolutionContext;
        if (costResolutionContext == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not an IConstructibleContext.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            return false;
        }
        // A fresh prerequisite context is built here instead of the shared field. The cost
        // context's simulation object is registered under the interpreter's context name, so
        // prerequisites are evaluated against it.
        PrerequisiteContext ctx = new PrerequisiteContext(costResolutionContext.SimulationObject);
        ctx.InterpreterContext.Register(InterpreterContext.ContextName, costResolutionContext.SimulationObject);
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(ctx, constructibleElement, constructibleElement, ConstructionFlags.EnqueuePrerequisites))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites are not met.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        // The queue is looked up through the cost context's StockLocation rather than through the
        // context entity itself.
        if (!this.constructionQueues.ContainsKey(costResolutionContext.StockLocation.GUID))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no construction queue.", new object[]
            {
                this.empire,
                order.GetType(),
                costResolutionContext
            });
            return false;
        }
        ConstructionQueue constructionQueue = this.GetConstructionQueue(costResolutionContext.StockLocation);
        if (constructionQueue == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no construction queue.", new object[]
            {
                this.empire,
                order.GetType(),
                costResolutionContext
            });
            return false;
        }
        // The duplicate rule depends on the kind of element. Planet improvements and
        // terraformations count as duplicates only with the same name on the same target entity,
        // and the colonization path also compares name and target. Any other non-stackable element
        // is a duplicate if its name appears anywhere in the queue; stackable ones of other kinds
        // may be queued repeatedly.
        if (constructibleElement is PlanetImprovementDefinition)
        {
            if (constructionQueue.Exists(delegate(Construction element)
            {
                return element.ConstructibleElement is PlanetImprovementDefinition && element.ConstructibleElement.Name == order.ConstructibleElementName && element.ConstructionContext.GUID == order.TargetGameEntityGUID;
            }))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is already queued in '{3}'.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ConstructibleElementName,
                    costResolutionContext
                });
                return false;
            }
        }
        else if (constructibleElement is PlanetColonizationConstructibleElement)
        {
            Game.LogWarning("Using OrderQueueConstruction for planet colonization is obsolete. Replace it with OrderQueuePlanetColonizationConstruction.", new object[0]);
            if (constructionQueue.Exists(delegate(Construction element)
            {
                return element.ConstructibleElement.Name == constructibleElement.Name && element.ConstructionContext.GUID == order.TargetGameEntityGUID;
            }))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is already queued in '{3}'.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ConstructibleElementName,
                    costResolutionContext
                });
                return false;
            }
        }
        else if (constructibleElement is PlanetTerraformationDefinition)
        {
            if (constructionQueue.Exists(delegate(Construction element)
            {
                return element.ConstructibleElement is PlanetTerraformationDefinition && element.ConstructibleElement.Name == order.ConstructibleElementName && element.ConstructionContext.GUID == order.TargetGameEntityGUID;
            }))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is already queued in '{3}'.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ConstructibleElementName,
                    costResolutionContext
                });
                return false;
            }
        }
        else if (!constructibleElement.Stackable && constructionQueue.Exists(delegate(Construction element)
        {
            return element.ConstructibleElement.Name == constructibleElement.Name;
        }))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is already queued in '{3}'.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName,
                costResolutionContext
            });
            return false;
        }
        // Only the affordability of instant costs is checked here. Nothing is paid until
        // ClientQueueConstruction withdraws the stocks stored on the order.
        ConstructionResourceStock[] resourceStocks;
        if (!this.ComputeConstructionResourceStocks(costResolutionContext, constructibleElement, out resourceStocks))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford instant costs.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        order.ResourceStocks = resourceStocks;

        // GUIDs are generated during preprocessing and carried on the order, so the processor
        // creates the construction with exactly these GUIDs.
        order.ConstructionGameEntityGUID = this.gameEntityRepository.Target.GenerateGUID();
        if (!order.ConstructionGameEntityGUID.IsValid)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }

        // The element's AdditionalGUIDsCount decides how many extra GUIDs are generated, and a
        // single invalid one rejects the order.
        order.AdditionalGUIDs = this.gameEntityRepository.Target.GenerateGUID(constructibleElement.AdditionalGUIDsCount);
        GameEntityGUID[] additionalGUIDs = order.AdditionalGUIDs;
        for (int i = 0; i < additionalGUIDs.Length; i++)
        {
            GameEntityGUID gameEntityGUID = additionalGUIDs[i];
            if (!gameEntityGUID.IsValid)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Builds the Construction from the GUIDs and stocks the preprocessor prepared and queues it. A
    /// Position of Head places it at the front.
    /// </summary>
    private IEnumerator QueueConstructionProcessor(OrderQueueConstruction order)
    {
        Game.AssertNotNull(order);
        order.Log();
        Game.Assert(this.constructibleRepository.IsAlive);
        
        IConstructible constructibleElement;
        if (!this.constructibleRepository.Target.TryGetValue(order.ConstructibleElementName, out constructibleElement))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: '{2}' could not be found in the Constructible repository.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            yield break;
        }
        Game.Assert(this.gameEntityRepository.IsAlive);
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ContextGUID
            });
            yield break;
        }
        ICostResolutionContext costResolutionContext = gameEntity as ICostResolutionContext;
        if (costResolutionContext == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not an ICostResolutionContext.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            yield break;
        }
        // When the order names a target entity other than the context, the construction is bound
        // to a CustomSerializableConstructionContext wrapping the target and the original cost
        // context. The queue is still found through that context's StockLocation.
        if (order.TargetGameEntityGUID.IsValid && order.TargetGameEntityGUID != gameEntity.GUID)
        {
            IGameEntity targetEntity;
            if (!this.gameEntityRepository.Target.TryGetValue(order.TargetGameEntityGUID, out targetEntity))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.TargetGameEntityGUID
                });
                yield break;
            }
            costResolutionContext = new CustomSerializableConstructionContext(targetEntity, costResolutionContext);
        }
        Construction construction = new Construction(order.ConstructionGameEntityGUID, constructibleElement, this.empire, costResolutionContext, order.AdditionalGUIDs);
        this.ClientQueueConstruction(construction, costResolutionContext, order.ResourceStocks, order.Position == OrderQueueConstruction.QueuePosition.Head);
        yield break;
    }

    /// <summary>
    /// Returns one stock per cost, in the same order as Costs, and fills only instant costs with
    /// their bonus-adjusted amount, after checking that the cost context can afford each one. Costs
    /// of [instant 50, progressive 200] give stocks [50, untouched]; if 50 is not affordable the
    /// method returns false. A missing or empty cost list gives an empty array and true.
    /// </summary>
    private bool ComputeConstructionResourceStocks(ICostResolutionContext costResolutionContext, IConstructible constructibleElement, out ConstructionResourceStock[] resourceStocks)
    {
        if (constructibleElement.Costs == null || constructibleElement.Costs.Length == 0)
        {
            resourceStocks = new ConstructionResourceStock[0];
        }
        else
        {
            resourceStocks = new ConstructionResourceStock[constructibleElement.Costs.Length];
            for (int i = 0; i < constructibleElement.Costs.Length; i++)
            {
                resourceStocks[i] = new ConstructionResourceStock(constructibleElement.Costs[i].ResourceName, this.empire);
                if (constructibleElement.Costs[i].Instant)
                {
                    float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, constructibleElement, constructibleElement.Costs[i]);

                    float transferAmount = -cost;
                    if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(costResolutionContext.SimulationObject, constructibleElement.Costs[i].ResourceName, ref transferAmount))
                    {
                        return false;
                    }
                    resourceStocks[i].Stock = cost;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Requires a PlanetColonizationConstructibleElement whose PlanetType equals the planet's type,
    /// a planet that is not yet colonized, prerequisites met on the colonized system, a queue for
    /// that system, and no queued entry with the same name targeting the same planet. Stocks and
    /// GUIDs are then prepared against the system, as in QueueConstructionPreprocessor.
    /// </summary>
    private bool QueuePlanetColonizationConstructionPreprocessor(OrderQueuePlanetColonizationConstruction order)
    {
        IConstructible constructibleElement;
        Game.Assert(this.constructibleRepository.IsAlive);
        if (!this.constructibleRepository.Target.TryGetValue(order.ConstructibleElementName, out constructibleElement))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' could not be found in the Constructible repository.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            return false;
        }
        PlanetColonizationConstructibleElement planetColonization = constructibleElement as PlanetColonizationConstructibleElement;
        if (planetColonization == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is not a PlanetColonizationConstructibleElement.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            return false;
        }
        Planet planet;
        if (!this.gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.PlanetGUID
            });
            return false;
        }
        if (planetColonization.PlanetType != planet.Type)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be colonized with {3}.", new object[]
            {
                this.empire,
                order.GetType(),
                planet,
                planetColonization.Name
            });
            return false;
        }
        if (planet.IsColonized)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is already colonized.", new object[]
            {
                this.empire,
                order.GetType(),
                planet
            });
            return false;
        }
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessing failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            return false;
        }
        PrerequisiteContext ctx = new PrerequisiteContext(colonizedStarSystem.SimulationObject);
        ctx.InterpreterContext.Register(InterpreterContext.ContextName, colonizedStarSystem.SimulationObject);
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(ctx, planetColonization, planetColonization, ConstructionFlags.PrerequisiteAsArray))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites are not met.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        ConstructionQueue constructionQueue = this.GetConstructionQueue(colonizedStarSystem);
        if (constructionQueue == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no construction queue.", new object[]
            {
                this.empire,
                order.GetType(),
                colonizedStarSystem
            });
            return false;
        }
        if (constructionQueue.Exists(delegate(Construction element)
        {
            return element.ConstructibleElement.Name == constructibleElement.Name && element.ConstructionContext.GUID == order.PlanetGUID;
        }))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is already queued in '{3}'.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName,
                colonizedStarSystem
            });
            return false;
        }
        ConstructionResourceStock[] resourceStocks;
        if (!this.ComputeConstructionResourceStocks(colonizedStarSystem, constructibleElement, out resourceStocks))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford instant costs.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        order.ResourceStocks = resourceStocks;
        
        order.ConstructionGameEntityGUID = this.gameEntityRepository.Target.GenerateGUID();
        if (!order.ConstructionGameEntityGUID.IsValid)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }

        order.AdditionalGUIDs = this.gameEntityRepository.Target.GenerateGUID(constructibleElement.AdditionalGUIDsCount);
        GameEntityGUID[] additionalGUIDs = order.AdditionalGUIDs;
        for (int i = 0; i < additionalGUIDs.Length; i++)
        {
            GameEntityGUID gameEntityGUID = additionalGUIDs[i];
            if (!gameEntityGUID.IsValid)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The planet becomes the construction's context through a
    /// CustomSerializableConstructionContext, with the system as cost context, and the construction
    /// is appended at the back of the queue.
    /// </summary>
    private IEnumerator QueuePlanetColonizationConstructionProcessor(OrderQueuePlanetColonizationConstruction order)
    {
        Game.AssertNotNull(order);
        order.Log();
        Game.Assert(this.constructibleRepository.IsAlive);
        IConstructible constructibleElement;
        if (!this.constructibleRepository.Target.TryGetValue(order.ConstructibleElementName, out constructibleElement))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: '{2}' could not be found in the Constructible repository.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            yield break;
        }
        Game.Assert(this.gameEntityRepository.IsAlive);
        IGameEntity starSystemEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ColonizedStarSystemGUID, out starSystemEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            yield break;
        }
        ICostResolutionContext costResolutionContext = starSystemEntity as ICostResolutionContext;
        if (costResolutionContext == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not an ICostResolutionContext.", new object[]
            {
                this.empire,
                order.GetType(),
                starSystemEntity
            });
            yield break;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.PlanetGUID, out gameEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.PlanetGUID
            });
            yield break;
        }
        Planet planet = gameEntity as Planet;
        if (planet == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Planet.", new object[]
            {
                this.empire,
                order.GetType(),
                gameEntity
            });
            yield break;
        }
        CustomSerializableConstructionContext context = new CustomSerializableConstructionContext(gameEntity, costResolutionContext);
        Construction construction = new Construction(order.ConstructionGameEntityGUID, constructibleElement, this.empire, context, order.AdditionalGUIDs);
        this.ClientQueueConstruction(construction, context, order.ResourceStocks, false);
        yield break;
    }

    /// <summary>
    /// Rejects a curiosity that is already in progress or already queued in this system's queue.
    /// Unlike the other queue orders, no additional GUIDs are generated, and the processor builds
    /// its PlanetCuriosityExpeditionConstruction without any.
    /// </summary>
    private bool QueuePlanetCuriosityExpeditionPreprocessor(OrderQueuePlanetCuriosityExpedition order)
    {
        Game.Assert(this.constructibleRepository.IsAlive);
        IConstructible constructibleElement;
        if (!this.constructibleRepository.Target.TryGetValue(order.ConstructibleElementName, out constructibleElement))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessing failed: Could not find '{2}' in the ConstructibleElement database.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            return false;
        }
        PlanetCuriosityExpeditionDefinition planetCuriosityExpeditionDefinition = constructibleElement as PlanetCuriosityExpeditionDefinition;
        if (planetCuriosityExpeditionDefinition == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is not a PlanetCuriosityExpeditionDefinition.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            return false;
        }
        Curiosity curiosity;
        if (!this.gameEntityRepository.Target.TryGetValue<Curiosity>(order.CuriosityGUID, out curiosity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessing failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.CuriosityGUID
            });
            return false;
        }
        if (curiosity.IsInProgress)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessing failed: {2} is already in progress", new object[]
            {
                this.empire,
                order.GetType(),
                curiosity
            });
            return false;
        }
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessing failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            return false;
        }
        PrerequisiteContext ctx = new PrerequisiteContext(colonizedStarSystem.SimulationObject);
        ctx.InterpreterContext.Register(InterpreterContext.ContextName, colonizedStarSystem.SimulationObject);
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(ctx, planetCuriosityExpeditionDefinition, planetCuriosityExpeditionDefinition, ConstructionFlags.PrerequisiteAsArray))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites are not met.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        ConstructionQueue constructionQueue = this.GetConstructionQueue(colonizedStarSystem);
        if (constructionQueue == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no construction queue.", new object[]
            {
                this.empire,
                order.GetType(),
                colonizedStarSystem
            });
            return false;
        }
        if (constructionQueue.Exists(delegate(Construction element)
        {
            // The && ends the test for entries of other kinds before the cast, so only entries
            // whose element is an expedition definition have their context cast to
            // PlanetCuriosityExpeditionContext.
            return element.ConstructibleElement is PlanetCuriosityExpeditionDefinition
                && ((PlanetCuriosityExpeditionContext)element.ConstructionContext).Curiosity == curiosity;
        }))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The curiosity exploration is already queued.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        ConstructionResourceStock[] resourceStocks;
        if (!this.ComputeConstructionResourceStocks(colonizedStarSystem, constructibleElement, out resourceStocks))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford instant costs.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        order.ResourceStocks = resourceStocks;
        
        order.ConstructionGameEntityGUID = this.gameEntityRepository.Target.GenerateGUID();
        if (!order.ConstructionGameEntityGUID.IsValid)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessing failed: GUID generation failed.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Pairs the curiosity with the system in a PlanetCuriosityExpeditionContext and appends the
    /// new construction at the back of the system's queue.
    /// </summary>
    private IEnumerator QueuePlanetCuriosityExpeditionProcessor(OrderQueuePlanetCuriosityExpedition order)
    {
        Game.AssertNotNull(order);
        order.Log();
        Game.Assert(this.constructibleRepository.IsAlive);
        IConstructible constructibleElement;
        if (!this.constructibleRepository.Target.TryGetValue(order.ConstructibleElementName, out constructibleElement))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: '{2}' could not be found in the Constructible repository.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ConstructibleElementName
            });
            yield break;
        }
        Game.Assert(this.gameEntityRepository.IsAlive);
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}.", new object[]
            {
                this.empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            yield break;
        }
        Curiosity curiosity;
        if (!this.gameEntityRepository.Target.TryGetValue<Curiosity>(order.CuriosityGUID, out curiosity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: the curiosity entity is not valid.", new object[]
            {
                this.empire,
                order.GetType()
            });
            yield break;
        }
        PlanetCuriosityExpeditionContext context = new PlanetCuriosityExpeditionContext(curiosity, colonizedStarSystem);
        Construction construction = new PlanetCuriosityExpeditionConstruction(order.ConstructionGameEntityGUID, constructibleElement, this.empire, context);
        this.ClientQueueConstruction(construction, context, order.ResourceStocks, false);
        yield break;
    }

    /// <summary>
    /// Uses the normal queue validation, so the duplicate checks run against the queue as it stands
    /// before the processor clears it.
    /// </summary>
    private bool QueueSingleConstructionPreprocessor(OrderQueueSingleConstruction order)
    {
        return this.QueueConstructionPreprocessor(order);
    }

    /// <summary>
    /// Empties the system's queue and then runs the normal queue processor, so on success the new
    /// construction is the only entry. The queue is cleared before the queue processor runs its own
    /// checks.
    /// </summary>
    private IEnumerator QueueSingleConstructionProcessor(OrderQueueSingleConstruction order)
    {
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogError("Order preprocessing failed because the target game entity is not valid.");
            yield break;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            Diagnostics.LogError("Order preprocessing failed because the target game entity is not a ColonizedStarSystem.");
            yield break;
        }
        this.ClearConstructionQueue<ColonizedStarSystem>(colonizedStarSystem, null);
        // The queue processor's enumerator is yielded with this same order, so it uses the stocks
        // and GUIDs the preprocessor stored on it.
        yield return this.QueueConstructionProcessor(order);
        yield break;
    }

    /// <summary>
    /// Every listed improvement must be a valid, existing StarSystemImprovement whose context is
    /// the given system; a single failure rejects the whole order. An empty list passes.
    /// </summary>
    private bool ScrapStarSystemImprovementsPreprocessor(OrderScrapStarSystemImprovements order)
    {
        Game.AssertNotNull(order);
        if (!order.StarSystemGUID.IsValid)
        {
            Game.LogError("Preprocessor failed because the star system GUID is not valid.");
            return false;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out gameEntity))
        {
            Game.LogError("Preprocessor failed because the star system could not be found in the game entity repository.");
            return false;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            Game.LogError("Preprocessor failed because the game entity is not a star system.");
            return false;
        }
        for (int i = 0; i < order.ImprovementGUIDs.Length; i++)
        {
            if (!order.ImprovementGUIDs[i].IsValid)
            {
                Game.LogError("Preprocessor failed because GUID is not valid.");
                return false;
            }
            IGameEntity improvementEntity;
            if (!this.gameEntityRepository.Target.TryGetValue(order.ImprovementGUIDs[i], out improvementEntity))
            {
                Game.LogError("Preprocessor failed because a game entity could not be found.");
                return false;
            }
            StarSystemImprovement starSystemImprovement = improvementEntity as StarSystemImprovement;
            if (starSystemImprovement == null)
            {
                Game.LogError("Preprocessor failed because the game entity is not a StarSystemImprovement");
                return false;
            }
            if (starSystemImprovement.Context.GUID != order.StarSystemGUID)
            {
                Game.LogError("Preprocessor failed because the improvement context is different from the given star system.");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// For each improvement it credits the scrap value as EmpireMoney, sends
    /// EventStarSystemImprovementScrapped, removes the improvement from the system and raises
    /// StarSystemImprovementScrapped. If a later entry fails the checks, the loop stops: earlier
    /// entries stay scrapped and the final empire refresh is skipped.
    /// </summary>
    private IEnumerator ScrapStarSystemImprovementsProcessor(OrderScrapStarSystemImprovements order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        if (!order.StarSystemGUID.IsValid)
        {
            Game.LogError("Processor failed because the star system GUID is not valid.");
            yield break;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out gameEntity))
        {
            Game.LogError("Processor failed because the star system could not be found in the game entity repository.");
            yield break;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            Game.LogError("Processor failed because the game entity is not a star system.");
            yield break;
        }

        IEventService eventService = Services.GetService<IEventService>();
        for (int i = 0; i < order.ImprovementGUIDs.Length; i++)
        {
            if (!order.ImprovementGUIDs[i].IsValid)
            {
                Game.LogError("Processor failed because GUID is not valid.");
                yield break;
            }
            IGameEntity improvementEntity;
            if (!this.gameEntityRepository.Target.TryGetValue(order.ImprovementGUIDs[i], out improvementEntity))
            {
                Game.LogError("Processor failed because a game entity could not be found.");
                yield break;
            }
            StarSystemImprovement starSystemImprovement = improvementEntity as StarSystemImprovement;
            if (starSystemImprovement == null)
            {
                Game.LogError("Processor failed because the game entity is not a StarSystemImprovement");
                yield break;
            }
            if (starSystemImprovement.Context.GUID != order.StarSystemGUID)
            {
                Game.LogError("Processor failed because the improvement context is different from the given star system.");
                yield break;
            }

            if (this.departmentOfTheTreasury != null)
            {
                // The scrap value is transferred as a positive amount, adding money to the empire.
                // Without a treasury the improvement is still removed, with no payment.
                float cost = DepartmentOfTheTreasury.GetScrapValue(this.empire, starSystemImprovement);
                this.departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, cost);
            }

            eventService.Notify(new EventStarSystemImprovementScrapped(this.empire, starSystemImprovement));
            colonizedStarSystem.RemoveStarSystemImprovement(starSystemImprovement, true);
            this.OnStarSystemImprovementScrapped(starSystemImprovement, colonizedStarSystem);
        }
        // The empire is refreshed once, after all removals, rather than once per improvement.
        this.empire.Refresh(false);
        yield break;
    }

    /// <summary>
    /// Gathers every empire's queued copy of a once-per-world wonder, picks one winner and cancels
    /// the rest. Copies held by empires with a lower index than this one are cancelled at once;
    /// copies held by higher-index empires are only marked with PrepareCancellation, and their
    /// refund is recorded in this department's map. Returns true only when this empire is the
    /// winner.
    /// </summary>
    private bool SolveWonderTie(IndustryConstructibleElement wonder)
    {
        Game.Assert(wonder.OncePerWorld);

        List<ConstructionCancelInfo> cancelInfoList = new List<ConstructionCancelInfo>();

        Game game = this.gameService.Target.Game as Game;
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];
            DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
            if (departmentOfIndustry != null)
            {
                // Empires with a lower index are passed forceUnfinished, so their copies never
                // count as finished. Only this empire's copy and copies of higher-index empires
                // with at most one turn left can win.
                DepartmentOfIndustry.ConstructionCancelInfo cancelInfo = departmentOfIndustry.BuildConstructionCancelInfo(wonder, empire.Index < this.empire.Index);
                if (cancelInfo != null)
                {
                    cancelInfoList.Add(cancelInfo);
                }
            }
        }

        Game.Assert(cancelInfoList.Count != 0);
        int highPrioEmpireIndex = this.FindBestWonderContestant(cancelInfoList);
        for (int i = 0; i < cancelInfoList.Count; i++)
        {
            if (i != highPrioEmpireIndex)
            {
                ConstructionCancelInfo cancelInfo = cancelInfoList[i];
                int index = cancelInfo.DepartmentOfIndustry.Empire.Index;
                Game.Log("[WonderDebug] [{0}] Cancelling Wonder for {1}", this.empire.Index, index);
                if (index < this.Empire.Index)
                {
                    // The cancel runs on the other empire's own department, so its instant costs
                    // and refund go back through that empire's queue and context.
                    cancelInfoList[i].DepartmentOfIndustry.ClientCancelConstruction(cancelInfo.Construction, cancelInfoList[i].Context);
                }
                else
                {
                    // The refund is computed with this empire as the empire argument and stored in
                    // this department's RefundAmountByCancelledConstructible, not in the other
                    // empire's.
                    float costRefund = DepartmentOfTheTreasury.GetRefundValue(this.empire, cancelInfo.Construction);
                    if (costRefund > 0f)
                    {
                        this.RefundAmountByCancelledConstructible[cancelInfo.Construction.ConstructibleElement.Name] = costRefund;
                    }
                    cancelInfoList[i].Construction.PrepareCancellation();
                }
            }
        }

        return this.Empire.Index == cancelInfoList[highPrioEmpireIndex].DepartmentOfIndustry.Empire.Index;
    }

    /// <summary>
    /// Returns an index into contestants. Only finished contestants qualify, and if any of them is
    /// human-controlled, AI contestants are dropped. If several remain, the one whose context has
    /// the highest NetEmpireProduction wins, and exact ties are broken by the turn number. A single
    /// contestant returns 0 without further checks.
    /// </summary>
    private int FindBestWonderContestant(List<ConstructionCancelInfo> contestants)
    {
        Game.Assert(contestants != null && contestants.Count > 0);
        int winnerIndex = 0;
        if (contestants.Count > 1)
        {
            List<int> potentialWinners = new List<int>();
            int humanPlayers = 0;
            for (int i = 0; i < contestants.Count; i++)
            {
                if (contestants[i].IsFinished)
                {
                    potentialWinners.Add(i);
                    Empire empire = contestants[i].DepartmentOfIndustry.Empire as Empire;
                    if (!empire.IsControlledByAI)
                    {
                        humanPlayers++;
                    }
                }
            }
            Game.Assert(potentialWinners.Count > 0);
            if (humanPlayers >= 1)
            {
                // Walks backward so that RemoveAt does not shift entries not yet checked.
                for (int i = potentialWinners.Count - 1; i >= 0; i--)
                {
                    int index = potentialWinners[i];
                    ConstructionCancelInfo contestant = contestants[index];
                    Empire empire = contestant.DepartmentOfIndustry.Empire as Empire;
                    if (empire.IsControlledByAI)
                    {
                        potentialWinners.RemoveAt(i);
                    }
                }
            }
            if (potentialWinners.Count == 1)
            {
                winnerIndex = potentialWinners[0];
            }
            else
            {
                // lowestEmpireNetIndustryProduction holds the current contestant's value on each
                // pass. The highest value starts at float.MinValue, so the first system always
                // becomes the leader. Contexts that are not a ColonizedStarSystem are skipped.
                float lowestEmpireNetIndustryProduction = float.MinValue;
                float highestEmpireNetIndustryProduction = float.MinValue;
                List<int> potentialWinnerWithHighestIndustry = new List<int>();
                for (int i = 0; i < potentialWinners.Count; i++)
                {
                    int id = potentialWinners[i];
                    ConstructionCancelInfo contestant = contestants[id];
                    ColonizedStarSystem colonizedStarSystem = contestant.Context as ColonizedStarSystem;
                    if (colonizedStarSystem != null)
                    {
                        lowestEmpireNetIndustryProduction = colonizedStarSystem.GetPropertyValue(SimulationProperties.Empire.NetEmpireProduction);
                        if (highestEmpireNetIndustryProduction < lowestEmpireNetIndustryProduction)
                        {
                            highestEmpireNetIndustryProduction = lowestEmpireNetIndustryProduction;
                            potentialWinnerWithHighestIndustry.Clear();
                            potentialWinnerWithHighestIndustry.Add(id);
                        }
                        else if (highestEmpireNetIndustryProduction == lowestEmpireNetIndustryProduction)
                        {
                            potentialWinnerWithHighestIndustry.Add(id);
                        }
                    }
                }
                Game.Assert(potentialWinnerWithHighestIndustry.Count > 0);
                winnerIndex = potentialWinnerWithHighestIndustry[0];
                if (potentialWinnerWithHighestIndustry.Count > 1)
                {
                    // Exact ties rotate with the turn: three contestants tied on turn 7 give 7 % 3
                    // = 1, so the second tied entry wins.
                    int proxy = ((Game)(this.gameService.Target.Game)).Turn % potentialWinnerWithHighestIndustry.Count;
                    winnerIndex = potentialWinnerWithHighestIndustry[proxy];
                }
            }
        }
        return winnerIndex;
    }

    /// <summary>
    /// One pending replacement found by the UpgradeImprovements pass: the entity holding the
    /// improvement, the improvement itself and its best upgrade. All swaps are gathered first and
    /// applied after every system has been scanned.
    /// </summary>
    private class ImprovementSwap
    {
        public ImprovementSwap(IGameEntity context, Improvement improvement, IndustryConstructibleElement constructible)
        {
            this.Context = context;
            this.Improvement = improvement;
            this.Constructible = constructible;
        }

        public IGameEntity Context { get; private set; }
        public Improvement Improvement { get; private set; }
        public IndustryConstructibleElement Constructible { get; private set; }
    }

    /// <summary>
    /// Finds the first of this empire's queues that holds the constructible and reports the
    /// construction, the queue owner, and whether the construction has at most one turn left. A
    /// queue whose owner GUID no longer resolves is skipped with a warning, and null is returned
    /// when no queue holds the constructible.
    /// </summary>
    private DepartmentOfIndustry.ConstructionCancelInfo BuildConstructionCancelInfo(IndustryConstructibleElement constructible, bool forceUnfinished = false)
    {
        if (!constructible.OncePerWorld)
        {
            Game.LogWarning("Probably a bad use of that method. Will only return the first valid result it finds.");
        }
        foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
        {
            Construction construction = pair.Value.Get(constructible);
            if (construction != null)
            {
                IGameEntity gameEntity = null;
                if (this.gameEntityRepository.Target.TryGetValue(pair.Key, out gameEntity))
                {
                    int remainingTurns;
                    float worstStock;
                    float worstCost;
                    bool checkPrerequisites;
                    DepartmentOfTheTreasury.GetRemainingTurns(this.empire, construction.ConstructionContext, construction.ConstructibleElement, construction.ConstructibleElement, construction, null, out remainingTurns, out worstStock, out worstCost, out checkPrerequisites, new string[0]);
                    // A construction counts as finished when it has one turn or fewer remaining,
                    // unless forceUnfinished is set.
                    return new DepartmentOfIndustry.ConstructionCancelInfo(construction, gameEntity, this, (!forceUnfinished && remainingTurns <= 1));
                }
                Game.LogWarning("Could not find a ColonizedStarSystem related to that queue", new object[0]);
            }
        }
        return null;
    }

    /// <summary>
    /// Only wonders reach this point, and the authorization is the result of the tie resolution.
    /// </summary>
    private bool RequestWonderAuthorization(IndustryConstructibleElement wonder)
    {
        Game.Assert(wonder.IsWonder);
        return this.SolveWonderTie(wonder);
    }

    /// <summary>
    /// Handlers are appended to a list per type, so adding the same handler twice makes it run
    /// twice. A null handler throws.
    /// </summary>
    public void AddConstructionChangeEventHandler<T>(ConstructionChangeEventHandler handler) where T : IConstructible
    {
        if (handler == null)
        {
            throw new ArgumentNullException("handler");
        }
        List<ConstructionChangeEventHandler> typeHandlers;
        if (!this.constructibleElementTypeHandlers.TryGetValue(typeof(T), out typeHandlers))
        {
            typeHandlers = new List<ConstructionChangeEventHandler>();
            this.constructibleElementTypeHandlers.Add(typeof(T), typeHandlers);
        }
        typeHandlers.Add(handler);
    }

    /// <summary>
    /// Removes one occurrence of the handler; an unknown type or handler is ignored.
    /// </summary>
    public void RemoveConstructionChangeEventHandler<T>(ConstructionChangeEventHandler handler) where T : IConstructible
    {
        if (handler == null)
        {
            throw new ArgumentNullException("handler");
        }
        List<ConstructionChangeEventHandler> typeHandlers;
        if (this.constructibleElementTypeHandlers.TryGetValue(typeof(T), out typeHandlers))
        {
            typeHandlers.Remove(handler);
        }
    }

    /// <summary>
    /// Creates an empty queue for a new owner. A second queue for the same GUID throws rather than
    /// replacing the first.
    /// </summary>
    public void AddQueueTo<T>(T context) where T : SimulationObjectWrapper, IGameEntity
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }
        if (this.constructionQueues.ContainsKey(context.GUID))
        {
            throw new ArgumentException("The context already has a construction queue.", "context");
        }
        this.constructionQueues.Add(context.GUID, new ConstructionQueue());
    }

    /// <summary>
    /// Clears the queue first, so each construction is unregistered, loses its descriptors and is
    /// disposed, and then drops the queue. An owner without a queue is ignored.
    /// </summary>
    public void RemoveQueueFrom<T>(T context) where T : SimulationObjectWrapper, IGameEntity
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }
        IGameEntity gameEntity = context;
        ConstructionQueue constructionQueue = null;
        if (this.constructionQueues.TryGetValue(gameEntity.GUID, out constructionQueue))
        {
            this.ClearConstructionQueue<T>(context, null);
            this.constructionQueues.Remove(gameEntity.GUID);
            Diagnostics.Log("[DepartmentOfIndustry] A construction queue has been removed (empire: #{0}, context: '{1}'.", new object[]
            {
                this.Empire.Index,
                context.Name
            });
        }
    }

    /// <summary>
    /// Attaches an existing queue, such as one returned by UnbindQueueFrom, to a new owner. Each
    /// construction is bound to the given empire and context, progress is recomputed, and
    /// in-progress and queued descriptors and actions are applied again. Throws if the owner
    /// already has a queue.
    /// </summary>
    public void BindQueueTo<T>(T context, Empire empire, ConstructionQueue queue) where T : SimulationObjectWrapper, IGameEntity, ICostResolutionContext
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }
        if (this.constructionQueues.ContainsKey(context.GUID))
        {
            throw new ArgumentException("The context already has a construction queue.", "context");
        }
        this.constructionQueues.Add(context.GUID, queue);
        for (int i = 0; i < queue.PendingConstructions.Count; i++)
        {
            queue.PendingConstructions[i].Bind(empire, context);
        }
        // Progress is recomputed after binding and before the descriptor loop, because
        // IsInProgress decides which descriptors and actions are applied.
        queue.UpdateConstructionsProgress();
        for (int i = 0; i < queue.PendingConstructions.Count; i++)
        {
            Construction construction = queue.PendingConstructions[i];
            if (construction.IsInProgress)
            {
                this.ApplyConstructionInProgressDescriptors(construction);
                this.ApplyConstructionQueueEntityActions(construction);
            }
            this.ApplyConstructionQueuedDescriptors(construction);
        }
    }

    /// <summary>
    /// Detaches the owner's queue and returns it, with its constructions unbound and their
    /// descriptors and actions removed. They are neither unregistered nor disposed, so BindQueueTo
    /// can reattach the queue. Returns null when the owner has no queue.
    /// </summary>
    public ConstructionQueue UnbindQueueFrom<T>(T context) where T : SimulationObjectWrapper, IGameEntity
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }
        IGameEntity gameEntity = context;
        ConstructionQueue result = null;
        if (this.constructionQueues.TryGetValue(gameEntity.GUID, out result))
        {
            this.constructionQueues.Remove(gameEntity.GUID);
            for (int i = 0; i < result.PendingConstructions.Count; i++)
            {
                Construction construction = result.PendingConstructions[i];
                if (construction.IsInProgress)
                {
                    this.RemoveConstructionInProgressDescriptors(construction);
                    this.RemoveConstructionQueueEntityActions(construction);
                }
                this.RemoveConstructionQueuedDescriptors(construction);
                construction.Unbind();
            }
            return result;
        }
        return null;
    }

    /// <summary>
    /// Finds the owner's queue by GUID and clears it; an owner without a queue is left alone.
    /// </summary>
    public void ClearConstructionQueue<T>(T context, Construction exception = null) where T : SimulationObjectWrapper, IGameEntity
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }
        IGameEntity gameEntity = context;
        ConstructionQueue constructionQueue = null;
        if (this.constructionQueues.TryGetValue(gameEntity.GUID, out constructionQueue))
        {
            this.ClearConstructionQueue(constructionQueue, exception);
        }
    }

    /// <summary>
    /// Removes every construction except the one given as exception. Unlike cancelling, this pays
    /// no refund, raises no event and does not recompute queue progress; each removed construction
    /// is unregistered, unbound and disposed. With [A, B, C] and exception B: A is removed and B
    /// shifts to slot 0, B is kept so i becomes 1, then C is removed, leaving [B].
    /// </summary>
    public void ClearConstructionQueue(ConstructionQueue constructionQueue, Construction exception = null)
    {
        int i = 0;
        while (constructionQueue.Length > i)
        {
            Construction construction = constructionQueue.PeekAt(i);
            if (construction == exception)
            {
                i++;
            }
            else
            {
                constructionQueue.Remove(construction);
                if (construction.IsInProgress)
                {
                    this.RemoveConstructionInProgressDescriptors(construction);
                    this.RemoveConstructionQueueEntityActions(construction);
                }
                this.RemoveConstructionQueuedDescriptors(construction);
                IRepositoryService<IGameEntity> gameEntityRepository = this.gameEntityRepository.Target;
                gameEntityRepository.Unregister(construction);
                construction.Unbind();
                construction.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the entity owns no queue; a null entity throws.
    /// </summary>
    public ConstructionQueue GetConstructionQueue(IGameEntity gameEntity)
    {
        if (gameEntity == null)
        {
            throw new ArgumentNullException("gameEntity");
        }
        ConstructionQueue result = null;
        if (!this.constructionQueues.TryGetValue(gameEntity.GUID, out result))
        {
            return null;
        }
        return result;
    }

    /// <summary>
    /// Throws on an invalid GUID; a valid GUID without a queue returns null.
    /// </summary>
    public ConstructionQueue GetConstructionQueue(GameEntityGUID guid)
    {
        if (!guid.IsValid)
        {
            throw new ArgumentException("Invalid guid.");
        }
        ConstructionQueue result = null;
        if (!this.constructionQueues.TryGetValue(guid, out result))
        {
            return null;
        }
        return result;
    }

    /// <summary>
    /// Public cancel keyed by the owning entity. Returns false when the entity owns no queue,
    /// otherwise the result of the private overload, which does the refunds, removal and events.
    /// </summary>
    public bool ClientCancelConstruction(Construction construction, IGameEntity context)
    {
        ConstructionQueue constructionQueue = null;
        if (!this.constructionQueues.TryGetValue(context.GUID, out constructionQueue))
        {
            Game.LogError("Skipping cancel construction because the context has no construction queue.");
            return false;
        }
        return this.ClientCancelConstruction(constructionQueue, construction, context);
    }

    /// <summary>
    /// Lazily yields each constructible available to the empire on the context, replaced by its
    /// best upgrade and filtered by category. Hidden ones are skipped, and unless DoNotCheckQueue
    /// is passed, so are those whose context has no queue or already has a matching non-stackable
    /// entry. The ignore list stops a name from being yielded twice, for example when two base
    /// elements upgrade to the same element.
    /// </summary>
    public IEnumerable<IConstructible> GetConstructibles(ICostResolutionContext context, StaticString[] categories, string[] flags)
    {
        List<StaticString> failureFlags = new List<StaticString>();
        // The ignore list is static and shared by every instance. Because this is an iterator, it
        // is cleared when enumeration begins, not when the method is called.
        DepartmentOfIndustry.GetConstructiblesIgnoreList.Clear();
        IEnumerable<IConstructible> constructibles = this.constructibleRepository.Target.GetValues();
        foreach (IConstructible constructibleElement in constructibles)
        {
            IConstructible constructible = constructibleElement;
            if (constructible.IsAvailableOnContext(this.Empire as Empire, context))
            {
                IndustryConstructibleElement industryConstructibleElement = constructible as IndustryConstructibleElement;
                if (industryConstructibleElement != null)
                {
                    failureFlags.Clear();
                    IndustryConstructibleElement bestConstructibleUpgrade = this.GetBestConstructibleUpgrade(context.SimulationObject, industryConstructibleElement, ref failureFlags);
                    if (bestConstructibleUpgrade != null)
                    {
                        constructible = bestConstructibleUpgrade;
                    }
                }
                if (categories.Contains(constructible.Category))
                {
                    if (!DepartmentOfIndustry.GetConstructiblesIgnoreList.Contains(constructible.Name))
                    {
                        if (!flags.Contains((string)ConstructionFlags.DoNotCheckQueue))
                        {
                            // The queue is found through the context's StockLocation, while the
                            // duplicate test compares each entry against the context's own GUID.
                            ConstructionQueue constructionQueue = this.GetConstructionQueue(context.StockLocation);
                            if (constructionQueue == null || constructionQueue.Contains(delegate(Construction c)
                            {
                                return c.ConstructibleElement.Name == constructible.Name && c.ConstructionContext.GUID == context.GUID && !c.ConstructibleElement.Stackable;
                            }))
                            {
                                continue;
                            }
                        }
                        // Only constructibles that are actually yielded are added to the ignore
                        // list; hidden ones are not added.
                        if (!constructible.Hidden)
                        {
                            DepartmentOfIndustry.GetConstructiblesIgnoreList.Add(constructible.Name);
                            yield return constructible;
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Filters GetConstructibles further by checking prerequisites on the context's simulation
    /// object with the same flags.
    /// </summary>
    public IEnumerable<IConstructible> GetAvailableConstructibles(ICostResolutionContext context, StaticString[] categories, params string[] flags)
    {
        foreach (IConstructible constructible in this.GetConstructibles(context, categories, flags))
        {
            if (!PrerequisiteHelper.CheckPrerequisites(context.SimulationObject, constructible, flags))
            {
                continue;
            }
            yield return constructible;
        }
        yield break;
    }

    /// <summary>
    /// Stops at the first constructible that passes its prerequisites; an empty sequence returns
    /// false.
    /// </summary>
    public bool HasAvailableConstructibles(ICostResolutionContext context, StaticString[] categories, params string[] flags)
    {
        foreach (IConstructible constructible in this.GetConstructibles(context, categories, flags))
        {
            if (PrerequisiteHelper.CheckPrerequisites(context.SimulationObject, constructible, flags))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Follows the NextUpgradeName chain from the given constructible. At each step the candidates
    /// are tried in order, and the first one found in the database whose prerequisite check does
    /// not add Discard is taken; if none qualifies, the walk stops. Returns the last accepted
    /// element, or null when the first step fails. If A lists B and B lists C, with B passing and C
    /// discarded, B is returned; lastFailureFlags keeps the flags from the last check made.
    /// </summary>
    public IndustryConstructibleElement GetBestConstructibleUpgrade(SimulationObject context, IndustryConstructibleElement constructible, ref List<StaticString> lastFailureFlags)
    {
        int upgradeSteps = 0;
        IndustryConstructibleElement industryConstructibleElement = null;
        IndustryConstructibleElement bestUpgrade = null;
        // At most nine steps are taken: ++upgradeSteps runs from 1 to 9 inside the loop, and the
        // test fails at 10. It is only evaluated while a next upgrade exists, so upgradeSteps
        // reaches 10, and the warning is logged, only when the chain goes on past nine steps.
        while (constructible.NextUpgradeName.Length > 0 && ++upgradeSteps < 10)
        {
            industryConstructibleElement = null;
            for (int i = 0; i < constructible.NextUpgradeName.Length; i++)
            {
                if (!this.constructibleElementsDatabase.TryGetValue(constructible.NextUpgradeName[i], out industryConstructibleElement))
                {
                    industryConstructibleElement = null;
                }
                else
                {
                    lastFailureFlags.Clear();
                    Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(context, industryConstructibleElement, ref lastFailureFlags, ConstructionFlags.Prerequisite);
                    if (lastFailureFlags.Contains(ConstructionFlags.Discard))
                    {
                        industryConstructibleElement = null;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            if (industryConstructibleElement == null)
            {
                break;
            }
            bestUpgrade = industryConstructibleElement;
            constructible = industryConstructibleElement;
        }
        if (upgradeSteps >= 10)
        {
            Game.LogWarning("Infinite loop detected on {0}", new object[]
            {
                (constructible != null) ? constructible.Name.ToString() : "null"
            });
        }
        return bestUpgrade;
    }

    /// <summary>
    /// Resolves services, hooks the event handler and the end-turn validator, and registers the
    /// turn passes. Each Turn_End pass names the pass before it, giving the chain
    /// CancelConstructions, UpgradeConstruction, ComputeProduction, ComputeBuildConstruction,
    /// CancelConstructionsAfterComputation and UpgradeImprovements, with CancelConstructions
    /// following ComputeUnlockResearches.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        this.gameService = Services.GetServiceWeakRef<IGameService>();
        this.eventService = Services.GetServiceWeakRef<IEventService>();
        this.gameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        this.constructibleRepository = Services.GetServiceWeakRef<IConstructibleRepositoryService>();
        this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        Game.Assert(this.endTurnService != null && this.endTurnService.IsAlive);

        this.eventService.Target.EventRaised += new EventHandler<EventRaisedEventArgs>(this.OnEventRaised);
         
        this.endTurnService.Target.RegisterValidator(new Func<bool, bool>(this.EndTurnValidator));
        
        this.constructibleElementsDatabase = Databases.GetDatabase<IndustryConstructibleElement>(true);
        this.departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        this.Empire.RegisterPass("GameClientState_Turn_Begin", "UpgradeConstruction", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_UpgradeConstruction), new string[0]);
        this.Empire.RegisterPass("GameClientState_Turn_End", "CancelConstructions", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_CancelConstructions), new string[]
        {
            "ComputeUnlockResearches"
        });
        this.Empire.RegisterPass("GameClientState_Turn_End", "UpgradeConstruction", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpgradeConstruction), new string[]
        {
            "CancelConstructions"
        });
        this.Empire.RegisterPass("GameClientState_Turn_End", "ComputeProduction", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeProduction), new string[]
        {
            "UpgradeConstruction"
        });
        this.Empire.RegisterPass("GameClientState_Turn_End", "ComputeBuildConstruction", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeBuildConstruction), new string[]
        {
            "ComputeProduction"
        });
        // The same cancel method runs a second time, after completion, so constructions whose
        // WillBeCancelled became true during ComputeBuildConstruction are removed within the same
        // turn end.
        this.Empire.RegisterPass("GameClientState_Turn_End", "CancelConstructionsAfterComputation", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_CancelConstructions), new string[]
        {
            "ComputeBuildConstruction"
        });
        this.Empire.RegisterPass("GameClientState_Turn_End", "UpgradeImprovements", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpgradeImprovements), new string[]
        {
            "CancelConstructionsAfterComputation"
        });
        yield break;
    }

    /// <summary>
    /// Unsubscribing with a new delegate works because delegates to the same method on the same
    /// instance compare equal. All queues are disposed and both dictionaries are emptied.
    /// </summary>
    protected override void OnRelease()
    {
        base.OnRelease();

        if (this.eventService != null && this.eventService.IsAlive)
        {
            this.eventService.Target.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.OnEventRaised);
        }

        this.gameService = null;
        this.eventService = null;
        this.gameEntityRepository = null;
        this.playerControllerRepository = null;
        this.constructibleRepository = null;

        if (this.endTurnService != null && this.endTurnService.IsAlive)
        {
            this.endTurnService.Target.UnregisterValidator(new Func<bool, bool>(this.EndTurnValidator));
            this.endTurnService = null;
        }

        this.constructibleElementsDatabase = null;
        foreach (ConstructionQueue constructionQueue in this.constructionQueues.Values)
        {
            constructionQueue.Dispose();
        }
        this.constructionQueues.Clear();
        this.constructibleElementTypeHandlers.Clear();
    }

    /// <summary>
    /// Calls OnLoad on every pending construction of every deserialized queue.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        foreach (ConstructionQueue constructionQueue in this.constructionQueues.Values)
        {
            foreach (Construction construction in constructionQueue.PendingConstructions)
            {
                construction.OnLoad();
            }
        }
        yield break;
    }

    /// <summary>
    /// A queue whose owner GUID no longer resolves is collected and removed after the loop, since
    /// changing a Dictionary while enumerating it throws. Constructions in the other queues receive
    /// the game through OnLoadGame.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        List<GameEntityGUID> failureList = new List<GameEntityGUID>();
        foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
        {
            GameEntityGUID guid = pair.Key;
            ConstructionQueue constructionQueue = pair.Value;
            IGameEntity gameEntity;
            if (!this.gameEntityRepository.Target.TryGetValue(guid, out gameEntity))
            {
                Game.LogError("ConstructionQueue {0} failed to retrieve its ColonizedStarSystem. It will be deleted.", new object[]
                {
                    guid
                });
                failureList.Add(pair.Key);
            }
            else
            {
                foreach (Construction construction in constructionQueue.PendingConstructions)
                {
                    construction.OnLoadGame((Game)game);
                }
            }
        }
        for (int i = 0; i < failureList.Count; i++)
        {
            GameEntityGUID id = failureList[i];
            // The failed queue is taken out of the dictionary before it is cleared, so
            // GetConstructionQueue no longer finds it.
            ConstructionQueue constructionQueue = this.constructionQueues[id];
            this.constructionQueues.Remove(id);
            this.ClearConstructionQueue(constructionQueue, null);
            while (constructionQueue.Length > 0)
            {
                Construction construction = constructionQueue.Peek();
                construction.Unbind();
                construction.Dispose();
            }
        }
        yield break;
    }

    /// <summary>
    /// Applies a validated queue order. It withdraws the instant stocks, replaces an existing entry
    /// of the same kind where required, enqueues and registers the construction, recomputes
    /// progress, and applies descriptors and actions. It then fires the change handlers and, when
    /// the owner is a system, refreshes it and sends EventConstructionQueued.
    /// </summary>
    private void ClientQueueConstruction(Construction construction, ICostResolutionContext costResolutionContext, ConstructionResourceStock[] resourceStocks = null, bool moveAtFirstPosition = false)
    {
        IConstructible constructibleElement = construction.ConstructibleElement;
        Game.AssertNotNull(constructibleElement);
        if (constructibleElement is StarSystemImprovementDefinition && ((StarSystemImprovementDefinition)constructibleElement).IsWonder && gameService.IsAlive && gameService.Target != null)
        {
            Game game = gameService.Target.Game as Game;
            Game.Log("[WonderDebug] {0} queued by {1} at turn {2}", constructibleElement.Name, this.empire.Name, game.Turn);
        }
        // The queue is found through StockLocation; the construction's own context may be a
        // different entity.
        ConstructionQueue constructionQueue = this.GetConstructionQueue(costResolutionContext.StockLocation);
        Game.AssertNotNull(constructionQueue);
        // Stocks are copied from resourceStocks by index, so it must hold at least one entry per
        // cost. Only positive stocks are withdrawn, and if a withdrawal fails the method returns
        // before enqueueing.
        if (constructibleElement.Costs != null && constructibleElement.Costs.Length > 0)
        {
            for (int i = 0; i < constructibleElement.Costs.Length; i++)
            {
                construction.CurrentStocks[i].Stock = resourceStocks[i].Stock;
                if (resourceStocks[i].Stock > 0f && !this.departmentOfTheTreasury.TryTransferResources(costResolutionContext.StockLocationSimulationObject, constructibleElement.Costs[i].ResourceName, -resourceStocks[i].Stock))
                {
                    Diagnostics.LogError("DepartmentOfIndustry.ClientQueueConstruction failed because the constructible element '{0}' ask for instant resource '{1}' that can't be retrieve.", new object[]
                    {
                        constructibleElement.Name,
                        constructibleElement.Costs[i].ResourceName
                    });
                    return;
                }
            }
        }
        // index stays -1 unless a replacement happens or the order asked for the head, and a
        // replaced entry's slot is reused. If a planet improvement for the same planet sits at
        // index 3, it is cancelled and the new one is moved to 3.
        int index = -1;
        if (constructibleElement is PlanetImprovementDefinition)
        {
            Construction replacedImprovement = constructionQueue.Get(delegate(Construction c)
            {
                return c.ConstructibleElement is PlanetImprovementDefinition && c.ConstructionContext.GUID == construction.ConstructionContext.GUID;
            });
            if (replacedImprovement != null)
            {
                index = constructionQueue.IndexOf(replacedImprovement);
                // The replaced entry goes through the normal cancel path, so its instant costs and
                // refund are returned before the new entry is added.
                this.ClientCancelConstruction(constructionQueue, replacedImprovement, replacedImprovement.ConstructionContext.StockLocation);
            }
        }
        // A decolonization replaces any decolonization already in the queue, whatever its context.
        if (constructibleElement is StarSystemDecolonizeImprovementDefinition)
        {
            Construction replacedDecolonization = constructionQueue.Get(delegate(Construction c)
            {
                return c.ConstructibleElement is StarSystemDecolonizeImprovementDefinition;
            });
            if (replacedDecolonization != null)
            {
                index = constructionQueue.IndexOf(replacedDecolonization);
                this.ClientCancelConstruction(constructionQueue, replacedDecolonization, replacedDecolonization.ConstructionContext.StockLocation);
            }
        }

        if (constructibleElement is PlanetTerraformationDefinition)
        {
            Construction replacedTerraformation = constructionQueue.Get(delegate(Construction c)
            {
                return c.ConstructibleElement is PlanetTerraformationDefinition && c.ConstructionContext.GUID == construction.ConstructionContext.GUID;
            });
            if (replacedTerraformation != null)
            {
                index = constructionQueue.IndexOf(replacedTerraformation);
                this.ClientCancelConstruction(constructionQueue, replacedTerraformation, replacedTerraformation.ConstructionContext.StockLocation);
            }
        }
        // Head placement takes priority over a slot inherited from a replacement.
        if (moveAtFirstPosition)
        {
            index = 0;
        }
        // The construction is enqueued at the back first and moved afterward, so Move is always
        // given an element that is already in the queue.
        constructionQueue.Enqueue(construction);
        if (index >= 0)
        {
            constructionQueue.Move(construction, index);
        }
        IRepositoryService<IGameEntity> gameEntityRepository = this.gameEntityRepository.Target;
        gameEntityRepository.Register(construction);
        // Progress must be recomputed before IsInProgress is read below, because the new entry may
        // now be in progress, for example after a move to the front.
        constructionQueue.UpdateConstructionsProgress();
        if (construction.IsInProgress)
        {
            this.ApplyConstructionInProgressDescriptors(construction);
            this.ApplyConstructionQueueEntityActions(construction);
        }
        this.ApplyConstructionQueuedDescriptors(construction);
        this.OnConstructionChanged(costResolutionContext, construction, ConstructionChangeEventAction.Started);
        // Only a system owner is refreshed and gets the queued event here; other owners get only
        // the change handlers.
        ColonizedStarSystem colonizedStarSystem = costResolutionContext.StockLocation as ColonizedStarSystem;
        if (colonizedStarSystem != null)
        {
            colonizedStarSystem.Refresh(false);
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventConstructionQueued(this.Empire, constructionQueue, colonizedStarSystem, construction));
        }
    }

    /// <summary>
    /// Returns instant-cost stocks to the context and pays the refund value as EmpireMoney,
    /// recording it by name. It then removes and unregisters the construction and recomputes
    /// progress, so an entry that moves up gets its in-progress descriptors and actions. Handlers
    /// and the cancel event see the construction before it is unbound and disposed. Returns false,
    /// leaving the construction queued, if returning an instant cost fails.
    /// </summary>
    private bool ClientCancelConstruction(ConstructionQueue constructionQueue, Construction construction, IGameEntity context)
    {
        SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
        Game.AssertNotNull(simulationObjectWrapper);
        if (construction.ConstructibleElement.Costs != null && construction.ConstructibleElement.Costs.Length > 0)
        {
            for (int i = 0; i < construction.CurrentStocks.Length; i++)
            {
                // Only instant costs with a positive stock are returned, as positive transfers to
                // the context's simulation object.
                if (construction.CurrentStocks[i].Stock > 0f && construction.ConstructibleElement.Costs[i].Instant && !this.departmentOfTheTreasury.TryTransferResources(simulationObjectWrapper.SimulationObject, construction.CurrentStocks[i].ResourceName, construction.CurrentStocks[i].Stock))
                {
                    Diagnostics.LogError("Order processing failed because the constructible element '{0}' ask for instant resource '{1}' that can't be retrieve.", new object[]
                    {
                        construction.ConstructibleElement.Name,
                        construction.ConstructibleElement.Costs[i].ResourceName
                    });
                    return false;
                }
            }
        }

        // A refund of zero is neither recorded nor paid; any other value, negative included, is
        // both.
        float refund = DepartmentOfTheTreasury.GetRefundValue(this.empire, construction);
        if (refund != 0f)
        {
            this.RefundAmountByCancelledConstructible[construction.ConstructibleElement.Name] = refund;
            DepartmentOfTheTreasury department = this.empire.GetAgency<DepartmentOfTheTreasury>();
            if (department != null)
            {
                department.TryTransferResources(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, refund);
            }
        }

        constructionQueue.Remove(construction);
        IRepositoryService<IGameEntity> gameEntityRepository = this.gameEntityRepository.Target;
        gameEntityRepository.Unregister(construction);
        constructionQueue.UpdateConstructionsProgress();
        // IsInProgress is read after removal and the progress update; in-progress descriptors and
        // actions are removed only if the construction still reports being in progress.
        if (construction.IsInProgress)
        {
            this.RemoveConstructionInProgressDescriptors(construction);
            this.RemoveConstructionQueueEntityActions(construction);
        }
        this.RemoveConstructionQueuedDescriptors(construction);
        this.UpdateQueueDescriptorsAndActions(constructionQueue);
        simulationObjectWrapper.Refresh(false);
        this.OnConstructionChanged(context, construction, ConstructionChangeEventAction.Cancelled);
        construction.Unbind();
        construction.Dispose();
        return true;
    }

    /// <summary>
    /// Blocks only the active player's own empire, and only when not forced. Each colony-state
    /// system with an empty queue gets an EventConstructionQueueEmpty and sets the result to false;
    /// the loop does not stop at the first, so every empty colony is reported.
    /// </summary>
    private bool EndTurnValidator(bool force)
    {
        bool result = true;
        if (this.playerControllerRepository.Target.ActivePlayerController.Empire == this.empire && !force)
        {
            foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
            {
                if (pair.Value.PendingConstructions.Count == 0)
                {
                    IGameEntity gameEntity = null;
                    if (!this.gameEntityRepository.Target.TryGetValue(pair.Key, out gameEntity))
                    {
                        Diagnostics.LogError("The game entity repository service cannot return a reference for entity guid #{0}.", new object[]
                        {
                            pair.Key.ToString()
                        });
                    }
                    else
                    {
                        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
                        if (colonizedStarSystem != null && colonizedStarSystem.State == StarSystemState.Colony)
                        {
                            this.eventService.Target.Notify(new EventConstructionQueueEmpty(this.empire, gameEntity as ColonizedStarSystem));
                            result = false;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// First calls the handlers registered for the element's exact type, then raises game events
    /// according to the action. Started has no game event here.
    /// </summary>
    private void OnConstructionChanged(IGameEntity context, Construction construction, ConstructionChangeEventAction action)
    {
        if (construction == null)
        {
            throw new ArgumentNullException("contruction");
        }
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        List<ConstructionChangeEventHandler> typeHandlers;
        if (this.constructibleElementTypeHandlers.TryGetValue(construction.ConstructibleElement.GetType(), out typeHandlers))
        {
            ConstructionChangeEventArgs e = new ConstructionChangeEventArgs(action, context, construction);
            for (int i = 0; i < typeHandlers.Count; i++)
            {
                typeHandlers[i](this, e);
            }
        }
        switch (action)
        {
            case ConstructionChangeEventAction.Completed:
                // On completion, an assigned hero gains experience from the sum of the
                // bonus-adjusted SystemProduction costs. Two such costs of 60 and 40 pass 100 to
                // the formula, while an element with no SystemProduction cost gives nothing.
                IHeroAssignation heroAssignation = context as IHeroAssignation;
                if (heroAssignation != null && heroAssignation.AssignedHero != null)
                {
                    float experienceFormula = 0f;
                    if (construction.ConstructibleElement.Costs != null)
                    {
                        for (int j = 0; j < construction.ConstructibleElement.Costs.Length; j++)
                        {
                            if (construction.ConstructibleElement.Costs[j].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
                            {
                                ICost cost = construction.ConstructibleElement.Costs[j];
                                experienceFormula += DepartmentOfTheTreasury.GetProductionCostWithBonus(construction.ConstructionContext, construction, cost);
                            }
                        }
                        if (experienceFormula > 0f)
                        {
                            heroAssignation.AssignedHero.ReceiveExperienceFromFormula(Hero.ExperienceFormulas.ConstructionComplete, experienceFormula);
                        }
                    }
                }
                IndustryConstructibleElement industryConstructibleElement = construction.ConstructibleElement as IndustryConstructibleElement;
                // One EventWonderCompleted is sent per empire in the game. Each department's
                // OnEventRaised keeps only the one addressed to its own empire, so every empire
                // removes its mapped descriptor.
                if (industryConstructibleElement != null && industryConstructibleElement.IsWonder)
                {
                    Game game = this.gameService.Target.Game as Game;
                    for (int k = 0; k < game.Empires.Length; k++)
                    {
                        this.eventService.Target.Notify(new EventWonderCompleted(game.Empires[k], this.empire, industryConstructibleElement));
                    }
                }
                break;
            case ConstructionChangeEventAction.Buyout:
                // For a custom context the buyout event names the context's StockLocation, which
                // is the entity whose queue holds the construction, instead of the target entity.
                CustomSerializableConstructionContext customContext = context as CustomSerializableConstructionContext;
                if (customContext != null)
                {
                    this.eventService.Target.Notify(new EventConstructionBuyout(this.empire, construction, customContext.StockLocation));
                }
                else
                {
                    this.eventService.Target.Notify(new EventConstructionBuyout(this.empire, construction, context));
                }
                break;
            case ConstructionChangeEventAction.Cancelled:
                this.eventService.Target.Notify(new EventConstructionCancelled(this.empire, context, construction));
                break;
        }
    }

    private void OnStarSystemImprovementScrapped(StarSystemImprovement improvement, ColonizedStarSystem system)
    {
        if (this.StarSystemImprovementScrapped != null)
        {
            this.StarSystemImprovementScrapped(this, new StarSystemImprovementScrappedEventArgs(improvement, system));
        }
    }

    /// <summary>
    /// Matches the exact event type and the addressed empire; all other events are ignored.
    /// </summary>
    private void OnEventRaised(object sender, EventRaisedEventArgs eventArgs)
    {
        Type eventType = eventArgs.RaisedEvent.GetType();
        if (eventType == typeof(EventWonderCompleted))
        {
            EventWonderCompleted wonderCompleted = (EventWonderCompleted)eventArgs.RaisedEvent;
            if (wonderCompleted.Empire.Index == this.empire.Index)
            {
                this.OnWonderCompleted((EventWonderCompleted)eventArgs.RaisedEvent);
            }
        }
    }

    /// <summary>
    /// Compares each construction's WasInProgress with IsInProgress and applies or removes
    /// in-progress descriptors and actions only when the state changed; constructions whose state
    /// stayed the same are untouched. Because it reads IsInProgress, it is called after
    /// UpdateConstructionsProgress.
    /// </summary>
    private void UpdateQueueDescriptorsAndActions(ConstructionQueue constructionQueue)
    {
        for (int i = 0; i < constructionQueue.PendingConstructions.Count; i++)
        {
            Construction construction = constructionQueue.PendingConstructions[i];
            bool hasStarted = !construction.WasInProgress && construction.IsInProgress;
            bool hasStopped = construction.WasInProgress && !construction.IsInProgress;
            if (hasStarted)
            {
                this.ApplyConstructionInProgressDescriptors(construction);
                this.ApplyConstructionQueueEntityActions(construction);
            }
            else if (hasStopped)
            {
                this.RemoveConstructionInProgressDescriptors(construction);
                this.RemoveConstructionQueueEntityActions(construction);
            }
        }
    }

    /// <summary>
    /// Adds each non-null in-progress descriptor to the context's simulation object and refreshes
    /// the empire. A null simulation object is only asserted against.
    /// </summary>
    private void ApplyConstructionInProgressDescriptors(Construction construction)
    {
        SimulationObject simulationObject = construction.ConstructionContext.SimulationObject;
        Game.AssertNotNull(simulationObject);
        for (int i = 0; i < construction.ConstructibleElement.InProgressDescriptors.Length; i++)
        {
            SimulationDescriptor simulationDescriptor = construction.ConstructibleElement.InProgressDescriptors[i];
            if (simulationDescriptor != null)
            {
                simulationObject.AddDescriptor(simulationDescriptor);
            }
        }
        this.empire.Refresh(false);
    }

    /// <summary>
    /// Unlike the apply method, this returns quietly when the context or its simulation object is
    /// missing, so cancelling or clearing such a construction does not fail here.
    /// </summary>
    private void RemoveConstructionInProgressDescriptors(Construction construction)
    {
        if (construction.ConstructionContext == null || construction.ConstructionContext.SimulationObject == null)
        {
            return;
        }
        SimulationObject simulationObject = construction.ConstructionContext.SimulationObject;
        Game.AssertNotNull(simulationObject);
        for (int i = 0; i < construction.ConstructibleElement.InProgressDescriptors.Length; i++)
        {
            SimulationDescriptor simulationDescriptor = construction.ConstructibleElement.InProgressDescriptors[i];
            if (simulationDescriptor != null)
            {
                simulationObject.RemoveDescriptor(simulationDescriptor);
            }
        }
        this.empire.Refresh(false);
    }

    /// <summary>
    /// Queued descriptors stay applied for as long as the construction is in the queue, whether or
    /// not it is in progress; RemoveConstructionQueuedDescriptors undoes them.
    /// </summary>
    private void ApplyConstructionQueuedDescriptors(Construction construction)
    {
        SimulationObject simulationObject = construction.ConstructionContext.SimulationObject;
        Game.AssertNotNull(simulationObject);
        for (int i = 0; i < construction.ConstructibleElement.QueuedDescriptors.Length; i++)
        {
            SimulationDescriptor simulationDescriptor = construction.ConstructibleElement.QueuedDescriptors[i];
            if (simulationDescriptor != null)
            {
                simulationObject.AddDescriptor(simulationDescriptor);
            }
        }
        this.empire.Refresh(false);
    }

    /// <summary>
    /// Called on every removal path, whether or not the construction was in progress, and returns
    /// quietly on a missing context.
    /// </summary>
    private void RemoveConstructionQueuedDescriptors(Construction construction)
    {
        if (construction.ConstructionContext == null || construction.ConstructionContext.SimulationObject == null)
        {
            return;
        }
        SimulationObject simulationObject = construction.ConstructionContext.SimulationObject;
        Game.AssertNotNull(simulationObject);
        for (int i = 0; i < construction.ConstructibleElement.QueuedDescriptors.Length; i++)
        {
            SimulationDescriptor simulationDescriptor = construction.ConstructibleElement.QueuedDescriptors[i];
            if (simulationDescriptor != null)
            {
                simulationObject.RemoveDescriptor(simulationDescriptor);
            }
        }
        this.empire.Refresh(false);
    }

    /// <summary>
    /// Runs only when the empire has a server player controller. It builds the element's entity
    /// action context, with the construction as argument, and posts an OrderEntityAction. A missing
    /// action definition, a context that is not an initiator, or a null action context posts
    /// nothing.
    /// </summary>
    private void ApplyConstructionQueueEntityActions(Construction construction)
    {
        if (this.empire.PlayerControllers.Server == null)
        {
            return;
        }
        EntityActionDefinition actionDefinition = construction.ConstructibleElement.ConstructionQueueEntityActionDefinition;
        if (actionDefinition == null)
        {
            return;
        }
        IEntityActionInitiator initiator = construction.ConstructionContext as IEntityActionInitiator;
        if (initiator == null)
        {
            Game.LogError("Construction context is not an IEntityActionInitiator");
            return;
        }
        EntityActionContext context = actionDefinition.BuildEntityActionContext(initiator, new object[]
        {
            construction
        });
        if (context == null)
        {
            return;
        }
        Order order = new OrderEntityAction(this.empire.Index, actionDefinition, initiator, context);
        this.empire.PlayerControllers.Server.PostOrder(order);
    }

    /// <summary>
    /// Nothing is posted here; listeners of the termination event are responsible for stopping the
    /// action.
    /// </summary>
    private void RemoveConstructionQueueEntityActions(Construction construction)
    {
        if (this.RequestConstructionQueueEntityActionsTermination != null)
        {
            this.RequestConstructionQueueEntityActionsTermination(this, construction);
        }
    }

    /// <summary>
    /// Removes the finished constructions, unbinds and disposes them, recomputes progress, and
    /// applies in-progress descriptors and actions to entries that have just started. Entries that
    /// stopped are not handled here.
    /// </summary>
    private void RemoveConstructionsFromQueue(ConstructionQueue constructionQueue, List<Construction> constructions)
    {
        for (int i = 0; i < constructions.Count; i++)
        {
            constructionQueue.Remove(constructions[i]);
            constructions[i].Unbind();
            constructions[i].Dispose();
        }
        constructionQueue.UpdateConstructionsProgress();
        for (int i = 0; i < constructionQueue.PendingConstructions.Count; i++)
        {
            Construction construction = constructionQueue.PendingConstructions[i];
            if (!construction.WasInProgress && construction.IsInProgress)
            {
                this.ApplyConstructionInProgressDescriptors(construction);
                this.ApplyConstructionQueueEntityActions(construction);
            }
        }
    }

    /// <summary>
    /// For each queue whose owner resolves and is not a locked system, walks each construction's
    /// upgrade chain and swaps the element in place while the next upgrade passes its
    /// prerequisites. Around each swap, the old element's descriptors and actions are removed and
    /// the new element's are applied, keeping the simulation in step with the element actually
    /// queued.
    /// </summary>
    private void UpdateQueuedConstructions()
    {
        foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
        {
            IGameEntity gameEntity = null;
            if (!this.gameEntityRepository.Target.TryGetValue(pair.Key, out gameEntity))
            {
                Diagnostics.LogError("The game entity repository service cannot return a reference for entity (guid: {0}).", new object[]
                {
                    pair.Key.ToString()
                });
            }
            else
            {
                SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
                if (!(simulationObjectWrapper == null))
                {
                    ColonizedStarSystem colonizedStarSystem = simulationObjectWrapper as ColonizedStarSystem;
                    if (!(colonizedStarSystem != null && colonizedStarSystem.Node.IsLocked))
                    {
                        ConstructionQueue constructionQueue = pair.Value;
                        for (int i = 0; i < constructionQueue.Length; i++)
                        {
                            Construction construction = constructionQueue.PeekAt(i);
                            IndustryConstructibleElement industryConstructibleElement = construction.ConstructibleElement as IndustryConstructibleElement;
                            IndustryConstructibleElement nextUpgrade = null;
                            int upgradeSteps = 0;
                            while (industryConstructibleElement != null && industryConstructibleElement.NextUpgradeName.Length > 0 && ++upgradeSteps < 10)
                            {
                                for (int j = 0; j < industryConstructibleElement.NextUpgradeName.Length; j++)
                                {
                                    if (!this.constructibleElementsDatabase.TryGetValue(industryConstructibleElement.NextUpgradeName[j], out nextUpgrade))
                                    {
                                        nextUpgrade = null;
                                    }
                                    else
                                    {
                                        // The shared context is reset for each candidate, so the
                                        // check sees only this construction's simulation object.
                                        this.prerequisiteContext.SimulationObject = construction.ConstructionContext.SimulationObject;
                                        this.prerequisiteContext.InterpreterContext.Clear();
                                        this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, construction.ConstructionContext.SimulationObject);
                                        if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, nextUpgrade, nextUpgrade, ConstructionFlags.PrerequisiteAsArray))
                                        {
                                            break;
                                        }
                                        nextUpgrade = null;
                                    }
                                }
                                if (nextUpgrade == null)
                                {
                                    break;
                                }

                                // IsInProgress is captured before the swap, so in-progress
                                // descriptors are re-applied only when the old element's were
                                // removed.
                                bool isInProgress = construction.IsInProgress;
                                if (isInProgress)
                                {
                                    this.RemoveConstructionInProgressDescriptors(construction);
                                }
                                
                                this.RemoveConstructionQueueEntityActions(construction);
                                this.RemoveConstructionQueuedDescriptors(construction);
                                construction.SwapConstructibleElement(nextUpgrade);

                                if (isInProgress)
                                {
                                    this.ApplyConstructionInProgressDescriptors(construction);
                                }

                                this.ApplyConstructionQueueEntityActions(construction);
                                this.ApplyConstructionQueuedDescriptors(construction);
                                industryConstructibleElement = (construction.ConstructibleElement as IndustryConstructibleElement);
                            }
                            // upgradeSteps reaches 10 only when the chain still had a next upgrade
                            // after nine swaps.
                            if (upgradeSteps >= 10)
                            {
                                Game.LogWarning("Infinite loop detected on {0}", new object[]
                                {
                                    (industryConstructibleElement != null) ? industryConstructibleElement.Name.ToString() : "null"
                                });
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the same upgrade pass at turn begin as the Turn_End UpgradeConstruction pass does at
    /// turn end.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_UpgradeConstruction(string context, string name)
    {
        this.UpdateQueuedConstructions();
        yield break;
    }

    /// <summary>
    /// Cancels each construction whose WillBeCancelled is true, using its context's StockLocation
    /// as the queue owner. The walk runs from the last index down, so removing the current entry
    /// does not shift entries still to be visited.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_CancelConstructions(string context, string name)
    {
        foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
        {
            ConstructionQueue constructionQueue = pair.Value;
            Game.AssertNotNull(constructionQueue);
            ReadOnlyCollection<Construction> constructions = pair.Value.PendingConstructions;
            Game.AssertNotNull(constructions);
            for (int i = constructions.Count - 1; i >= 0; i--)
            {
                Construction construction = constructions[i];
                Game.AssertNotNull(construction);
                if (construction.WillBeCancelled())
                {
                    this.ClientCancelConstruction(construction, construction.ConstructionContext.StockLocation);
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// For each unlocked queue, checks every pending construction: first its prerequisites, then
    /// whether each progressive stock covers its bonus-adjusted cost. A stocked construction must
    /// also afford all on-completion costs and, if it is a wonder, win the tie. It then pays those
    /// costs, converts its stocks into money and, unless bought out, empire points, and is
    /// unregistered, stripped of descriptors and announced. Finished entries are removed only after
    /// the loop, so the list being indexed does not change during it.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_ComputeBuildConstruction(string context, string name)
    {
        List<Construction> finishedConstructions = new List<Construction>();
        foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
        {
            finishedConstructions.Clear();
            ConstructionQueue constructionQueue = pair.Value;
            Game.AssertNotNull(constructionQueue);
            IGameEntity gameEntity = null;
            if (!this.gameEntityRepository.Target.TryGetValue(pair.Key, out gameEntity))
            {
                Diagnostics.LogError("The game entity repository service cannot return a reference for entity guid #{0}.", new object[]
                {
                    pair.Key.ToString()
                });
            }
            else
            {
                SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
                ColonizedStarSystem colonizedStarSystem = simulationObjectWrapper as ColonizedStarSystem;
                // Queues of locked systems are skipped this turn, and their constructions keep
                // their state.
                if (!(colonizedStarSystem != null && colonizedStarSystem.Node.IsLocked))
                {
                    ReadOnlyCollection<Construction> constructions = pair.Value.PendingConstructions;
                    for (int i = 0; i < constructions.Count; i++)
                    {
                        Construction construction = constructions[i];
                        this.prerequisiteContext.SimulationObject = construction.ConstructionContext.SimulationObject;
                        this.prerequisiteContext.InterpreterContext.Clear();
                        this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, construction.ConstructionContext.SimulationObject);

                        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, construction.ConstructibleElement, construction.ConstructibleElement, ConstructionFlags.PrerequisiteAsArray))
                        {
                            // The flag only marks the construction; it stays queued and cannot
                            // complete this turn.
                            construction.FailedToCompute = true;
                        }
                        else
                        {
                            bool isStocked = true;
                            if (construction.ConstructibleElement.Costs != null && construction.ConstructibleElement.Costs.Length > 0)
                            {
                                for (int j = 0; j < construction.ConstructibleElement.Costs.Length; j++)
                                {
                                    if (!construction.ConstructibleElement.Costs[j].Instant && !construction.ConstructibleElement.Costs[j].InstantOnCompletion)
                                    {
                                        IStock stock = construction.CurrentStocks[j];
                                        ICost cost = construction.ConstructibleElement.Costs[j];

                                        float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(construction.ConstructionContext, construction, cost);

                                        // Every progressive cost must be covered: costs of 100 and
                                        // 20 with stocks of 100 and 15 leave isStocked false.
                                        // Instant and on-completion costs take no part in this
                                        // test.
                                        isStocked &= (productionCost <= stock.Stock);
                                    }
                                }
                            }
                            if (isStocked)
                            {
                                bool canPayOnCompletion = true;
                                if (construction.ConstructibleElement.Costs != null)
                                {
                                    // All on-completion costs are tested before any is charged, so
                                    // a construction that cannot pay one of them pays none and
                                    // waits.
                                    for (int k = 0; k < construction.ConstructibleElement.Costs.Length; k++)
                                    {
                                        if (construction.ConstructibleElement.Costs[k].InstantOnCompletion)
                                        {
                                            ICost completionCost = construction.ConstructibleElement.Costs[k];

                                            float value = -DepartmentOfTheTreasury.GetProductionCostWithBonus(construction.ConstructionContext, construction, completionCost);

                                            // Affordability is tested on the queue owner's
                                            // wrapper, which is also the object that pays below.
                                            if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(simulationObjectWrapper, completionCost.ResourceName, ref value))
                                            {
                                                canPayOnCompletion = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!canPayOnCompletion)
                                {
                                    continue;
                                }
                                IndustryConstructibleElement industryConstructibleElement = construction.ConstructibleElement as IndustryConstructibleElement;
                                // The wonder tie is settled after the completion costs are known
                                // to be affordable and before they are charged, so a losing empire
                                // pays nothing here.
                                if (industryConstructibleElement != null && industryConstructibleElement.IsWonder && !this.RequestWonderAuthorization(industryConstructibleElement))
                                {
                                    continue;
                                }
                                if (construction.ConstructibleElement.Costs != null)
                                {
                                    for (int k = 0; k < construction.ConstructibleElement.Costs.Length; k++)
                                    {
                                        if (construction.ConstructibleElement.Costs[k].InstantOnCompletion)
                                        {
                                            ICost completionCost = construction.ConstructibleElement.Costs[k];

                                            float value = -DepartmentOfTheTreasury.GetProductionCostWithBonus(construction.ConstructionContext, construction, completionCost);

                                            // Charges the amounts just tested, as negative
                                            // transfers from the queue owner.
                                            this.departmentOfTheTreasury.TryTransferResources(simulationObjectWrapper, completionCost.ResourceName, value);
                                        }
                                    }
                                }
                                // Every stock, instant ones included, is offered to the money
                                // converter; a stock whose resource has no conversion adds
                                // nothing.
                                float moneyGain = 0f;
                                for (int l = 0; l < construction.CurrentStocks.Length; l++)
                                {
                                    float convertedMoney;
                                    if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.MoneyGainOnConstructionConverterName, construction.CurrentStocks[l].ResourceName, construction.CurrentStocks[l].Stock, this.empire, out convertedMoney))
                                    {
                                        moneyGain += convertedMoney;
                                    }
                                }
                                // The total is transferred to the empire even when it is zero.
                                this.departmentOfTheTreasury.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireMoney, moneyGain);
                                // A bought-out construction, whose stocks
                                // BuyoutConstructionProcessor filled, gives money but no empire
                                // points.
                                if (!construction.IsAlreadyBoughtOut)
                                {
                                    float empirePointGain = 0f;
                                    for (int m = 0; m < construction.CurrentStocks.Length; m++)
                                    {
                                        float convertedEmpirePoints;
                                        if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.EmpirePointGainOnConstructionConverterName, construction.CurrentStocks[m].ResourceName, construction.CurrentStocks[m].Stock, this.empire, out convertedEmpirePoints))
                                        {
                                            empirePointGain += convertedEmpirePoints;
                                        }
                                    }
                                    this.departmentOfTheTreasury.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, empirePointGain);
                                }
                                // ConsiderAsCompleted is set before the owner refresh and the
                                // progress update that follow, while the construction is still in
                                // the queue.
                                construction.ConsiderAsCompleted = true;
                                finishedConstructions.Add(construction);

                                IRepositoryService<IGameEntity> gameEntityRepository = this.gameEntityRepository.Target;
                                gameEntityRepository.Unregister(construction);
                                simulationObjectWrapper.Refresh(true);
                                ConstructionQueue queue = this.GetConstructionQueue(gameEntity);
                                if (queue != null)
                                {
                                    queue.UpdateConstructionsProgress();
                                }
                                if (construction.IsInProgress)
                                {
                                    this.RemoveConstructionInProgressDescriptors(construction);
                                    this.RemoveConstructionQueueEntityActions(construction);
                                }
                                this.RemoveConstructionQueuedDescriptors(construction);
                                if (this.eventService != null && this.eventService.Target != null)
                                {
                                    this.eventService.Target.Notify(new EventConstructionCompleted(this.Empire as Empire, gameEntity, construction.ConstructibleElement));
                                }
                                this.OnConstructionChanged(construction.ConstructionContext, construction, ConstructionChangeEventAction.Completed);
                            }
                            else if (this.eventService != null && this.eventService.Target != null)
                            {
                                this.eventService.Target.Notify(new EventConstructionProgressed(this.Empire as Empire, gameEntity, construction, construction.GetProgress()));
                            }
                        }
                    }
                    this.RemoveConstructionsFromQueue(constructionQueue, finishedConstructions);
                }
            }
        }
        // The empire is refreshed once, with true, after all queues have been processed.
        this.empire.Refresh(true);
        yield break;
    }

    /// <summary>
    /// Pays each unlocked queue front to back from its owner's resources. For each progressive
    /// cost, the missing amount, capped by what the owner holds, is moved into the stock. The walk
    /// stops at the first construction left unpaid, while a fully paid one lets the remainder flow
    /// to the next entry. With a cost of 100, a stock of 30 and 50 available, 50 moves, the stock
    /// reaches 80, 20 stays unpaid, and the walk stops.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_ComputeProduction(string context, string name)
    {
        foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
        {
            IGameEntity gameEntity = null;
            if (!this.gameEntityRepository.Target.TryGetValue(pair.Key, out gameEntity))
            {
                Diagnostics.LogError("The game entity repository service cannot return a reference for entity (guid: {0}).", new object[]
                {
                    pair.Key.ToString()
                });
            }
            else
            {
                SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
                ColonizedStarSystem colonizedStarSystem = simulationObjectWrapper as ColonizedStarSystem;
                if (!(colonizedStarSystem != null && colonizedStarSystem.Node.IsLocked))
                {
                    // Both flags cover the whole queue, not one construction.
                    // hasInstantLowPriorityResource is set once a SystemTurnBased cost is met and
                    // ends the walk after that construction. productionSpent is set once any
                    // SystemProduction transfer in this queue has succeeded this turn.
                    bool hasInstantLowPriorityResource = false;
                    bool productionSpent = false;
                    ReadOnlyCollection<Construction> constructions = pair.Value.PendingConstructions;
                    for (int i = 0; i < constructions.Count; i++)
                    {
                        Construction construction = constructions[i];
                        // Reset every turn, so only a failed prerequisite check below sets it
                        // again.
                        construction.FailedToCompute = false;
                        if (construction.ConstructibleElement.Costs != null)
                        {
                            if (construction.ConstructibleElement.Costs.Length != 0)
                            {
                                this.prerequisiteContext.SimulationObject = construction.ConstructionContext.SimulationObject;
                                this.prerequisiteContext.InterpreterContext.Clear();
                                this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, construction.ConstructionContext.SimulationObject);

                                if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, construction.ConstructibleElement, construction.ConstructibleElement, ConstructionFlags.PrerequisiteAsArray))
                                {
                                    construction.FailedToCompute = true;
                                }
                                else
                                {
                                    bool fullyPaid = true;
                                    for (int j = 0; j < construction.ConstructibleElement.Costs.Length; j++)
                                    {
                                        if (!construction.ConstructibleElement.Costs[j].Instant && !construction.ConstructibleElement.Costs[j].InstantOnCompletion)
                                        {
                                            // A SystemTurnBased cost is not paid once
                                            // SystemProduction has already gone into this queue
                                            // this turn. The construction then counts as unpaid
                                            // and the walk stops.
                                            if (construction.ConstructibleElement.Costs[j].ResourceName == DepartmentOfTheTreasury.Resources.SystemTurnBased)
                                            {
                                                hasInstantLowPriorityResource = true;
                                                if (productionSpent)
                                                {
                                                    fullyPaid = false;
                                                    break;
                                                }
                                            }
                                            ResourceStock resourceStock = construction.CurrentStocks[j];

                                            StaticString resourceName = construction.ConstructibleElement.Costs[j].ResourceName;

                                            float currentStock = resourceStock.Stock;

                                            float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(construction.ConstructionContext, construction, construction.ConstructibleElement.Costs[j]);
                                            
                                            float notPaidAmount = productionCost - currentStock;
                                            if (!(notPaidAmount <= 0f))
                                            {
                                                float resourceStockValue;

                                                if (!this.departmentOfTheTreasury.TryGetResourceStockValue(simulationObjectWrapper.SimulationObject, resourceName, out resourceStockValue, false))
                                                {
                                                    Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[]
                                                    {
                                                        resourceName,
                                                        simulationObjectWrapper.SimulationObject.Name
                                                    });
                                                }
                                                else
                                                {
                                                    // Capping by the owner's holdings keeps the transfer
                                                    // within both the missing amount and the available
                                                    // resource.
                                                    float transferAmount = Math.Min(notPaidAmount, resourceStockValue);
                                                    if (this.departmentOfTheTreasury.TryTransferResources(simulationObjectWrapper.SimulationObject, resourceName, -transferAmount))
                                                    {
                                                        // Records SystemProduction spending for the
                                                        // SystemTurnBased rule above.
                                                        productionSpent |= (resourceName == DepartmentOfTheTreasury.Resources.SystemProduction);
                                                        resourceStock.Stock += transferAmount;
                                                        if (this.ResourceSpentOnConstruction != null)
                                                        {
                                                            this.ResourceSpentOnConstruction(this, new ResourceSpentOnConstructionEventArgs(construction, resourceName, transferAmount));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Diagnostics.LogWarning("Transfer of resource '{0}' is not possible.", new object[]
                                                        {
                                                            construction.ConstructibleElement.Costs[j].ResourceName
                                                        });
                                                    }
                                                    // notPaidAmount is recomputed from the stock after
                                                    // the transfer, so a failed transfer leaves the cost
                                                    // counted as unpaid.
                                                    notPaidAmount = (productionCost - resourceStock.Stock);
                                                    fullyPaid &= (notPaidAmount <= 0f);
                                                }
                                            }
                                        }
                                    }
                                    // An element flagged to consume surplus takes all remaining
                                    // SystemProduction from the owner after its own costs are
                                    // paid, using the stock value it reads as the amount.
                                    IResourceSurplusConsumer resourceSurplusConsumer = construction.ConstructibleElement as IResourceSurplusConsumer;
                                    if (resourceSurplusConsumer != null && resourceSurplusConsumer.ConsumeResourceSurplus)
                                    {
                                        float cost;
                                        if (!this.departmentOfTheTreasury.TryGetResourceStockValue(simulationObjectWrapper.SimulationObject, DepartmentOfTheTreasury.Resources.SystemProduction, out cost, false))
                                        {
                                            Diagnostics.LogWarning("Transfer of resource '{0}' is not possible.", new object[]
                                            {
                                                DepartmentOfTheTreasury.Resources.SystemProduction
                                            });
                                        }
                                        if (!this.departmentOfTheTreasury.TryTransferResources(simulationObjectWrapper.SimulationObject, DepartmentOfTheTreasury.Resources.SystemProduction, -cost))
                                        {
                                            Diagnostics.LogWarning("Transfer of resource '{0}' is not possible.", new object[]
                                            {
                                                DepartmentOfTheTreasury.Resources.SystemProduction
                                            });
                                        }
                                    }
                                    // A fully paid construction lets the walk continue to the next
                                    // entry, unless a SystemTurnBased cost was met in this queue.
                                    if (!fullyPaid || hasInstantLowPriorityResource)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Runs the upgrade pass again after the first cancellation pass and before production is paid.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpgradeConstruction(string context, string name)
    {
        this.UpdateQueuedConstructions();
        yield break;
    }

    /// <summary>
    /// Finds the best upgrade of every built improvement on unlocked systems and their colonized
    /// planets, then asks the interior department to swap each one. All swaps are gathered before
    /// any is applied, so the improvement collections are not changed while they are being
    /// enumerated.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpgradeImprovements(string context, string name)
    {
        List<StaticString> failureFlags = new List<StaticString>();
        
        DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
        
        List<ImprovementSwap> improvementSwaps = new List<ImprovementSwap>();
        foreach (ColonizedStarSystem colonizedStarSystem in departmentOfTheInterior.ColonizedStarSystems)
        {
            if (colonizedStarSystem.Node.IsLocked)
            {
                continue;
            }

            foreach (StarSystemImprovement starSystemImprovement in colonizedStarSystem.StarSystemImprovements)
            {
                IndustryConstructibleElement industryConstructibleElement = this.GetBestConstructibleUpgrade(colonizedStarSystem, starSystemImprovement.StarSystemImprovementDefinition, ref failureFlags);
                if (industryConstructibleElement != null)
                {
                    improvementSwaps.Add(new ImprovementSwap(colonizedStarSystem, starSystemImprovement, industryConstructibleElement));
                }
            }

            foreach (ColonizedPlanet colonizedPlanet in colonizedStarSystem.PlanetsColonized)
            {
                foreach (PlanetImprovement planetImprovement in colonizedPlanet.PlanetImprovements)
                {
                    IndustryConstructibleElement industryConstructibleElement = this.GetBestConstructibleUpgrade(colonizedPlanet, planetImprovement.PlanetImprovementDefinition, ref failureFlags);
                    if (industryConstructibleElement != null)
                    {
                        improvementSwaps.Add(new ImprovementSwap(colonizedPlanet, planetImprovement, industryConstructibleElement));
                    }
                }
            }
        }

        for (int n = 0; n < improvementSwaps.Count; n++)
        {
            // The context type decides which swap routine runs, and the improvement is cast to
            // match it.
            if (improvementSwaps[n].Context is ColonizedStarSystem)
            {
                departmentOfTheInterior.SwapStarSystemImprovement(improvementSwaps[n].Context as ColonizedStarSystem, improvementSwaps[n].Improvement as StarSystemImprovement, improvementSwaps[n].Constructible);
            }
            else if (improvementSwaps[n].Context is ColonizedPlanet)
            {
                departmentOfTheInterior.SwapPlanetImprovement(improvementSwaps[n].Context as ColonizedPlanet, improvementSwaps[n].Improvement as PlanetImprovement, improvementSwaps[n].Constructible);
            }
        }
        yield break;
    }
    
    /// <summary>
    /// Shared by every instance. GetConstructibles clears it when each enumeration begins and adds
    /// each name it yields.
    /// </summary>
    private static readonly List<StaticString> GetConstructiblesIgnoreList = new List<StaticString>();
}
