/*
 * Keeps every colonized star system and outpost, grouped by the galaxy node it sits on, and
 * derives each node's influencing system from their influence radii. BindServices, Load and
 * LoadGame must run before influence queries: BindServices reads the falloff exponent, and
 * LoadGame gathers each empire's departments and subscribes to their treasury and diplomacy
 * events. Register, Unregister and those events all end in UpdateInfluence. UpdateInfluence
 * snapshots each system's radius, assigns a winner to every node, refreshes fleets and recounts
 * influenced systems per empire. Settlement checks, portal checks, neighbour searches and outpost
 * competition read the same node-to-systems map.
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
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Collections;

/// <summary>
/// Exposes the repository through several service interfaces and enumerates every stored system,
/// node by node. Explicit-interface calls inside the class resolve to the public methods below.
/// </summary>
public class ColonizedStarSystemRepository : GameAncillary, IInfluenceService, IColonizedStarSystemRepositoryService, IColonizedStarSystemRepositoryControl, Cyrotor.Unity.Framework.IService, IRepositoryService<ColonizedStarSystem>, IEnumerable<ColonizedStarSystem>, IEnumerable
{
    /// <summary>
    /// Node position to the list of systems on that node; one node can hold several systems, such
    /// as competing outposts. This is the only state that SerializeElements writes.
    /// </summary>
    private readonly MultiMap<NodePosition, ColonizedStarSystem> colonizedStarSystems = new MultiMap<NodePosition, ColonizedStarSystem>();

    /// <summary>
    /// Raw registry value. Zero or more gives an exponent of 1 + factor; a negative value gives 1 /
    /// (1 - factor), so the exponent stays positive either way.
    /// </summary>
    private float influenceStrenghtAttenuationFactor;
    /// <summary>
    /// Flat copy of every stored system, built on first read of StarSystemsList. Register and
    /// Unregister update it only once it exists.
    /// </summary>
    private List<ColonizedStarSystem> starSystemsList;
    /// <summary>
    /// Scratch counters indexed by empire index. UpdateInfluence allocates them once and sets every
    /// slot back to zero after publishing it.
    /// </summary>
    private int[] influencedSystemsCount;
    /// <summary>
    /// Set through the BindServices callback and cleared in UnbindServices. Settlement, portal and
    /// neutral-property lookups read Target and need it bound.
    /// </summary>
    private Cyrotor.WeakReference<IPositioningService> positioningService;
    /// <summary>
    /// One entry per empire that had a DepartmentOfDefense at LoadGame. It is null until then and
    /// again after Releasing; UpdateInfluence checks IsAlive before using an entry.
    /// </summary>
    private Cyrotor.WeakReference<DepartmentOfDefense>[] departmentOfDefenseReferences;
    /// <summary>
    /// Indexed by empire index. Only MajorEmpire slots are filled, so other slots stay null, and
    /// the whole array stays null until LoadGame.
    /// </summary>
    private DepartmentOfTheInterior[] departmentOfTheInteriors;

    /// <summary>
    /// Shared scratch list and lock object for GetNeighboursAndCloseSystems. Each call leaves it
    /// empty.
    /// </summary>
    private readonly List<ColonizedStarSystem> systemsListCache = new List<ColonizedStarSystem>();

    /// <summary>
    /// Raised at the end of each UpdateInfluence, after nodes, fleets and empire counts have been
    /// refreshed.
    /// </summary>
    public event EventHandler InfluenceUpdated;

    /// <summary>
    /// Exponent of the distance falloff in TryGetInfluence. It is set in BindServices; with the
    /// default factor of 0 it is 1, which gives a linear falloff.
    /// </summary>
    public float InfluenceStrenghtPower
    {
        get;
        private set;
    }

    /// <summary>
    /// Writes no attributes; the repository's persisted state goes through SerializeElements.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// Serializes the whole node-to-systems map under one element name.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        serializer.SerializeElement<MultiMap<NodePosition, ColonizedStarSystem>>("ColonizedStarSystems", this.colonizedStarSystems);
    }

    /// <summary>
    /// Built lazily from GetValues on first access, then kept in step by Register and Unregister,
    /// so it holds the same systems as the map.
    /// </summary>
    public List<ColonizedStarSystem> StarSystemsList
    {
        get
        {
            if (starSystemsList == null)
            {
                starSystemsList = new List<ColonizedStarSystem>();
                foreach (ColonizedStarSystem colonizedStarSystem in this.GetValues())
                {
                    this.starSystemsList.Add(colonizedStarSystem);
                }
            }
            return this.starSystemsList;
        }
    }

    /// <summary>
    /// Node overload that resolves roots as well (ignoreRoots false).
    /// </summary>
    public bool TryGetInfluence(GameNode node, out ColonizedStarSystem systemWhichInfluences)
    {
        return ((IInfluenceService)this).TryGetInfluence(node.GalaxyPosition, out systemWhichInfluences, false);
    }

    /// <summary>
    /// Scans every galaxy node and scores each node's best influencer against the queried position.
    /// A node that owns the position through full rooting returns its owner's home system at once.
    /// Otherwise strength = (1 - (d / r)^power) * r. Example with power 2: r = 4 and d = 2 give a
    /// ratio of 0.5 and a strength of (1 - 0.25) * 4 = 3. Positions beyond r are skipped. The first
    /// candidate is always taken, and on a tie the earlier node keeps the win.
    /// </summary>
    public bool TryGetInfluence(GalaxyPosition position, out ColonizedStarSystem systemWhichInfluences, bool ignoreRoots = false)
    {
        // Starts at zero, but the null test below lets the first candidate win even when its
        // strength is 0, that is at exactly d = r.
        float bestStrength = 0f;
        systemWhichInfluences = null;
        GameNode[] gameNodes = base.Game.Galaxy.GameNodes;
        int nodeCount = gameNodes.Length;
        for (int index = 0; index < nodeCount; index++)
        {
            GameNode gameNode = gameNodes[index];
            // A root only counts when RootingValue is exactly 1, the owner has an interior
            // department, and the node sits at the queried position. A destroyed or missing home
            // system falls through to normal scoring.
            if (!ignoreRoots && gameNode.Roots.Owner != null && gameNode.Roots.RootingValue == 1f && this.departmentOfTheInteriors != null && gameNode.GalaxyPosition == position)
            {
                ColonizedStarSystem homeSystem = this.departmentOfTheInteriors[gameNode.Roots.Owner.Index].HomeSystem;
                if (homeSystem != null && !homeSystem.Destroyed)
                {
                    systemWhichInfluences = homeSystem;
                    return true;
                }
            }
            float influenceRadius;
            ColonizedStarSystem colonizedStarSystem;
            // Reads the LastInfluenceValue snapshots, so results are only as fresh as the last
            // UpdateInfluence.
            if (!((IInfluenceService)this).TryGetInfluenceRadius(new NodePosition(index), out colonizedStarSystem, out influenceRadius))
            {
                continue;
            }
            global::Game.Assert(influenceRadius > 0f);
            // The squared distance is compared first, so nodes out of range never reach the Sqrt
            // and Pow.
            float squareMagnitude = (position - gameNode.GalaxyPosition).SquareMagnitude;
            if (squareMagnitude > influenceRadius * influenceRadius)
            {
                continue;
            }
            float distanceRatio = (float)Math.Sqrt((double)squareMagnitude) / influenceRadius;
            float strength = (1f - (float)Math.Pow((double)distanceRatio, (double)this.InfluenceStrenghtPower)) * influenceRadius;
            // The comparison is strict, so on equal strength the node with the lower index keeps
            // the win.
            if (systemWhichInfluences == null || strength > bestStrength)
            {
                systemWhichInfluences = colonizedStarSystem;
                bestStrength = strength;
            }
        }
        return systemWhichInfluences != null;
    }

    /// <summary>
    /// Picks, among the live systems stored on one node, the one with the largest positive
    /// LastInfluenceValue and returns that value as the radius. It returns false when the node has
    /// no entry, or when every system is destroyed, non-positive or excluded. On equal values the
    /// first in the list wins.
    /// </summary>
    public bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius)
    {
        systemWhichInfluences = null;
        maximumInfluenceRadius = 0f;
        List<ColonizedStarSystem> nodeSystems;
        if (!this.colonizedStarSystems.TryGetValue(nodePosition, out nodeSystems))
        {
            return false;
        }
        int i = nodeSystems.Count;
        for (int index = 0; index < i; index++)
        {
            ColonizedStarSystem colonizedStarSystem = nodeSystems[index];
            if (colonizedStarSystem.Destroyed)
            {
                continue;
            }
            // A system whose own NodePosition differs from the map key takes part only if
            // CanInfluenceOthers is set; otherwise it is logged and skipped.
            if (colonizedStarSystem.NodePosition != nodePosition && !colonizedStarSystem.CanInfluenceOthers)
            {
                global::Game.Log("[MinorFactions] Ignoring {0} because it cannot influence others.", new object[]
                {
                    colonizedStarSystem.LocalizedName
                });
            }
            else
            {
                float lastInfluenceValue = colonizedStarSystem.LastInfluenceValue;
                if (lastInfluenceValue <= 0f)
                {
                    continue;
                }
                if (systemWhichInfluences == null || lastInfluenceValue > maximumInfluenceRadius)
                {
                    systemWhichInfluences = colonizedStarSystem;
                    maximumInfluenceRadius = lastInfluenceValue;
                }
            }
        }
        return systemWhichInfluences != null;
    }

    /// <summary>
    /// Same selection as the three-argument overload, plus the winner's
    /// SystemNextInfluenceRadiusEstimation property. The estimate stays 0 when there is no winner.
    /// </summary>
    public bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius, out float nextInfluenceRadiusEstimation)
    {
        nextInfluenceRadiusEstimation = 0f;
        if (((IInfluenceService)this).TryGetInfluenceRadius(nodePosition, out systemWhichInfluences, out maximumInfluenceRadius))
        {
            global::Game.AssertNotNull(systemWhichInfluences);
            nextInfluenceRadiusEstimation = systemWhichInfluences.GetPropertyValue(SimulationProperties.StarSystem.SystemNextInfluenceRadiusEstimation);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Posts a capture order for each colony whose conversion progress toward its influencer's
    /// owner has reached 1. The colony must have an empire and a colony influencer with an empire.
    /// The influencer's owner must differ from the colony's empire and have CanAutoConvertSystem
    /// above 0.
    /// </summary>
    void IColonizedStarSystemRepositoryControl.RefreshInfluenceConversion()
    {
        foreach (ColonizedStarSystem colonizedStarSystem in this)
        {
            if (colonizedStarSystem.State != StarSystemState.Colony)
            {
                continue;
            }
            if (colonizedStarSystem.Empire == null)
            {
                continue;
            }
            ColonizedStarSystem systemWhichInfluences = colonizedStarSystem.SystemWhichInfluences;
            if (systemWhichInfluences == null || systemWhichInfluences.Empire == null)
            {
                continue;
            }
            if (systemWhichInfluences.State != StarSystemState.Colony)
            {
                continue;
            }
            // A colony already under its own or a friendly influence is never converted.
            if (colonizedStarSystem.InfluenceState == ColonizedStarSystem.ColonizedInfluenceState.OwnerFriend || colonizedStarSystem.InfluenceState == ColonizedStarSystem.ColonizedInfluenceState.Owner)
            {
                continue;
            }
            if (systemWhichInfluences.InfluenceOwner == colonizedStarSystem.Empire)
            {
                continue;
            }
            if (systemWhichInfluences.InfluenceOwner.GetPropertyValue(SimulationProperties.Empire.CanAutoConvertSystem) <= 0f)
            {
                continue;
            }
            // Progress is measured against the influencing system's InfluenceOwner, which is also
            // the empire named in the order below.
            float influenceConversionProgress = colonizedStarSystem.GetInfluenceConversionProgress(systemWhichInfluences.InfluenceOwner);
            if (influenceConversionProgress < 1f)
            {
                continue;
            }
            global::Game.AssertNotNull(colonizedStarSystem.Empire.PlayerControllers.Server);
            // The order goes through the server controller of the colony's current empire, not the
            // capturing one.
            OrderCaptureStarSystemWithInfluence order = new OrderCaptureStarSystemWithInfluence(colonizedStarSystem.Empire.Index, colonizedStarSystem, systemWhichInfluences.InfluenceOwner);
            colonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(order);
        }
    }

    /// <summary>
    /// Full recompute. The order of the steps matters: radii are snapshotted first, because every
    /// later TryGetInfluence reads LastInfluenceValue. Node winners are assigned next, then every
    /// live fleet is refreshed, and finally per-empire influenced counts are rebuilt and the event
    /// is raised.
    /// </summary>
    public void UpdateInfluence()
    {
        // Reading the property builds starSystemsList if needed, so the field can be indexed
        // directly below.
        int systemCount = this.StarSystemsList.Count;
        for (int i = 0; i < systemCount; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.starSystemsList[i];
            colonizedStarSystem.LastInfluenceValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceRadius);
        }
        // Each node runs a full TryGetInfluence scan over all nodes, so this step costs nodes
        // squared.
        foreach (GameNode gameNode in base.Game.Galaxy.GameNodes)
        {
            this.UpdateNodeInfluence(gameNode);
        }
        if (this.departmentOfDefenseReferences != null)
        {
            for (int j = 0; j < this.departmentOfDefenseReferences.Length; j++)
            {
                Cyrotor.WeakReference<DepartmentOfDefense> weakReference = this.departmentOfDefenseReferences[j];
                global::Game.AssertNotNull(weakReference);
                if (weakReference.IsAlive)
                {
                    DepartmentOfDefense target = weakReference.Target;
                    global::Game.AssertNotNull(target);
                    for (int k = 0; k < target.Fleets.Count; k++)
                    {
                        target.Fleets[k].RefreshInfluence();
                    }
                }
            }
        }
        // The array is sized once from EmpiresCount on the first call and reused afterwards.
        if (this.influencedSystemsCount == null)
        {
            this.influencedSystemsCount = new int[base.Game.EmpiresCount];
        }
        // Counts, per influencing empire, the systems it influences that belong to someone else.
        // Destroyed systems are left out, and so are Lost systems unless they are in decay.
        // Example: an empire 0 system whose influencer belongs to empire 1 adds 1 to slot 1.
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> nodeEntry in this.colonizedStarSystems)
        {
            int l = 0;
            int count = nodeEntry.Value.Count;
            while (l < count)
            {
                ColonizedStarSystem countedSystem = nodeEntry.Value[l];
                if (!countedSystem.Destroyed && (countedSystem.State != StarSystemState.Lost || countedSystem.IsInDecay))
                {
                    if (!(countedSystem.SystemWhichInfluences == null) && !(countedSystem.SystemWhichInfluences.Empire == null))
                    {
                        if (!(countedSystem.SystemWhichInfluences.Empire == countedSystem.Empire))
                        {
                            this.influencedSystemsCount[countedSystem.SystemWhichInfluences.Empire.Index]++;
                        }
                    }
                }
                l++;
            }
        }
        // Each count is written as the empire's base property and the empire is refreshed, then
        // the slot is reset to 0 so the next call starts from zero.
        int m = 0;
        int empireCount = this.influencedSystemsCount.Length;
        while (m < empireCount)
        {
            Empire empire = base.Game.Empires[m];
            empire.SetPropertyBaseValue(SimulationProperties.Empire.InfluencedSystemsCount, (float)this.influencedSystemsCount[m]);
            empire.Refresh(false);
            this.influencedSystemsCount[m] = 0;
            m++;
        }
        if (this.InfluenceUpdated != null)
        {
            this.InfluenceUpdated(this, new EventArgs());
        }
    }

    /// <summary>
    /// Only changes to the SystemInfluence resource trigger a recompute; other resource changes are
    /// ignored.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
    {
        if (eventArgs.ResourceDefinition.Name != DepartmentOfTheTreasury.Resources.SystemInfluence)
        {
            return;
        }
        ((IInfluenceService)this).UpdateInfluence();
    }

    /// <summary>
    /// Any diplomatic state change triggers a full recompute, since influence state depends on
    /// relations between empires.
    /// </summary>
    private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
    {
        ((IInfluenceService)this).UpdateInfluence();
    }

    /// <summary>
    /// Stores the node's winner only when that winner's empire sees the node at visibility layer 3
    /// or above; otherwise the node's influencer is cleared. The setter runs only when the value
    /// actually changes.
    /// </summary>
    private void UpdateNodeInfluence(GameNode gameNode)
    {
        ColonizedStarSystem systemWhichInfluences;
        if (((IInfluenceService)this).TryGetInfluence(gameNode, out systemWhichInfluences) && (int)gameNode.Visibility.GetLayer(systemWhichInfluences.Empire) >= 3)
        {
            if (gameNode.SystemWhichInfluences != systemWhichInfluences)
            {
                gameNode.SetSystemWhichInfluences(systemWhichInfluences);
            }
            return;
        }
        if (gameNode.SystemWhichInfluences != null)
        {
            gameNode.SetSystemWhichInfluences(null);
        }
    }

    /// <summary>
    /// Raised from Register and Unregister with the added or removed system.
    /// </summary>
    public event CollectionChangeEventHandler OnColonizedStarSystemCollectionChanged;

    public event EventHandler<EntityVisibilityLayerChangedEventArgs> OnColonizedStarSystemVisibilityChanged;

    public event EventHandler<StarSystemStateChangedEventArgs> OnColonizedStarSystemStateChanged;

    /// <summary>
    /// Returns the live map itself, so changes made through it bypass the cached list, the event
    /// subscriptions and the influence recompute that Register does.
    /// </summary>
    public MultiMap<NodePosition, ColonizedStarSystem> Unsafe_ColonizedStarSystems
    {
        get
        {
            return this.colonizedStarSystems;
        }
    }

    /// <summary>
    /// Coroutine that binds the base, then the positioning service through a callback, then reads
    /// the falloff setting and publishes this instance under two service interfaces.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        yield return base.BindService<IPositioningService>(delegate (Cyrotor.WeakReference<IPositioningService> s)
        {
            this.positioningService = s;
        });
        this.influenceStrenghtAttenuationFactor = Runtime.Registry.GetValue<float>("Gameplay/Empire/InfluenceStrenghtAttenuationFactor", 0f);
        // Example: factor 1 gives an exponent of 2, factor -1 gives 1 / 2 = 0.5, and factor 0
        // gives 1.
        this.InfluenceStrenghtPower = ((this.influenceStrenghtAttenuationFactor >= 0f) ? (1f + this.influenceStrenghtAttenuationFactor) : (1f / (1f - this.influenceStrenghtAttenuationFactor)));
        global::Game.AssertNotNull(serviceContainer);
        serviceContainer.AddService<IColonizedStarSystemRepositoryService>(this);
        serviceContainer.AddService<IInfluenceService>(this);
        yield break;
    }

    /// <summary>
    /// After the base load, finishes each deserialized system. It subscribes the same visibility
    /// and state handlers that Register attaches, and registers the system in the game entity
    /// repository under its GUID.
    /// </summary>
    public override IEnumerator Load(Archive archive)
    {
        yield return base.Load(archive);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        foreach (ColonizedStarSystem colonizedStarSystem in this)
        {
            colonizedStarSystem.Load();
            colonizedStarSystem.Node.Visibility.OnLayerChanged += this.ColonizedStarSystem_OnVisibilityLayerChanged;
            colonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_StateChanged;
            // The Contains check keeps a GUID from being registered twice.
            if (!gameEntityRepositoryService.Contains(colonizedStarSystem.GUID))
            {
                gameEntityRepositoryService.Register(colonizedStarSystem);
            }
        }
        yield break;
    }

    /// <summary>
    /// Gathers per-empire departments before the systems' own LoadGame runs. It keeps weak
    /// references to defense departments, subscribes to treasury and diplomacy events, and stores
    /// each major empire's interior department at its empire index.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        List<Cyrotor.WeakReference<DepartmentOfDefense>> defenseReferences = new List<Cyrotor.WeakReference<DepartmentOfDefense>>();
        // Sized by the major empire count but indexed by the loop index over all empires, so the
        // slot for an empire is its position in game.Empires.
        this.departmentOfTheInteriors = new DepartmentOfTheInterior[game.MajorEmpiresCount];
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];
            DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
            if (departmentOfDefense != null)
            {
                defenseReferences.Add(new Cyrotor.WeakReference<DepartmentOfDefense>(departmentOfDefense));
            }
            DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            if (departmentOfTheTreasury != null)
            {
                departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            if (departmentOfForeignAffairs != null)
            {
                departmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
            }
            MajorEmpire majorEmpire = empire as MajorEmpire;
            if (majorEmpire != null)
            {
                this.departmentOfTheInteriors[i] = majorEmpire.GetAgency<DepartmentOfTheInterior>();
            }
        }
        // Only empires that had a defense department appear here, so positions in this array need
        // not match empire indexes.
        this.departmentOfDefenseReferences = defenseReferences.ToArray();
        // Runs after the departments are stored, once game-wide references are in place.
        foreach (ColonizedStarSystem colonizedStarSystem in this)
        {
            colonizedStarSystem.LoadGame(game);
        }
        yield break;
    }

    /// <summary>
    /// Undoes BindServices: drops the positioning reference and withdraws both published service
    /// interfaces before unbinding the base.
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        this.positioningService = null;
        global::Game.AssertNotNull(serviceContainer);
        serviceContainer.RemoveService<IColonizedStarSystemRepositoryService>();
        serviceContainer.RemoveService<IInfluenceService>();
        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// First pass detaches this repository's handlers and releases every system. A second pass then
    /// disposes them all and empties each list, and the map is cleared last, so every system is
    /// released before any is disposed.
    /// </summary>
    public override void PreRelease()
    {
        base.PreRelease();
        // The node and visibility checks skip unsubscribing for systems whose node was never set.
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> nodeEntry in this.colonizedStarSystems)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in nodeEntry.Value)
            {
                if (colonizedStarSystem.Node != null && colonizedStarSystem.Node.Visibility != null)
                {
                    colonizedStarSystem.Node.Visibility.OnLayerChanged -= this.ColonizedStarSystem_OnVisibilityLayerChanged;
                }
                colonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_StateChanged;
                colonizedStarSystem.Release();
            }
        }
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> nodeEntry in this.colonizedStarSystems)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in nodeEntry.Value)
            {
                colonizedStarSystem.Dispose();
            }
            nodeEntry.Value.Clear();
        }
        this.colonizedStarSystems.Clear();
    }

    /// <summary>
    /// Returns the stored list itself rather than a copy, or null when the node has no entry.
    /// </summary>
    public List<ColonizedStarSystem> GetValuesAsAList(NodePosition position)
    {
        List<ColonizedStarSystem> result;
        if (!this.colonizedStarSystems.TryGetValue(position, out result))
        {
            return null;
        }
        return result;
    }

    /// <summary>
    /// Lazy and empty when the node has no entry. The count is read again on every step, so items
    /// added during iteration are reached.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetValues(NodePosition position)
    {
        List<ColonizedStarSystem> nodeSystems;
        if (!this.colonizedStarSystems.TryGetValue(position, out nodeSystems))
        {
            yield break;
        }
        int previousIndex;
        for (int index = 0; index < nodeSystems.Count; index = previousIndex + 1)
        {
            yield return nodeSystems[index];
            previousIndex = index;
        }
        yield break;
    }

    /// <summary>
    /// Lazy walk over every node's list, re-reading each list's count on every step.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetValues()
    {
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> nodeEntry in this.colonizedStarSystems)
        {
            int previousIndex;
            for (int index = 0; index < nodeEntry.Value.Count; index = previousIndex + 1)
            {
                yield return nodeEntry.Value[index];
                previousIndex = index;
            }
        }
        yield break;
    }

    /// <summary>
    /// Resolves through the empire's index.
    /// </summary>
    public ColonizedStarSystem GetValue(Empire empire, NodePosition position)
    {
        return ((IColonizedStarSystemRepositoryService)this).GetValue(empire.Index, position);
    }

    /// <summary>
    /// Returns the first system on the node whose empire has the given index, or null when the node
    /// has no entry or no system matches.
    /// </summary>
    public ColonizedStarSystem GetValue(int empireIndex, NodePosition position)
    {
        List<ColonizedStarSystem> nodeSystems;
        if (!this.colonizedStarSystems.TryGetValue(position, out nodeSystems))
        {
            return null;
        }
        for (int index = 0; index < nodeSystems.Count; index++)
        {
            if (nodeSystems[index].Empire.Index == empireIndex)
            {
                return nodeSystems[index];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear scan over every stored system; null when no GUID matches.
    /// </summary>
    public ColonizedStarSystem GetValue(GameEntityGUID guid)
    {
        IEnumerable<ColonizedStarSystem> values = this.GetValues();
        foreach (ColonizedStarSystem colonizedStarSystem in values)
        {
            if (colonizedStarSystem.GUID == guid)
            {
                return colonizedStarSystem;
            }
        }
        return null;
    }

    /// <summary>
    /// Lazily yields the systems on each node one link away. A system needs an owning empire, and
    /// across a WormholeLink it is yielded only when its empire has wormhole technology. A node
    /// reached by two links is visited twice.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetNeighbours(GameNode gameNode)
    {
        int index = 0;
        while (index < gameNode.Links.Count)
        {
            Link link = gameNode.Links[index];
            // A link joins two nodes; the end that is not gameNode is taken as the neighbour.
            GameNode neighbouringNode = (link.ExtremityNode1 == gameNode) ? link.ExtremityNode2 : link.ExtremityNode1;
            foreach (ColonizedStarSystem neighbour in this.GetValues(neighbouringNode.NodePosition))
            {
                Empire neighbourEmpire = neighbour.Empire;
                if (neighbourEmpire != null)
                {
                    if (!(link is WormholeLink) || neighbourEmpire.HasWormholeTechnology)
                    {
                        yield return neighbour;
                    }
                }
            }
            index = index + 1;
        }
        yield break;
    }

    /// <summary>
    /// Returns a fresh array: the link neighbours first, then any other owned, live, non-Lost
    /// system elsewhere in range. To count, the system's empire must see gameNode at visibility 1
    /// or more, and gameNode must lie within that system's own NeighbourRadius.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetNeighboursAndCloseSystems(GameNode gameNode)
    {
        ColonizedStarSystem[] result;
        // The lock guards the shared cache list, so concurrent callers cannot mix their results.
        lock (this.systemsListCache)
        {
            // AddRange runs the lazy neighbour query to completion here. Duplicates among link
            // neighbours are kept; only the distance-based additions below are deduplicated.
            this.systemsListCache.AddRange(this.GetNeighbours(gameNode));
            foreach (ColonizedStarSystem colonizedStarSystem in this)
            {
                if (colonizedStarSystem.Node != gameNode)
                {
                    if (colonizedStarSystem.State != StarSystemState.Lost && !colonizedStarSystem.Destroyed)
                    {
                        if (colonizedStarSystem.Empire != null)
                        {
                            if ((byte)gameNode.Visibility[colonizedStarSystem.Empire] >= 1)
                            {
                                if (gameNode.GetDistance(colonizedStarSystem.Node) <= colonizedStarSystem.NeighbourRadius)
                                {
                                    if (!this.systemsListCache.Contains(colonizedStarSystem))
                                    {
                                        this.systemsListCache.Add(colonizedStarSystem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The result is copied out before clearing, because the cache is reused by the next
            // call.
            ColonizedStarSystem[] closeSystems = this.systemsListCache.ToArray();
            this.systemsListCache.Clear();
            result = closeSystems;
        }
        return result;
    }

    /// <summary>
    /// Breadth-first search from start, ring by ring, adding each distinct major empire that holds
    /// a colony within maxIterations steps. If such a colony sits fewer than minIterations - 1
    /// steps away, the list is cleared and the search stops. The caller's list is not cleared
    /// first, and when minIterations exceeds maxIterations it is left as it was.
    /// </summary>
    public void FillMajorNeighbours(GameNode start, int minIterations, int maxIterations, List<Empire> neighbours)
    {
        if (minIterations > maxIterations)
        {
            return;
        }
        List<GameNode> currentRing = new List<GameNode>();
        List<GameNode> nextRing = new List<GameNode>();
        List<NodePosition> visitedPositions = new List<NodePosition>();
        currentRing.Add(start);
        visitedPositions.Add(start.NodePosition);
        // Pass i scans the ring at distance i - 1. Example with min 2 and max 3: a major colony on
        // start itself (i = 1) empties the list; rings at distance 1 to 3 (i = 2 to 4) add
        // empires.
        for (int i = 1; i <= maxIterations + 1; i++)
        {
            for (int j = 0; j < currentRing.Count; j++)
            {
                // The last pass only scans its ring and does not expand further.
                if (i < maxIterations + 1)
                {
                    foreach (GameNode gameNode in currentRing[j].GetNeighbours(false, 0))
                    {
                        if (!visitedPositions.Contains(gameNode.NodePosition))
                        {
                            visitedPositions.Add(gameNode.NodePosition);
                            nextRing.Add(gameNode);
                        }
                    }
                }
                List<ColonizedStarSystem> nodeSystems;
                if (this.colonizedStarSystems.TryGetValue(currentRing[j].NodePosition, out nodeSystems))
                {
                    for (int k = 0; k < nodeSystems.Count; k++)
                    {
                        ColonizedStarSystem colonizedStarSystem = nodeSystems[k];
                        if (colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.Empire is MajorEmpire)
                        {
                            if (i < minIterations)
                            {
                                neighbours.Clear();
                                return;
                            }
                            if (!neighbours.Contains(colonizedStarSystem.Empire))
                            {
                                neighbours.Add(colonizedStarSystem.Empire);
                            }
                        }
                    }
                }
            }
            // The two lists are swapped and the old one cleared, so no ring list is allocated per
            // pass.
            List<GameNode> previousRing = currentRing;
            currentRing = nextRing;
            nextRing = previousRing;
            nextRing.Clear();
        }
    }

    /// <summary>
    /// Returns the first system on the node in Colony state, or false with null.
    /// </summary>
    public bool TryGetColony(NodePosition position, out ColonizedStarSystem colonizedStarSystem)
    {
        List<ColonizedStarSystem> valuesAsAList = this.GetValuesAsAList(position);
        if (valuesAsAList != null)
        {
            for (int i = 0; i < valuesAsAList.Count; i++)
            {
                if (valuesAsAList[i].State == StarSystemState.Colony)
                {
                    colonizedStarSystem = valuesAsAList[i];
                    return true;
                }
            }
        }
        colonizedStarSystem = null;
        return false;
    }

    /// <summary>
    /// True exactly when GetValue finds a system of that empire on the node.
    /// </summary>
    public bool TryGetValue(Empire empire, NodePosition position, out ColonizedStarSystem colonizedStarSystem)
    {
        colonizedStarSystem = ((IColonizedStarSystemRepositoryService)this).GetValue(empire, position);
        return colonizedStarSystem != null;
    }

    public bool TryGetValue(int empireIndex, NodePosition position, out ColonizedStarSystem colonizedStarSystem)
    {
        colonizedStarSystem = ((IColonizedStarSystemRepositoryService)this).GetValue(empireIndex, position);
        return colonizedStarSystem != null;
    }

    /// <summary>
    /// Counts every system stored on the node, whatever its state.
    /// </summary>
    public int GetNumberOfColonizedStarSystemsOnNode(NodePosition nodePosition)
    {
        List<ColonizedStarSystem> nodeSystems;
        if (this.colonizedStarSystems.TryGetValue(nodePosition, out nodeSystems))
        {
            return nodeSystems.Count;
        }
        return 0;
    }

    /// <summary>
    /// Fails on nodes that are not star systems, on nodes already holding a colony, and when the
    /// empire already has an outpost there. Each failure adds its flag to failureInfos. Outposts of
    /// other empires do not block, so several empires can contest one node.
    /// </summary>
    public bool CanSettleOutpost(Empire empire, NodePosition position, List<FailureInfo> failureInfos = null)
    {
        GameNode gameNode = this.positioningService.Target.GetGameNode(position);
        StarSystemNode starSystemNode = gameNode as StarSystemNode;
        if (starSystemNode == null)
        {
            FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
            return false;
        }
        // GetValues is an iterator and never null; an empty node is allowed at once.
        IEnumerable<ColonizedStarSystem> values = this.GetValues(position);
        if (values == null || !values.Any<ColonizedStarSystem>())
        {
            return true;
        }
        using (IEnumerator<ColonizedStarSystem> enumerator = values.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ColonizedStarSystem colonizedStarSystem = enumerator.Current;
                if (colonizedStarSystem.State == StarSystemState.Colony)
                {
                    FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                    return false;
                }
                if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.Empire == empire)
                {
                    FailureInfo.Add(FailureFlags.MaximumOnePlanetPerOutpost, failureInfos);
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Throws on a null planet. The node check comes first, and the &amp;&amp; means IsColonizable
    /// adds no failure flags when the node check already failed.
    /// </summary>
    public bool CanSettleOutpost(Empire empire, Planet planet, List<FailureInfo> failureInfos = null)
    {
        if (planet == null)
        {
            throw new ArgumentNullException("planet");
        }
        return this.CanSettleOutpost(empire, planet.StarSystemNode.NodePosition, failureInfos) && planet.IsColonizable(empire, failureInfos);
    }

    /// <summary>
    /// Looks up the reference empire's own system on the node and asks that system's empire
    /// treasury for the stock; false when the empire has no system there.
    /// </summary>
    public bool TryGetResourceStockValue(Empire referenceEmpire, NodePosition position, StaticString resourceName, out float stockValue, bool silent = false)
    {
        stockValue = 0f;
        ColonizedStarSystem value = ((IColonizedStarSystemRepositoryService)this).GetValue(referenceEmpire, position);
        if (value == null)
        {
            return false;
        }
        DepartmentOfTheTreasury departmentOfTheTreasury = value.Empire.GetAgency<DepartmentOfTheTreasury>();
        return departmentOfTheTreasury.TryGetResourceStockValue(value, resourceName, out stockValue, silent);
    }

    /// <summary>
    /// ReferenceValue reads the property from the reference empire's system on the node. When that
    /// empire has none, it recurses once with NeutralValue, which reads the star system node's own
    /// simulation object. An empty property name throws.
    /// </summary>
    public float GetPropertyValue(Empire referenceEmpire, NodePosition position, StaticString propertyName, ColonizedStarSystemRepository.GetPropertyMethod method = ColonizedStarSystemRepository.GetPropertyMethod.ReferenceValue)
    {
        if (StaticString.IsNullOrEmpty(propertyName))
        {
            throw new NullReferenceException("propertyName");
        }
        ColonizedStarSystem value = this.GetValue(referenceEmpire, position);
        switch (method)
        {
        case ColonizedStarSystemRepository.GetPropertyMethod.ReferenceValue:
            if (value != null)
            {
                return value.GetPropertyValue(propertyName);
            }
            return this.GetPropertyValue(referenceEmpire, position, propertyName, ColonizedStarSystemRepository.GetPropertyMethod.NeutralValue);
        case ColonizedStarSystemRepository.GetPropertyMethod.NeutralValue:
            {
                StarSystemNode starSystemNode = this.positioningService.Target.GetGameNode(position) as StarSystemNode;
                global::Game.AssertNotNull(starSystemNode);
                return starSystemNode.SimulationObject.GetPropertyValue(propertyName);
            }
        case ColonizedStarSystemRepository.GetPropertyMethod.HigherValue:
            throw new NotImplementedException();
        case ColonizedStarSystemRepository.GetPropertyMethod.LowerValue:
            throw new NotImplementedException();
        default:
            throw new ArgumentOutOfRangeException("method");
        }
    }

    /// <summary>
    /// Both ends must have a portal that the empire may use, as NodeHasPortal decides.
    /// </summary>
    public bool CanUseSystemPortals(Empire empire, NodePosition start, NodePosition goal)
    {
        return this.NodeHasPortal(empire, start) && this.NodeHasPortal(empire, goal);
    }

    /// <summary>
    /// Walks the map's value lists by index, re-reading each count, the same way GetValues does.
    /// </summary>
    public IEnumerator<ColonizedStarSystem> GetEnumerator()
    {
        foreach (List<ColonizedStarSystem> systemList in this.colonizedStarSystems.Values)
        {
            int idx = 0;
            while (idx < systemList.Count)
            {
                yield return systemList[idx];

                idx++;
            }
        }
        yield break;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    /// <summary>
    /// Keys the system by its current NodePosition and keeps the cached list in step if it exists.
    /// It subscribes the visibility and state forwarders, then notifies, which also runs a full
    /// influence update.
    /// </summary>
    public void Register(ColonizedStarSystem instance)
    {
        this.colonizedStarSystems.Add(instance.NodePosition, instance);
        if (this.starSystemsList != null)
        {
            this.starSystemsList.Add(instance);
        }
        instance.Node.Visibility.OnLayerChanged += this.ColonizedStarSystem_OnVisibilityLayerChanged;
        instance.OnStarSystemStateChanged += this.ColonizedStarSystem_StateChanged;
        this.NotifyColonizedStarSystemCollectionChanged(CollectionChangeAction.Add, instance);
    }

    /// <summary>
    /// Removes the system from the map and the cached list and notifies, which recomputes
    /// influence. Event subscriptions on the instance are left as they are.
    /// </summary>
    public void Unregister(ColonizedStarSystem instance)
    {
        this.colonizedStarSystems.Remove(instance.NodePosition, instance);
        if (this.starSystemsList != null)
        {
            this.starSystemsList.Remove(instance);
        }
        this.NotifyColonizedStarSystemCollectionChanged(CollectionChangeAction.Remove, instance);
    }

    /// <summary>
    /// Counts every system on the node, whatever its state, just as
    /// GetNumberOfColonizedStarSystemsOnNode does.
    /// </summary>
    public int GetNumberOfOutpostOnNode(NodePosition position)
    {
        List<ColonizedStarSystem> list;
        if (this.colonizedStarSystems.TryGetValue(position, out list))
        {
            return list.Count;
        }
        return 0;
    }

    /// <summary>
    /// Null arguments throw. The outpost must be in Outpost state and change hands; the swap order
    /// is posted through the current owner's server controller.
    /// </summary>
    public void ServerTransferOutpost(ColonizedStarSystem outpost, Empire newOwner)
    {
        if (outpost == null)
        {
            throw new NullReferenceException("outpost");
        }
        if (newOwner == null)
        {
            throw new NullReferenceException("newOwner");
        }
        global::Game.Assert(outpost.Empire != newOwner);
        global::Game.Assert(outpost.State == StarSystemState.Outpost);
        global::Game.AssertNotNull(outpost.Empire.PlayerControllers.Server);
        global::Game.AssertNotNull(newOwner.PlayerControllers.Server);
        OrderSwapColonizedStarSystemOwner order = new OrderSwapColonizedStarSystemOwner(outpost.Empire.Index, outpost, newOwner, newOwner, false, true, false, false);
        outpost.Empire.PlayerControllers.Server.PostOrder(order);
    }

    /// <summary>
    /// Resolves outpost competition node by node. It acts only when exactly one outpost on the node
    /// has population above zero. That outpost becomes a colony, its construction queue is cleared
    /// and the result is announced. Every other outpost on the node that is not scheduled for
    /// decolonization is transferred to the winner's empire.
    /// </summary>
    void IColonizedStarSystemRepositoryControl.ServerRefreshOutpostsState()
    {
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> keyValuePair in this.colonizedStarSystems)
        {
            List<ColonizedStarSystem> value = keyValuePair.Value;
            // Filled only to count the populated outposts; the growth stock values are not read.
            Dictionary<ColonizedStarSystem, float> dictionary = new Dictionary<ColonizedStarSystem, float>();
            foreach (ColonizedStarSystem key in value)
            {
                if (key.State == StarSystemState.Outpost && key.PopulationCount > 0)
                {
                    dictionary.Add(key, key.SystemGrowthStock);
                }
            }
            ColonizedStarSystem second = null;
            // No populated outpost, or two or more, leaves the node unchanged this round.
            if (dictionary.Count == 0 || dictionary.Count > 1)
            {
                continue;
            }
            second = dictionary.Keys.ElementAt(0);
            global::Game.AssertNotNull(second);
            for (int i = value.Count - 1; i >= 0; i--)
            {
                ColonizedStarSystem colonizedStarSystem = value[i];
                if (colonizedStarSystem.State != StarSystemState.Outpost || colonizedStarSystem.IsScheduledForDecolonization)
                {
                    continue;
                }
                // The winner's branch ends in the continue below, so the winner is never passed to
                // ServerTransferOutpost.
                if (second == colonizedStarSystem)
                {
                    Order order = new OrderChangeStarSystemState(colonizedStarSystem.Empire.Index, colonizedStarSystem.GUID, StarSystemState.Colony);
                    colonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(order);
                    Order clearQueueOrder = new OrderClearConstructionQueue(colonizedStarSystem.Empire.Index, colonizedStarSystem);
                    colonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(clearQueueOrder);
                    IEventService eventService = Services.GetService<IEventService>();
                    global::Game.AssertNotNull(eventService);
                    // Losers are the empires of every other system on the node, whatever the state
                    // of that system.
                    List<Empire> loserEmpires = new List<Empire>();
                    foreach (ColonizedStarSystem otherSystem in value)
                    {
                        if (otherSystem.Empire.Index != colonizedStarSystem.Empire.Index)
                        {
                            loserEmpires.Add(otherSystem.Empire);
                        }
                    }
                    // One notification is addressed to the winner and one more to each loser, all
                    // naming the same winner and loser list.
                    eventService.Notify(new EventOutpostCompetitionEnded(colonizedStarSystem.Empire, colonizedStarSystem, colonizedStarSystem.Empire, loserEmpires));
                    using (List<Empire>.Enumerator loserEnumerator = loserEmpires.GetEnumerator())
                    {
                        while (loserEnumerator.MoveNext())
                        {
                            Empire ignoredByEmpire = loserEnumerator.Current;
                            eventService.Notify(new EventOutpostCompetitionEnded(ignoredByEmpire, colonizedStarSystem, colonizedStarSystem.Empire, loserEmpires));
                        }
                        continue;
                    }
                }
                // Example: outposts of empires A, B and C share a node and only B's is populated.
                // B's becomes a colony, and A's and C's are handed to B unless they are scheduled
                // for decolonization.
                this.ServerTransferOutpost(colonizedStarSystem, second.Empire);
            }
        }
    }

    /// <summary>
    /// Undoes the event subscriptions made in LoadGame for every empire that still exists, and
    /// drops the defense references before base release.
    /// </summary>
    protected override void Releasing()
    {
        this.departmentOfDefenseReferences = null;
        if (base.Game.Empires != null)
        {
            for (int i = 0; i < base.Game.Empires.Length; i++)
            {
                Empire empire = base.Game.Empires[i];
                DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
                if (departmentOfTheTreasury != null)
                {
                    departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                }
                DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                if (departmentOfForeignAffairs != null)
                {
                    departmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
                }
            }
        }
        base.Releasing();
    }

    /// <summary>
    /// True when the empire can use a portal on the node, either a fleet portal or a colonized
    /// system's portal. The empire must own it, or have SharePortals with its owner while able to
    /// use portals, or have SharePortalsEvenWithoutTrait with its owner.
    /// </summary>
    private bool NodeHasPortal(Empire empire, NodePosition position)
    {
        GameNode gameNode = this.positioningService.Target.GetGameNode(position);
        if (gameNode == null)
        {
            return false;
        }
        // Fleet portals count only when the node is not in an encounter. System portals below are
        // checked either way.
        if (!gameNode.IsInEncounter)
        {
            if (gameNode.FleetPortalEmpireIndexes.Count > 0)
            {
                for (int i = 0; i < gameNode.FleetPortalEmpireIndexes.Count; i++)
                {
                    int portalEmpireIndex = gameNode.FleetPortalEmpireIndexes[i];
                    if (portalEmpireIndex == empire.Index || ((DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortals) && empire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait)))
                    {
                        return true;
                    }
                }
            }
        }
        // Without stored systems on the node, only a fleet portal could have made this true.
        List<ColonizedStarSystem> list;
        if (!this.colonizedStarSystems.TryGetValue(position, out list))
        {
            return false;
        }
        for (int j = 0; j < list.Count; j++)
        {
            ColonizedStarSystem colonizedStarSystem = list[j];
            if (colonizedStarSystem.HasPortal() && (colonizedStarSystem.Empire == empire || (DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, colonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortals) && empire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, colonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Forwards the change to subscribers, if any, then always runs a full influence update.
    /// </summary>
    private void NotifyColonizedStarSystemCollectionChanged(CollectionChangeAction action, ColonizedStarSystem colonizedStarSystem)
    {
        if (this.OnColonizedStarSystemCollectionChanged != null)
        {
            this.OnColonizedStarSystemCollectionChanged(this, new CollectionChangeEventArgs(action, colonizedStarSystem));
        }
        ((IInfluenceService)this).UpdateInfluence();
    }

    /// <summary>
    /// Re-raises a system node's visibility change with the repository as sender.
    /// </summary>
    private void ColonizedStarSystem_OnVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs args)
    {
        if (this.OnColonizedStarSystemVisibilityChanged != null)
        {
            this.OnColonizedStarSystemVisibilityChanged(this, args);
        }
    }

    /// <summary>
    /// Re-raises a system's state change with the repository as sender.
    /// </summary>
    private void ColonizedStarSystem_StateChanged(object sender, StarSystemStateChangedEventArgs args)
    {
        if (this.OnColonizedStarSystemStateChanged != null)
        {
            this.OnColonizedStarSystemStateChanged(this, args);
        }
    }

    /// <summary>
    /// Chooses how GetPropertyValue reads a property: ReferenceValue uses the reference empire's
    /// system and falls back to NeutralValue, and NeutralValue uses the star system node itself.
    /// </summary>
    public enum GetPropertyMethod
    {
        ReferenceValue,
        NeutralValue,
        HigherValue,
        LowerValue
    }
}
