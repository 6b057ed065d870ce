/*
 * Models one orbit slot of a star system in the simulation. It holds anomalies, curiosities and
 * resource deposits on a simulation object built from the ClassPlanet descriptor. Adding or
 * removing content mirrors descriptors and counts onto the ColonizedPlanet when one is attached,
 * and pushes encounter data onto the owning StarSystemNode. Colonization checks run in two steps:
 * GetColonizationConstructible picks an element matching the planet type and primes the shared
 * prerequisite context for an empire, and IsEmpireAbleToColonize then reuses that context, while
 * IsEmpireAllowedToColonize applies ownership, neighbour and diplomacy rules. After
 * deserialization, Load must be called with the node to rebind curiosities and deposits, repair
 * duplicate deposit names and indices, and build the list of colonization constructibles.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using AI;

/// <summary>
/// Class version 4; SerializeAttributes compares the stream version against 2, 3 and 4 to decide
/// which attributes to read or write.
/// </summary>
[SerializationVersion(4)]
public class Planet : SimulationObjectWrapper, IAnomalyHolder, IConstructibleContext, ICuriosityController, ISerializable, IGameEntity, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ICostResolutionContext
{
    /// <summary>
    /// Tag whose presence on the planet's simulation object marks partial or full depletion;
    /// IsPartiallyOrFullyDepleted tests only this tag, not the depletion properties.
    /// </summary>
    public static readonly StaticString DepletedPlanetTag = "PlanetDepletionPartiallyOrFullyDepletedPlanet";
    /// <summary>
    /// Tag read by GetDepletionState to tell PartiallyDepleted from AlmostDepleted once some
    /// depletion has happened.
    /// </summary>
    public static readonly StaticString DepletionBonusTag = "PlanetDepletionBonus";
    /// <summary>
    /// Read-only view over the anomaly list, created in the protected constructor and handed out by
    /// Anomalies without copying.
    /// </summary>
    private ReadOnlyCollection<Anomaly> cachedReadOnlyAnomalies;
    private ReadOnlyCollection<Curiosity> cachedCuriosities;
    /// <summary>
    /// Backing field of ColonizedPlanet; null while no empire holds the planet. Content changes are
    /// mirrored onto it while it is set.
    /// </summary>
    private ColonizedPlanet colonizedPlanet;
    /// <summary>
    /// Weak reference resolved in the protected constructor; TryResolve reads the active player's
    /// empire through it.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
    private System.Collections.ObjectModel.ReadOnlyCollection<ResourceDeposit> resourceDepositsReadOnly;
    private List<Anomaly> anomalies = new List<Anomaly>();
    private List<Curiosity> curiosities = new List<Curiosity>();
    private List<ResourceDeposit> resourceDeposits = new List<ResourceDeposit>();
    /// <summary>
    /// Categories reported through IConstructibleContext; only the anomaly reduction category.
    /// </summary>
    private static readonly StaticString[] ConstructibleCategories = new StaticString[] { AnomalyReductionDefinition.ReadOnlyCategory };
    /// <summary>
    /// Index of the empire that reserved the planet for colonization, or -1 when none. Set by
    /// MarkAsBeingColonized and not restored by serialization.
    /// </summary>
    private int empireWhoColonizes = -1;
    /// <summary>
    /// Shared across calls: GetColonizationConstructible fills it for one empire and
    /// IsEmpireAbleToColonize then checks with the same state, so the two must run in that order
    /// for the same empire.
    /// </summary>
    private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
    public static readonly StaticString PlanetSizeLarge = "PlanetSizeLarge";
    public static readonly StaticString PlanetSizeHuge = "PlanetSizeHuge";
    public static readonly StaticString UniquePlanetAcademy = "UniquePlanetAcademy";
    private static readonly StaticString UniquePlanetDescriptorType = "UniquePlanet";
    /// <summary>
    /// Colonization elements whose PlanetType equals this planet's Type, rebuilt by
    /// RefreshColonizationConstructibles.
    /// </summary>
    private List<PlanetColonizationConstructibleElement> colonizationConstructibles = new List<PlanetColonizationConstructibleElement>();

    /// <summary>
    /// Raised after an anomaly is added or removed, with the anomaly as the element.
    /// </summary>
    public event CollectionChangeEventHandler AnomaliesCollectionChanged;

    public event EventHandler<CollectionChangeEventArgs> CuriosityCollectionChanged;

    /// <summary>
    /// Raised by the ColonizedPlanet setter only when the value actually changes, carrying the old
    /// and new values.
    /// </summary>
    public event EventHandler<ColonizedPlanetChangedArgs> OnColonizedPlanetChanged;

    /// <summary>
    /// Raised at the start of Decolonize, before the colonized planet is handed to the empire's
    /// interior department.
    /// </summary>
    public event EventHandler OnPlanetDecolonized;

    public event EventHandler OnPlanetDestroyed;

    /// <summary>
    /// Raised after a terraformation definition is applied and the colonization list refreshed.
    /// </summary>
    public event EventHandler<PlanetTerraformationEventArgs> OnTerraformed;

    /// <summary>
    /// Chains to the protected constructor first so the weak service reference and anomaly view
    /// exist, then builds a fresh simulation object named after the planet. The ClassPlanet
    /// descriptor is required, and a missing one throws instead of leaving a planet with no base
    /// class. Refresh(false) recomputes properties once the descriptor is in place.
    /// </summary>
    public Planet(GameEntityGUID guid, StaticString name, StarSystemNode starSystem, int orbit) : this()
    {
        this.GUID = guid;
        this.StarSystemNode = starSystem;
        this.Name = name;
        this.Orbit = orbit;
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(database);
        // Guards against building a second simulation object over an existing one.
        Game.Assert(base.SimulationObject == null);
        base.SimulationObject = new SimulationObject(name);
        SimulationDescriptor descriptor = null;
        if (!database.TryGetValue("ClassPlanet", out descriptor))
        {
            throw new Cyrotor.Diagnostics.Exception("Can't retrieve the descriptor ClassPlanet from simulation descriptor database.");
        }
        base.SimulationObject.AddDescriptor(descriptor);
        this.Refresh(false);
    }

    /// <summary>
    /// Used directly when the planet is rebuilt by deserialization, so only the service lookup and
    /// the anomaly view are set here; GUID, node and simulation state arrive later through
    /// serialization and Load.
    /// </summary>
    protected Planet()
    {
        this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert((this.playerControllerRepository != null) && this.playerControllerRepository.IsAlive);
        this.cachedReadOnlyAnomalies = this.anomalies.AsReadOnly();
    }

    /// <summary>
    /// Ordered by how much of the planet has been used; GetDepletionState maps the remaining
    /// percentage and the bonus tag onto these values.
    /// </summary>
    public enum DepletionState
    {
        NotDepleted = 0,
        PartiallyDepleted = 1,
        AlmostDepleted = 2,
        FullyDepleted = 3,
    }

    public ReadOnlyCollection<Anomaly> Anomalies
    {
        get
        {
            return this.cachedReadOnlyAnomalies;
        }
    }

    /// <summary>
    /// Cost resolution uses the colonizing empire, or null when the planet is not colonized.
    /// </summary>
    Empire ICostResolutionContext.Empire
    {
        get
        {
            return (this.ColonizedPlanet != null) ? this.ColonizedPlanet.Empire : null;
        }
    }

    /// <summary>
    /// Stock is held by the colonized star system; null when uncolonized, so cost checks have no
    /// stock location.
    /// </summary>
    IGameEntity ICostResolutionContext.StockLocation
    {
        get
        {
            return (this.ColonizedPlanet != null) ? this.ColonizedPlanet.ColonizedStarSystem : null;
        }
    }

    SimulationObject ICostResolutionContext.StockLocationSimulationObject
    {
        get
        {
            return (this.ColonizedPlanet != null) ? this.ColonizedPlanet.ColonizedStarSystem : null;
        }
    }

    StaticString[] IConstructibleContext.ConstructibleCategories
    {
        get
        {
            return ConstructibleCategories;
        }
    }

    SimulationObject ICuriosityController.SimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }

    SimulationObject ICostResolutionContext.SimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }

    /// <summary>
    /// Same value as GetCuriosityCount; both count every curiosity regardless of visibility.
    /// </summary>
    public int CuriosityCount
    {
        get
        {
            return this.curiosities.Count;
        }
    }

    public ReadOnlyCollection<Curiosity> Curiosities
    {
        get
        {
            // The view is created on first read and reused afterward.
            return this.cachedCuriosities ?? (this.cachedCuriosities = this.curiosities.AsReadOnly());
        }
    }

    /// <summary>
    /// Population is stored as a float property and rounded to the nearest int, so 4.6 reads as 5.
    /// </summary>
    public int PopulationCount
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.Population));
        }
    }

    public int MaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation));
        }
    }

    public int BaseMaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.BaseMaximumPopulation));
        }
    }

    public GameEntityGUID GUID { get; private set; }

    public int Orbit { get; set; }

    public StarSystemNode StarSystemNode { get; private set; }

    public ReadOnlyCollection<ResourceDeposit> ResourceDeposits
    {
        get
        {
            // Lazily wraps the deposit list on first access; later reads return the same wrapper.
            if (this.resourceDepositsReadOnly == null)
            {
                this.resourceDepositsReadOnly = this.resourceDeposits.AsReadOnly();
            }
            return this.resourceDepositsReadOnly;
        }
    }

    public ColonizedPlanet ColonizedPlanet
    {
        get
        {
            return this.colonizedPlanet;
        }
        private set
        {
            // Reference comparison suppresses the event when the same colonized planet, or null
            // again, is assigned.
            if (this.colonizedPlanet != value)
            {
                ColonizedPlanet previousColonizedPlanet = this.colonizedPlanet;
                this.colonizedPlanet = value;
                if (this.OnColonizedPlanetChanged != null)
                {
                    this.OnColonizedPlanetChanged(this, new ColonizedPlanetChangedArgs(previousColonizedPlanet, value));
                }
            }
        }
    }

    public bool IsColonized
    {
        get
        {
            return this.ColonizedPlanet != null;
        }
    }

    public string Name { get; set; }

    /// <summary>
    /// Unique planets take the localized title of the GUI element named after the unique
    /// descriptor, or an empty string if no such element exists. Other planets use the player's
    /// name when set, otherwise the system name followed by the localized orbit label; orbit 2
    /// looks up the key %PlanetNb2.
    /// </summary>
    public string LocalizedName
    {
        get
        {
            if (this.IsUnique)
            {
                GuiElement guiElement = Gui.GetGuiElement(this.UniquePlanetName);
                if (guiElement != null)
                {
                    return Gui.Localize(guiElement.Title);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this.UserDefinedName))
                {
                    return this.UserDefinedName;
                }
                return string.Format("{0} {1}", this.StarSystemNode.LocalizedName, Gui.Localize(string.Format("%PlanetNb{0}", this.Orbit)));
            }
            return string.Empty;
        }
    }

    public StaticString UniquePlanetName { get; private set; }

    public string UserDefinedName { get; set; }

    public bool IsUnique
    {
        get
        {
            return !StaticString.IsNullOrEmpty(this.UniquePlanetName);
        }
    }

    /// <summary>
    /// Picks one planet per system by the node index modulo the planet count; for node index 7 in a
    /// system of 3 planets, only the planet in orbit 1 qualifies.
    /// </summary>
    public bool IsPirateLairHolder
    {
        get
        {
            return this.Orbit == this.StarSystemNode.NodePosition.NodeIndex % this.StarSystemNode.Planets.Count;
        }
    }

    public bool IsDestroyed
    {
        get
        {
            // Treats the destroyed property as a flag: values of 1 or more mean destroyed. With no
            // simulation object the planet counts as not destroyed.
            return (base.SimulationObject != null) && (this.GetPropertyValue(SimulationProperties.Planet.PlanetIsDestroyed) >= 1f);
        }
    }

    public bool CannotBeDestroyed
    {
        get
        {
            return base.SimulationObject.Tags.Contains("CannotBeDestroyed");
        }
    }

    /// <summary>
    /// Type, Size and GameplayType each return the name of the descriptor of that type currently on
    /// the simulation object.
    /// </summary>
    public StaticString Type
    {
        get
        {
            return base.SimulationObject.GetDescriptorNameFromType("PlanetType");
        }
    }

    public StaticString Size
    {
        get
        {
            return base.SimulationObject.GetDescriptorNameFromType("PlanetSize");
        }
    }

    public StaticString GameplayType
    {
        get
        {
            return base.SimulationObject.GetDescriptorNameFromType("PlanetGameplayType");
        }
    }

    /// <summary>
    /// Applies the anomaly's descriptors to the planet and, if colonized, to the colonized planet
    /// too, refreshing it. Encounter entities and global effect descriptors go to the star system
    /// node so encounters there include them. The planet is refreshed before listeners are told, so
    /// handlers see updated properties.
    /// </summary>
    public void AddAnomaly(Anomaly anomaly)
    {
        this.anomalies.Add(anomaly);
        anomaly.AnomalyDefinition.ApplyDescriptors(this);
        if (this.ColonizedPlanet != null)
        {
            anomaly.AnomalyDefinition.ApplyDescriptors(this.ColonizedPlanet);
            this.ColonizedPlanet.Refresh(false);
        }
        foreach (EncounterEntityDefinition definition in anomaly.GetEncounterEntities())
        {
            this.StarSystemNode.AddEncounterEntityDefinition(definition);
        }
        foreach (SimulationDescriptor descriptor in anomaly.GetEncounterGlobalEffectDescriptors())
        {
            this.StarSystemNode.AddEncounterGlobalEffectDescriptor(descriptor);
        }
        this.Refresh(false);
        this.OnAnomaliesCollectionChanged(CollectionChangeAction.Add, anomaly);
    }

    /// <summary>
    /// Undoes AddAnomaly's steps: descriptors leave the planet and the colonized planet, and
    /// encounter data leaves the star system node, before listeners are notified.
    /// </summary>
    public void RemoveAnomaly(Anomaly anomaly)
    {
        anomaly.AnomalyDefinition.RemoveDescriptors(this);
        this.anomalies.Remove(anomaly);
        if (this.ColonizedPlanet != null)
        {
            anomaly.AnomalyDefinition.RemoveDescriptors(this.ColonizedPlanet);
        }
        foreach (EncounterEntityDefinition definition in anomaly.GetEncounterEntities())
        {
            this.StarSystemNode.RemoveEncounterEntityDefinition(definition);
        }
        foreach (SimulationDescriptor descriptor in anomaly.GetEncounterGlobalEffectDescriptors())
        {
            this.StarSystemNode.RemoveEncounterGlobalEffectDescriptor(descriptor);
        }
        this.OnAnomaliesCollectionChanged(CollectionChangeAction.Remove, anomaly);
    }

    /// <summary>
    /// Replacement is a removal followed by adding a new Anomaly built from the definition, so
    /// listeners get a Remove event and then an Add event.
    /// </summary>
    public void ReplaceAnomaly(Anomaly oldAnomaly, AnomalyDefinition newAnomalyDefinition)
    {
        this.RemoveAnomaly(oldAnomaly);
        this.AddAnomaly(new Anomaly(newAnomalyDefinition));
    }

    /// <summary>
    /// After the base adds the descriptor, a descriptor of type UniquePlanet makes this planet
    /// unique under that descriptor's name. If a unique name was already set, a warning is logged
    /// and the later descriptor wins.
    /// </summary>
    public override void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
    {
        base.AddDescriptor(descriptor, silent);
        if (descriptor.Type == UniquePlanetDescriptorType)
        {
            if (this.IsUnique)
            {
                Data.LogWarning("The planet {0}.{1} was already tagged as unique by the descriptor {2}. Overriden by {3}", new object[] { this.StarSystemNode.LocalizedName, Gui.Localize(string.Format("%PlanetNb{0}", this.Orbit)), this.UniquePlanetName, descriptor.Name });
            }
            this.UniquePlanetName = descriptor.Name;
        }
    }

    /// <summary>
    /// Adds each descriptor to the deposit, then refreshes from the star system node when one is
    /// set, else just the planet. The colonized planet gets the same descriptors, matched by
    /// deposit index. A null deposit does nothing.
    /// </summary>
    public void AddDesriptorsOnResourceDeposit(ResourceDeposit resourceDeposit, List<SimulationDescriptor> descriptors)
    {
        if (resourceDeposit != null)
        {
            for (int i = 0; i < descriptors.Count; i++)
            {
                resourceDeposit.AddDescriptor(descriptors[i], false);
            }
            if (this.StarSystemNode != null)
            {
                this.StarSystemNode.Refresh(false);
            }
            else
            {
                this.Refresh(false);
            }
            if (this.colonizedPlanet != null)
            {
                this.colonizedPlanet.AddDesriptorsOnColonizedResourceDeposit(resourceDeposit.Index, descriptors);
            }
        }
    }

    /// <summary>
    /// Linear search by deposit Index, not by list position; returns null when no deposit has that
    /// index.
    /// </summary>
    public ResourceDeposit GetResourceDeposit(int index)
    {
        for (int i = 0; i < this.resourceDeposits.Count; i++)
        {
            if (this.resourceDeposits[i].Index == index)
            {
                return this.resourceDeposits[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Registers the deposit as a child simulation object. A luxury deposit makes every major
    /// empire recompute its state for that resource, and a colonized planet gets its own matching
    /// colonized deposit. Null is ignored.
    /// </summary>
    public void AddResourceDeposit(ResourceDeposit resourceDeposit)
    {
        if (resourceDeposit != null)
        {
            this.resourceDeposits.Add(resourceDeposit);
            base.AddChild(resourceDeposit);
            if (resourceDeposit.Definition.RelatedResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
            {
                IGameService gameService = Services.GetService<IGameService>();
                Game.AssertNotNull(gameService);
                Game objA = gameService.Game as Game;
                Game.AssertNotNull(objA);
                if (objA.Empires != null)
                {
                    for (int i = 0; i < objA.Empires.Length; i++)
                    {
                        // Empires that are not MajorEmpire fail this cast and are skipped.
                        MajorEmpire empire = objA.Empires[i] as MajorEmpire;
                        if (empire != null)
                        {
                            empire.RefreshLuxuryState(resourceDeposit.Definition.RelatedResourceDefinition.Name);
                        }
                    }
                }
            }
            if (this.colonizedPlanet != null)
            {
                this.colonizedPlanet.CreateColonizedResourceDeposit(resourceDeposit);
            }
        }
    }

    /// <summary>
    /// The colonized counterpart is removed first; the deposit then leaves the list and the
    /// simulation tree and is released and disposed, so it must not be used afterwards.
    /// </summary>
    public void RemoveResourceDeposit(ResourceDeposit resourceDeposit)
    {
        if (resourceDeposit != null)
        {
            if (this.colonizedPlanet != null)
            {
                this.colonizedPlanet.RemoveColonizedResourceDeposit(resourceDeposit);
            }
            this.resourceDeposits.Remove(resourceDeposit);
            base.RemoveChild(resourceDeposit);
            resourceDeposit.Release();
            resourceDeposit.Dispose();
        }
    }

    public int GetCuriosityCount()
    {
        return this.curiosities.Count;
    }

    /// <summary>
    /// Tag-based test, independent of the numeric depletion values.
    /// </summary>
    public bool IsPartiallyOrFullyDepleted()
    {
        return base.SimulationObject.Tags.Contains(DepletedPlanetTag);
    }

    /// <summary>
    /// Returns the percentage still left, not the part used: 30 points out of a maximum of 120
    /// gives (1 - 0.25) * 100 = 75. A maximum of zero counts as untouched and returns 100, and the
    /// result is capped at 100.
    /// </summary>
    public float GetDepletionPercentage()
    {
        SimulationProperty depletionPoints = base.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionPoints);
        SimulationProperty depletionMax = base.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionMax);
        if (depletionMax.Value == 0f)
        {
            return 100f;
        }
        return Math.Min((1f - (depletionPoints.Value / depletionMax.Value)) * 100f, 100f);
    }

    /// <summary>
    /// Depletion advances only through the colonized planet's per-turn rate; an uncolonized planet,
    /// or a rate at or below float.Epsilon, reports no progress.
    /// </summary>
    public bool IsDepletionInProgress()
    {
        return (this.ColonizedPlanet != null) && (this.ColonizedPlanet.SimulationObject.GetPropertyValue(SimulationProperties.Planet.DepletionPerTurn) > float.Epsilon);
    }

    /// <summary>
    /// A full remaining percentage means NotDepleted and nothing left means FullyDepleted. In
    /// between, the bonus tag chooses PartiallyDepleted over AlmostDepleted: 75% with the tag gives
    /// PartiallyDepleted, 75% without it gives AlmostDepleted.
    /// </summary>
    public DepletionState GetDepletionState()
    {
        if (this.GetDepletionPercentage() >= 100f)
        {
            return DepletionState.NotDepleted;
        }
        if (this.GetDepletionPercentage() <= float.Epsilon)
        {
            return DepletionState.FullyDepleted;
        }
        if (base.SimulationObject.Tags.Contains(DepletionBonusTag))
        {
            return DepletionState.PartiallyDepleted;
        }
        return DepletionState.AlmostDepleted;
    }

    /// <summary>
    /// Divides the points left by the per-turn rate and rounds up: a maximum of 100, current points
    /// 40 and rate 7 give 60 / 7 = 8.57, reported as 9 turns. A non-positive rate returns a fixed
    /// value instead of dividing, and an uncolonized planet returns another fixed value.
    /// </summary>
    public int GetDepletionRemainingTurns()
    {
        if (this.ColonizedPlanet != null)
        {
            SimulationProperty depletionMax = this.ColonizedPlanet.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionMax);
            SimulationProperty depletionPoints = this.ColonizedPlanet.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionPoints);
            SimulationProperty depletionPerTurn = this.ColonizedPlanet.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionPerTurn);
            if (depletionPerTurn.Value <= 0f)
            {
                return 0x3e7;
            }
            float remainingPoints = depletionMax.Value - depletionPoints.Value;
            return (int)Mathf.Ceil(remainingPoints / depletionPerTurn.Value);
        }
        return 0x63;
    }

    /// <summary>
    /// Returns the first anomaly whose definition name matches, or null.
    /// </summary>
    public Anomaly GetAnomalyByName(StaticString anomalyName)
    {
        for (int i = 0; i < this.anomalies.Count; i++)
        {
            Anomaly anomaly = this.anomalies[i];
            if (anomaly.AnomalyDefinition.Name == anomalyName)
            {
                return anomaly;
            }
        }
        return null;
    }

    /// <summary>
    /// Points the shared prerequisite context at the empire and checks each element only against
    /// its Faction-flagged prerequisites. The first passing element wins, and failures gathered
    /// from elements rejected before it are cleared so callers see none. With no match, null is
    /// returned and the failures from every element remain.
    /// </summary>
    public PlanetColonizationConstructibleElement GetColonizationConstructible(Empire empire, List<FailureInfo> failureInfos = null)
    {
        this.prerequisiteContext.SimulationObject = empire.SimulationObject;
        this.prerequisiteContext.InterpreterContext.Clear();
        this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
        for (int i = 0; i < this.colonizationConstructibles.Count; i++)
        {
            PlanetColonizationConstructibleElement element = this.colonizationConstructibles[i];
            if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, element, element, failureInfos, new string[] { ConstructionFlags.Faction }))
            {
                FailureInfo.Clear(failureInfos);
                return element;
            }
        }
        return null;
    }

    /// <summary>
    /// Ability is checked before permission and the first failing check ends the call, so when
    /// ability fails, no permission reasons are added to failureInfos.
    /// </summary>
    public bool IsColonizable(Empire empire, List<FailureInfo> failureInfos = null)
    {
        if (!this.IsEmpireAbleToColonize(empire, failureInfos))
        {
            return false;
        }
        if (!this.IsEmpireAllowedToColonize(empire, failureInfos))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A planet already colonized, or reserved by any empire including the asking one, is refused
    /// first. Then the node's own colonization state and ban, the colonized systems at the same
    /// node position, the neighbours held by other empires and the hunting-ground rule are checked
    /// in turn. The first failure adds its flag and returns false.
    /// </summary>
    public bool IsEmpireAllowedToColonize(Empire empire, List<FailureInfo> failureInfos = null)
    {
        if (this.IsColonized || (this.empireWhoColonizes != -1))
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
            return false;
        }
        if (this.StarSystemNode.IsBeingColonizedByEmpire(empire))
        {
            FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
            return false;
        }
        if (this.StarSystemNode.CannotBeColonized)
        {
            FailureInfo.Add(FailureFlags.CannotColonizeSystem, failureInfos);
            return false;
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        IEnumerable<ColonizedStarSystem> systems = colonizedStarSystemRepositoryService.GetValues(this.StarSystemNode.NodePosition);
        // Set when any colonized system at this node belongs to the empire; owners skip the
        // neighbour diplomacy check below.
        bool ownsSystem = false;
        if (systems != null)
        {
            foreach (ColonizedStarSystem system in systems)
            {
                if (system.Empire == empire)
                {
                    ownsSystem = true;
                }
                // An empire with a super colonizer may not share the node with any other empire's
                // system that is not Lost.
                if (empire.HasSuperColonizer && (system.Empire != empire) && (system.State != StarSystemState.Lost))
                {
                    FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                    return false;
                }
                // The empire's own outpost at the node already counts as its one planet there.
                if ((system.Empire == empire) && (system.State == StarSystemState.Outpost))
                {
                    FailureInfo.Add(FailureFlags.MaximumOnePlanetPerOutpost, failureInfos);
                    return false;
                }
                // Another empire's full colony at the node blocks everyone; foreign systems in
                // other states do not block here unless the super colonizer rule applied.
                if ((system.Empire != empire) && (system.State == StarSystemState.Colony))
                {
                    FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                    return false;
                }
            }
        }
        // Only major empires without a system here need diplomatic leave from each other empire
        // owning a neighbour or close system; the department adds its own failure reasons.
        if (!ownsSystem && (empire is MajorEmpire))
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(departmentOfForeignAffairs);
            foreach (ColonizedStarSystem neighbour in colonizedStarSystemRepositoryService.GetNeighboursAndCloseSystems(this.StarSystemNode))
            {
                if (neighbour.Empire == empire)
                {
                    continue;
                }
                if (!departmentOfForeignAffairs.CanColonizeNeighbours(neighbour.Empire, failureInfos))
                {
                    return false;
                }
            }
        }
        // A system decaying because of another empire counts as that empire's hunting grounds, and
        // colonizing it needs the ColonizeHuntingGrounds diplomatic ability toward that empire.
        if ((this.StarSystemNode.DecayingSystem != null) && (this.StarSystemNode.DecayingSystem.EmpireWhoCausedDecay != null) && (this.StarSystemNode.DecayingSystem.EmpireWhoCausedDecay != empire) && !DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, this.StarSystemNode.DecayingSystem.EmpireWhoCausedDecay, DiplomaticAbilityDefinition.Names.ColonizeHuntingGrounds))
        {
            FailureInfo.Add(FailureFlags.CannotColonizeHuntingGrounds, failureInfos);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Relies on GetColonizationConstructible leaving prerequisiteContext set for this empire, then
    /// checks the chosen element's Prerequisite-flagged conditions with that context.
    /// </summary>
    public bool IsEmpireAbleToColonize(Empire empire, List<FailureInfo> failureInfos = null)
    {
        PlanetColonizationConstructibleElement element = this.GetColonizationConstructible(empire, failureInfos);
        if (element == null)
        {
            FailureInfo.Add(FailureFlags.CannotColonizePlanet, failureInfos);
            return false;
        }
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, element, element, failureInfos, new string[] { ConstructionFlags.Prerequisite }))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Any non-negative index means a reservation; -1 means none.
    /// </summary>
    public bool IsBeingColonized()
    {
        return this.empireWhoColonizes >= 0;
    }

    public bool IsBeingColonizedByEmpire(Empire empire)
    {
        return this.empireWhoColonizes == empire.Index;
    }

    /// <summary>
    /// The department parameter lets callers pass one they already hold; otherwise it is fetched
    /// from the empire. Without root use the answer is false, with no failure recorded.
    /// </summary>
    public bool CanBeRootColonized(Empire empire, bool forbidAlreadyColonized = true, List<FailureInfo> failureInfos = null, DepartmentOfTheInterior departmentOfTheInterior = null)
    {
        if (departmentOfTheInterior == null)
        {
            departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        }
        if (!departmentOfTheInterior.CanUseRoots())
        {
            return false;
        }
        // When already-colonized planets are forbidden, the planet must not be colonized, and no
        // non-destroyed foreign fleet docked at the node may lack the CanRootStarSystems ability
        // in the empire's relation with its owner. If the empire has a system here, the only
        // accepted case is a Lost system listing this planet, which returns true without checking
        // roots.
        if (forbidAlreadyColonized)
        {
            if (this.colonizedPlanet != null)
            {
                return false;
            }
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            foreach (Fleet fleet in this.StarSystemNode.DockedEntities)
            {
                if (!fleet.Destroyed && (fleet.Empire != empire))
                {
                    DiplomaticRelation relation = departmentOfForeignAffairs.GetDiplomaticRelation(fleet.Empire);
                    if (!relation.HasAbility(DiplomaticAbilityDefinition.Names.CanRootStarSystems))
                    {
                        FailureInfo.Add(FailureFlags.CannotRootColonizeArmy, failureInfos);
                        return false;
                    }
                }
            }
            ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(this.StarSystemNode.NodePosition, true);
            if (starSystem != null)
            {
                if (starSystem.State == StarSystemState.Lost)
                {
                    foreach (ColonizedPlanet planet in starSystem.PlanetsColonized)
                    {
                        if (planet.Planet == this)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        // Rooting must be complete: the roots belong to the empire and RootingValue is exactly 1.
        bool isRooted = (this.StarSystemNode.Roots.Owner == empire) && (this.StarSystemNode.Roots.RootingValue == 1f);
        if (!isRooted)
        {
            FailureInfo.Add(FailureFlags.CannotRootColonize, failureInfos);
        }
        return isRooted;
    }

    public StarSystemNode GetNode()
    {
        return this.StarSystemNode;
    }

    /// <summary>
    /// Curiosity conditions are evaluated against the planet and, when colonized, also against the
    /// colonized planet.
    /// </summary>
    IEnumerable<SimulationObject> ICuriosityController.GetContexts()
    {
        yield return base.SimulationObject;
        if (this.ColonizedPlanet != null)
        {
            yield return this.ColonizedPlanet.SimulationObject;
        }
    }

    /// <summary>
    /// Counts the curiosities the empire can search now, passing no further criteria.
    /// </summary>
    public int GetSearchableCuriosityCount(Empire watchingEmpire)
    {
        return this.curiosities.FindAll(curiosity => curiosity.CanBeSearched(watchingEmpire, null, null)).Count;
    }

    public int GetVisibleCuriosityCount(Empire watchingEmpire)
    {
        return this.curiosities.FindAll(curiosity => curiosity.CanBeSeen(watchingEmpire, null)).Count;
    }

    /// <summary>
    /// True on the first anomaly with that quality; false on an empty list.
    /// </summary>
    public bool HasAnomaliesOfQuality(AnomalyDefinition.AnomalyQuality quality)
    {
        for (int i = 0; i < this.anomalies.Count; i++)
        {
            if (this.anomalies[i].AnomalyDefinition.Quality == quality)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Negative, Mixed and Moon anomalies count as reducible; any other quality does not.
    /// </summary>
    public bool HasAnyReduceableAnomaly()
    {
        for (int i = 0; i < this.anomalies.Count; i++)
        {
            if ((this.anomalies[i].AnomalyDefinition.Quality == AnomalyDefinition.AnomalyQuality.Negative) ||
                (this.anomalies[i].AnomalyDefinition.Quality == AnomalyDefinition.AnomalyQuality.Mixed) ||
                (this.anomalies[i].AnomalyDefinition.Quality == AnomalyDefinition.AnomalyQuality.Moon))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The curiosity is loaded against this planet before being listed and announced, so listeners
    /// run before the count changes. Its difficulty selects a per-difficulty count property, which
    /// rises by one on the planet and is set to the same new value on the colonized planet; a count
    /// of 3 becomes 4 on both.
    /// </summary>
    public Curiosity AddCuriosity(GameEntityGUID guid, CuriosityDefinition curiosityDefinition, int empireCount, CuriosityEffect effect = null)
    {
        Curiosity curiosity;
        Game.AssertNotNull(curiosityDefinition);
        Game.Assert(guid.IsValid);
        if (effect == null)
        {
            curiosity = new Curiosity(guid, curiosityDefinition, empireCount);
        }
        else
        {
            curiosity = new Curiosity(guid, curiosityDefinition, empireCount, effect);
        }
        curiosity.Load(this);
        this.curiosities.Add(curiosity);
        this.OnCuriosityCollectionChanged(curiosity, CollectionChangeAction.Add);
        string propertyName = string.Format(SimulationProperties.Planet.CuriosityCountFormat, curiosity.CuriosityDefinition.Difficulty);
        float curiosityCount = this.GetPropertyValue(propertyName);
        this.SetPropertyBaseValue(propertyName, curiosityCount + 1f);
        this.Refresh(false);
        if (this.ColonizedPlanet != null)
        {
            this.ColonizedPlanet.SetPropertyBaseValue(propertyName, (float)(curiosityCount + 1f));
            this.ColonizedPlanet.Refresh(false);
        }
        return curiosity;
    }

    /// <summary>
    /// Undoes AddCuriosity: the per-difficulty count drops by one on both objects, then the
    /// curiosity is removed, announced, unregistered from the entity repository and released. It
    /// should not be reused afterwards.
    /// </summary>
    public void RemoveCuriosity(Curiosity curiosity)
    {
        Game.AssertNotNull(curiosity);
        string propertyName = string.Format(SimulationProperties.Planet.CuriosityCountFormat, curiosity.CuriosityDefinition.Difficulty);
        float curiosityCount = this.GetPropertyValue(propertyName);
        this.SetPropertyBaseValue(propertyName, curiosityCount - 1f);
        this.Refresh(false);
        if (this.ColonizedPlanet != null)
        {
            this.ColonizedPlanet.SetPropertyBaseValue(propertyName, curiosityCount - 1f);
            this.ColonizedPlanet.Refresh(false);
        }
        this.curiosities.Remove(curiosity);
        this.OnCuriosityCollectionChanged(curiosity, CollectionChangeAction.Remove);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        gameEntityRepositoryService.Unregister(curiosity);
        curiosity.Release();
    }

    /// <summary>
    /// Each attribute after Orbit is read or written only when the stream version is high enough:
    /// below version 2 the current Name is kept, below 3 the unique name, below 4 the user name. On
    /// write, null names are stored as empty.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.Orbit = serializer.SerializeAttribute<int>("Orbit", this.Orbit);
        uint version = versionProvider.GetVersionNumber();
        if (version >= 2u)
        {
            this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
        }
        if (version >= 3u)
        {
            this.UniquePlanetName = serializer.SerializeAttribute<StaticString>("UniquePlanetName", this.UniquePlanetName ?? StaticString.Empty);
        }
        if (version >= 4u)
        {
            this.UserDefinedName = serializer.SerializeAttribute<string>("UserDefinedName", this.UserDefinedName ?? string.Empty);
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Moons and EmpireWhoColonizes are skipped, so a reservation is not restored from a save
        // and empireWhoColonizes keeps its initial -1.
        serializer.Skip("Moons");
        this.resourceDeposits = serializer.SerializeElement<ResourceDeposit>("ResourceDeposits", this.resourceDeposits, "Deposit");
        this.anomalies = serializer.SerializeElement<Anomaly>("Anomalies", this.anomalies, "Anomaly");
        this.curiosities = serializer.SerializeElement<Curiosity>("Curiosities", this.curiosities, "Curiosity");
        serializer.Skip("EmpireWhoColonizes");
        // On read, the deserialized deposits are attached here as children; Load later attaches
        // only those still without a parent.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            for (int i = 0; i < this.resourceDeposits.Count; i++)
            {
                base.AddChild(this.resourceDeposits[i]);
            }
        }
    }

    /// <summary>
    /// Must run after deserialization with the owning node. Curiosities are bound to the planet and
    /// registered by GUID if not yet present. Deposits are checked for duplicate names and indices
    /// before each loads, and finally the colonization list is rebuilt and properties refreshed.
    /// </summary>
    public void Load(StarSystemNode starSystemNode)
    {
        this.StarSystemNode = starSystemNode;
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        for (int i = 0; i < this.curiosities.Count; i++)
        {
            Curiosity curiosity = this.curiosities[i];
            curiosity.Load(this);
            if (!gameEntityRepositoryService.Contains(curiosity.GUID))
            {
                gameEntityRepositoryService.Register(curiosity);
            }
        }
        // Pairwise scan: a later deposit sharing a name gets "BIS" appended, and one sharing an
        // index is bumped by one, so deposits at indices 2 and 2 become 2 and 3.
        for (int i = 0; i < this.resourceDeposits.Count; i++)
        {
            StaticString depositName = this.resourceDeposits[i].Name;
            int depositIndex = this.resourceDeposits[i].Index;
            for (int j = i + 1; j < this.resourceDeposits.Count; j++)
            {
                if (depositName == this.resourceDeposits[j].Name)
                {
                    Game.LogWarning("Found deposits with the same name on '{0}'. Renaming.", new object[] { this });
                    this.resourceDeposits[j].Rename((string)depositName + "BIS");
                }
                if (depositIndex == this.resourceDeposits[j].Index)
                {
                    Game.LogWarning("Found deposits with the same index on '{0}'. Changing.", new object[] { this });
                    this.resourceDeposits[j].Index++;
                }
            }
        }
        for (int i = 0; i < this.resourceDeposits.Count; i++)
        {
            this.resourceDeposits[i].Load(this);
            // Deposits already attached by SerializeElements are not added twice.
            if (this.resourceDeposits[i].SimulationObject.Parent == null)
            {
                base.AddChild(this.resourceDeposits[i]);
            }
        }
        this.RefreshColonizationConstructibles();
        this.Refresh(false);
    }

    /// <summary>
    /// Releases the curiosities and deposits it holds and clears all collections. Setting
    /// ColonizedPlanet to null goes through the setter, so listeners get a change event if a colony
    /// was attached.
    /// </summary>
    public void Release()
    {
        this.colonizationConstructibles.Clear();
        foreach (Curiosity curiosity in this.curiosities)
        {
            curiosity.Release();
        }
        this.curiosities.Clear();
        this.ColonizedPlanet = null;
        this.playerControllerRepository = null;
        for (int i = 0; i < this.resourceDeposits.Count; i++)
        {
            this.resourceDeposits[i].Release();
            this.resourceDeposits[i].Dispose();
        }
        this.resourceDeposits.Clear();
        this.anomalies.Clear();
        this.prerequisiteContext.SimulationObject = null;
        this.prerequisiteContext.InterpreterContext.Clear();
    }

    /// <summary>
    /// Assigning null or the same colonized planet is allowed; replacing one colony with a
    /// different one is refused with a logged error and leaves the current one in place.
    /// </summary>
    public void SetColonizedPlanet(ColonizedPlanet colonizedPlanet)
    {
        if ((this.ColonizedPlanet != null) && (colonizedPlanet != null) && (this.ColonizedPlanet != colonizedPlanet))
        {
            Game.LogError("Planet#{0} is colonized by {1} (#{3}), and cannot be colonized by {2} (#{4})", new object[] { this.GUID, this.ColonizedPlanet.Empire, colonizedPlanet.Empire, this.ColonizedPlanet.GUID, colonizedPlanet.GUID });
            return;
        }
        this.ColonizedPlanet = colonizedPlanet;
    }

    /// <summary>
    /// True when any colonized system at this node is a PirateLair.
    /// </summary>
    public bool IsPlanetInPirateLairStarSystem()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Gui.AssertNotNull(colonizedStarSystemRepositoryService);
        IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(this.StarSystemNode.NodePosition);
        foreach (ColonizedStarSystem system in values)
        {
            if (system is PirateLair)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Null clears the reservation; either way the star system node is told its colonization state
    /// changed.
    /// </summary>
    public void MarkAsBeingColonized(Empire empire)
    {
        this.empireWhoColonizes = (empire != null) ? empire.Index : -1;
        this.OnColonizationStateChanged();
    }

    /// <summary>
    /// Listeners are told before the colonized planet, if any, is removed through its empire's
    /// interior department.
    /// </summary>
    public void Decolonize()
    {
        if (this.OnPlanetDecolonized != null)
        {
            this.OnPlanetDecolonized(this, new EventArgs());
        }
        if (this.ColonizedPlanet != null)
        {
            Empire empire = this.ColonizedPlanet.Empire;
            DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(departmentOfTheInterior);
            departmentOfTheInterior.RemoveColonizedPlanet(this.ColonizedPlanet);
        }
    }

    /// <summary>
    /// Walks each list backwards because each removal shrinks it. With includeIndestructible false,
    /// items flagged Indestructible stay.
    /// </summary>
    public void RemoveContent(bool includeIndestructible = true)
    {
        for (int i = this.anomalies.Count - 1; i >= 0; i--)
        {
            if (includeIndestructible || !this.anomalies[i].Indestructible)
            {
                this.RemoveAnomaly(this.anomalies[i]);
            }
        }
        for (int i = this.curiosities.Count - 1; i >= 0; i--)
        {
            if (includeIndestructible || !this.curiosities[i].Indestructible)
            {
                this.RemoveCuriosity(this.curiosities[i]);
            }
        }
        for (int i = this.resourceDeposits.Count - 1; i >= 0; i--)
        {
            if (includeIndestructible || !this.resourceDeposits[i].Indestructible)
            {
                this.RemoveResourceDeposit(this.resourceDeposits[i]);
            }
        }
    }

    private void OnAnomaliesCollectionChanged(CollectionChangeAction action, Anomaly anomaly)
    {
        if (this.AnomaliesCollectionChanged != null)
        {
            this.AnomaliesCollectionChanged(this, new CollectionChangeEventArgs(action, anomaly));
        }
    }

    private void OnColonizationStateChanged()
    {
        this.StarSystemNode.NotifyColonizationChanged();
    }

    private void OnCuriosityCollectionChanged(Curiosity curiosity, CollectionChangeAction action)
    {
        if (this.CuriosityCollectionChanged != null)
        {
            this.CuriosityCollectionChanged(this, new CollectionChangeEventArgs(action, curiosity));
        }
    }

    /// <summary>
    /// The colonization list depends on Type, so it is rebuilt before listeners learn of the
    /// destruction.
    /// </summary>
    public void OnDestructionApplied()
    {
        this.RefreshColonizationConstructibles();
        if (this.OnPlanetDestroyed != null)
        {
            this.OnPlanetDestroyed(this, new EventArgs());
        }
    }

    /// <summary>
    /// The definition changes the planet first, then the colonization list is rebuilt against the
    /// current Type before the event fires.
    /// </summary>
    public void Terraform(PlanetTerraformationDefinition terraformationDefinition)
    {
        terraformationDefinition.Apply(this);
        this.RefreshColonizationConstructibles();
        if (this.OnTerraformed != null)
        {
            this.OnTerraformed(this, new PlanetTerraformationEventArgs(terraformationDefinition, this));
        }
    }

    /// <summary>
    /// Appends the raw name in parentheses with no space, for example "Alpha 2(PlanetX)"; an empty
    /// name adds nothing.
    /// </summary>
    public override string ToString()
    {
        return this.LocalizedName + (string.IsNullOrEmpty(this.Name) ? string.Empty : ("(" + this.Name + ")"));
    }

    /// <summary>
    /// Every planet maps to the ClassPlanet entry.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = "ClassPlanet";
        return true;
    }

    /// <summary>
    /// Succeeds only when both type and size descriptors exist. Destroyed types register the unique
    /// name with "Destroyed" appended, so a unique name Academy becomes AcademyDestroyed. The
    /// exploration state is looked up for the active player's empire as a MajorEmpire.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        StaticString type = this.Type;
        StaticString size = this.Size;
        if (!StaticString.IsNullOrEmpty(type) && !StaticString.IsNullOrEmpty(size))
        {
            context = new InterpreterContext();
            bool isDestroyedType = (this.Type == (StaticString)"PlanetTypeDestroyed") || (this.Type == (StaticString)"PlanetTypeDestroyedGas");
            if (isDestroyedType)
            {
                context.Register("UniquePlanet", (string)this.UniquePlanetName + "Destroyed");
            }
            else
            {
                context.Register("UniquePlanet", this.UniquePlanetName);
            }
            context.Register("Type", type);
            context.Register("Size", size);
            context.Register("GUID", this.GUID);
            context.Register("ExplorationState", this.StarSystemNode.Exploration[(MajorEmpire)this.playerControllerRepository.Target.ActivePlayerController.Empire]);
            return true;
        }
        context = null;
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    /// <summary>
    /// Keeps only database elements whose PlanetType equals the current Type.
    /// GetColonizationConstructible returns the first of these that passes, so database order
    /// decides which element is chosen.
    /// </summary>
    private void RefreshColonizationConstructibles()
    {
        IDatabase<PlanetColonizationConstructibleElement> database = Databases.GetDatabase<PlanetColonizationConstructibleElement>(false);
        Game.AssertNotNull(database);
        this.colonizationConstructibles.Clear();
        foreach (PlanetColonizationConstructibleElement element in database)
        {
            if (element.PlanetType == this.Type)
            {
                this.colonizationConstructibles.Add(element);
            }
        }
    }
}
