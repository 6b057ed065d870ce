/*
 * Models a galaxy star system node: it owns a list of planets and a simulation object that carries
 * the ClassStarSystem descriptor, a StarType descriptor and an influence-state descriptor.
 * Attaching or detaching a planet keeps three things in step: the planet list, the simulation
 * object's children and the entity repository. Each such change is followed by a Refresh, which
 * updates the frozen and movement-refill flags and raises Refreshed unless silent. Docking changes
 * push per-empire fleet counts into the colonized star systems at the same node position. Saves go
 * through SerializeAttributes and SerializeElements with version-gated skips, and Load then
 * reconnects and registers the planets. War exhaust compensation comes from a registry formula
 * that is tokenized once and shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;

/// <summary>
/// The version gates below test against this number: 4 decides how HomeSystemEmpireIndex is read
/// and 5 decides whether the ConstellationGUID element is skipped.
/// </summary>
[SerializationVersion(5)]
public class StarSystemNode : GameNode, IWarExhaustCompensationProvider, ISimulationObjectProvider, IGameEntity
{
    #region Fields
    public static readonly StaticString StarSystemStateExploitedDescriptorName = "StarSystemStateExploited";
    public static readonly StaticString StarSystemStateDescriptorType = "StarSystemState";
    public static readonly StaticString HomePlanetTag = "HomePlanet";

    /// <summary>
    /// Registered under the key "NodeType" in the encounter arena prerequisite context.
    /// </summary>
    private static readonly StaticString NodeType = "StarSystem";
    /// <summary>
    /// Serves both as the descriptor type looked up for unique systems and as the prefix cut from
    /// that descriptor's name to get the arena SpecialType.
    /// </summary>
    private static readonly StaticString UniqueStarSystemDescriptorType = "UniqueStarSystem";
    /// <summary>
    /// Read by IsQuestNode through the simulation object's tags.
    /// </summary>
    public static readonly StaticString QuestNodeTag = "QuestNode";
    private static readonly StaticString CannotBeColonizedTag = "CannotBeColonized";
    /// <summary>
    /// TryResolve(out context) starts from this star type and may swap it for the Restored or
    /// Destroyed variant, depending on which academy anomaly a planet carries.
    /// </summary>
    private static readonly StaticString StarTypeAcademy = "StarTypeAcademy";
    private static readonly StaticString StarTypeAcademyRestored = "StarTypeAcademyRestored";
    private static readonly StaticString StarTypeAcademyDestroyed = "StarTypeAcademyDestroyed";

    /// <summary>
    /// Holds the compensation formula in reverse Polish form. It is built on the first
    /// ComputeWarExhaustCompensation call and shared by every star system.
    /// </summary>
    private static object[] warExhaustCompensationFormulaTokens;
    private static InterpreterContext warExhaustCompensationInterpreterContext;

    /// <summary>
    /// Created in the constructor and replaced on deserialization. Release disposes it and sets it
    /// to null, which is why Refresh and the two flag helpers test it for null.
    /// </summary>
    private SimulationObject simulationObject;
    /// <summary>
    /// Backing field for Name. It starts null, so the first assignment raises no rename
    /// notification.
    /// </summary>
    private StaticString privateName = null;
    #endregion

    #region Constructor
    /// <summary>
    /// Builds the simulation object named after the node and gives it the ClassStarSystem
    /// descriptor. A missing ClassStarSystem entry throws, because Type, tags and the refresh flags
    /// all read this object.
    /// </summary>
    public StarSystemNode(GameEntityGUID guid, NodePosition nodePosition, Vector3 galaxyPosition, float orbitRadius, StaticString name, Constellation constellation, NodeVisibilityConditionsDefinition nodeVisibilityConditionsDefinition)
        : base(guid, nodePosition, galaxyPosition, orbitRadius, nodeVisibilityConditionsDefinition, constellation)
    {
        this.Planets = new List<Planet>();
        // Set while privateName is still null, so the Name setter stays silent here.
        this.Name = name;

        var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDescriptorDatabase);

        this.simulationObject = new SimulationObject(name);
        SimulationDescriptor simulationDescriptor;
        if (!simulationDescriptorDatabase.TryGetValue("ClassStarSystem", out simulationDescriptor))
        {
            throw new Diagnostics.Exception("Can't retrieve the descriptor ClassStarSystem from simulation descriptor database.");
        }

        this.simulationObject.AddDescriptor(simulationDescriptor);

        // Refreshes so that IsLocked and RefillMovementPoints reflect the class descriptor from
        // the start.
        this.Refresh(silent: false);

        // -1 is the value IsHomeSystem treats as "not a home system".
        this.HomeSystemEmpireIndex = -1;
    }

    /// <summary>
    /// Chains to the main constructor with no visibility conditions, then adds the star type
    /// descriptor named by type.
    /// </summary>
    public StarSystemNode(GameEntityGUID guid, NodePosition nodePosition, Vector3 galaxyPosition, float orbitRadius, StaticString name, StaticString type, Constellation constellation)
        : this(guid, nodePosition, galaxyPosition, orbitRadius, name, constellation, null)
    {
        var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDescriptorDatabase);

        SimulationDescriptor simulationDescriptor;
        // When the type is missing from the database, the error is logged and a placeholder
        // descriptor is built instead. It is named after type and typed "StarType", so the Type
        // property still returns type.
        if (!simulationDescriptorDatabase.TryGetValue(type, out simulationDescriptor))
        {
            Diagnostics.LogError(Diagnostics.Flags.Descriptor, "Can't retrieve the descriptor {0} from simulation descriptor database.", type);
            simulationDescriptor = new SimulationDescriptor();
            simulationDescriptor.SetName(type);
            simulationDescriptor.SetType("StarType");
        }

        this.simulationObject.AddDescriptor(simulationDescriptor);
        // A second refresh is needed, since the chained constructor refreshed before the star type
        // descriptor was present.
        this.Refresh(silent: false);
    }

    // For serialization only
    protected StarSystemNode()
    {
    }
    #endregion

    #region Events
    /// <summary>
    /// Raised by AttachPlanet and DetachPlanet with Add or Remove and the planet as element. It
    /// fires after the node has refreshed.
    /// </summary>
    public event System.EventHandler<CollectionChangeEventArgs> PlanetsChanged;
    /// <summary>
    /// Raised once at the end of ApplyDefinition, and only when a definition and the repository
    /// service were both present.
    /// </summary>
    public event EventHandler DefinitionApplied;
    /// <summary>
    /// Raised by OnRefreshed whenever Refresh runs with silent set to false.
    /// </summary>
    public event SimulationObjectWrapper.PropertiesRefreshedEventHandler Refreshed;

    /// <summary>
    /// Raised by NotifyColonizationChanged after the docked fleet counts have been recomputed.
    /// </summary>
    public event ColonizationChangedEventHandler OnColonizationChanged;
    /// <summary>
    /// Raised through NotifyNameChanged from the Name setter when a named system is renamed.
    /// </summary>
    public event NameChangedEventHandler OnNameChanged;

    #endregion

    #region Delegates

    public delegate void ColonizationChangedEventHandler(object sender);
    public delegate void NameChangedEventHandler(object sender);

    #endregion

    #region Properties
    /// <summary>
    /// Becomes null after Release.
    /// </summary>
    public SimulationObject SimulationObject
    {
        get { return this.simulationObject; }
    }


    /// <summary>
    /// A notification fires only when the old name is non-empty and differs from the new one. For
    /// example, renaming "Alpha" to "Beta" raises OnNameChanged and then EventLocalizedNameChanged,
    /// while a first assignment from null, or setting "Alpha" again, raises nothing.
    /// </summary>
    public override StaticString Name
    {
        get
        {
            return this.privateName;
        }

        set
        {
            bool raiseNotification = false;

            if (!StaticString.IsNullOrEmpty(this.privateName) &&
                value != this.privateName)
                raiseNotification = true;

            // The field is assigned before notifying, so handlers read the new name.
            this.privateName = value;

            if (raiseNotification)
            {
                this.NotifyNameChanged();

                // Without an event service only the local OnNameChanged event fires.
                var eventService = Services.GetService<IEventService>();
                if (eventService != null)
                    eventService.Notify(new EventLocalizedNameChanged(this));
            }
        }
    }

    /// <summary>
    /// Returns the name of whichever descriptor of type "StarType" the simulation object holds.
    /// ApplyDefinition can replace that descriptor.
    /// </summary>
    public StaticString Type
    {
        get
        {
            Game.AssertNotNull(this.simulationObject);
            return this.simulationObject.GetDescriptorNameFromType("StarType");
        }
    }

    /// <summary>
    /// Both conditions must hold: the system has the world academy tag, and at least one planet
    /// carries any of the three academy anomalies. The tag alone, with no such planet, gives false.
    /// </summary>
    public bool ContainsTheAcademy
    {
        get
        {
            if (this.SimulationObject.Tags.Contains(Academy.WorldAcademyTag))
            {
                for (int i = 0; i < this.Planets.Count; i++)
                {
                    var currentPlanet = this.Planets[i];
                    if (currentPlanet.GetAnomalyByName(Academy.PlanetAnomalyAcademy) != null ||
                    currentPlanet.GetAnomalyByName(Academy.PlanetAnomalyAcademyRestored) != null ||
                    currentPlanet.GetAnomalyByName(Academy.PlanetAnomalyAcademyDestroyed) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Any value other than -1 counts as a home system, including the -2 marker written for legacy
    /// saves.
    /// </summary>
    public bool IsHomeSystem
    {
        get { return this.HomeSystemEmpireIndex != -1; }
    }

    public override bool IsQuestNode
    {
        get { return this.simulationObject.Tags.Contains(StarSystemNode.QuestNodeTag); }
    }

    /// <summary>
    /// Used mainly by the AI so it can know it cannot send a Colony fleet to colonize this node.
    /// </summary>
    public bool CannotBeColonized
    {
        get { return this.simulationObject.Tags.Contains(StarSystemNode.CannotBeColonizedTag); }
    }

    /// <summary>
    /// Contains the empire index that colonized the home system intially. -1 means no Major Empire was mapped to it at game creation.
    /// </summary>
    public int HomeSystemEmpireIndex { get; set; }

    /// <summary>
    /// Read from the simulation object's tags, independently of HomeSystemEmpireIndex.
    /// </summary>
    public bool IsMajorHomeSystem
    {
        get { return this.SimulationObject.Tags.Contains("MajorHomeSystem"); }
    }

    public float LowerOrbitDistance { get; set; }
    public float WiderOrbitDistance { get; set; }

    /// <summary>
    /// Tagged property only if it is one of the systems decaying associated to a decaying colonized system.
    /// </summary>
    public ColonizedStarSystem DecayingSystem { get; set; }

    /// <summary>
    /// Deserialization replaces this list wholesale. In ApplyDefinition, a planet's position in the
    /// list is the index given to its constructor and used in its "Planet i" name.
    /// </summary>
    public List<Planet> Planets { get; private set; }

    /// <summary>
    /// A lazy iterator over every planet's curiosities, in planet order. Because it indexes Planets
    /// live on each step, changes to the list during enumeration change what is yielded.
    /// </summary>
    public IEnumerable<Curiosity> PlanetsCuriosities
    {
        get
        {
            int planetIndex = 0;
            while (planetIndex < Planets.Count)
            {
                int curiosityIndex = 0;
                while (curiosityIndex < Planets[planetIndex].Curiosities.Count)
                {
                    yield return Planets[planetIndex].Curiosities[curiosityIndex];
                    curiosityIndex++;
                }
                planetIndex++;
            }
            yield break;
        }
    }

    public float QuestNodeRank { get; set; }

    /// <summary>
    /// The reference to the last Pirate Mark diplomatic action that succeeded. If the last mark failed or was interrupted the reference is nulled.
    /// </summary>
    public AttackSystemPirateDiplomaticAction ActivePirateMark { get; set; }

    /// <summary>
    /// -1 is the sentinel for "no cancellable mark": either no mark is set or the mark has been
    /// interrupted. Otherwise the mark's own cancel cost is returned.
    /// </summary>
    protected float ActivePirateMarkCancelCost
    {
        get
        {
            if (this.ActivePirateMark == null || this.ActivePirateMark.HasBeenInterrupted)
            {
                return -1f;
            }
            return this.ActivePirateMark.GetCancelCost();
        }
    }
    #endregion

    #region Methods
    public void AttachPlanet(Planet planet)
    {
        if (planet == null)
            throw new ArgumentNullException("planet");

        // The planet is added to the list before it is parented or the node is refreshed. The
        // entity repository is not touched here; ApplyDefinition registers the planet after
        // loading it.
        this.Planets.Add(planet);

        Game.AssertNotNull(this.simulationObject);
        // Parents the planet's simulation object under this system, so the refresh below includes
        // it.
        this.simulationObject.AddChild(planet.SimulationObject);

        this.Refresh(silent: false);

        // Fires after the refresh, so handlers see star system properties that already account for
        // the new planet.
        if (this.PlanetsChanged != null)
            this.PlanetsChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, planet));
    }

    /// <summary>
    /// Teardown runs in a set order: clear the planet's colonization and content, drop it from the
    /// list, unregister it, unparent it, refresh, notify. Release and Dispose come last, so
    /// PlanetsChanged handlers still receive a live planet.
    /// </summary>
    public void DetachPlanet(Planet planet)
    {
        if (planet == null)
            throw new ArgumentNullException("planet");

        // These run while the planet is still listed and parented under this system.
        planet.Decolonize();
        planet.RemoveContent(true);

        // A planet missing from the list is only logged; unregistration, unparenting and disposal
        // still go ahead.
        if (!this.Planets.Remove(planet))
            Game.LogError("planet {0} not in star system node {1} planet list.", planet.Name, this.Name);

        var repositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (repositoryService != null)
            repositoryService.Unregister(planet);

        Game.AssertNotNull(this.simulationObject);
        this.simulationObject.RemoveChild(planet.SimulationObject);

        this.Refresh(silent: false);

        if (this.PlanetsChanged != null)
            this.PlanetsChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, planet));

        // Runs after the Remove event; after this the planet must not be used.
        planet.Release();
        planet.Dispose();
    }

    public override void Load(Galaxy galaxy)
    {
        base.Load(galaxy);

        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        // Loads planets before refreshing, so the refresh sees every planet parented under the
        // simulation object.
        this.LoadPlanets(gameEntityRepositoryService);

        this.Refresh(silent: false);
    }

    public override void Release()
    {
        base.Release();

        // Each planet is released and disposed directly. Unlike DetachPlanet, there is no
        // decolonization, repository unregistration or PlanetsChanged event.
        for (int i = this.Planets.Count - 1; i >= 0; i--)
        {
            var planet = this.Planets[i];
            planet.Release();
            planet.Dispose();
        }

        this.Planets.Clear();

        // After this, Refresh only logs an error and returns.
        if (this.simulationObject != null)
        {
            this.simulationObject.Dispose();
            this.simulationObject = null;
        }
    }

    public override void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluences)
    {
        // Captured before the base call so the old and new influencing systems can be compared.
        var previousSystemWhichInfluences = this.SystemWhichInfluences;
        base.SetSystemWhichInfluences(systemWhichInfluences);

        // The descriptor swap below runs only when the influencing system has changed.
        if (previousSystemWhichInfluences == systemWhichInfluences)
            return;

        var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();

        // Every influence-state descriptor is removed before one matching the current Influence is
        // added, so at most one stays.
        this.simulationObject.RemoveDescriptorsByType("GameNodeInfluenceState");

        SimulationDescriptor descriptor;
        // The descriptor name is built from Influence; a value X gives "GameNodeInfluenceStateX".
        // If no such descriptor exists, the old state is removed and this method does not refresh.
        if (simulationDescriptorDatabase.TryGetValue(string.Format("GameNodeInfluenceState{0}", this.Influence), out descriptor))
        {
            this.simulationObject.AddDescriptor(descriptor);
            this.Refresh(silent: false);
        }
    }

    /// <summary>
    /// True as soon as any planet reports colonization in progress. A system with no planets gives
    /// false.
    /// </summary>
    public bool IsBeingColonized()
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            var planet = this.Planets[i];
            if (planet.IsBeingColonized())
                return true;
        }
        return false;
    }

    /// <summary>
    /// The same scan, limited to colonization by the given empire.
    /// </summary>
    public bool IsBeingColonizedByEmpire(Empire empire)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            var planet = this.Planets[i];
            if (planet.IsBeingColonizedByEmpire(empire))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Docking and undocking both recompute the fleet counts after the base class has updated
    /// DockedEntities.
    /// </summary>
    public override void DockEntity(Fleet entity, bool fireEvents = true)
    {
        base.DockEntity(entity, fireEvents);
        this.UpdateDockedEntitiesCount();
    }

    public override void UndockEntity(Fleet entity)
    {
        base.UndockEntity(entity);
        this.UpdateDockedEntitiesCount();
    }

    /// <summary>
    /// Yields the node itself first, then whatever the base class returns.
    /// </summary>
    public override IEnumerable<IGameEntity> GetOrbitEntities()
    {
        yield return this;
        foreach (var entity in base.GetOrbitEntities())
        {
            yield return entity;
        }
        yield break;
    }

    /// <summary>
    /// Always succeeds with the same mapping name, whatever the star type.
    /// </summary>
    public override bool TryResolve(out string mappingName)
    {
        mappingName = "ClassStarSystem";
        return true;
    }

    /// <summary>
    /// Builds the context used to resolve this system's mapping. It registers the star type, the
    /// GUID and the active player's exploration state, and fails when the resolved type is empty.
    /// </summary>
    public override bool TryResolve(out InterpreterContext context)
    {
        StaticString starType = this.Type;
        // For academy systems the type is re-derived from the planets. The first planet carrying
        // any academy anomaly decides it, checked in the order Academy, Restored, Destroyed. If no
        // planet carries one, the type becomes empty and the method returns false with a null
        // context.
        if (starType == StarSystemNode.StarTypeAcademy)
        {
            starType = StaticString.Empty;
            for (int i = 0; i < this.Planets.Count; i++)
            {
                if (this.Planets[i].GetAnomalyByName(Academy.PlanetAnomalyAcademy) != null)
                {
                    starType = StarSystemNode.StarTypeAcademy;
                    break;
                }

                if (this.Planets[i].GetAnomalyByName(Academy.PlanetAnomalyAcademyRestored) != null)
                {
                    starType = StarSystemNode.StarTypeAcademyRestored;
                    break;
                }

                if (this.Planets[i].GetAnomalyByName(Academy.PlanetAnomalyAcademyDestroyed) != null)
                {
                    starType = StarSystemNode.StarTypeAcademyDestroyed;
                    break;
                }
            }
        }

        // Also false when the simulation object has no StarType descriptor at all.
        if (!StaticString.IsNullOrEmpty(starType))
        {
            var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            Game.AssertNotNull(playerControllerRepositoryService);
            Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController);

            context = new InterpreterContext();
            context.Register("Type", starType);
            context.Register("GUID", this.GUID);
            // Exploration is indexed by the active player's empire cast to MajorEmpire.
            context.Register("ExplorationState", this.Exploration[(MajorEmpire)playerControllerRepositoryService.ActivePlayerController.Empire]);
            return true;
        }

        context = null;
        return false;
    }

    /// <summary>
    /// Recomputes the docked fleet counts before raising the event, so handlers read current
    /// counts.
    /// </summary>
    public void NotifyColonizationChanged()
    {
        this.UpdateDockedEntitiesCount();

        if (this.OnColonizationChanged != null)
            this.OnColonizationChanged(this);
    }

    public void NotifyNameChanged()
    {
        if (this.OnNameChanged != null)
            this.OnNameChanged(this);
    }

    /// <summary>
    /// Counts the live fleets docked here per empire and writes owned, hostile and friendly totals
    /// into each non-destroyed colonized star system at this node position. Example: owner index 0;
    /// docked fleets are 2 of empire 0, 3 of empire 1 (hostile ability) and 1 of empire 2 (neither
    /// ability). The result is owned 2, hostile 3, friendly 0.
    /// </summary>
    public void UpdateDockedEntitiesCount()
    {
        var colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemService);

        var dockedFleetsCountByEmpire = new Dictionary<int, int>();
        for (int i = 0; i < this.DockedEntities.Count; i++)
        {
            // Destroyed fleets still in the docked list are left out of every count.
            if (this.DockedEntities[i].Destroyed)
                continue;

            int empireIndex = this.DockedEntities[i].Empire.Index;
            if (dockedFleetsCountByEmpire.ContainsKey(empireIndex))
                dockedFleetsCountByEmpire[empireIndex]++;
            else
                dockedFleetsCountByEmpire[empireIndex] = 1;
        }

        foreach (var colonizedStarSystem in colonizedStarSystemService.GetValues(this.NodePosition))
        {
            if (colonizedStarSystem.Destroyed)
                continue;

            int ownerIndex = colonizedStarSystem.Empire.Index;
            // An owner with no docked fleets gets an explicit 0, which overwrites any earlier
            // count.
            if (dockedFleetsCountByEmpire.ContainsKey(ownerIndex))
                colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OwnedDockedFleetsCount, dockedFleetsCountByEmpire[ownerIndex]);
            else
                colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OwnedDockedFleetsCount, 0f);

            int hostileCount = 0;
            int friendlyCount = 0;
            foreach (var pair in dockedFleetsCountByEmpire)
            {
                int otherEmpireIndex = pair.Key;
                if (ownerIndex == otherEmpireIndex)
                    continue;

                // Hostile is tested first, so an empire holding both abilities counts only as
                // hostile. An empire holding neither is counted nowhere.
                if (DepartmentOfForeignAffairs.HasDiplomaticAbility(colonizedStarSystem.Empire, otherEmpireIndex, DiplomaticAbilityDefinition.Names.HostileInfluence))
                    hostileCount += pair.Value;
                else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(colonizedStarSystem.Empire, otherEmpireIndex, DiplomaticAbilityDefinition.Names.FriendlyInfluence))
                    friendlyCount += pair.Value;
            }

            colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HostileDockedFleetsCount, hostileCount);
            colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.FriendlyDockedFleetsCount, friendlyCount);
            // Refreshes each colonized system right away, so its derived properties use the new
            // base values.
            colonizedStarSystem.Refresh(false);
        }
    }

    /// <summary>
    /// Yields the base encounter entities, then those of every colonized star system at this node
    /// position. The service lookup happens only when enumeration gets past the base entries.
    /// </summary>
    public override IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        foreach (var encounterEntity in base.GetEncounterEntities())
        {
            yield return encounterEntity;
        }

        var colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemService);

        foreach (var colonizedStarSystem in colonizedStarSystemService.GetValues(this.NodePosition))
        {
            foreach (var encounterEntity in colonizedStarSystem.GetEncounterEntities())
            {
                yield return encounterEntity;
            }
        }

        yield break;
    }

    /// <summary>
    /// Follows the same order as GetEncounterEntities: base descriptors first, then each colonized
    /// system's global effect descriptors.
    /// </summary>
    public override IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        foreach (var encounterGlobalEffectDescriptor in base.GetEncounterGlobalEffectDescriptors())
        {
            yield return encounterGlobalEffectDescriptor;
        }

        var colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemService);

        foreach (var colonizedStarSystem in colonizedStarSystemService.GetValues(this.NodePosition))
        {
            foreach (var encounterGlobalEffectDescriptor in colonizedStarSystem.GetEncounterGlobalEffectDescriptors())
            {
                yield return encounterGlobalEffectDescriptor;
            }
        }

        yield break;
    }

    /// <summary>
    /// One method both reads and writes; each call returns the value read, or the value passed in
    /// when writing.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // Goes to the field, not the Name setter, so loading raises no rename events.
        this.privateName = serializer.SerializeAttribute<StaticString>("Name", this.privateName);

        var versionNumber = versionProvider.GetVersionNumber();
        // Saves before version 4 stored only a HomeSystem flag. A true flag becomes -2, a home
        // system with no known empire; a false flag leaves the index unchanged.
        if (versionNumber >= 4u)
        {
            this.HomeSystemEmpireIndex = serializer.SerializeAttribute<int>("HomeSystemEmpireIndex", this.HomeSystemEmpireIndex);
        }
        else
        {
            // Legacy, didn't store empire index.
            if (serializer.SerializeAttribute<bool>("HomeSystem", false))
            {
                this.HomeSystemEmpireIndex = -2;
            }
        }

        // Read in every version, with no gate.
        this.QuestNodeRank = serializer.SerializeAttribute<float>("QuestNodeRank", this.QuestNodeRank);
    }

    /// <summary>
    /// Element order matters for reading: simulation object, optional ConstellationGUID, planets,
    /// then the skipped Curiosities, Boosters and AntiVisionStrength elements. Each version gate
    /// decides whether an element is expected at its position.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.simulationObject = serializer.SerializeElement<SimulationObject>("SimulationObject", this.simulationObject);
        var versionNumber = versionProvider.GetVersionNumber();

        // Saves older than version 5 still contain a ConstellationGUID element, which must be
        // stepped over.
        if (versionNumber < 5)
        {
            serializer.Skip("ConstellationGUID");
        }


        // Refreshes the simulation object that was just read, before the planets are attached to
        // it.
        if (this.simulationObject != null)
            this.simulationObject.Refresh();

        this.Planets = serializer.SerializeElement<Planet>("Planets", this.Planets, "Planet");
        // Skipped in every version; curiosities are reached through the planets.
        serializer.Skip("Curiosities");

        if (versionNumber < 2)
            serializer.Skip("Boosters");

        if (versionNumber >= 3u)
            serializer.Skip("AntiVisionStrength");

        // Only reading needs the parent links restored. LoadPlanets later adds a planet's
        // simulation object only when it still has no parent.
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            for (int i = 0; i < this.Planets.Count; i++)
                this.simulationObject.AddChild(this.Planets[i]);
        }
    }
    #endregion

    #region IWarExhaustCompensationProvider implementation.
    /// <summary>
    /// Finds the colonized star system that the given empire holds at this node. If it exists, the
    /// shared formula is evaluated for it; otherwise the result is 0.
    /// </summary>
    public float ComputeWarExhaustCompensation(Empire compensatedEmpire)
    {
        if (compensatedEmpire == null)
        {
            throw new ArgumentNullException("compensatedEmpire");
        }

        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();

        ColonizedStarSystem colonizedStarSystem;
        if (colonizedStarSystemRepositoryService.TryGetValue(compensatedEmpire, this.NodePosition, out colonizedStarSystem))
        {
            return ComputeWarExhaustCompensation(colonizedStarSystem);
        }

        return 0f;
    }

    /// <summary>
    /// On first use, creates the shared context and tokenizes the registry formula. A tokenizing
    /// error is only logged. Because the context now exists, tokenizing is not tried again on later
    /// calls.
    /// </summary>
    private static float ComputeWarExhaustCompensation(ColonizedStarSystem colonizedStarSystem)
    {
        if (StarSystemNode.warExhaustCompensationInterpreterContext == null)
        {
            StarSystemNode.warExhaustCompensationInterpreterContext = new InterpreterContext();

            string forumla = Runtime.Registry.GetValue<string>("Gameplay/Diplomacy/WarInstance/ForcedTruce/StarSystemWarExhaustCompensation");
            try
            {
                StarSystemNode.warExhaustCompensationFormulaTokens = Interpreter.TokenizeToReversePolishNotation(forumla);
            }
            catch (Exception exception)
            {
                Diagnostics.LogError("An exception has been raised while parsing the ForcedTruce/StarSystemWarExhaustCompensation formula : {0}", exception.ToString());
            }
        }

        // The lock keeps each Register and Execute pair together, so concurrent calls cannot
        // evaluate with another caller's ColonizedStarSystem.
        lock (StarSystemNode.warExhaustCompensationInterpreterContext)
        {
            StarSystemNode.warExhaustCompensationInterpreterContext.Register("ColonizedStarSystem", colonizedStarSystem.SimulationObject);

            try
            {
                // The interpreter's result is cast to float. Any exception is logged and turned
                // into 0.
                return (float)Interpreter.Execute(StarSystemNode.warExhaustCompensationFormulaTokens, StarSystemNode.warExhaustCompensationInterpreterContext);
            }
            catch (Exception exception)
            {
                Diagnostics.LogError("An exception has been raised while executing the ForcedTruce/StarSystemWarExhaustCompensation formula : {0}", exception.ToString());
            }

            return 0f;
        }
    }
    #endregion

    public void Refresh(bool silent = false)
    {
        // Without a simulation object the method logs an error and returns, and Refreshed is not
        // raised.
        if (this.SimulationObject == null)
        {
            Diagnostics.LogError("The simulation object is null.");
            return;
        }

        // The simulation object is refreshed first so that the two flag helpers read updated
        // property values.
        this.SimulationObject.Refresh();
        this.RefreshLockStatus();
        this.RefreshRefillMovementPoints();

        // Silent refreshes update state without notifying Refreshed subscribers.
        if (!silent)
            this.OnRefreshed();
    }

    /// <summary>
    /// IsLocked is true only for a strictly positive IsFrozen value; 0 or below unlocks.
    /// </summary>
    public void RefreshLockStatus()
    {
        if (this.SimulationObject != null)
        {
            this.IsLocked = this.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.IsFrozen) > 0f;
        }
    }

    /// <summary>
    /// Like the lock status, any strictly positive property value turns refilling on.
    /// </summary>
    public void RefreshRefillMovementPoints()
    {
        if (this.SimulationObject != null)
        {
            this.RefillMovementPoints = this.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.RefillMovementPoints) > 0f;
        }
    }

    public Tags GetTags()
    {
        return simulationObject.Tags;
    }

    /// <summary>
    /// Rebuilds the system from a definition: removes all current planets, optionally replaces the
    /// star type, then creates, fills, attaches, loads and registers one planet per planet
    /// definition.
    /// </summary>
    public void ApplyDefinition(StarSystemNodeDefinition definition, GameEntityGUID[] guids)
    {
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        // Without a definition or a repository service nothing is rebuilt, but the final refresh
        // still runs.
        if (definition != null && gameEntityRepositoryService != null)
        {
            // Walks backwards because each DetachPlanet removes the planet from this same list.
            for (int i = this.Planets.Count - 1; i >= 0; i--)
                this.DetachPlanet(this.Planets[i]);

            // Existing StarType descriptors are removed first, so Type reports the definition's
            // type.
            if (definition.SystemDescriptors != null)
            {
                this.SimulationObject.RemoveDescriptorsByType("StarType");
                for (int i = 0; i < definition.SystemDescriptors.Length; i++)
                    this.SimulationObject.AddDescriptor(definition.SystemDescriptors[i]);
            }

            var gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);

            var game = gameService.Game as Game;
            Game.AssertNotNull(game);

            var database = Databases.GetDatabase<SimulationDescriptor>();
            Game.AssertNotNull(database);

            SimulationDescriptor gameSpeedDescriptor;
            // The lookup result is not checked; a missing game-speed descriptor stays null and is
            // skipped for every planet.
            database.TryGetValue(string.Format("PlanetGameSpeed{0}", game.GameSpeed), out gameSpeedDescriptor);

            // GUIDs are used in order: one per planet, then one per curiosity of that planet.
            // Example: planet 0 with two curiosities takes guids[0], [1] and [2], and planet 1
            // with none takes guids[3], so guids needs at least four entries.
            int currentGuidIndex = 0;
            if (definition.PlanetDefinitions != null)
            {
                for (int i = 0; i < definition.PlanetDefinitions.Length; i++)
                {
                    var planetDefinition = definition.PlanetDefinitions[i];
                    var planetName = "Planet " + i;
                    // The loop index i is both the planet's index and the number in its name,
                    // giving "Planet 0", "Planet 1" and so on.
                    var planet = new Planet(guids[currentGuidIndex++], planetName, this, i);

                    if (planetDefinition.PlanetDescriptors != null)
                    {
                        for (int j = 0; j < planetDefinition.PlanetDescriptors.Length; j++)
                        {
                            planet.AddDescriptor(planetDefinition.PlanetDescriptors[j], false);
                        }
                    }

                    if (planetDefinition.AnomalyDefinitions != null)
                    {
                        for (var k = 0; k < planetDefinition.AnomalyDefinitions.Length; k++)
                        {
                            var anomaly = new Anomaly(planetDefinition.AnomalyDefinitions[k]);
                            planet.AddAnomaly(anomaly);
                        }
                    }

                    if (planetDefinition.CuriosityDefinitions != null)
                    {
                        for (var k = 0; k < planetDefinition.CuriosityDefinitions.Length; k++)
                        {
                            // Each curiosity is registered as soon as it is created, before its
                            // planet is attached or registered.
                            var curiosity = planet.AddCuriosity(guids[currentGuidIndex], planetDefinition.CuriosityDefinitions[k], 24, null);
                            gameEntityRepositoryService.Register(curiosity);

                            currentGuidIndex++;
                        }
                    }

                    if (planetDefinition.ResourceDepositDefinitionsWithSize != null)
                    {
                        for (var k = 0; k < planetDefinition.ResourceDepositDefinitionsWithSize.Length; k++)
                        {
                            var rdsDefinition = planetDefinition.ResourceDepositDefinitionsWithSize[k];
                            // Each deposit is built with its index k, loaded against the planet,
                            // given its definition's descriptors, refreshed and attached to the
                            // planet. The size descriptor is added after that refresh and after
                            // attaching.
                            ResourceDeposit resourceDeposit = new ResourceDeposit(planet, rdsDefinition.ResourceDepositionDefinition, k);

                            resourceDeposit.Load(planet);

                            foreach (var descriptor in rdsDefinition.ResourceDepositionDefinition.GetDescriptors())
                            {
                                resourceDeposit.AddDescriptor(descriptor, false);
                            }

                            resourceDeposit.Refresh();

                            planet.AddResourceDeposit(resourceDeposit);

                            resourceDeposit.AddDescriptor(rdsDefinition.SizeDescriptor, false);
                        }
                    }


                    if (gameSpeedDescriptor != null)
                    {
                        planet.AddDescriptor(gameSpeedDescriptor, false);
                    }

                    // Attaching raises PlanetsChanged before the planet has been loaded or
                    // registered in the repository.
                    this.AttachPlanet(planet);
                    planet.Load(this);

                    gameEntityRepositoryService.Register(planet);

                }
            }

            // Raised once, after every planet has been created and attached.
            if (this.DefinitionApplied != null)
            {
                this.DefinitionApplied(this, new EventArgs());
            }
        }

        // Runs even when nothing was rebuilt.
        this.Refresh(silent: false);
    }

    /// <summary>
    /// Returns the first planet in list order whose tags contain the tag, or null when none does.
    /// </summary>
    public Planet GetPlanetWithTag(StaticString tag, bool notifyError = false)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            var planet = this.Planets[i];
            if (planet.GetTags().Contains(tag))
                return planet;
        }
        return null;
    }

    /// <summary>
    /// Fills the arena selection context with the simulation object, "NodeType", "SpecialType" and
    /// "Variation".
    /// </summary>
    protected override void InitEncounterArenaSelectionPrerequisiteContext()
    {
        this.encounterArenaSelectionPrerequisiteContext.SimulationObject = this.simulationObject;
        this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("NodeType", NodeType);

        SimulationDescriptor uniqueStarSystemDescriptor = this.SimulationObject.GetDescriptorFromType(StarSystemNode.UniqueStarSystemDescriptorType);
        if (uniqueStarSystemDescriptor != null)
        {
            // Drops as many leading characters as "UniqueStarSystem" has (16). For example, a
            // descriptor named "UniqueStarSystemNebula" gives "Nebula".
            string specialType = uniqueStarSystemDescriptor.Name.ToString().Substring(UniqueStarSystemDescriptorType.ToString().Length);
            this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", specialType);
        }
        else
        {
            this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", string.Empty);
        }

        // "D2" pads the variation to two digits; 3 becomes "03".
        this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("Variation", this.encounterArenaSelectionVariation.ToString("D2"));
        this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.simulationObject);
    }

    /// <summary>
    /// Picks the registry key that holds the arena background variation maximum. A unique system
    /// uses its own key when the registry defines it; every other case falls back to the generic
    /// star system key.
    /// </summary>
    protected override void InitEncounterArenaSelectionVariationMaxRegistryKey()
    {
        SimulationDescriptor uniqueStarSystemDescriptor = this.SimulationObject.GetDescriptorFromType(StarSystemNode.UniqueStarSystemDescriptorType);
        if (uniqueStarSystemDescriptor != null)
        {
            string specialType = uniqueStarSystemDescriptor.Name.ToString().Substring(UniqueStarSystemDescriptorType.ToString().Length);
            this.encounterArenaBackgroundVariationMaxRegistryKey = string.Format("{0}StarSystem{1}{2}", GameNode.ArenaBackgroundVariationMaxPath, specialType, GameNode.ArenaBackgroundVariationMaxSuffix);
            int max = 0;
            // Only whether the key exists matters here; the value read is not kept.
            if (Runtime.Registry.TryGetValue<int>(this.encounterArenaBackgroundVariationMaxRegistryKey, out max))
            {
                return;
            }
        }

        // Also reached when a unique system's own key is absent from the registry.
        this.encounterArenaBackgroundVariationMaxRegistryKey = GameNode.StarSystemArenaBackgroundVariationMaxKey;
    }

    /// <summary>
    /// Raises Refreshed with this node as sender. Subclasses may override it to add behaviour.
    /// </summary>
    protected virtual void OnRefreshed()
    {
        if (this.Refreshed != null)
            this.Refreshed(this);
    }

    protected override void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        base.Exploration_OnStateChanged(sender, e);

        var eventService = Services.GetService<IEventService>();
        if (eventService == null)
            return;

        // Unique planet discovery events fire only for the Revealed state, and only when an event
        // service exists.
        if (e.State == EntityExploration.State.Revealed)
        {
            for (int i = 0; i < this.Planets.Count; i++)
            {
                // The academy planet is excluded even though it is unique.
                if (this.Planets[i].IsUnique && this.Planets[i].UniquePlanetName != Planet.UniquePlanetAcademy)
                    eventService.Notify(new EventUniquePlanetDiscovered(e.Empire, this, this.Planets[i]));
            }
        }
    }

    protected override void NotifyDiscovery(Empire empire, EntityExploration.State previousState)
    {
        base.NotifyDiscovery(empire, previousState);

        var eventService = Services.GetService<IEventService>();

        // Sent on every discovery notification, whatever the state.
        eventService.Notify(new EventStarSystemNodeDiscovered(empire, this, previousState));

        // Revealed is announced only when the state crosses the threshold, from below Revealed to
        // Revealed or beyond. This relies on the order of the exploration state values.
        if (previousState < EntityExploration.State.Revealed && this.Exploration.GetState(empire) >= EntityExploration.State.Revealed)
            eventService.Notify(new EventStarSystemNodeRevealed(empire, this));

        // Only major empires have their luxury state refreshed. A luxury found in several deposits
        // is refreshed once per deposit.
        var majorEmpire = empire as MajorEmpire;
        if (majorEmpire != null)
        {
            for (int i = 0; i < this.Planets.Count; i++)
            {
                Planet planet = this.Planets[i];
                for (int j = 0; j < planet.ResourceDeposits.Count; j++)
                {
                    ResourceDeposit resourceDeposit = planet.ResourceDeposits[j];
                    Game.AssertNotNull(resourceDeposit.Definition.RelatedResourceDefinition);
                    if (resourceDeposit.Definition.RelatedResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
                    {
                        majorEmpire.RefreshLuxuryState(resourceDeposit.Definition.RelatedResourceDefinition.Name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Used by Load to re-establish each planet after deserialization: load it, parent it if still
    /// unparented, and register it unless the repository already holds its GUID, so repeated loads
    /// do not register twice.
    /// </summary>
    private void LoadPlanets(IGameEntityRepositoryService gameEntityRepositoryService)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            var planet = this.Planets[i];
            planet.Load(this);

            // Planets attached in read mode by SerializeElements already have a parent and are not
            // added again.
            if (planet.SimulationObject.Parent == null)
                this.simulationObject.AddChild(planet.SimulationObject);

            if (gameEntityRepositoryService.Contains(planet.GUID))
                continue;

            gameEntityRepositoryService.Register(planet);
        }
    }
}
