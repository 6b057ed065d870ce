/*
 * Runs an empire's end-of-turn upkeep for three systems: a network of roots between nodes, a stock
 * and live set of time bubbles, and the improvements built on star systems and planets.
 * End-of-turn coroutines drive the per-turn work. The server triggers rebellions. The client
 * decays roots and rechecks their connectivity, then counts time bubbles down and expires them.
 * Roots sit in one list keyed by node, and a node is connected if a recursive search through
 * owned, fully rooted nodes reaches the home system node. Time bubble counts and money upkeep live
 * as empire simulation properties, so every change writes a base value and refreshes the empire.
 * LoadTimeBubbles must run before the stock dictionary is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, System.Collections.IEnumerable
{
#pragma warning disable 1591

    /// <summary>
    /// Server end-of-turn coroutine. It raises a senate rebellion when the flag is set, then posts
    /// one order for each colonized star system whose own flag is set. As an iterator, its body
    /// runs only on the first MoveNext, and it yields nothing.
    /// </summary>
    private System.Collections.IEnumerator GameServerState_Turn_Ended_TriggerRebellions(string context, string name)
    {
        if (this.shouldTriggeRebellion)
        {
            DepartmentOfDomesticAffairs domesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
            domesticAffairs.Senate.TriggerRebellion();
        }

        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            if (colonizedStarSystem.ShouldTriggerRebellion)
            {
                // Star system rebellions are not applied here; they go through an order posted to
                // the server controller, carrying the empire index and the system GUID.
                OrderTriggerStarSystemRebellion order = new OrderTriggerStarSystemRebellion(this.empire.Index, colonizedStarSystem.GUID);

                this.empire.PlayerControllers.Server.PostOrder(order);
            }
        }


        yield break;
    }

    #region SpaceRoots

    /// <summary>
    /// Raised only after Register actually adds an entry or Unregister actually removes one, with
    /// the roots instance and this department as arguments.
    /// </summary>
    public event DepartmentOfTheInterior.RegisterSpaceRootEvent OnSpaceRootsRegistered;
    public event DepartmentOfTheInterior.UnRegisterSpaceRootEvent OnSpaceRootsUnRegistered;

    /// <summary>
    /// The wrapper is built once and stays a live view of the list, so later registrations appear
    /// in it without rebuilding.
    /// </summary>
    public ReadOnlyCollection<SpaceRoots> Roots
    {
        get
        {
            if (this.readOnlyRoots == null)
            {
                this.readOnlyRoots = this.roots.AsReadOnly();
            }

            return this.readOnlyRoots;
        }
    }

    /// <summary>
    /// Duplicates are detected by node, not by reference: a second roots object for an already
    /// registered node is rejected with a warning, and no event fires. Null input logs an error and
    /// leaves the list unchanged. The check is a linear scan over all registered roots.
    /// </summary>
    public void Register(SpaceRoots instance)
    {
        if (instance == null)
        {
            Diagnostics.LogError("Cannot register a null StarSystemRoots");
            return;
        }

        for (int i = 0; i < this.roots.Count; i++)
        {
            SpaceRoots planetRoots = this.roots[i];
            if (planetRoots.Node == instance.Node)
            {
                Diagnostics.LogWarning("An StarSystemRoots with this node is already registered");
                return;
            }
        }

        this.roots.Add(instance);
        if (this.OnSpaceRootsRegistered != null)
        {
            this.OnSpaceRootsRegistered(instance, this);
        }
    }
    
    /// <summary>
    /// List.Remove takes the first match by Equals. Unregistering an instance that was never
    /// registered, or was already removed, changes nothing and raises no event.
    /// </summary>
    public void Unregister(SpaceRoots instance)
    {
        if (instance == null)
        {
            Diagnostics.LogError("Cannot unregister a null StarSystemRoots");
            return;
        }

        bool removed = this.roots.Remove(instance);
        if (this.OnSpaceRootsUnRegistered != null && removed)
        {
            this.OnSpaceRootsUnRegistered(instance, this);
        }
    }

    public IEnumerator<SpaceRoots> GetEnumerator()
    {
        return this.roots.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.roots.GetEnumerator();
    }

    /// <summary>
    /// Roots are available to one faction affinity, or to any faction that carries the debug trait.
    /// </summary>
    public bool CanUseRoots()
    {
        return this.empire.Faction.Affinity == FactionTrait.AffinityGameplayUnfallen || this.empire.Faction.HasTrait("Debug_UnfallenTrait");
    }

    /// <summary>
    /// Collects the nodes of registered roots that are either graph neighbours of the given node or
    /// within RootingIsolatedRadius of it by distance; the node itself is excluded. For example,
    /// with radius 5, a root node at distance 4 counts even with no graph link, while one at
    /// distance 6 counts only if linked. Unlike the connectivity search, this does not check
    /// ownership or rooting state.
    /// </summary>
    public List<GameNode> GetRootedNeighbours(GameNode node)
    {
        List<GameNode> rootedNeighbours = new List<GameNode>();
        float rootingRadius = this.empire.RootingIsolatedRadius;
        List<GameNode> graphNeighbours = new List<GameNode>();
        node.FillNeighbours(this.empire, ref graphNeighbours);
        for (int i = 0; i < this.roots.Count; i++)
        {
            SpaceRoots spaceRoots = this.roots[i];
            if (spaceRoots.Node != node && (graphNeighbours.Contains(spaceRoots.Node) || node.GetDistance(spaceRoots.Node) <= rootingRadius))
            {
                rootedNeighbours.Add(spaceRoots.Node);
            }
        }
        return rootedNeighbours;
    }

    /// <summary>
    /// Starts each query with a fresh visited list, so results of earlier queries never leak into
    /// this one.
    /// </summary>
    public bool IsNodeConnectedToRootNetwork(GameNode node)
    {
        float rootingRadius = this.empire.RootingIsolatedRadius;
        List<GameNode> ignoreNodes = new List<GameNode>();
        return this.IsNodeConnectedToRootNetwork(node, ref ignoreNodes, rootingRadius);
    }

    /// <summary>
    /// Depth-first search toward the home system node. Candidates are the node's graph neighbours
    /// plus any registered root node within the radius that is not yet visited. Each candidate is
    /// marked visited before its checks, so a node rejected here is never retried from another
    /// branch. A branch is followed only through nodes whose roots this empire owns and are not
    /// still being rooted. Recursion depth can grow with the number of reachable nodes.
    /// </summary>
    private bool IsNodeConnectedToRootNetwork(GameNode node, ref List<GameNode> ignoreNodes, float rootingRadius)
    {
        // The home node counts as connected at once when it is the starting node; reached as a
        // candidate, it must first pass the ownership and rooting checks below.
        if (this.HomeSystemNode == node)
        {
            return true;
        }
        List<GameNode> candidateNodes = new List<GameNode>();
        node.FillNeighbours(this.empire, ref candidateNodes);
        for (int i = 0; i < this.roots.Count; i++)
        {
            GameNode rootNode = this.roots[i].Node;
            if (rootNode != node && !candidateNodes.Contains(rootNode))
            {
                float distance = node.GetDistance(rootNode);
                if (distance <= rootingRadius && !ignoreNodes.Contains(rootNode))
                {
                    candidateNodes.Add(rootNode);
                }
            }
        }
        for (int j = 0; j < candidateNodes.Count; j++)
        {
            GameNode gameNode = candidateNodes[j];
            if (ignoreNodes.Contains(gameNode))
            {
                continue;
            }
            ignoreNodes.Add(gameNode);
            if (gameNode.Roots.Owner != this.empire)
            {
                continue;
            }
            if (gameNode.Roots.IsBeingRooted)
            {
                continue;
            }
            if (this.IsNodeConnectedToRootNetwork(gameNode, ref ignoreNodes, rootingRadius))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the registered roots at a node, or null if there is none. Register keeps nodes
    /// unique, so the first match is the only one.
    /// </summary>
    private SpaceRoots GetRootingEntityAtNode(GameNode node)
    {
        for (int i = 0; i < this.roots.Count; i++)
        {
            SpaceRoots spaceRoots = this.roots[i];
            if (spaceRoots.Node == node)
            {
                return spaceRoots;
            }
        }
        return null;
    }

    /// <summary>
    /// Client end-of-turn coroutine. Every root except the home node's decays by the empire's
    /// per-turn rooting decrease, and connectivity is then recomputed on the decayed state. The
    /// reverse loop keeps the indices of unvisited entries valid if an entry is removed during the
    /// pass.
    /// </summary>
    private System.Collections.IEnumerator GameClientState_Turn_End_UpdateRootsDecayAndConnectivity(string context, string name)
    {
        if (this.CanUseRoots())
        {
            float rootingDecreasePerTurn = base.Empire.GetPropertyValue(SimulationProperties.Empire.RootingDecreasePerTurn);
            for (int j = this.roots.Count - 1; j >= 0; j--)
            {
                SpaceRoots spaceRoots = this.roots[j];
                if (spaceRoots.Node != this.HomeSystemNode)
                {
                    spaceRoots.UpdateRootsDecay(rootingDecreasePerTurn);
                }
            }

            this.UpdateRootNetworkConnectivity();
        }
        yield break;
    }

    /// <summary>
    /// Each root that is no longer connected has its node GUID recorded and its loss hook called.
    /// Its colonized star system is unbound only if that system still belongs to the root's owner.
    /// One event listing every lost node is sent after the scan.
    /// </summary>
    private void UpdateRootNetworkConnectivity()
    {
        this.lostRootsConnectivitySystemIDs.Clear();
        for (int i = 0; i < this.roots.Count; i++)
        {
            SpaceRoots spaceRoots = this.roots[i];
            if (!this.IsNodeConnectedToRootNetwork(spaceRoots.Node))
            {
                ColonizedStarSystem colonizedStarSystem = spaceRoots.ColonizedStarSystem;
                Empire owner = spaceRoots.Owner;
                this.lostRootsConnectivitySystemIDs.Add(spaceRoots.Node.GUID);
                spaceRoots.OnLostRootsConnectivity();
                if (colonizedStarSystem != null && colonizedStarSystem.Empire == owner)
                {
                    this.UnbindStarSystem(colonizedStarSystem);
                }
                // Resetting the index restarts the scan after a loss, because unbinding a system
                // can change which other roots are connected. With the loop's increment, the next
                // entry checked is at index 1.
                i = 0;
            }
        }
        if (this.lostRootsConnectivitySystemIDs.Count > 0)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventLostRootsConnectivity(base.Empire as Empire, this.lostRootsConnectivitySystemIDs));
        }
    }

    /// <summary>
    /// Rebuilds the roots list from saved node GUIDs. A GUID that the entity repository cannot
    /// resolve is logged and skipped. A null GUID list loads nothing. Each resolved node's roots go
    /// through Register, so its node-uniqueness rule applies, and are then loaded with the game.
    /// </summary>
    private void LoadRoots(Game game)
    {
        if (this.rootedNodesGuids == null)
        {
            return;
        }
        for (int i = 0; i < this.rootedNodesGuids.Count; i++)
        {
            GameNode gameNode;
            if (!(this.gameEntityRepository.Target).TryGetValue<GameNode>(this.rootedNodesGuids[i], out gameNode))
            {
                Game.LogError("Could not retrieve entity #{0}", new object[]
                {
                    this.rootedNodesGuids[i]
                });
            }
            else
            {
                SpaceRoots roots = gameNode.Roots;
                Game.AssertNotNull(roots);
                this.Register(roots);
                roots.LoadGame(game);
            }

        }

    }

    #endregion

#  region TimeBubbles

    /// <summary>
    /// Raised after a stock change, a bubble creation or a bubble destruction, so listeners can
    /// refresh both the stock and the live list.
    /// </summary>
    public event System.Action OnTimeBubbleStockOrCollectionChanged;
    /// <summary>
    /// Same lazy, live read-only view as Roots, built with the null-coalescing assignment.
    /// </summary>
    public ReadOnlyCollection<TimeBubble> TimeBubbles
    {
        get
        {
            return this.cachedTimeBubbles ?? (this.cachedTimeBubbles = timeBubbles.AsReadOnly());
        }
    }

    /// <summary>
    /// Count per definition; any positive entry makes NotifyUnusedTimeBubble treat the empire as
    /// holding an unused bubble. It is null until LoadTimeBubbles runs, so AddBubbleToStock and
    /// NotifyUnusedTimeBubble depend on that call coming first.
    /// </summary>
    public Dictionary<TimeBubbleDefinition, int> TimeBubblesStock { get; private set; }

    public int MaximumTimeBubblesCount
    {
        get
        {
            // Math.Round rounds halves to even by default, so a property value of 2.5 gives 2 and
            // 3.5 gives 4.
            return (int)System.Math.Round(this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumTimeBubblesCount));
        }
    }

    /// <summary>
    /// The getter returns the empire's computed property value, while the setter writes the base
    /// value and refreshes the empire so dependent properties recompute. An increment therefore
    /// reads the computed value and writes the result as base.
    /// </summary>
    public int TimeBubblesCount
    {
        get
        {
            return (int)System.Math.Round(this.empire.GetPropertyValue(SimulationProperties.Empire.TimeBubblesCount));
        }
        private set
        {
            this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TimeBubblesCount, value);
            this.empire.Refresh();
        }
    }

    public int TotalTimeBubblesBuiltCount
    {
        get
        {
            return (int)System.Math.Round(this.empire.GetPropertyValue(SimulationProperties.Empire.TotalTimeBubblesBuiltCount));
        }
        private set
        {
            this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TotalTimeBubblesBuiltCount, value);
            this.empire.Refresh();
        }
    }

    /// <summary>
    /// Time bubbles are available to one faction affinity, or to any faction carrying the debug
    /// trait whose name this class holds.
    /// </summary>
    public bool CanManipulateTimeBubble()
    {
        return (this.empire.Faction.Affinity == FactionTrait.AffinityGameplayTimeLords) || this.empire.Faction.HasTrait(DebugTimeBubbleVarName);
    }

    /// <summary>
    /// Resets the stock and the idle counter on every call. Only empires that can manipulate time
    /// bubbles rebuild the stock from saved names and reload their live bubbles; the others keep an
    /// empty stock.
    /// </summary>
    public void LoadTimeBubbles()
    {
        this.TimeBubblesStock = new Dictionary<TimeBubbleDefinition, int>();
        // The registry period is clamped to at least 1, so the modulo in NotifyUnusedTimeBubble
        // never divides by zero. A stored 0 or negative value becomes 1, which means a
        // notification on every idle turn.
        notificationTimeBubbleUnusedPeriod = System.Math.Max(Runtime.Registry.GetValue<int>(NotificationTimeBubbleUnusedPeriodKey), 1);
        turnsSinceTimeBubbleIdle = 0;

        if (CanManipulateTimeBubble())
        {
            IDatabase<TimeBubbleDefinition> database = Databases.GetDatabase<TimeBubbleDefinition>();

            if (this.timeBubbleStockByName != null)
            {
                foreach (KeyValuePair<string, int> pair in timeBubbleStockByName)
                {
                    // Saved entries with zero or negative counts are dropped, as are names the
                    // definition database returns null for.
                    if (pair.Value > 0)
                    {
                        TimeBubbleDefinition value;
                        value = database.GetValue(pair.Key);
                        if (value != null)
                        {
                            TimeBubblesStock.Add(value, pair.Value);
                        }
                    }
                }
              }
            // Each live bubble is loaded against this empire and re-registered in the entity
            // repository; the time bubble repository is not touched here.
            for (int i = 0; i < this.TimeBubbles.Count; i++)
            {
                this.TimeBubbles[i].Load((Empire)base.Empire);
                this.gameEntityRepository.Target.Register(this.TimeBubbles[i]);
            }
        }
    }

    /// <summary>
    /// A missing key is created with the given amount, and an existing one is adjusted by it.
    /// TimeBubblesCount moves by the amount either way, while the all-time built count grows only
    /// for positive amounts. For example, stock 3 and a call with -1 leaves stock 2, lowers
    /// TimeBubblesCount by 1 and leaves the built total unchanged.
    /// </summary>
    public void AddBubbleToStock(TimeBubbleDefinition definition, int stock = 1)
    {
        if (!TimeBubblesStock.ContainsKey(definition))
        {
            TimeBubblesStock.Add(definition, stock);
        }
        else
        {
            TimeBubblesStock[definition] += stock;
        }

        this.TimeBubblesCount += stock;
        if (stock > 0)
            this.TotalTimeBubblesBuiltCount += stock;
        
        if (this.OnTimeBubbleStockOrCollectionChanged != null)
        {
            this.OnTimeBubbleStockOrCollectionChanged();
        }
    }

    /// <summary>
    /// Builds a bubble from its definition, loads it and runs its creation hook. It refreshes the
    /// star system node if there is one, then adds the bubble to the list and both repositories.
    /// The money upkeep is re-summed before any event goes out. Every colonized star system at the
    /// node's position gets a creation event naming its own empire and this one. Neither the stock
    /// nor TimeBubblesCount changes here.
    /// </summary>
    public void CreateTimeBubble(GameEntityGUID guid, TimeBubbleDefinition definition, GameNode node)
    {
        TimeBubble tbub = definition.CreateTimeBubble(guid, this.empire, node);

        tbub.Load(this.empire);
        tbub.OnBubbleCreated();
        if (tbub.StarSystemNode != null)
        {
            tbub.StarSystemNode.Refresh();
        }

        this.timeBubbles.Add(tbub);
        this.gameEntityRepository.Target.Register(tbub);
        this.timeBubbleRepo.Target.Register(tbub);

        UpdateTimeBubblesUpkeep();

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        IEnumerable<ColonizedStarSystem> entityByPosition = colonizedStarSystemRepositoryService.GetValues(node.NodePosition);
        foreach (ColonizedStarSystem cs in entityByPosition)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventTimeBubbleCreated(cs.Empire, this.Empire, node, tbub));
        }

        if (this.OnTimeBubbleStockOrCollectionChanged != null)
        {
            this.OnTimeBubbleStockOrCollectionChanged();
        }
    }

    /// <summary>
    /// A bubble whose empire index differs from this empire's is logged and left untouched.
    /// Otherwise the bubble is unregistered from both repositories before its destruction hook,
    /// released and disposed. It is then dropped from the list, TimeBubblesCount goes down by one,
    /// and the upkeep is re-summed without it.
    /// </summary>
    public void DestroyTimeBubble(TimeBubble timeBubble)
    {
        if (timeBubble.Empire.Index != this.empire.Index)
        {
            Diagnostics.LogError("Empire {0} does not own time bubble '{1}'", new object[]
            {
                this.empire.Index,
                timeBubble.Definition.Name
            });
            return;
        }

        this.gameEntityRepository.Target.Unregister(timeBubble);
        this.timeBubbleRepo.Target.Unregister(timeBubble);
        timeBubble.OnBubbleDestroyed();
        if (timeBubble.StarSystemNode != null)
        {
            timeBubble.StarSystemNode.Refresh();
        }
        timeBubble.Release();
        timeBubble.Dispose();
        this.timeBubbles.Remove(timeBubble);
        this.TimeBubblesCount--;

        UpdateTimeBubblesUpkeep();

        if (this.OnTimeBubbleStockOrCollectionChanged != null)
        {
            this.OnTimeBubbleStockOrCollectionChanged();
        }
    }

    /// <summary>
    /// Sums the base upkeep value of every live bubble into the empire's base upkeep, so two
    /// bubbles with 10 and 15 give 25. With no bubbles the base becomes 0.
    /// </summary>
    private void UpdateTimeBubblesUpkeep()
    {
        float baseValue = 0.0f;
        for (int i = 0; i < this.TimeBubbles.Count; i++)
        {
            TimeBubble timeBubble = this.TimeBubbles[i];
            baseValue += timeBubble.SimulationObject.GetPropertyBaseValue(SimulationProperties.Empire.EmpireTimeBubblesMoneyUpkeep);
        }
        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.EmpireTimeBubblesMoneyUpkeep, baseValue);
        this.empire.Refresh();
    }

    /// <summary>
    /// Client end-of-turn coroutine. The reverse loop is needed because DestroyTimeBubble removes
    /// from the list being walked, and the live read-only view reflects each removal at once. The
    /// empire upkeep is re-summed once after all bubbles are processed, then the unused-bubble
    /// check runs.
    /// </summary>
    private System.Collections.IEnumerator GameClientState_Turn_End_UpdateTimeBubbles(string context, string name)
    {
        if (this.CanManipulateTimeBubble())
        {
            for (int i = this.TimeBubbles.Count - 1; i >= 0; i--)
            {
                TimeBubble timeBubble = this.TimeBubbles[i];
                timeBubble.TurnRemaining--;
                // A bubble expires when its remaining turns reach zero or below; one that reached
                // 1 at the start of this turn expires now.
                if (timeBubble.TurnRemaining <= 0)
                {
                    // The expiry event is sent only while the event service reference is still
                    // alive; the bubble is destroyed either way.
                    if (this.eventService.IsAlive)
                    {
                        this.eventService.Target.Notify(new EventTimeBubbleExpired(timeBubble.Empire, timeBubble.Empire, timeBubble.GameNode, timeBubble));
                    }
                    this.DestroyTimeBubble(timeBubble);
                }
                else
                {
                    // Surviving bubbles compound their upkeep each turn. Base 10 with a multiplier
                    // of 1.5 becomes 15 after one turn and 22.5 after two.
                    float baseValue = timeBubble.SimulationObject.GetPropertyBaseValue(SimulationProperties.Empire.EmpireTimeBubblesMoneyUpkeep);
                    baseValue *= timeBubble.GetPropertyValue(TimeBubble.UpkeepMultiplierPropertyName);
                    timeBubble.SetPropertyBaseValue(SimulationProperties.Empire.EmpireTimeBubblesMoneyUpkeep, baseValue);
                    timeBubble.Refresh();
                }
            }

            this.UpdateTimeBubblesUpkeep();

            // display unused time bubble notification
            this.NotifyUnusedTimeBubble();
        }

        yield break;
    }

    /// <summary>
    /// Returns true only when an unused-bubble event was actually sent. Idle turns are counted from
    /// zero, and an event fires whenever the count is a multiple of the period. With a period of 3,
    /// events come on idle turns 1, 4 and 7. Any turn with no positive stock resets the count, so
    /// the next idle turn notifies at once.
    /// </summary>
    private bool NotifyUnusedTimeBubble()
    {
        bool result = false;
        if (this.CanManipulateTimeBubble())
        {
            bool bubbleIdle = false;
            foreach (KeyValuePair<TimeBubbleDefinition, int> pair in this.TimeBubblesStock)
            {
                if (pair.Value > 0)
                {
                    bubbleIdle = true;
                    break;
                }
            }
            if (bubbleIdle)
            {
                if (this.turnsSinceTimeBubbleIdle % notificationTimeBubbleUnusedPeriod == 0)
                {
                    IEventService eventService = Services.GetService<IEventService>();
                    if (eventService != null)
                    {
                        eventService.Notify(new EventTimeBubbleUnused(base.Empire));
                        result = true;
                    }
                }
                this.turnsSinceTimeBubbleIdle++;
            }
            else
            {
                this.turnsSinceTimeBubbleIdle = 0;
            }
        }
        return result;
    }

#  endregion  // TimeBubbles

    /// <summary>
    /// Looks only among active colonized systems at the home node's position, not lost ones. It
    /// returns null when there is no home node or no system there.
    /// </summary>
    public ColonizedStarSystem HomeSystem
    {
        get
        {
            if (this.HomeSystemNode == null)
            {
                return null;
            }
            return this.GetStarSystem(this.HomeSystemNode.NodePosition, false);
        }
    }

    public StarSystemNode HomeSystemNode { get; set; }

    public bool AllSystemsSiegeDirty { get; set; }

    private Game Game { get; set; }

    /// <summary>Retrieves the colonized star system at the specified position.</summary>
    /// <param name="position">The position of the colonized star system.</param>
    /// <returns>The colonized star system at the specified position or <c>null</c> if none is found.</returns>
    public ColonizedStarSystem GetStarSystem(NodePosition position, bool searchInLostSystems = false)
    {
        Game.AssertNotNull(this.starSystems);
        for (int i = 0; i < this.starSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.starSystems[i];
            Game.AssertNotNull(colonizedStarSystem);
            if (colonizedStarSystem.NodePosition == position)
            {
                return colonizedStarSystem;
            }
        }
        // Lost systems are searched only after the active list misses, so an active system wins if
        // both hold the same position.
        if (searchInLostSystems)
        {
            Game.AssertNotNull(this.starSystemsLost);
            for (int i = 0; i < this.starSystemsLost.Count; i++)
            {
                ColonizedStarSystem colonizedStarSystem = this.starSystemsLost[i];
                Game.AssertNotNull(colonizedStarSystem);
                if (colonizedStarSystem.NodePosition == position)
                {
                    return colonizedStarSystem;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The replacement reuses the removed improvement's GUID, so anything that refers to that GUID
    /// now reaches the new improvement. It is added with creation left true, so its creation-time
    /// descriptors, temporary effects and eternal registration all apply.
    /// </summary>
    public void SwapStarSystemImprovement(ColonizedStarSystem starSystem, StarSystemImprovement previousStarsystemImprovement, IConstructible newStarSystemConstructible)
    {
        GameEntityGUID gUID = previousStarsystemImprovement.GUID;
        starSystem.RemoveStarSystemImprovement(previousStarsystemImprovement, true);
        StarSystemImprovement starSystemImprovement = this.CreateStarSystemImprovement(newStarSystemConstructible, gUID, starSystem);
        this.AddStarSystemImprovement(starSystem, starSystemImprovement);
    }

    /// <summary>
    /// RemovePlanetImprovement unregisters the old entity before CreatePlanetImprovement registers
    /// the new one under the same GUID, so the two never sit in the repository together.
    /// </summary>
    public void SwapPlanetImprovement(ColonizedPlanet planet, PlanetImprovement previousPlanetImprovement, IConstructible newPlanetConstructible)
    {
        GameEntityGUID gUID = previousPlanetImprovement.GUID;
        this.RemovePlanetImprovement(planet, previousPlanetImprovement);
        PlanetImprovement planetImprovement = this.CreatePlanetImprovement(newPlanetConstructible, gUID);
        this.AddPlanetImprovement(planet, planetImprovement);
    }

    /// <summary>
    /// The new improvement is registered in the entity repository on creation. It receives
    /// descriptors in this order: the shared improvement class descriptor, the one named by its
    /// subcategory, then the definition's own descriptors with nulls skipped.
    /// </summary>
    public StarSystemImprovement CreateStarSystemImprovement(IConstructible constructibleElement, GameEntityGUID starSystemImprovementGUID, ColonizedStarSystem colonizedStarSystem)
    {
        StarSystemImprovementDefinition starSystemImprovementDefinition = constructibleElement as StarSystemImprovementDefinition;
        StarSystemImprovement starSystemImprovement = new StarSystemImprovement(starSystemImprovementGUID, starSystemImprovementDefinition);
        this.gameEntityRepository.Target.Register(starSystemImprovement);
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
        if (database != null)
        {
            SimulationDescriptor descriptor = null;
            if (database.TryGetValue("ClassImprovement", out descriptor))
            {
                starSystemImprovement.AddDescriptor(descriptor, false);
            }
            SimulationDescriptor subCategoryDescriptor = null;
            if (database.TryGetValue(starSystemImprovement.StarSystemImprovementDefinition.SubCategory, out subCategoryDescriptor))
            {
                starSystemImprovement.AddDescriptor(subCategoryDescriptor, false);
            }
        }
        foreach (SimulationDescriptor descriptor in starSystemImprovementDefinition.Descriptors)
        {
            if (descriptor == null)
            {
                continue;
            }
            starSystemImprovement.AddDescriptor(descriptor, false);
        }
        ICostResolutionContext costResolutionContext = colonizedStarSystem;
        float productionCost = 0f;
        // Only system-production costs count toward ProductionCost, each with bonuses resolved
        // against the colonized star system. For example, costs of 100 production and 50 of
        // another resource give the bonus-adjusted 100 alone. A definition without costs gives 0.
        if (starSystemImprovementDefinition.Costs != null)
        {
            for (int i = 0; i < starSystemImprovementDefinition.Costs.Length; i++)
            {
                if (starSystemImprovementDefinition.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
                {
                    productionCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, starSystemImprovementDefinition, starSystemImprovementDefinition.Costs[i], null);
                }
            }
        }
        starSystemImprovement.SetPropertyBaseValue("ProductionCost", productionCost);
        return starSystemImprovement;
    }

    /// <summary>
    /// Adding and refreshing always happen, and unique tags are recorded on the uniques object when
    /// it exists. Passing creation as false skips the one-time steps: star system descriptors on
    /// the node, temporary effects and eternal registration.
    /// </summary>
    public void AddStarSystemImprovement(ColonizedStarSystem colonizedStarSystem, StarSystemImprovement starSystemImprovement, bool creation = true)
    {
        colonizedStarSystem.AddStarSystemImprovement(starSystemImprovement);
        colonizedStarSystem.Refresh();
        if (starSystemImprovement.StarSystemImprovementDefinition.HasUniqueTags && this.uniques != null && this.uniques.SimulationObject != null)
        {
            this.uniques.SimulationObject.Tags.AddTag(starSystemImprovement.StarSystemImprovementDefinition.UniqueTags);
        }
        if (creation)
        {
            SimulationDescriptor[] starSystemDescriptors = starSystemImprovement.StarSystemImprovementDefinition.StarSystemDescriptors;
            if (starSystemDescriptors != null)
            {
                for (int i = 0; i < starSystemDescriptors.Length; i++)
                {
                    SimulationDescriptor descriptor = starSystemDescriptors[i];
                    colonizedStarSystem.Node.SimulationObject.AddDescriptor(descriptor);
                }
            }
            if (starSystemImprovement.StarSystemImprovementDefinition.TemporaryEffects != null)
            {
                DepartmentOfDevelopment departmentOfDevelopment = base.Empire.GetAgency<DepartmentOfDevelopment>();
                // Without a DepartmentOfDevelopment, the temporary effects are logged and skipped,
                // and the rest of the method still runs.
                if (departmentOfDevelopment == null)
                {
                    Diagnostics.LogError("Empire {0} cannot apply the temporary effects of improvement {1} as it has no DepartmentOfDevelopment", new object[]
                    {
                        this.empire.Index,
                        starSystemImprovement.Name
                    });
                }
                else
                {
                    for (int j = 0; j < starSystemImprovement.StarSystemImprovementDefinition.TemporaryEffects.Length; j++)
                    {
                        departmentOfDevelopment.StartTemporaryEffect(starSystemImprovement.StarSystemImprovementDefinition.TemporaryEffects[j], colonizedStarSystem, new object[0]);
                    }
                }
            }
            if (starSystemImprovement.IsEternal)
            {
                Game.Assert(this.eternalService != null && this.eternalService.IsAlive);
                this.eternalService.Target.RegisterEternalImprovement(starSystemImprovement);
            }
        }
    }

    /// <summary>
    /// Registers the recipe improvement and gives it the shared improvement class descriptor when
    /// the database has one.
    /// </summary>
    public RecipeImprovement CreateRecipeImprovement(IConstructible constructibleElement, GameEntityGUID recipeImprovementGUID)
    {
        Recipe recipeDefinition = constructibleElement as Recipe;
        RecipeImprovement recipeImprovement = new RecipeImprovement(recipeImprovementGUID, recipeDefinition);
        this.gameEntityRepository.Target.Register(recipeImprovement);
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
        if (database != null)
        {
            SimulationDescriptor descriptor = null;
            if (database.TryGetValue("ClassImprovement", out descriptor))
            {
                recipeImprovement.AddDescriptor(descriptor, false);
            }
        }
        foreach (SimulationDescriptor simulationDescriptor in recipeImprovement.GetDescriptors())
        {
            recipeImprovement.AddDescriptor(simulationDescriptor, false);
        }
        return recipeImprovement;
    }

    public void AddRecipeImprovement(ColonizedStarSystem starSystem, RecipeImprovement recipeImprovement)
    {
        starSystem.AddRecipeImprovement(recipeImprovement, false);
    }

    /// <summary>
    /// Builds like a star system improvement but with no subcategory descriptor and no production
    /// cost.
    /// </summary>
    public PlanetImprovement CreatePlanetImprovement(IConstructible constructibleElement, GameEntityGUID planetImprovementGUID)
    {
        PlanetImprovementDefinition planetImprovementDefinition = constructibleElement as PlanetImprovementDefinition;
        PlanetImprovement planetImprovement = new PlanetImprovement(planetImprovementGUID, planetImprovementDefinition);
        this.gameEntityRepository.Target.Register(planetImprovement);
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
        if (database != null)
        {
            SimulationDescriptor descriptor = null;
            if (database.TryGetValue("ClassImprovement", out descriptor))
            {
                planetImprovement.AddDescriptor(descriptor, false);
            }
        }
        foreach (SimulationDescriptor descriptor in planetImprovementDefinition.Descriptors)
        {
            if (descriptor == null)
            {
                continue;
            }
            planetImprovement.AddDescriptor(descriptor, false);
        }
        return planetImprovement;
    }

    /// <summary>
    /// The entity is unregistered even when the planet does not hold it. The return value comes
    /// only from the planet's removal.
    /// </summary>
    public bool RemovePlanetImprovement(ColonizedPlanet planet, PlanetImprovement planetImprovement)
    {
        this.gameEntityRepository.Target.Unregister(planetImprovement);
        return planet.RemovePlanetImprovement(planetImprovement);
    }

    public void AddPlanetImprovement(ColonizedPlanet planet, PlanetImprovement planetImprovement)
    {
        planet.AddPlanetImprovement(planetImprovement);
    }

    /// <summary>
    /// Gives each affinity's population as a percentage of the total. A population of 40 with 10 of
    /// one affinity gives 25 for that affinity. A total of zero or less returns an empty dictionary
    /// before any division happens.
    /// </summary>
    public Dictionary<Cyrotor.StaticString, float> GetAffinityScores()
    {
		Dictionary<Cyrotor.StaticString, float> affinityScoreDictionary = new Dictionary<Cyrotor.StaticString, float>();
		float number = this.PopulationCount;
		if (number <= 0f)
		{
			return affinityScoreDictionary;
		}
		foreach (KeyValuePair<Cyrotor.StaticString, Population> affinityPopulation in this.PopulationsByAffinity)
		{
			affinityScoreDictionary.Add(affinityPopulation.Key, affinityPopulation.Value.Count / number * 100f);
		}
		return affinityScoreDictionary;
    }
}
#pragma warning restore 1591
