/*
 * Models one node of the galaxy graph as an abstract base: its links to other nodes, docked
 * fleets, encounter entity definitions and global effect descriptors, wrecked motherships, roots,
 * visibility, exploration and guarding or planning empire indices. A node is either built by the
 * full constructor and set up by Initialize, or default-constructed and filled by
 * SerializeAttributes and SerializeElements. In both cases Load must run next. Load resolves saved
 * fleet GUIDs into docked fleets, rebuilds Links from the galaxy, caches distances and hooks the
 * visibility and exploration handlers, and Release undoes this. Visibility layer changes drive
 * exploration states, and reaching Explored reveals the area around the node and grants hero
 * experience.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.Runtime;
using Base.Simulation.Game.Orders.DepartmentOfEducation;

/// <summary>
/// This class represents a node in the galaxy graph.
/// </summary>
[SerializationVersion(5)]
public abstract class GameNode : IEncounterEntityProvider, IEncounterGlobalEffectProvider, IDescriptorEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IGalaxyEntityMappingOverride, Cyrotor.Serialization.ISerializable, IGameEntityWithGalaxyPosition, IVisibleEntity, IExplorableEntity, IDock<Fleet>, INodePositionProvider, ILocalizedNameProvider, INodeRootsProvider, IGameEntity
{
    // Prevents garbage.
    private static List<StaticString> encounterEntitiesSerializationList = new List<StaticString>();

    #region Fields
    /// <summary>
    /// Saved and restored with the node. SetSystemWhichInfluences updates it only when the new
    /// system is non-null, so clearing the influence keeps the previous GUID here.
    /// </summary>
    protected GameEntityGUID systemWhichInfluencesGUID;
    /// <summary>
    /// Saved by definition name only. On read, each name is looked up again in the
    /// EncounterEntityDefinition database, and names that are not found are dropped.
    /// </summary>
    private List<EncounterEntityDefinition> encounterEntityDefinitions = new List<EncounterEntityDefinition>();
    private List<Cyrotor.Unity.Simulation.SimulationDescriptor> encounterGlobalEffectDescriptors = new List<Cyrotor.Unity.Simulation.SimulationDescriptor>();
    /// <summary>
    /// Staging list between serialization and Load. SerializeElements fills it with the docked
    /// fleets' GUIDs, and Load turns those GUIDs back into Fleet objects through the game entity
    /// repository. It stays null for a node that was never serialized.
    /// </summary>
    private List<GameEntityGUID> serializeFleetsGuids;
    private List<MinigameObjective> relatedMinigameObjectives = new List<MinigameObjective>();
    /// <summary>
    /// Created on first access to RelatedMinigameObjectives and then reused. As a wrapper it
    /// reflects later adds and removes.
    /// </summary>
    private ReadOnlyCollection<MinigameObjective> readOnlyRelatedMinigameObjectives;
    /// <summary>
    /// Chosen by the subclass in InitEncounterArenaSelectionVariationMaxRegistryKey. When it is
    /// null, the arena variation falls back to 1.
    /// </summary>
    protected StaticString encounterArenaBackgroundVariationMaxRegistryKey;
    #region Galaxy Generation Version 2
    /// <summary>
    /// The <see cref="NodeEffect"/> that are active on this node.
    /// </summary>
    private List<NodeEffect> activeNodeEffects = new List<NodeEffect>();

    /// <summary>
    /// The distance between this node and other nodes in the generation.
    /// </summary>
    private Dictionary<NodePosition, float> distanceToOtherNodes = new Dictionary<NodePosition, float>();

    /// <summary>
    /// The list of wrecked motherships present on this node.
    /// </summary>
    private List<WreckedMothership> wreckedMotherships = new List<WreckedMothership>();
    #endregion
    /// <summary>
    /// Set to null by Release, so EncounterArenaSelectionPrerequisiteContext returns null after a
    /// release.
    /// </summary>
    protected PrerequisiteContext encounterArenaSelectionPrerequisiteContext = new PrerequisiteContext();
    /// <summary>
    /// -1 means no variation has been picked yet. Load calls InitEncounterArenaSelectionVariation
    /// only while this is negative, so a value restored from a save survives reloading.
    /// </summary>
    protected int encounterArenaSelectionVariation = -1;
    /// <summary>
    /// Kept in docking order. DockEntity refuses duplicates, but Load appends restored fleets
    /// without a duplicate check.
    /// </summary>
    private List<Fleet> dockedFleets = new List<Fleet>();
    private ReadOnlyCollection<Fleet> dockedFleetsReadOnly;
    /// <summary>
    /// -1 means no empire, for both indices. IsGuarded tests guardingEmpireIndex against that
    /// value.
    /// </summary>
    private int guardingEmpireIndex, empirePlanningEncounterIndex;
    /// <summary>
    /// Obtained in Load, where it is asserted to be alive, and dropped in Release.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
    /// <summary>
    /// Newest entry first: OnEncounterReported inserts at the front or increments the front entry.
    /// </summary>
    private List<PastEncounter> pastEncounters = new List<PastEncounter>();
    /// <summary>
    /// Pair with localizedName: LocalizedName localizes Name again only when Name differs from the
    /// name stored here.
    /// </summary>
    private StaticString lastNameUsedForLocalization = StaticString.Empty;
    private string localizedName = string.Empty;

    #endregion

    #region Constructors
    /// <summary>
    /// Generation-time constructor. It does not create Visibility or Exploration; Initialize must
    /// be called with the galaxy to size them by empire count before Load.
    /// </summary>
    public GameNode(GameEntityGUID guid, NodePosition nodePosition, Vector3 galaxyPosition, float orbitRadius, NodeVisibilityConditionsDefinition nodeVisibilityConditionsDefinition, Constellation constellation)
    {
        this.GUID = guid;
        this.NodePosition = nodePosition;
        this.GalaxyPosition = (GalaxyPosition)galaxyPosition;
        this.Links = new List<Link>();
        this.OrbitRadius = orbitRadius;
        this.NodeVisibilityConditionsDefinition = nodeVisibilityConditionsDefinition;
        // -1 marks "no guarding empire" and "no empire planning an encounter". Assigning the
        // fields directly avoids the change events the properties would raise.
        this.guardingEmpireIndex = -1;
        this.empirePlanningEncounterIndex = -1;
        this.Constellation = constellation;
        this.Roots = new SpaceRoots();
    }

    /// <summary>
    /// Sets only what every node needs whatever its source: a list for Links, -1 guard and planning
    /// indices, and fresh Roots. GUID, NodePosition and OrbitRadius keep their defaults until
    /// SerializeAttributes assigns them.
    /// </summary>
    protected GameNode()
    {
        this.Links = new List<Link>();
        this.guardingEmpireIndex = -1;
        this.empirePlanningEncounterIndex = -1;
        this.Roots = new SpaceRoots();
    }
    #endregion

    #region IEncounterEntityProvider

    /// <summary>
    /// Adds the encounter entity definition.
    /// </summary>
    /// <param name="encounterEntityDefinition">The encounter entity definition.</param>
    public void AddEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
    {
        // Null definitions are ignored silently rather than stored.
        if (encounterEntityDefinition == null)
        {
            return;
        }

        // No duplicate check, so the same definition can be listed twice and is then serialized
        // twice by name.
        this.encounterEntityDefinitions.Add(encounterEntityDefinition);
    }

    /// <summary>
    /// Removes the encounter entity definition.
    /// </summary>
    /// <param name="encounterEntityDefinition">The encounter entity definition.</param>
    public void RemoveEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
    {
        if (encounterEntityDefinition == null)
        {
            return;
        }

        // List.Remove drops only the first matching entry, so a definition added twice needs two
        // removals.
        this.encounterEntityDefinitions.Remove(encounterEntityDefinition);
    }

    /// <summary>
    /// Gets the encounter entities.
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        // Deferred iterator that reads Count on every step, so it sees changes made between steps.
        // Virtual so subclasses can supply extra or different entities.
        for (int i = 0; i < this.encounterEntityDefinitions.Count; i++)
        {
            yield return this.encounterEntityDefinitions[i];
        }
    }

    /// <summary>
    /// Releases the encounter entity definitions.
    /// </summary>
    private void ReleaseEncounterEntityDefinitions()
    {
        this.encounterEntityDefinitions.Clear();
    }
    #endregion

    #region IDescriptorEffectProvider
    StaticString IDescriptorEffectProvider.DefaultClass
    {
        get
        {
            // Fixed class name reported to the descriptor effect system for every node type.
            return "EncounterGroup";
        }
    }

    #region IEncounterDescriptorEffectProvider Members

    /// <summary>
    /// Adds the encounter global effect descriptor.
    /// </summary>
    /// <param name="encounterGlobalEffectDescriptor">The encounter global effect descriptor.</param>
    public void AddEncounterGlobalEffectDescriptor(Cyrotor.Unity.Simulation.SimulationDescriptor encounterGlobalEffectDescriptor)
    {
        // Null descriptors are ignored, mirroring AddEncounterEntityDefinition.
        if (encounterGlobalEffectDescriptor == null)
            return;

        this.encounterGlobalEffectDescriptors.Add(encounterGlobalEffectDescriptor);
    }

    /// <summary>
    /// Removes the encounter global effect descriptor.
    /// </summary>
    /// <param name="encounterGlobalEffectDescriptor">The encounter global effect descriptor.</param>
    public void RemoveEncounterGlobalEffectDescriptor(Cyrotor.Unity.Simulation.SimulationDescriptor encounterGlobalEffectDescriptor)
    {
        if (encounterGlobalEffectDescriptor == null)
            return;

        this.encounterGlobalEffectDescriptors.Remove(encounterGlobalEffectDescriptor);
    }
    #endregion

    /// <summary>
    /// Forwards to the virtual GetEncounterGlobalEffectDescriptors, so a subclass override also
    /// changes what the descriptor effect provider interface returns.
    /// </summary>
    IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
    {
        foreach (var descriptor in this.GetEncounterGlobalEffectDescriptors())
            yield return descriptor;
    }

    /// <summary>
    /// Gets the encounter global effect descriptors.
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        for (int i = 0; i < this.encounterGlobalEffectDescriptors.Count; i++)
        {
            yield return this.encounterGlobalEffectDescriptors[i];
        }
    }

    /// <summary>
    /// Releases the encounter global effect descriptors.
    /// </summary>
    private void ReleaseEncounterGlobalEffectDescriptors()
    {
        this.encounterGlobalEffectDescriptors.Clear();
    }
    #endregion

    #region IEntityActionContextProvider_DockedEntities
    /// <summary>
    /// Occurs when the collection of entities in orbit changes.
    /// </summary>
    public event CollectionChangeEventHandler OnOrbitEntitiesCollectionChanged;

    /// <summary>
    /// Occurs when the collection of docked entities changes.
    /// </summary>
    public event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;

    /// <summary>
    /// Gets the orbiting entities.
    /// </summary>
    /// <returns>A collection of the orbiting entities.</returns>
    public virtual IEnumerable<IGameEntity> GetOrbitEntities()
    {
        // Because this is an iterator, the service lookup runs only when enumeration starts, not
        // when the method is called. Yields the colonized star systems the repository holds for
        // this node position. A null result yields nothing.
        var colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        var colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(this.NodePosition);
        if (colonizedStarSystems != null)
        {
            foreach (var gameEntity in colonizedStarSystems)
            {
                yield return gameEntity;
            }
        }
    }

    /// <summary>
    /// Gets the docked entities.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<IGameEntity> GetDockedEntities()
    {
        // Walks the read-only wrapper over dockedFleets, so fleets docked or undocked between
        // steps are visible to the caller.
        for (int i = 0; i < this.DockedEntities.Count; i++)
        {
            yield return this.DockedEntities[i];
        }
    }

    /// <summary>
    /// Notifies a change on the collection of docked entities.
    /// </summary>
    /// <param name="changeAction">The change action.</param>
    /// <param name="element">The element.</param>
    public void NotifyDockedEntitiesCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        // The event is raised only when there are subscribers. The element is the fleet passed by
        // DockEntity or UndockEntity.
        if (this.OnDockedEntitiesCollectionChanged != null)
        {
            OnDockedEntitiesCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    /// <summary>
    /// Notifies the orbited entities collection changed.
    /// </summary>
    /// <param name="changeAction">The change action.</param>
    /// <param name="element">The element.</param>
    public void NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.OnOrbitEntitiesCollectionChanged != null)
        {
            OnOrbitEntitiesCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }
    #endregion

    #region ISerializable
    /// <summary>
    /// Serialize attributes for serializer v1.
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Each SerializeAttribute call writes the current value in write mode and returns the
        // stored value in read mode. Assigning the result back lets one method handle both
        // directions.
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        NodePosition nodePosition = this.NodePosition;
        // The node position is saved as its short NodeIndex and rebuilt with new
        // NodePosition(nodeIndex) after reading.
        short nodeIndex = nodePosition.NodeIndex;
        nodeIndex = serializer.SerializeAttribute<short>("NodeIndex", nodeIndex);
        this.NodePosition = new NodePosition(nodeIndex);
        this.OrbitRadius = serializer.SerializeAttribute<float>("OrbitRadius", this.OrbitRadius);
        this.encounterArenaSelectionVariation = serializer.SerializeAttribute<int>("EncounterArenaSelectionVariation", this.encounterArenaSelectionVariation);
        this.systemWhichInfluencesGUID = serializer.SerializeAttribute<GameEntityGUID>("SystemWhichInfluencesGUID", this.systemWhichInfluencesGUID);
        this.IgnoreForGalaxyDiscovery = serializer.SerializeAttribute<bool>("IgnoreForGalaxyDiscovery", IgnoreForGalaxyDiscovery);
        uint versionNumber = versionProvider.GetVersionNumber();
        // Saves at version 4 or below keep the roots' attributes inline. Version 5 and later store
        // Roots as a single element in SerializeElements, and the two checks must stay in step.
        if (versionNumber <= 4u)
        {
            this.Roots.SerializeAttributes(serializer, versionProvider);
        }
    }

    /// <summary> 
    /// Serialize elements for serializer v1.
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The element order is part of the save format and must match between reading and writing.
        this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("Position", this.GalaxyPosition);
        this.Exploration = serializer.SerializeElement<EntityExploration>("Exploration", this.Exploration);
        this.Visibility = serializer.SerializeElement<EntityVisibility>("Visibility", this.Visibility);
        // Rebuilt from dockedFleets before the call so write mode saves the current fleet GUIDs.
        // In read mode the list returned by the serializer replaces it, and Load resolves it
        // later.
        this.serializeFleetsGuids = this.dockedFleets.ConvertAll(match => match.GUID);
        this.serializeFleetsGuids = serializer.SerializeElement<GameEntityGUID>("DockedFleets", this.serializeFleetsGuids);
        // The arena definition is stored as a database reference through
        // DatabaseElementSerializer, and the resolved Element is taken back.
        this.EncounterArenaDefinition = serializer.SerializeElement<DatabaseElementSerializer<EncounterArenaDefinition>>("EncounterArenaReference", new DatabaseElementSerializer<EncounterArenaDefinition>(this.EncounterArenaDefinition, Databases.GetDatabase<EncounterArenaDefinition>(false))).Element;

        // This static buffer is shared by every node, so it is cleared before use to keep names
        // from the previously serialized node out of this one.
        encounterEntitiesSerializationList.Clear();
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            for (int i = 0; i < this.encounterEntityDefinitions.Count; i++)
            {
                encounterEntitiesSerializationList.Add(this.encounterEntityDefinitions[i].Name);
            }
        }

        // Each name is written as an item tagged EncounterEntity inside the EncounterEntities
        // element.
        encounterEntitiesSerializationList = serializer.SerializeElement<StaticString>("EncounterEntities", encounterEntitiesSerializationList, "EncounterEntity");
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            // Read mode rebuilds the definitions from names. If the database is missing or a name
            // is unknown, that entry is skipped, so the list can come back shorter than it was
            // saved.
            var database = Databases.GetDatabase<EncounterEntityDefinition>(false);
            EncounterEntityDefinition value = null;
            this.encounterEntityDefinitions.Clear();
            for (int i = 0; i < encounterEntitiesSerializationList.Count; i++)
            {
                if (database != null && database.TryGetValue(encounterEntitiesSerializationList[i], out value))
                {
                    this.encounterEntityDefinitions.Add(value);
                }
            }
        }
        // The returned list replaces pastEncounters, so in read mode the restored history keeps
        // its saved newest-first order.
        this.pastEncounters = serializer.SerializeElement<PastEncounter>("PastEncounters", this.pastEncounters);

        uint versionNumber = versionProvider.GetVersionNumber();
        // Version gates: DiscoveryStatuses exist from version 1, wrecked motherships from version
        // 2, and guard data from version 4. A field is only read when the save's version includes
        // it.
        if (versionNumber >= 1u)
        {
            DiscoveryStatuses = serializer.SerializeElement<bool>("DiscoveryStatuses", this.DiscoveryStatuses, "Status");
            if (versionNumber >= 2u)
            {
                serializer.SerializeElement<WreckedMothership>("WreckedMotherships", this.wreckedMotherships);

                if (versionNumber >= 4u)
                {
                    // Assigns the backing field rather than GuardingEmpireIndex, so loading does
                    // not raise GuardingEmpireChanged.
                    this.guardingEmpireIndex = serializer.SerializeElement<int>("GuardingEmpireIndex", this.guardingEmpireIndex);
                    this.GuardingEmpireFleetBlockadePower = serializer.SerializeElement<float>("GuardingEmpireFleetBlockadePower", this.GuardingEmpireFleetBlockadePower);
                }
            }
        }
        else
        {
            // A version 0 save has no discovery data. Leaving the array null makes Load call
            // InitDiscoveryStatuses with the galaxy's empire count.
            DiscoveryStatuses = null;
        }

        // Virtual hook so subclasses can change how the visibility condition is stored. It runs
        // after the core elements and before roots.
        SerializeVisibilityCondition(serializer, versionProvider);

        uint versionNumberForRoots = versionProvider.GetVersionNumber();
        // Reads the version again for the roots. Version 4 and below use the roots' own inline
        // element format, and later versions use a single Roots element.
        if (versionNumberForRoots <= 4u)
        {
            this.Roots.SerializeElements(serializer, versionProvider);
        }
        else
        {
            serializer.SerializeElement<SpaceRoots>("Roots", Roots);
        }
    }

    /// <summary>
    /// Serializes contextual Visibility Condition for an instance of <see cref="GameNode"/>
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    protected virtual void SerializeVisibilityCondition(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Saves before version 3 have no visibility condition data, so the definition keeps
        // whatever the constructor set.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 3u)
        {
            // A presence flag is written first. In read mode the stored flag decides whether a
            // Definition element follows.
            bool hasVisibilityConditions = serializer.SerializeElement<bool>("HasVisibilityConditions", NodeVisibilityConditionsDefinition != null);
            if (hasVisibilityConditions)
            {
                DatabaseElementSerializer<NodeVisibilityConditionsDefinition> serializeDefinition = new DatabaseElementSerializer<NodeVisibilityConditionsDefinition>(this.NodeVisibilityConditionsDefinition, Databases.GetDatabase<NodeVisibilityConditionsDefinition>(false));
                serializeDefinition = serializer.SerializeElement<DatabaseElementSerializer<NodeVisibilityConditionsDefinition>>("Definition", serializeDefinition);
                // The definition is resolved by database reference, like the encounter arena.
                NodeVisibilityConditionsDefinition = serializeDefinition.Element;
            }
        }
    }
    #endregion

    #region IMinigameContextProvider

    /// <summary>
    /// Occurs when an objective related to this game entity is updated.
    /// </summary>
    public event EventHandler RelatedMinigameUpdated;

    /// <summary>
    /// Gets a collection with the minigame objectives associated with this entity.
    /// </summary>
    public ReadOnlyCollection<MinigameObjective> RelatedMinigameObjectives
    {
        get
        {
            if (this.readOnlyRelatedMinigameObjectives == null)
            {
                this.readOnlyRelatedMinigameObjectives = this.relatedMinigameObjectives.AsReadOnly();
            }
            return this.readOnlyRelatedMinigameObjectives;
        }
    }

    /// <summary>
    /// Indicates whether the <see cref="RelatedMinigameObjectives"/> contains a <see cref="T"/> type object.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public bool ContainsMinigameObjectiveType<T>() where T : MinigameObjective
    {
        // Linear scan. The `is T` test also matches subclasses of T.
        for (int i = 0; i < this.relatedMinigameObjectives.Count; i++)
        {
            if (this.relatedMinigameObjectives[i] is T)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds a minigame objective related to this entity.
    /// </summary>
    /// <param name="objective">The objective.</param>
    public void AddRelatedMinigameObjective(MinigameObjective objective)
    {
        // No null or duplicate check. Subscribers learn of changes only through
        // NotifyRelatedMinigameUpdated.
        this.relatedMinigameObjectives.Add(objective);
    }

    /// <summary>
    /// Removes a minigame objective.
    /// </summary>
    /// <param name="objective">The objective.</param>
    public void RemoveRelatedMinigameObjective(MinigameObjective objective)
    {
        this.relatedMinigameObjectives.Remove(objective);
    }

    /// <summary>
    /// Notifies a change on the collection of related minigame objectives.
    /// </summary>
    public void NotifyRelatedMinigameUpdated()
    {
        // Callers must call this after changing related objectives, because add and remove do not
        // raise the event themselves.
        if (this.RelatedMinigameUpdated != null)
        {
            RelatedMinigameUpdated(this, new EventArgs());
        }
    }
    #endregion

    #region INodeRootsProvider
    /// <summary>
    /// Gets the roots located on this node.
    /// </summary>
    public SpaceRoots Roots { get; private set; }

    /// <summary>
    /// Indicates whether this node is rooted or not.
    /// </summary>
    public bool IsRooted { get { return this.Roots.Owner != null; } }

    /// <summary>
    /// Gets the rooting value.
    /// </summary>
    public float RootingValue { get { return this.Roots.RootingValue; } }

    /// <summary>
    /// Indicates whether the roots located on this node are being rooted / rooted by other empire.
    /// </summary>
    public bool IsBeingRooted { get { return Roots.IsBeingRooted; } }

    /// <summary>
    /// Indicates whether the roots located on this node are being unrooted by other empire.
    /// </summary>
    public bool IsBeingUnrooted { get { return Roots.Owner != null && Roots.ColonizedStarSystem != null && !Roots.IsRootFriendWith(Roots.ColonizedStarSystem.Empire); } }

    /// <summary>
    /// Gets the <see cref="MajorEmpire"/> Index of the owner of the roots in this node
    /// </summary>
    /// <remarks>Returns -1 if not rooted</remarks>
    public int RootsOwnerIndex
    {
        get
        {
            // The null-conditional guards against Roots being null as well as having no owner. In
            // both cases the result is -1.
            return Roots?.Owner != null ? Roots.Owner.Index : -1;
        }
    }
    #endregion

    /// <summary>
    /// Gets the distance between this node and the other specified in parameter
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public float GetDistance(GameNode other)
    {
        // Distance to itself or to null is 0. Otherwise the value comes from the cache that
        // InitializeDistanceToOtherNodes builds during Load.
        if (other == null || other == this)
            return 0f;

        float distance;
        if (!this.distanceToOtherNodes.TryGetValue(other.NodePosition, out distance))
        {
            // A node missing from the cache, for example before Load, is logged as an error. The
            // method then returns 0, the default the failed TryGetValue leaves in distance.
            Game.LogError("{0} hasn't calculated distance to {1}", this, other);
        }

        return distance;
    }

    #region Node Generation


    /// <summary>
    /// Initialize the distance to other nodes.
    /// </summary>
    /// <param name="galaxy">The galaxy.</param>
    private void InitializeDistanceToOtherNodes(Galaxy galaxy)
    {
        // Covers every node in the galaxy, including this one at distance 0. Entries are keyed by
        // NodePosition, so two nodes with the same position would share one entry.
        for (int i = 0; i < galaxy.GameNodes.Length; i++)
        {
            GameNode otherNode = galaxy.GameNodes[i];
            this.distanceToOtherNodes[otherNode.NodePosition] = GalaxyPosition.Distance(this.GalaxyPosition, otherNode.GalaxyPosition);
        }
    }



    #endregion

    #region Wrecked Motherships
    public event System.EventHandler<CollectionChangeEventArgs> WreckedMothershipsCollectionChanged;

    /// <summary>
    /// Indicates whether this node has wrecks of motherships.
    /// </summary>
    public bool HasWreckedMotherships { get { return this.wreckedMotherships.Count > 0; } }

    /// <summary>
    /// Gets the list of wrecked motherships on this system.
    /// </summary>
    public ReadOnlyCollection<WreckedMothership> WreckedMotherships { get { return this.wreckedMotherships.AsReadOnly(); } }

    /// <summary>
    /// Spawns a wrecked mothership.
    /// </summary>
    /// <param name="wreckedMothership">The wrecked mothership.</param>
    public void AddWreckedMothership(WreckedMothership wreckedMothership)
    {
        // The wreck is registered with the game entity repository before it is added to the list
        // and before the change event, so handlers can already look it up by GUID.
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        gameEntityRepositoryService.Register(wreckedMothership);
        this.wreckedMotherships.Add(wreckedMothership);
        OnWreckedMothershipsCollectionChanged(wreckedMothership, CollectionChangeAction.Add);
    }

    /// <summary>
    /// Removes a wrecked mothership.
    /// </summary>
    /// <param name="wreckedMothership">The wrecked mothership.</param>
    public void RemoveWreckedMothership(WreckedMothership wreckedMothership)
    {
        // Unregisters and removes, then raises the event even if the wreck was not in the list.
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        gameEntityRepositoryService.Unregister(wreckedMothership);
        this.wreckedMotherships.Remove(wreckedMothership);
        OnWreckedMothershipsCollectionChanged(wreckedMothership, CollectionChangeAction.Remove);
    }

    /// <summary>
    /// Gets the wrecked mothership corresponding to the mothership specified in parameters.
    /// </summary>
    /// <param name="mothership">The mothership.</param>
    /// <returns></returns>
    public WreckedMothership GetWreckedMothership(Mothership mothership)
    {
        // Convenience overload that matches by the mothership's GUID.
        return GetWreckedMothership(mothership.GUID);
    }

    /// <summary>
    /// Gets the wrecked mothership corresponding to the mothership specified in parameters.
    /// </summary>
    /// <param name="mothershipGuid">The GUID of the mothership.</param>
    /// <returns></returns>
    public WreckedMothership GetWreckedMothership(GameEntityGUID mothershipGuid)
    {
        // Returns the first wreck whose Mothership has the given GUID, or null when none matches.
        for(int i = 0; i < wreckedMotherships.Count; i++)
        {
            if (wreckedMotherships[i].Mothership.GUID == mothershipGuid)
                return wreckedMotherships[i];
        }
        return null;
    }

    /// <summary>
    /// Called when [wrecked motherships collection changed].
    /// </summary>
    /// <param name="wreckedMothership">The wrecked mothership.</param>
    /// <param name="action">The action.</param>
    private void OnWreckedMothershipsCollectionChanged(WreckedMothership wreckedMothership, CollectionChangeAction action)
    {
        // Raised by both AddWreckedMothership and RemoveWreckedMothership, with the wreck as the
        // element.
        if (WreckedMothershipsCollectionChanged != null)
        {
            WreckedMothershipsCollectionChanged(this, new CollectionChangeEventArgs(action, wreckedMothership));
        }
    }
    #endregion

    ~GameNode()
    {

    }

    #region Events
    public event EventHandler FleetPortalsModified;
    public event EventHandler DockedFleetsModified;
    public event EventHandler<SystemWhichInfluencesChangeEventArgs> SystemWhichInfluencesChanged;
    public event EventHandler<EventArgs> EncounterFinalized;
    public event EventHandler<EventArgs> TradingRoutesIncomeRefreshed;
    /// <summary>
    /// Raised by OnEncounterReported with a count of one per report.
    /// </summary>
    public event OnPastEncounterAddedDelegate OnPastEncounterAdded;
    /// <summary>
    /// Raised only from the GuardingEmpireIndex setter when the value actually changes.
    /// </summary>
    public event EventHandler GuardingEmpireChanged;
    public event EventHandler EmpirePlanningEncounterChanged;
    #endregion

    #region Properties

    public int GalaxyGeneratorId { get; set; }

    /// <summary>
    /// Gets the <see cref="Name"/> localized in the game language.
    /// </summary>
    public string LocalizedName
    {
        // Gui.Localize runs only when Name has changed since the last localization; otherwise the
        // cached string is returned. Renaming the node therefore refreshes the text on the next
        // read.
        get
        {
            if (this.lastNameUsedForLocalization != this.Name)
            {
                this.localizedName = Gui.Localize(this.Name);
                this.lastNameUsedForLocalization = this.Name;
            }
            return this.localizedName;
        }
    }

    /// <summary>
    /// Base nodes are never quest nodes. A subclass returning true makes Initialize hide the node
    /// from every empire and mark it to be ignored for galaxy discovery.
    /// </summary>
    public virtual bool IsQuestNode
    {
        get
        {
            return false;
        }
    }

    public bool RefillMovementPoints { get; protected set; }
    public abstract StaticString Name { get; set; }

    /// <summary>
    /// The wrapper is created once and reflects dockedFleets live, so callers cannot modify the
    /// list but will see docking changes.
    /// </summary>
    public ReadOnlyCollection<Fleet> DockedEntities
    {
        get
        {
            if (this.dockedFleetsReadOnly == null)
            {
                this.dockedFleetsReadOnly = this.dockedFleets.AsReadOnly();
            }
            return this.dockedFleetsReadOnly;
        }
    }

    public EntityExploration Exploration { get; set; }

    /// <summary>
    /// One flag per empire index. It is created by InitDiscoveryStatuses or restored from saves at
    /// version 1 or later.
    /// </summary>
    public bool[] DiscoveryStatuses { get; protected set; }
  
    /// <summary>
    /// Allocated in Load with capacity for each empire, and starts empty.
    /// </summary>
    public List<int> FleetPortalEmpireIndexes { get; private set; }

    public GameEntityGUID GUID { get; private set; }

    public GalaxyPosition GalaxyPosition { get; private set; }

    public enum InfluenceState
    {
        None = 0,
        Influenced = 1,
    }

    /// <summary>
    /// Derived from SystemWhichInfluences alone, with no stored state of its own.
    /// </summary>
    public InfluenceState Influence
    {
        get
        {
            return ((this.SystemWhichInfluences != null) ? InfluenceState.Influenced : InfluenceState.None);
        }
    }

    /// <summary>
    /// Gets the links.
    /// </summary>
    /// <value>
    /// The links.
    /// </value>
    public List<Link> Links { get; private set; }

    /// <summary>
    /// Gets the node position of this system..
    /// </summary>
    public NodePosition NodePosition { get; private set; }

    /// <summary>
    /// Gets the orbit radius of this system.
    /// </summary>
    public float OrbitRadius { get; private set; }

    /// <summary>
    /// Gets a reference to the colonized star system that influences this node.
    /// </summary>
    public ColonizedStarSystem SystemWhichInfluences { get; private set; }

    /// <summary>
    /// Gets Visibility entity of this node.
    /// </summary>
    public EntityVisibility Visibility { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [visibility dirty].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [visibility dirty]; otherwise, <c>false</c>.
    /// </value>
    public bool VisibilityDirty { get; set; }

    /// <summary> 
    /// Gets the visibility radius.
    /// </summary>
    /// <value>
    /// The visibility radius.
    /// </value>
    public float VisibilityRadius
    {
        get
        {
            // Fixed radius of 2 galaxy units. NotifyDiscovery adds it to a fleet's vision range
            // when deciding which heroes gain discovery experience.
            return 2f;
        }
    }

    public PrerequisiteContext EncounterArenaSelectionPrerequisiteContext
    {
        get
        {
            return this.encounterArenaSelectionPrerequisiteContext;
        }
    }

    public EncounterArenaDefinition EncounterArenaDefinition { get; set; }

    public ReadOnlyCollection<PastEncounter> PastEncounters
    {
        get
        {
            // Returns a new wrapper on each call, but over the same live list.
            return this.pastEncounters.AsReadOnly();
        }
    }

    public NodeVisibilityConditionsDefinition NodeVisibilityConditionsDefinition { get; protected set; }

    public Constellation Constellation { get; set; }

    /// <summary>
    /// True whenever a guarding empire index other than -1 is set.
    /// </summary>
    public bool IsGuarded => -1 != GuardingEmpireIndex;

    public bool IsLocked { get; protected set; }

    public bool IsInEncounter { get; set; }

    public bool IgnoreForGalaxyDiscovery { get; protected set; }

    public int GuardingEmpireIndex
    {
        get
        {
            return this.guardingEmpireIndex;
        }
        set
        {
            // Equal values are ignored, so GuardingEmpireChanged fires only on a real change.
            if (value != this.guardingEmpireIndex)
            {
                this.guardingEmpireIndex = value;
                if (this.GuardingEmpireChanged != null)
                {
                    this.GuardingEmpireChanged(this, new EventArgs());
                }
            }
        }
    }

    public float GuardingEmpireFleetBlockadePower { get; set; }

    public int EmpirePlanningEncounterIndex
    {
        get
        {
            return this.empirePlanningEncounterIndex;
        }
        set
        {
            // Same rule as GuardingEmpireIndex: the event fires only when the value changes.
            if (value != this.empirePlanningEncounterIndex)
            {
                this.empirePlanningEncounterIndex = value;
                if (this.EmpirePlanningEncounterChanged != null)
                {
                    this.EmpirePlanningEncounterChanged(this, new EventArgs());
                }
            }
        }
    }

    #endregion Properties
    #region Methods

    /// <summary>
    /// Fills the defender fleets.
    /// </summary>
    /// <param name="mainFleet">The main fleet.</param>
    /// <param name="fleets">The fleets.</param>
    public void FillDefenderFleets(Fleet mainFleet, List<Fleet> fleets)
    {
        // When the fleet's displayed empire is not a MajorEmpire, only that fleet defends and no
        // command-point filtering is applied. The list is appended to, not cleared.
        if (!(mainFleet.DisplayedEmpire is MajorEmpire))
        {
            fleets.Add(mainFleet);
            return;
        }

        // Collects docked, undestroyed, battle-capable fleets whose Empire index matches the main
        // fleet's. The main fleet itself is included only if it is docked here.
        for (int i = 0; i < this.dockedFleets.Count; i++)
        {
            Fleet fleet = this.dockedFleets[i];

            if (fleet.Destroyed)
                continue;

            if(!fleet.CanTakePartInBattle)
                continue;

            if (fleet.Empire.Index != mainFleet.Empire.Index)
            {
                continue;
            }
            fleets.Add(this.dockedFleets[i]);
        }

        // DepartmentOfDefense then trims the list against the empire's MaximumCommandPoints, with
        // the main fleet given as a reference.
        DepartmentOfDefense.FilterDefenderFleets(mainFleet, fleets, mainFleet.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));
    }

    /// <summary>
    /// Fills the defender fleets.
    /// </summary>
    /// <param name="empire">The empire.</param>
    /// <param name="fleets">The fleets.</param>
    public void FillDefenderFleets(Empire empire, List<Fleet> fleets)
    {
        // Same selection as the main-fleet overload but for a whole empire, with no main fleet. It
        // passes null to the filter and appends to the caller's list.
        for (int i = 0; i < this.dockedFleets.Count; i++)
        {
            Fleet fleet = this.dockedFleets[i];

            if (fleet.Destroyed)
                continue;

            if (!fleet.CanTakePartInBattle)
                continue;

            if (fleet.Empire.Index != empire.Index)
            {
                continue;
            }
            fleets.Add(this.dockedFleets[i]);
        }

        DepartmentOfDefense.FilterDefenderFleets(null, fleets, empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));
    }

    /// <summary>
    /// Gets the neighbours.
    /// </summary>
    /// <param name="empireHasWormholeTechnology">if set to <c>true</c> [empire has wormhole technology].</param>
    /// <param name="empireIndex">Index of the empire.</param>
    /// <returns></returns>
    public IEnumerable<GameNode> GetNeighbours(bool empireHasWormholeTechnology, int empireIndex)
    {
        // Deferred walk over this node's links. Wormhole links count only when the empire has the
        // technology, and the far end is yielded only if it is not invisible to empireIndex.
        int linkIndex = 0;
        while (linkIndex < this.Links.Count)
        {
            Link link = this.Links[linkIndex];
            if (!(link is WormholeLink) || empireHasWormholeTechnology)
            {
                // A link's ends are unordered, so the far end is whichever extremity is not this
                // node.
                if (link.ExtremityNode1 == this)
                {
                    if (!link.ExtremityNode2.Visibility.IsInvisible(empireIndex))
                    {
                        yield return link.ExtremityNode2;
                    }
                }
                else if (!(link.ExtremityNode1.Visibility.IsInvisible(empireIndex)))
                {
                    yield return link.ExtremityNode1;
                }
            }

            linkIndex++;
        }

        yield break;
    }

    /// <summary>
    /// Fills the neighbours.
    /// </summary>
    /// <param name="empireHasWormholeTechnology">if set to <c>true</c> [empire has wormhole technology].</param>
    /// <param name="empireIndex">Index of the empire.</param>
    /// <param name="gameNodes">The game nodes.</param>
    public void FillNeighbours(bool empireHasWormholeTechnology, int empireIndex, ref List<GameNode> gameNodes)
    {
        // Eager form of GetNeighbours with the same wormhole and visibility rules. Nodes are
        // appended to the caller's list, which is not cleared first.
        for (int i = 0; i < this.Links.Count; i++)
        {
            Link link = this.Links[i];

            if (link is WormholeLink && !empireHasWormholeTechnology)
            {
                continue;
            }

            if (link.ExtremityNode1 == this)
            {
                if (!link.ExtremityNode2.Visibility.IsInvisible(empireIndex))
                {
                    gameNodes.Add(link.ExtremityNode2);
                }
            }
            else if (!link.ExtremityNode1.Visibility.IsInvisible(empireIndex))
            {
                gameNodes.Add(link.ExtremityNode1);
            }
        }
    }

    /// <summary>
    /// Gets the neighbours.
    /// </summary>
    /// <param name="empire">The empire.</param>
    /// <returns></returns>
    public IEnumerable<GameNode> GetNeighbours(Empire empire)
    {
        return GetNeighbours(empire.HasWormholeTechnology, empire.Index);
    }

    /// <summary>
    /// Fills the neighbours.
    /// </summary>
    /// <param name="empire">The empire.</param>
    /// <param name="gameNodes">The game nodes.</param>
    public void FillNeighbours(Empire empire, ref List<GameNode> gameNodes)
    {
        this.FillNeighbours(empire.HasWormholeTechnology, empire.Index, ref gameNodes);
    }

    /// <summary>
    /// Determines whether the specified node position is near.
    /// </summary>
    /// <param name="nodePosition">The node position.</param>
    /// <param name="empireHasWormholeTechnology">if set to <c>true</c> [empire has wormhole technology].</param>
    /// <returns>
    ///   <c>true</c> if the specified node is near this node if we can use wormholes; otherwise, <c>false</c>.
    /// </returns>
    public bool IsNear(NodePosition nodePosition, bool empireHasWormholeTechnology)
    {
        // A node counts as near itself. Otherwise it must be at either end of one of this node's
        // usable links. Unlike GetNeighbours, visibility is not checked.
        if (nodePosition == this.NodePosition)
        {
            return true;
        }

        for (int i = 0; i < this.Links.Count; i++)
        {
            Link link = this.Links[i];
            if (link is WormholeLink && !empireHasWormholeTechnology)
            {
                continue;
            }

            if (link.ExtremityNode1.NodePosition == nodePosition)
            {
                return true;
            }
            if (link.ExtremityNode2.NodePosition == nodePosition)
            {
                return true;
            }
        }
        return false;
    }

    public virtual bool CanEntityBeDocked(Fleet entity)
    {
        // The base node accepts every fleet; subclasses may refuse some.
        return true;          
    }

    public virtual void DockEntity(Fleet entity, bool fireEvents = true)
    {
        // Duplicate docking is ignored for the list and for the collection-changed event.
        if (!this.dockedFleets.Contains(entity))
        {
            this.dockedFleets.Add(entity);
            this.NotifyDockedEntitiesCollectionChanged(CollectionChangeAction.Add, entity);
        }

        // Runs even for a fleet that was already docked, so exploration is updated and, when
        // fireEvents is true, the dock events are raised again.
        this.OnFleetDocked(entity, fireEvents);
    }

    /// <summary>
    /// Returns the first matching fleet in docking order, compared by empire reference, or null.
    /// </summary>
    public virtual Fleet GetAnyDockedEntityOfEmpire(Empire empire)
    {
        for (int i = 0; i < this.DockedEntities.Count; i++)
        {
            Fleet fleet = this.DockedEntities[i];
            if (fleet.Empire == empire)
            {
                return fleet;
            }
        }
        return null;
    }

    /// <summary>
    /// Refreshes the visibility of this node for every empire.
    /// </summary>
    /// <param name="game">The game.</param>
    public void RefreshVisibility(Game game)
    {
        // Nodes without visibility conditions are left untouched.
        NodeVisibilityConditionsDefinition nodeVisibilityConditionsDefinition = this.NodeVisibilityConditionsDefinition;
        if (nodeVisibilityConditionsDefinition == null)
        {
            return;
        }

        // Empire position i in game.Empires is used as the visibility index. The node is hidden
        // from each empire whose simulation object fails the prerequisites and shown to the
        // others.
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];

            bool isVisible = PrerequisiteHelper.CheckPrerequisites(empire.SimulationObject, nodeVisibilityConditionsDefinition);

            this.Visibility.SetInvisible(i, !isVisible);
            this.VisibilityDirty = true;
        }
    }

    /// <summary>
    /// New-game setup that must run before Load. It creates visibility and exploration data sized
    /// to galaxy.EmpireCount.
    /// </summary>
    public virtual void Initialize(Galaxy galaxy)
    {
        if (galaxy == null)
        {
            throw new ArgumentNullException("galaxy");
        }

        this.Visibility = new EntityVisibility(galaxy.EmpireCount);
        this.Exploration = new EntityExploration(galaxy.EmpireCount, EntityExploration.State.All);

        // Nodes whose conditions say StartInvisible, and all quest nodes, start hidden from every
        // empire. RefreshVisibility can later reveal conditioned nodes.
        if ((NodeVisibilityConditionsDefinition != null && NodeVisibilityConditionsDefinition.StartInvisible) || IsQuestNode)
        {
            for (int i = 0; i < galaxy.EmpireCount; i++)
            {
                this.Visibility.SetInvisible(i, true);
            }
        }

        IgnoreForGalaxyDiscovery = (NodeVisibilityConditionsDefinition != null && NodeVisibilityConditionsDefinition.IgnoreForGalaxyDiscovery) || IsQuestNode;
    }

    public abstract bool TryResolve(out string mappingName);
    public abstract bool TryResolve(out InterpreterContext context);

    /// <summary>
    /// Post-construction or post-deserialization setup. Visibility and Exploration must already
    /// exist, and the fleets named in the saved GUIDs must already be registered in the game entity
    /// repository.
    /// </summary>
    public virtual void Load(Galaxy galaxy)
    {
        if (galaxy == null)
        {
            throw new ArgumentNullException("galaxy");
        }

        // Fills the distance cache first so GetDistance works for anything that runs later.
        InitializeDistanceToOtherNodes(galaxy);

        this.playerControllerRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);

        // Unsubscribed in Release. Calling Load twice without Release would subscribe the handler
        // twice.
        this.Exploration.OnStateChanged += this.Exploration_OnStateChanged;

        if (this.serializeFleetsGuids != null)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            for (int i = 0; i < this.serializeFleetsGuids.Count; i++)
            {
                GameEntityGUID gameEntityGUID = this.serializeFleetsGuids[i];
                IGameEntity gameEntity;
                // Unresolvable GUIDs and entities that are not fleets are logged and skipped, so
                // the docked list may be shorter than the save.
                if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
                {
                    Game.LogWarning("Can't retrieve game entity #{0}.", gameEntityGUID);
                    continue;
                }

                Fleet fleet = (gameEntity as Fleet);
                if (fleet == null)
                {
                    Game.LogWarning("Game entity #{0} must be a Fleet.", gameEntityGUID);
                    continue;
                }
                // A fleet saved as docked here but positioned elsewhere is moved onto this node
                // and its movement cleared, keeping dock and position consistent.
                if (fleet.NodePosition != NodePosition)
                {
                    Game.LogError("Fleet {0} is not properly docked to node {1}. Fixing.", fleet, this);
                    fleet.Position.NodePosition = NodePosition;
                    fleet.Position.UnsetMovement();
                }
                this.dockedFleets.Add(fleet);
            }
        }

        this.Exploration.Load(this);
        this.Visibility.Load(this);

        Game.AssertNotNull(this.Links);
        // Links are rebuilt from the galaxy's list on every Load, keeping only links with this
        // node's position at either end.
        this.Links.Clear();
        Game.AssertNotNull(galaxy.Links);
        for (int i = 0; i < galaxy.Links.Count; i++)
        {
            Link link = galaxy.Links[i];
            Game.AssertNotNull(link);
            Game.AssertNotNull(link.ExtremityNode1);
            Game.AssertNotNull(link.ExtremityNode2);

            if (link.ExtremityNode1.NodePosition == this.NodePosition || link.ExtremityNode2.NodePosition == this.NodePosition)
            {
                this.Links.Add(link);
            }
        }

        // Forces a visibility update after loading.
        this.VisibilityDirty = true;
        this.Visibility.OnLayerChanged += this.GalaxyNodeVisibility_OnLayerChanged;

        // Keeps a variation restored from a save and picks one only for nodes that have none yet.
        if (this.encounterArenaSelectionVariation < 0)
        {
            this.InitEncounterArenaSelectionVariation();
        }

        this.InitEncounterArenaSelectionPrerequisiteContext();

        // Null both for new nodes and for saves older than version 1.
        if (DiscoveryStatuses == null)
        {
            InitDiscoveryStatuses(galaxy.EmpireCount);
        }

        // Restored wrecks are loaded and registered here, matching what AddWreckedMothership does
        // for new ones.
        if (this.wreckedMotherships.Count > 0)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            for (int i = 0; i < this.wreckedMotherships.Count; i++)
            {
                this.wreckedMotherships[i].Load();
                gameEntityRepositoryService.Register(this.wreckedMotherships[i]);
            }
        }

        Roots?.Load(this);

        // Created empty, with capacity for each empire.
        this.FleetPortalEmpireIndexes = new List<int>(galaxy.EmpireCount);
    }

    /// <summary>
    /// Undoes Load. Afterwards Links and docked fleets are empty, and the encounter definitions and
    /// descriptors are cleared. The arena prerequisite context is dropped, so the node should not
    /// be used again without a new Load.
    /// </summary>
    public virtual void Release()
    {
        Game.AssertNotNull(this.Links);
        this.Links.Clear();

        if (this.Visibility != null)
        {
            // Handlers are detached before Visibility and Exploration are released, but the
            // references stay set.
            this.Visibility.OnLayerChanged -= this.GalaxyNodeVisibility_OnLayerChanged;
            this.Visibility.Release();
        }

        if (this.Exploration != null)
        {
            this.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
            this.Exploration.Release();
        }

        this.playerControllerRepository = null;

        Roots?.Dispose();

        ReleaseEncounterEntityDefinitions();
        ReleaseEncounterGlobalEffectDescriptors();

        if (this.encounterArenaSelectionPrerequisiteContext != null)
        {
            // Clears the context's links to the simulation before dropping it.
            this.encounterArenaSelectionPrerequisiteContext.SimulationObject = null;
            this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Clear();
            this.encounterArenaSelectionPrerequisiteContext = null;
        }

        // Each wreck is released before the list is cleared. Unlike RemoveWreckedMothership, this
        // neither unregisters the wrecks nor raises change events.
        for (int i = 0; i < this.wreckedMotherships.Count; i++)
        {
            this.wreckedMotherships[i].Release();
        }
        this.wreckedMotherships.Clear();

        this.dockedFleets.Clear();
        this.FleetPortalEmpireIndexes.Clear();
    }

    /// <summary>
    /// Stores the new system and raises SystemWhichInfluencesChanged with the previous and new
    /// values. The event fires even when the value is unchanged or null.
    /// </summary>
    public virtual void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluences)
    {
        ColonizedStarSystem previous = this.SystemWhichInfluences;
        this.SystemWhichInfluences = systemWhichInfluences;
        if (systemWhichInfluences != null)
        {
            this.systemWhichInfluencesGUID = systemWhichInfluences.GUID;
        }

        if (this.SystemWhichInfluencesChanged != null)
        {
            this.SystemWhichInfluencesChanged(this, new SystemWhichInfluencesChangeEventArgs(previous, this.SystemWhichInfluences));
        }
    }

    public virtual void UndockEntity(Fleet entity)
    {
        // The event fires only when the fleet was actually docked. No undock counterpart to
        // OnFleetDocked runs.
        if (this.dockedFleets.Remove(entity))
        {
            this.NotifyDockedEntitiesCollectionChanged(CollectionChangeAction.Remove, entity);
        }
    }

    /// <summary>
    /// Called when an encounter has been finalized.
    /// </summary>
    public void OnEncounterFinalized()
    {
        if (this.EncounterFinalized != null)
        {
            this.EncounterFinalized(this, new EventArgs());
        }
    }

    public void OnEncounterReported(int turn)
    {
        // Reports on the same turn are merged into the newest entry. For example, two reports on
        // turn 12 give one entry whose count was incremented once. A report on turn 13 then
        // inserts a new entry at the front.
        if (this.pastEncounters.Count > 0 && this.pastEncounters[0].Turn == turn)
        {
            this.pastEncounters[0].EncountersCount++;
        }
        else
        {
            this.pastEncounters.Insert(0, new PastEncounter(turn));
        }

        if (OnPastEncounterAdded != null)
        {
             OnPastEncounterAdded(this, 1); // Only one system at a time is supported. If this changes, a count must be specified
        }
    }

    /// <summary>
    /// Called when [trading routes income refreshed].
    /// </summary>
    public void OnTradingRoutesIncomeRefreshed()
    {
        if (this.TradingRoutesIncomeRefreshed != null)
        {
            this.TradingRoutesIncomeRefreshed(this, new EventArgs());
        }
    }

    public void NotifyDockedFleetsModified()
    {
        if (this.DockedFleetsModified != null)
        {
            DockedFleetsModified(this, new EventArgs());
        }
    }

    public void NotifyFleetPortalsModified()
    {
        if (this.FleetPortalsModified != null)
        {
            this.FleetPortalsModified(this, null);
        }
    }

    public override string ToString()
    {
        // Uses LocalizedName, so formatting a node may trigger localization.
        return string.Format("{0} ({1})", this.LocalizedName, this.GUID);
    }

    /// <summary>
    /// Picks a random arena background variation from 1 up to the registry maximum. Without a key
    /// or registry value it uses 1.
    /// </summary>
    protected void InitEncounterArenaSelectionVariation()
    {
        this.InitEncounterArenaSelectionVariationMaxRegistryKey();
        if (this.encounterArenaBackgroundVariationMaxRegistryKey != null)
        {
            int variationMax = 0;
            if (Runtime.Registry.TryGetValue<int>(this.encounterArenaBackgroundVariationMaxRegistryKey, out variationMax))
            {
                // Unity's integer Random.Range excludes its upper bound, hence the +1. For
                // example, variationMax 3 yields 1, 2 or 3.
                this.encounterArenaSelectionVariation = UnityEngine.Random.Range(1, variationMax + 1);
            }
            else
            {
                this.encounterArenaSelectionVariation = 1;
            }
        }
        else
        {
            this.encounterArenaSelectionVariation = 1;
        }
    }

    /// <summary>
    /// Subclasses fill encounterArenaSelectionPrerequisiteContext; Load calls this on every load.
    /// </summary>
    protected abstract void InitEncounterArenaSelectionPrerequisiteContext();

    protected abstract void InitEncounterArenaSelectionVariationMaxRegistryKey();

    protected virtual void InitDiscoveryStatuses(int empiresCount)
    {
        // One discovery flag per empire, all starting false.
        DiscoveryStatuses = new bool[empiresCount];
        for (int i = 0; i < empiresCount; i++)
        {
            DiscoveryStatuses[i] = false;
        }
    }

    /// <summary>
    /// Runs on every exploration state change and tells the affected empire's
    /// DepartmentOfTheInterior, when it has one, about the node.
    /// </summary>
    protected virtual void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        var doTheInterior = e.Empire.GetAgency<DepartmentOfTheInterior>();
        if (doTheInterior != null)
        {
            doTheInterior.NotifyNodeExplorationStateChange(this, false);
        }

        // Triggers only on the crossing into Explored or beyond. For example, Revealed to Explored
        // qualifies, but a change that starts at Explored or higher does not.
        if (e.State >= EntityExploration.State.Explored && e.PreviousState < EntityExploration.State.Explored)
        {
            var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);

            // Hero experience is skipped while no game is running, but the reveal below still
            // happens.
            if (gameService.Game != null)
                NotifyDiscovery(e.Empire, e.PreviousState);

            var visibilityService = Cyrotor.Unity.Framework.Services.GetService<IVisibilityService>();
            Game.AssertNotNull(visibilityService);
            // Reveals the area around the node for the discovering empire, using the
            // NodeDiscoveryVisionRadius registry value as the radius.
            visibilityService.RevealAround((Vector2)this.GalaxyPosition, Runtime.Registry.GetValue<float>(NodeDiscoveryVisionRadiusKey), e.Empire);
        }
    }

    /// <summary>
    /// Only runs where the empire has a server player controller, and it changes state only through
    /// posted orders.
    /// </summary>
    protected virtual void NotifyDiscovery(Empire empire, EntityExploration.State previousState)
    {
        var playerControllerServer = empire.PlayerControllers.Server;
        if (playerControllerServer == null)
            return;

        //Notify that we are revealing a new Empty system
        var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        for (int j = 0; j < departmentOfDefense.Fleets.Count; j++)
        {
            Fleet fleet = departmentOfDefense.Fleets[j];
            if (fleet.AssignedHero == null)
            {
                continue;
            }

            // A fleet with a hero qualifies when its vision range plus VisibilityRadius strictly
            // exceeds its distance to the node. For example, vision 5 gives a reach of 7, so
            // distance 6.5 qualifies and distance 7 does not.
            var distance = GalaxyPosition.Distance(fleet.GalaxyPosition, GalaxyPosition);
            if (fleet.VisionRange + VisibilityRadius > distance)
            {
                var experienceToAdd = fleet.AssignedHero.GetExperienceFromFormula(Hero.ExperienceFormulas.NodeDiscovered);
                // The order sets the hero's experience to its current value plus the
                // node-discovery amount.
                Order order = new OrderSetHeroProperties(empire.Index, fleet.AssignedHero, fleet.AssignedHero.Experience + experienceToAdd, null, null);
                playerControllerServer.PostOrder(order);
            }
        }
    }

    private void GalaxyNodeVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        // Handlers may receive layer changes for other entities; only this node's are acted on.
        if (e.GameEntity != this)
        {
            return;
        }

        // Maps visibility layers to exploration states: Unknown becomes Unrevealed, Known becomes
        // Localized, and Visible or Exposed become Revealed. Explored is never set here.
        switch (e.Layer)
        {
            case EntityVisibility.Layer.Unknown:
                this.Exploration.SetState(e.MajorEmpire, EntityExploration.State.Unrevealed);
                break;
            case EntityVisibility.Layer.Known:
                this.Exploration.SetState(e.MajorEmpire, EntityExploration.State.Localized);
                break;
            case EntityVisibility.Layer.Visible:
            case EntityVisibility.Layer.Exposed:
                this.Exploration.SetState(e.MajorEmpire, EntityExploration.State.Revealed);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sums ship military power per empire over the fleets FillDefenderFleets selects here, indexed
    /// like game.Empires. One scratch list is reused across empires.
    /// </summary>
    private float[] GetAlliedMilitaryPower()
    {
        var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        var empires = (gameService.Game as Game).Empires;
        float[] militaryPowers = new float[empires.Length];

        List<Fleet> fleets = new List<Fleet>();
        for (int i = 0; i < empires.Length; i++)
        {
            Empire empire = empires[i];
            fleets.Clear();
            FillDefenderFleets(empire, fleets);
            for (int j = 0; j < fleets.Count; j++)
            {
                Fleet fleet = fleets[j];
                militaryPowers[i] += fleet.MilitaryPower(SimulationProperties.Ship.MilitaryPower);
            }
        }
        return militaryPowers;
    }

    private void OnFleetDocked(Fleet entity, bool fireEvents)
    {
        // Docking reveals the node to the fleet's empire, raising the state to Revealed only if it
        // was lower. This happens even when events are suppressed.
        if (entity.Empire != null
            && Exploration.GetState(entity.Empire) < EntityExploration.State.Revealed)
        {
            Exploration.SetState(entity.Empire, EntityExploration.State.Revealed);
        }

        if (fireEvents == false)
            return;

        var eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        var game = gameService.Game as Game;
        Game.Assert(game != null);

        // Announces the docking, then sends an OwnedNodeGotDockedTo score event to each empire
        // that has a star system at this node.
        eventService.Notify(new EventFleetDocked(entity.Empire, this, entity));

        for (int i = 0; i < game.Empires.Length; i++)
        {
            var empire = game.Empires[i];
            var departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            if (departmentOfTheInterior != null)
            {
                var starSystem = departmentOfTheInterior.GetStarSystem(NodePosition);
                if (starSystem != null)
                {
                    eventService.Notify(new ScoreProviderEvent(empire, ScoreProviderEvent.OwnedNodeGotDockedTo));
                }
            }
        }
    }

    #region Registry keys
    public static readonly StaticString OmniscienceNodesVisionRadiusKey = "Gameplay/Empire/OmniscienceNodesVisionRadius";
    /// <summary>
    /// Registry key for the reveal radius used when an empire explores this node.
    /// </summary>
    public static readonly StaticString NodeDiscoveryVisionRadiusKey = "Gameplay/Empire/NodeDiscoveryVisionRadius";
    public static readonly StaticString OmniscienceLinksVisionRadiusKey = "Gameplay/Empire/OmniscienceLinksVisionRadius";
    public static readonly StaticString ArenaBackgroundVariationMaxPath = "Gameplay/Encounter/";
    public static readonly StaticString ArenaBackgroundVariationMaxSuffix = "ArenaBackgroundVariationMax";
    public static readonly StaticString StarSystemArenaBackgroundVariationMaxKey = "Gameplay/Encounter/StarSystemArenaBackgroundVariationMax";
    public static readonly StaticString SpecialNodeArenaBackgroundVariationMaxKey = "Gameplay/Encounter/SpecialNodeArenaBackgroundVariationMax";
    #endregion

    /// <summary>
    /// The count is the number of systems that gained a past-encounter entry.
    /// </summary>
    public delegate void OnPastEncounterAddedDelegate(object sender, int count);
    #endregion
}
