/*
 * Models a star system owned by an empire as a simulation object wrapper that holds its colonized
 * planets, its populations keyed by affinity, and its system and recipe improvements. It drives
 * turn mechanics such as growth, ownership, rebellion, decay, migration, outpost growth and
 * influence by reading and writing simulation properties and by adding or removing descriptors.
 * Most mutators change descriptors or base values and then call Refresh, which re-evaluates the
 * happiness status when happiness moved; OnRefreshed then raises dirty flags for commerce,
 * migration, vision and manpower. After deserialization Load must run before LoadGame: Load
 * rebinds node, empire and owned children, and LoadGame resolves GUID references to other
 * entities.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

/// <summary>
/// The version number read back through versionProvider in SerializeAttributes and
/// SerializeElements; each field added later is gated on it, and version 14 is the first that
/// stores DisplayedEmpireWhoCausedDecayGUID.
/// </summary>
[SerializationVersion(14)]
public class ColonizedStarSystem : SimulationObjectWrapper, IHappinessProvider, IConstructibleContext, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, INodePositionProvider
{
    #region Fields

    /// <summary>
    /// Name of the descriptor that ApplyFastForwardedDescriptor adds to an improvement created
    /// early by CreateFastForwardedImprovement.
    /// </summary>
    public static readonly StaticString FastForwardedImprovementDescriptor = new StaticString("FastForwardedImprovement");
    /// <summary>
    /// Descriptor given to the empire that causes decay here. SetEmpireWhoCausedDecay adds it and
    /// removes it from the previous caster.
    /// </summary>
    private static readonly StaticString EmpireHasHuntingGround = new StaticString("EmpireHasHuntingGround");
    /// <summary>
    /// Extra descriptor given to the decay caster only when the displayed caster is a PirateEmpire
    /// that differs from the real caster.
    /// </summary>
    private static readonly StaticString EmpireHasPirateHuntingGround = new StaticString("EmpireHasPirateHuntingGround");
    /// <summary>
    /// Fallback happiness status set, looked up in the database when the Department of the Interior
    /// provides no default set.
    /// </summary>
    private static readonly StaticString DefaultDefaultHappinessStatusSet = new StaticString("HappinessStatusSetStarSystemDefault");
    /// <summary>
    /// Categories returned through IConstructibleContext.ConstructibleCategories, i.e. the kinds of
    /// constructible element this system accepts as a construction context.
    /// </summary>
    private static readonly StaticString[] ConstructibleCategories = new StaticString[]
    {
                StarSystemImprovementDefinition.ReadOnlyCategory,
                StarSystemImprovementDefinition.ReadOnlyCategoryUnique,
                StarSystemImprovementDefinition.ReadOnlyCategoryWonder,
                StarSystemImprovementDefinition.ReadOnlyCategoryVictoryWonder,
                StarSystemResourceImprovementDefinition.ReadOnlyCategory,
                StarSystemDecolonizeImprovementDefinition.ReadOnlyCategory,
                StarSystemPopulationTransformImprovementDefinition.ReadOnlyCategory,
                StarSystemTimeBubbleImprovementDefinition.ReadOnlyCategory,
                ShipDesign.ReadOnlyCategory,
                Recipe.ReadOnlyCategory
    };

    /// <summary>
    /// Descriptor added to a hero in BindHeroSimulation and removed in UnbindHeroSimulation;
    /// resolved lazily through the AssignedHeroDescriptor property.
    /// </summary>
    private static readonly StaticString AssignedHeroDescriptorName = new StaticString("HeroAssignedToSystem");
    /// <summary>
    /// Database key of the level-up rule that LoadRanks applies to every system.
    /// </summary>
    private static readonly StaticString ColonizedStarSystemLevelUpRule = new StaticString("ColonizedStarSystemLevelUpRule");
    /// <summary>
    /// Property whose value plus one becomes the system level in UpdateLevel; for example 3
    /// constructed recipes give level 4.
    /// </summary>
    private static readonly StaticString LevelProperty = new StaticString("NbConstructedRecipes");
    /// <summary>
    /// Scratch list of encounter entity names used only inside SerializeElements; being static, it
    /// is shared by every instance and cleared at each use.
    /// </summary>
    private static List<StaticString> encounterEntitiesSerializationList = new List<StaticString>();
    /// <summary>
    /// Tag and descriptor name marking a system whose population is leaving for another empire's
    /// system.
    /// </summary>
    private static readonly StaticString EmigratingSystem = new StaticString("SystemPopulationMigrationEmigrating");
    /// <summary>
    /// Tag and descriptor name on the destination of at least one emigrating system; removed when
    /// its last source leaves.
    /// </summary>
    private static readonly StaticString ImmigratingSystem = new StaticString("SystemPopulationMigrationImmigrating");
    /// <summary>
    /// Descriptor placed on a colony while it feeds at least one outpost through an
    /// OutpostMigrationFlux.
    /// </summary>
    private static readonly StaticString ColonyGeneratingSendingOutpostMigration = new StaticString("SystemPopulationMigrationEmigratingToOutpost");

    /// <summary>
    /// Serialized GUID of the decay caster; LoadGame resolves it back into EmpireWhoCausedDecay.
    /// </summary>
    private GameEntityGUID empireWhoCausedDecayGUID;
    /// <summary>
    /// Serialized GUID of the displayed decay caster; saves older than version 14 copy the real
    /// caster's GUID here.
    /// </summary>
    private GameEntityGUID displayedEmpireWhoCausedDecayGUID;
    /// <summary>
    /// Flipped by every ClientComputeDecay call so decay alternates between improvements and
    /// population; it is serialized, so the alternation survives a save.
    /// </summary>
    private bool isDecayingImprovements;
    /// <summary>
    /// Shared cache for the hero descriptor; it stays null until a database lookup succeeds.
    /// </summary>
    private static SimulationDescriptor assignedHeroDescriptor;
    /// <summary>
    /// Encounter entities contributed by improvements; the same definition may appear several
    /// times, once per contributing improvement.
    /// </summary>
    private readonly List<EncounterEntityDefinition> encounterEntityDefinitions = new List<EncounterEntityDefinition>();
    private readonly List<SimulationDescriptor> encounterGlobalEffectDescriptors = new List<SimulationDescriptor>();
    private readonly List<RankDefinition> activeRanks = new List<RankDefinition>();
    /// <summary>
    /// Read-only view over activeRanks, created on first access of ActiveRanks.
    /// </summary>
    private ReadOnlyCollection<RankDefinition> readOnlyActiveRanks;
    /// <summary>
    /// Rank patterns cached from the database on the first UpdateRanks call that finds the
    /// database.
    /// </summary>
    private RankPatternDefinition[] rankPatternDefinitions;
    private List<StarSystemImprovement> starSystemImprovements = new List<StarSystemImprovement>();
    private List<RecipeImprovement> recipeImprovements = new List<RecipeImprovement>();
    /// <summary>
    /// Created lazily over the simulation object by the PrerequisiteContext getter.
    /// </summary>
    private PrerequisiteContext prerequisiteContext;
    /// <summary>
    /// Systems whose MigrationDestinationSystem is this one; kept in step by UpdateMigration and
    /// ResetImmigratingSystem.
    /// </summary>
    private readonly List<ColonizedStarSystem> migrationSourceSystems = new List<ColonizedStarSystem>();
    /// <summary>
    /// Set when reading a save older than version 10, so LoadGame rebuilds the flux through
    /// SetColonyWhichProvidesGrowthViaMigration instead of reloading a saved one.
    /// </summary>
    private bool needToCreateOutpostMigrationFlux;
    /// <summary>
    /// GUID of the colony feeding this outpost, read during deserialization and resolved in
    /// LoadGame.
    /// </summary>
    private GameEntityGUID outpostMigrationSourceGUID;
    /// <summary>
    /// Durations read from the save, applied by name in LoadRebellion and then set to null.
    /// </summary>
    private Dictionary<StaticString, int> rebellionSuppressionActionDurations;
    /// <summary>
    /// Read-only views must be rebuilt whenever the underlying list is replaced, which
    /// SerializeElements does on read; Load recreates both.
    /// </summary>
    private ReadOnlyCollection<StarSystemImprovement> readOnlyStarSystemImprovements;
    private ReadOnlyCollection<RecipeImprovement> readOnlyRecipeImprovements;
    private readonly List<ColonizedStarSystem> outpostMigrationDestinationSystems = new List<ColonizedStarSystem>();
    /// <summary>
    /// One population per affinity; AddPopulation, RemovePopulation and the Destroy methods keep it
    /// in step with the planets.
    /// </summary>
    private readonly Dictionary<StaticString, Population> populationsByAffinity = new Dictionary<StaticString, Population>();
    /// <summary>
    /// Cached union of both improvement lists; every change to either list sets it to null so
    /// AllImprovements rebuilds it.
    /// </summary>
    private ReadOnlyCollection<Improvement> cachedAllImprovements;

    /// <summary>
    /// A negative value means the registry has not been read yet; ImminentThreshold loads and
    /// caches it on first use.
    /// </summary>
    private float imminentThreshold = -1.0f;
    /// <summary>
    /// Same lazy rule as imminentThreshold, for the hysteresis that re-arms the imminent warning.
    /// </summary>
    private float imminentHysteresis = -1.0f;

    private readonly List<ColonizedPlanet> planetsColonized = new List<ColonizedPlanet>();
    /// <summary>
    /// Conversion progress per empire index, each kept in 0..1 by SetInfluenceConversionProgress;
    /// sized to the empire count at construction.
    /// </summary>
    private float[] influenceConversionProgresses;
    /// <summary>
    /// Snapshot compared by CheckForManpowerPropertyChange; together with the next two fields it
    /// detects any change in manpower properties.
    /// </summary>
    private float lastMaximumShipManpowerRefillRate;
    private float lastMaximumShipManpower;
    private float lastShipManpowerStock;
    /// <summary>
    /// Last migration score seen by OnRefreshed; a different value marks this system and its
    /// neighbours migration-dirty.
    /// </summary>
    private float lastObservedMigrationScore;
    private ColonizedStarSystem outpostMigrationSource;
    /// <summary>
    /// Ensures the imminent-rebellion event fires once per approach; cleared when the value falls
    /// back below threshold minus hysteresis.
    /// </summary>
    private bool upcomingRebellionNotified;
    /// <summary>
    /// Backing field for RebellionValue, always kept within 0..100 by the setter.
    /// </summary>
    private float rebellionValue;
    private SiegeStarSystemActionDefinition privateSiegeStarSystemActionDefinition;
    protected StarSystemNode node;
    protected Empire empire;
    /// <summary>
    /// Kept in step with Empire by its setter and serialized, so Load can resolve the Empire from
    /// game.Empires by this index.
    /// </summary>
    protected int empireIndex;
    /// <summary>
    /// Cached from the HasPortal property in each OnRefreshed; HasPortal() combines it with empire
    /// and state rules.
    /// </summary>
    protected bool hasPortal;
    private IDatabase<SimulationDescriptor> descriptorsDatabase;
    private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;
    private DepartmentOfTheInterior departmentOfTheInterior;
    /// <summary>
    /// Stored through PauseColonizationActionID, whose setter calls OnRefreshed on change.
    /// </summary>
    private ulong privatePauseColonizationActionID;
    private bool privateIsScheduledForDecolonization;
    /// <summary>
    /// Score rank per viewing empire index; allocated by RefreshScoreRank with -1 meaning not yet
    /// computed.
    /// </summary>
    private int[] scoreRankPerEmpireIndex;
    /// <summary>
    /// Last invasion turn per empire index, -1 meaning none; all entries are reset to -1 when the
    /// system becomes Lost.
    /// </summary>
    private int[] lastInvasionTurnPerEmpireIndex;
    /// <summary>
    /// Guards Load against running twice; Release clears it and uses it to know whether node events
    /// were subscribed.
    /// </summary>
    private bool isLoaded;
    /// <summary>
    /// Starts at -1 so the first OnRefreshed almost surely sees a change and notifies commerce.
    /// </summary>
    private float lastTradingRouteIncomeValues = -1.0f;
    /// <summary>
    /// Set only by MarkAsDestroyed; Destroyed also reports true once the wrapper is disposed.
    /// </summary>
    private bool destroyed;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// The wrapper name embeds the GUID, so each system's simulation object name is distinct per
    /// GUID.
    /// </summary>
    public ColonizedStarSystem(GameEntityGUID guid, Empire empire, StarSystemNode node, bool buildSimulationObject = true)
            : base("ColonizedStarSystem#" + guid)
    {
        // Views are created before anything can read StarSystemImprovements or RecipeImprovements.
        this.readOnlyStarSystemImprovements = this.starSystemImprovements.AsReadOnly();
        this.readOnlyRecipeImprovements = this.recipeImprovements.AsReadOnly();

        this.GUID = guid;
        // Set before BuildSimulationObject because its Refresh can reach RefreshHappinessStatus
        // and OnRefreshed, which read the departments and Empire that this setter caches.
        this.Empire = empire;
        // The Node setter also copies the node's NodePosition.
        this.Node = node;
        this.State = StarSystemState.None;

        // With buildSimulationObject false the node's simulation data is not copied and the class
        // descriptor is not added here.
        if (buildSimulationObject)
            this.BuildSimulationObject(node);

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        // One conversion slot per empire, indexed by Empire.Index in the influence conversion
        // accessors.
        this.influenceConversionProgresses = new float[game.Empires.Length];

        this.ColonizationTurn = game.Turn;
        // Starts at 100, the same default used for saves older than version 1;
        // PostInfluenceComputation counts it up and NotifyInfluenceConversionEvent resets it to 0.
        this.TurnsSinceLastInfluenceEvent = 100;
        this.IntermediateTradingRouteIncomeDirty = true;
        // -1 means no empire is leeching; IsBeingLeeched tests exactly this value.
        this.LeechingEmpireIndex = -1;
        this.LeechedResources = new List<StaticString>();
        this.Spaceport = new Spaceport();
        // Binding lets the spaceport reach this system; LoadGame binds it again after a load.
        this.Spaceport.Bind(this);
        this.MigrationDirty = true;
        // -1 marks the creation turn as unknown; LoadGame replaces -1 with the current turn.
        this.TurnWhenCreated = -1;
    }

    /// <summary>
    /// Sets only a few defaults; Spaceport stays null, and SerializeElements creates one when it
    /// finds none.
    /// </summary>
    protected ColonizedStarSystem()
    {
        this.LeechingEmpireIndex = -1;
        this.MigrationDirty = true;
        this.RebellionLuxuryResourceName = StaticString.Empty;
    }

    #endregion Constructors

    #region Decay

    /// <summary>
    /// Returns the empire that has cast the decay process.
    /// </summary>
    public Empire EmpireWhoCausedDecay {
        get;
        private set;
    }

    /// <summary>
    /// Returns the empire that is displayed as the caster of the decay process.
    /// </summary>
    public Empire DisplayedEmpireWhoCausedDecay {
        get;
        private set;
    }

    /// <summary>
    /// A decay process is active at this star system.
    /// </summary>
    public bool IsInDecay {
        // Decay is active exactly while a real caster is recorded, whatever the displayed caster
        // is.
        get { return EmpireWhoCausedDecay != null; }
    }

    /// <summary>
    /// Each decay step removes one population unit or one destructible improvement, so the
    /// remaining turns are their sum; for example 3 population and 2 destructible improvements give
    /// 5. A destroyed system reports 0.
    /// </summary>
    public int TurnsUntilDecayIsOver {
        get {
            if (this.Destroyed)
                return 0;
            return this.PopulationCount + this.GetDestructibleImprovementsCount();
        }
    }

    /// <summary>
    /// This is used for computing the decay in star systems.
    ///   * Set this to '<c>empire == null</c>' to end the decay.
    /// </summary>
    /// <param name="empire">The caster of the decay.</param>
    /// <param name="displayedEmpire">
    /// The caster of the decay as it is displayed.
    /// </param>
    public void SetEmpireWhoCausedDecay(Empire empire, Empire displayedEmpire, bool addDescriptor = true)
    {
        // Re-setting the same pair returns early, so descriptors are not re-added and refreshes
        // are not repeated.
        if (empire == this.EmpireWhoCausedDecay &&
            displayedEmpire == this.DisplayedEmpireWhoCausedDecay)
        {
            return;
        }

        // The previous caster loses its hunting-ground descriptors only while it still exists; the
        // node's back-reference is cleared in every case.
        if (this.EmpireWhoCausedDecay != null)
        {
            if (!this.EmpireWhoCausedDecay.Destroyed)
            {
                this.EmpireWhoCausedDecay.RemoveDescriptorByName(ColonizedStarSystem.EmpireHasHuntingGround);
                this.EmpireWhoCausedDecay.RemoveDescriptorByName(ColonizedStarSystem.EmpireHasPirateHuntingGround);
                this.EmpireWhoCausedDecay.Refresh(false);
            }

            this.Node.DecayingSystem = null;
        }

        // The GUID is cleared first so a null caster leaves no stale reference to resolve on load.
        this.empireWhoCausedDecayGUID = GameEntityGUID.Zero;
        this.EmpireWhoCausedDecay = empire;
        this.DisplayedEmpireWhoCausedDecay = displayedEmpire;

        if (this.EmpireWhoCausedDecay != null)
        {
            this.empireWhoCausedDecayGUID = this.EmpireWhoCausedDecay.GUID;
            // displayedEmpire must be non-null whenever empire is, since its GUID is read here
            // unconditionally.
            this.displayedEmpireWhoCausedDecayGUID = this.DisplayedEmpireWhoCausedDecay.GUID;

            // With addDescriptor false the caster is recorded and the node is linked, but the
            // empire gains no descriptors.
            if (addDescriptor)
            {
                Game.AssertNotNull(this.DescriptorDatabase);
                SimulationDescriptor simulationDescriptor;
                // If the descriptor is missing the method logs and returns before linking the
                // node, so Node.DecayingSystem stays null for this caster.
                if (!this.DescriptorDatabase.TryGetValue(EmpireHasHuntingGround, out simulationDescriptor))
                {
                    Data.LogError("Could not retrieve SimulationDescriptor '{0}'", EmpireHasHuntingGround);
                    return;
                }

                // The descriptor must be non-serializable because it is added again at load time
                // through LoadGame calling this method.
                Data.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable", ColonizedStarSystem.EmpireHasHuntingGround);
                this.EmpireWhoCausedDecay.AddDescriptor(simulationDescriptor, false);

                // The pirate variant is added only when a pirate is displayed as the caster while
                // a different empire really causes the decay.
                if (this.DisplayedEmpireWhoCausedDecay is PirateEmpire &&
                    this.EmpireWhoCausedDecay != this.DisplayedEmpireWhoCausedDecay)
                {
                    if (!this.DescriptorDatabase.TryGetValue(EmpireHasPirateHuntingGround, out simulationDescriptor))
                    {
                        Data.LogError("Could not retrieve SimulationDescriptor '{0}'", ColonizedStarSystem.EmpireHasPirateHuntingGround);
                        return;
                    }
                    Data.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable", ColonizedStarSystem.EmpireHasPirateHuntingGround);
                    this.EmpireWhoCausedDecay.AddDescriptor(simulationDescriptor, false);
                }

                // One refresh after both descriptors are added lets the empire's properties
                // reflect them together.
                this.EmpireWhoCausedDecay.Refresh(false);
            }
            
            // Only reached when a caster is set; the node then knows which system decays on it.
            this.Node.DecayingSystem = this;
        }
    }

    /// <summary>
    /// Runs one decay step and returns true once decay has nothing left. Example, assuming each
    /// removal lowers its count by one: 2 population and 1 improvement; call 1 removes the
    /// improvement (2 left, false), call 2 removes a population (1 left, false), call 3 finds no
    /// improvement, removes the last population and returns true.
    /// </summary>
    public bool ClientComputeDecay()
    {
        if (!IsInDecay)
        {
            return false;
        }

        // Flipping first means two consecutive calls try opposite categories first.
        this.isDecayingImprovements = !this.isDecayingImprovements;

        if (this.isDecayingImprovements)
        {
            if (this.ComputeImprovementDecay())
                return (this.TurnsUntilDecayIsOver == 0);

            if (this.ComputePopulationDecay())
                return (this.TurnsUntilDecayIsOver == 0);

            // Neither category had anything to remove, so decay is complete.
            return true;
        }

        if (this.ComputePopulationDecay())
            return (this.TurnsUntilDecayIsOver == 0);

        if (this.ComputeImprovementDecay())
            return (this.TurnsUntilDecayIsOver == 0);

        return true;
    }

    /// <summary>
    /// Removes the single cheapest destructible improvement, since
    /// GetDestructibleImprovementsOnSystem sorts by ascending production cost; returns false when
    /// none qualifies.
    /// </summary>
    private bool ComputeImprovementDecay()
    {
        List<ColonizedStarSystem.ImprovementWithProductionCost> destructibleImprovements = this.GetDestructibleImprovementsOnSystem();

        if (destructibleImprovements.Count > 0)
        {
            ColonizedStarSystem.ImprovementWithProductionCost improvementWithCost = destructibleImprovements[0];

            if (improvementWithCost.Improvement is StarSystemImprovement)
            {
                // erased true unregisters and disposes the improvement instead of keeping it for
                // reuse.
                this.RemoveStarSystemImprovement(improvementWithCost.Improvement.GUID, erased: true);
            }
            else if (improvementWithCost.Improvement is PlanetImprovement)
            {
                PlanetImprovement planetImprovement = (PlanetImprovement)improvementWithCost.Improvement;
                ColonizedPlanet colonizedPlanet = planetImprovement.Context as ColonizedPlanet;
                Game.AssertNotNull(colonizedPlanet);
                colonizedPlanet.RemovePlanetImprovement(planetImprovement);
            }
            else
            {
                // Only star system and planet improvements are expected in the destructible list;
                // anything else throws.
                throw new ArgumentException("Improvement has not a valid type.");
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes one unit of the first non-invincible population in the order given by
    /// GetPopulationsSortedByCount, by transferring -1 of it.
    /// </summary>
    private bool ComputePopulationDecay()
    {
        if (this.PopulationCount <= 0)
            return false;

        List<Population> populations = Population.GetPopulationsSortedByCount(this);

        for (int i = 0; i < populations.Count; i++)
        {
            if (populations[i].PopulationDefinition.IsInvincible)
                continue;

            // If the empire has no Department of the Interior the loop goes on and the method ends
            // returning false.
            DepartmentOfTheInterior doi = this.Empire.GetAgency<DepartmentOfTheInterior>();

            if (doi != null)
            {
                doi.TransferPopulationOnStarSystem(this, populations[i].Affinity, -1);
                return true;
            }
        }

        return false;
    }

    #endregion Decay

    #region Happiness

    public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

    public HappinessStatusDefinition CurrentHappinessStatus { get; private set; }

    public HappinessStatusSetDefinition CurrentHappinessStatusSet { get; set; }

    /// <summary>
    /// Fixed tag that identifies this provider kind to IHappinessProvider consumers.
    /// </summary>
    string IHappinessProvider.HappinessTag
    {
        get { return "StarSystemHappiness"; }
    }

    float IHappinessProvider.HappinessValue
    {
        get { return this.GetPropertyValue(SimulationProperties.StarSystem.Happiness); }
    }

    /// <summary>
    /// Happiness is sampled before and after the base refresh; the status is only re-evaluated when
    /// it moved by more than float.Epsilon. Since RefreshHappinessStatus ends with another Refresh,
    /// the chain stops once a Refresh leaves happiness unchanged.
    /// </summary>
    public override void Refresh(bool silent = false)
    {
        float startHappiness = this.GetPropertyValue(SimulationProperties.StarSystem.Happiness);

        base.Refresh(silent);

        float newHappiness = this.GetPropertyValue(SimulationProperties.StarSystem.Happiness);
        if (Math.Abs(startHappiness - newHappiness) > float.Epsilon)
            this.RefreshHappinessStatus(silent);
    }

    /// <summary>
    /// Picks the happiness status matching the current happiness. On first use the set is chosen:
    /// the department default if present, else the database fallback; if neither is found the
    /// method logs and returns without changing anything.
    /// </summary>
    public void RefreshHappinessStatus(bool silent = false)
    {
        if (this.CurrentHappinessStatusSet == null)
        {
            HappinessStatusSetDefinition result;
            if (this.departmentOfTheInterior.DefaultColonizedStarSystemHappinessStatusSet != null)
            {
                result = this.departmentOfTheInterior.DefaultColonizedStarSystemHappinessStatusSet;
            }
            else
            {
                IDatabase<HappinessStatusSetDefinition> database = Databases.GetDatabase<HappinessStatusSetDefinition>(false);
                if (!database.TryGetValue(DefaultDefaultHappinessStatusSet, out result))
                {
                    Diagnostics.LogError(Diagnostics.Flags.Database, "Could not find element '{0}'.", DefaultDefaultHappinessStatusSet);
                    return;
                }
            }
            // The chosen set's default class must already be among this system's tags.
            Game.Assert(base.SimulationObject.Tags.Contains(result.DefaultClass));
            this.CurrentHappinessStatusSet = result;
        }

        // The last definition whose range matches wins. A negative MinValue or MaxValue leaves
        // that side unbounded; MinValue is inclusive and MaxValue exclusive, so with ranges 0..10
        // and 10..unbounded, happiness 10 picks the second.
        float startHappiness = this.GetPropertyValue(SimulationProperties.StarSystem.Happiness);
        HappinessStatusDefinition chosenStatus = null;
        for (int i = 0; i < this.CurrentHappinessStatusSet.HappinessStatusDefinitions.Length; ++i)
        {
            HappinessStatusDefinition happinessStatusDefinition = this.CurrentHappinessStatusSet.HappinessStatusDefinitions[i];

            if (
                (happinessStatusDefinition.MinValue < 0.0f || startHappiness >= happinessStatusDefinition.MinValue) &&
                (happinessStatusDefinition.MaxValue < 0.0f || startHappiness < happinessStatusDefinition.MaxValue)
                )
            {
                chosenStatus = happinessStatusDefinition;
            }
        }

        // Every happiness value is expected to match at least one definition.
        Game.AssertNotNull(chosenStatus);
        if (chosenStatus != this.CurrentHappinessStatus)
        {
            this.SetHappinessStatus(chosenStatus, silent);
        }

        // Refreshing after the status change makes the new status descriptors count in the
        // properties.
        this.Refresh(silent);
    }

    /// <summary>
    /// Swaps the old status descriptors for the new ones. The local event fires unless silent, and
    /// the global event is sent unless silent or the system is destroyed.
    /// </summary>
    private void SetHappinessStatus(HappinessStatusDefinition newStatus, bool silent)
    {
        if (newStatus == this.CurrentHappinessStatus)
        {
            return;
        }
        if (this.CurrentHappinessStatus != null)
        {
            foreach (SimulationDescriptor simulationDescriptor in this.CurrentHappinessStatus.GetDescriptors())
            {
                this.RemoveDescriptor(simulationDescriptor);
            }
        }

        this.CurrentHappinessStatus = newStatus;

        if (this.CurrentHappinessStatus != null)
        {
            foreach (SimulationDescriptor newDescriptor in this.CurrentHappinessStatus.GetDescriptors())
            {
                this.AddDescriptor(newDescriptor, false);
            }
        }

        if (this.OnHappinessStatusChanged != null && !silent)
        {
            this.OnHappinessStatusChanged.Invoke(this, new HappinessStatusChangedEventArgs(this));
        }

        if (!this.Destroyed && !silent)
        {
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventHappinessStatusChanged(this.Empire, this, this.CurrentHappinessStatus));
        }
    }

    #endregion Happiness

    #region Improvements

    /// <summary>
    /// Returns the auto-improvements for a state. When several faction traits define a non-empty
    /// list, the last one enumerated wins; the result is null without a faction, for None or Lost,
    /// or when no trait provides a list.
    /// </summary>
    public static IndustryConstructibleElement[] GetAutoImprovements(Empire empire, StarSystemState state)
    {
        IndustryConstructibleElement[] result = null;

        Faction faction = empire.Faction;
        if (faction == null)
            return null;

        switch (state)
        {
            case StarSystemState.None:
            case StarSystemState.Lost:
                return null;
            case StarSystemState.Outpost:
                foreach (FactionTrait factionTrait in faction.EnumerableTraits())
                {
                    if (factionTrait.OutpostImprovements != null && factionTrait.OutpostImprovements.Length > 0)
                        result = factionTrait.OutpostImprovements;
                }
                break;
            case StarSystemState.Colony:
                foreach (FactionTrait factionTrait in faction.EnumerableTraits())
                {
                    if (factionTrait.ColonyImprovements != null && factionTrait.ColonyImprovements.Length > 0)
                        result = factionTrait.ColonyImprovements;
                }
                break;
        }

        return result;
    }

    /// <summary>
    /// Returns the upper growth limit for the current population count, the stock at which the next
    /// population unit is gained.
    /// </summary>
    private float GetNextPopulationGrowthStock()
    {
        float min, max;
        this.GetGrowthLimits(out min, out max);

        return max;
    }

    #endregion Improvements

    /// <summary>
    /// Counts the pirate fleets the pirates service would send against this node; 0 unless this is
    /// a colony of a major empire.
    /// </summary>
    private int PirateFleetCountForPirateMark()
    {
        IPiratesManagementService piratesManagementService = Cyrotor.Unity.Framework.Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManagementService);
        if (this.State != StarSystemState.Colony || !(this.empire is MajorEmpire))
        {
            return 0;
        }
        int pirateFleetCount = 0;
        foreach (Fleet item in piratesManagementService.GetFleetsForAttack(this.empire, this.node))
        {
            pirateFleetCount++;
        }
        return pirateFleetCount;
    }

    /// <summary>
    /// Used only for empires with HasGeneHunter; returns the affinity of the minor population with
    /// the lowest count, or an empty StaticString when there is none.
    /// </summary>
    private StaticString GetNextMinorPopulationAffinityToTransform()
    {
        if (!this.empire.HasGeneHunter)
        {
            return StaticString.Empty;
        }

        StaticString populationAffinity = StarSystemPopulationTransformImprovementDefinition.PopulationMinor;
        StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic populationChangeHeuristic = StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic.LowestCount;
        IEnumerable<Population> enumerable = StarSystemPopulationTransformImprovementDefinition.GetPopulations(populationAffinity, this, this.empire, true, false, false);
        Population population = StarSystemPopulationTransformImprovementDefinition.ChoosePopulation(enumerable, populationChangeHeuristic);
        if (population == null)
        {
            return StaticString.Empty;
        }
        return population.AffinityName;
    }

    /// <summary>
    /// Deferred enumeration over the dictionary values, so the dictionary must not be changed while
    /// it is being iterated; GetPopulationsIgnoringGrowth materializes a list from it.
    /// </summary>
    IEnumerable<Population> GetPopulations()
    {
        foreach (KeyValuePair<StaticString, Population> item in this.populationsByAffinity)
        {
            yield return item.Value;
        }
    }

    /// <summary>
    /// Costs are resolved against this system itself as the stock location.
    /// </summary>
    IGameEntity ICostResolutionContext.StockLocation
    {
        get { return this; }
    }

    StaticString[] IConstructibleContext.ConstructibleCategories
    {
        get { return ConstructibleCategories; }
    }

    SimulationObject ICostResolutionContext.StockLocationSimulationObject
    {
        get { return this.SimulationObject; }
    }

    SimulationObject ISimulationObjectProvider.SimulationObject
    {
        get { return base.SimulationObject; }
    }

    SimulationObject ICostResolutionContext.SimulationObject
    {
        get { return base.SimulationObject; }
    }

    /// <summary>
    /// Only SystemProduction has a queue here: the construction queue kept for this system's GUID.
    /// Any other resource, a missing empire, department or queue gives null.
    /// </summary>
    public ReadOnlyCollection<Construction> GetPendingConstructions(StaticString resourceName)
    {
        if (this.Empire != null && resourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
        {
            DepartmentOfIndustry departmentOfIndustry = this.Empire.GetAgency<DepartmentOfIndustry>();
            if (departmentOfIndustry != null)
            {
                ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.GUID);
                if (constructionQueue != null)
                {
                    return constructionQueue.PendingConstructions;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Null is ignored and duplicates are kept, so each improvement that brings a definition adds
    /// its own entry.
    /// </summary>
    public void AddEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
    {
        if (encounterEntityDefinition == null)
        {
            return;
        }
        this.encounterEntityDefinitions.Add(encounterEntityDefinition);
    }

    public void RemoveEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
    {
        // List.Remove drops one occurrence, matching one add made for a single improvement.
        this.encounterEntityDefinitions.Remove(encounterEntityDefinition);
    }

    /// <summary>
    /// Reads Count at every step by index, so changes made while iterating do not throw but can
    /// skip or repeat an entry.
    /// </summary>
    public virtual IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        int i = 0;
        while (i < this.encounterEntityDefinitions.Count)
        {
            yield return this.encounterEntityDefinitions[i];
            i++;
        }
    }

    /// <summary>
    /// Called only from Dispose.
    /// </summary>
    void ReleaseEncounterEntityDefinitions()
    {
        this.encounterEntityDefinitions.Clear();
    }

    /// <summary>
    /// Null is ignored; duplicates are kept like encounter entities.
    /// </summary>
    public void AddEncounterGlobalEffectDescriptor(SimulationDescriptor encounterGlobalEffectDescriptor)
    {
        if (encounterGlobalEffectDescriptor == null)
        {
            return;
        }
        this.encounterGlobalEffectDescriptors.Add(encounterGlobalEffectDescriptor);
    }

    /// <summary>
    /// Null is ignored; one occurrence is removed.
    /// </summary>
    public void RemoveEncounterGlobalEffectDescriptor(SimulationDescriptor encounterGlobalEffectDescriptor)
    {
        if (encounterGlobalEffectDescriptor == null)
        {
            return;
        }
        this.encounterGlobalEffectDescriptors.Remove(encounterGlobalEffectDescriptor);
    }

    /// <summary>
    /// Same index-based iteration as GetEncounterEntities.
    /// </summary>
    public virtual IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        int i = 0;
        while (i < this.encounterGlobalEffectDescriptors.Count)
        {
            yield return this.encounterGlobalEffectDescriptors[i];
            i++;
        }
    }

    void ReleaseEncounterGlobalEffectDescriptors()
    {
        this.encounterGlobalEffectDescriptors.Clear();
    }

    #region IEntityActionContextProvider<GameNode> Members

    public event CollectionChangeEventHandler OnOrbitEntitiesCollectionChanged;
    public event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;

    /// <summary>
    /// Orbit and docked entities come straight from the node; this system keeps no list of its own.
    /// </summary>
    public IEnumerable<IGameEntity> GetOrbitEntities()
    {
        return this.Node.GetOrbitEntities();
    }

    public IEnumerable<IGameEntity> GetDockedEntities()
    {
        return this.Node.GetDockedEntities();
    }

    /// <summary>
    /// Re-raises the node's orbit collection event with this system as the sender.
    /// </summary>
    private void Node_OnOrbitEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (this.OnOrbitEntitiesCollectionChanged != null)
        {
            this.OnOrbitEntitiesCollectionChanged(this, e);
        }
    }

    /// <summary>
    /// Docked entity changes can alter a siege, so SiegeDirty is set even when nobody listens to
    /// the forwarded event.
    /// </summary>
    private void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (this.OnDockedEntitiesCollectionChanged != null)
        {
            this.OnDockedEntitiesCollectionChanged(this, e);
        }

        this.SiegeDirty = true;
    }
    #endregion

    #region IHeroAssignation Members

    public event EventHandler AssignedHeroChanged;

    public Hero AssignedHero { get; private set; }

    /// <summary>
    /// The assignment is shown under the system's localized name.
    /// </summary>
    public StaticString AssignmentName
    {
        get { return this.LocalizedName; }
    }

    public StaticString AssignmentGuiElementName
    {
        get { return "HeroAssignmentGovernor"; }
    }

    /// <summary>
    /// Lazily resolves the hero descriptor; while the lookup fails the cache stays null and each
    /// access queries again.
    /// </summary>
    static SimulationDescriptor AssignedHeroDescriptor
    {
        get
        {
            if (ColonizedStarSystem.assignedHeroDescriptor == null)
            {
                IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                SimulationDescriptor simulationDescriptor;
                if (database.TryGetValue(ColonizedStarSystem.AssignedHeroDescriptorName, out simulationDescriptor))
                {
                    Game.Assert(!simulationDescriptor.IsSerializable, "SimulationDescriptor '{0}' should not be serializable.", simulationDescriptor.Name);
                    ColonizedStarSystem.assignedHeroDescriptor = simulationDescriptor;
                }
            }
            return ColonizedStarSystem.assignedHeroDescriptor;
        }
    }

    /// <summary>
    /// When a hero is already assigned the unassignment rules apply first and their failure is
    /// returned. Then outpost state, frozen node, blockade and invasion are checked in that order;
    /// the first failing check sets failureInfo. The hero argument itself is not inspected.
    /// </summary>
    public bool CanHeroBeAssignedTo(Hero hero, out FailureInfo failureInfo)
    {
        if (this.AssignedHero != null && !this.CanBeUnassignedFrom(out failureInfo))
        {
            return false;
        }
        if (this.State == StarSystemState.Outpost)
        {
            failureInfo = new FailureInfo(FailureFlags.StarSystemStateIsntColony);
            return false;
        }
        if (this.Node.IsLocked)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
            return false;
        }
        if (this.IsBeingBlockaded)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingBlockaded);
            return false;
        }
        if (this.IsBeingInvaded)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingInvaded);
            return false;
        }
        failureInfo = null;
        return true;
    }

    /// <summary>
    /// An assigned hero can leave unless the node is frozen, blockaded or invaded, checked in that
    /// order.
    /// </summary>
    public bool CanBeUnassignedFrom(out FailureInfo failureInfo)
    {
        if (this.Node.IsLocked)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
            return false;
        }
        if (this.IsBeingBlockaded)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingBlockaded);
            return false;
        }
        if (this.IsBeingInvaded)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingInvaded);
            return false;
        }
        failureInfo = null;
        return true;
    }

    /// <summary>
    /// Assigning the current hero is a no-op. The previous hero's role is cleared first; hero must
    /// be non-null since its events and ship are used.
    /// </summary>
    public void AssignHero(Hero hero)
    {
        if (this.AssignedHero == hero)
        {
            return;
        }
        if (this.AssignedHero != null)
        {
            this.AssignedHero.SetRole(null, false);
        }
        this.AssignedHero = hero;

        // Skill changes re-run RefreshHeroDescriptors so system skill descriptors follow the
        // hero's skills.
        this.AssignedHero.SkillsUpdated += this.Hero_SkillsUpdated;

        DepartmentOfDefense doD = this.empire.GetAgency<DepartmentOfDefense>();
        // The hero's ship is placed in the hangar at this node, if one exists, and garrisoned
        // there.
        Hangar hangar = doD.GetHangar(NodePosition);
        if (hangar != null)
        {
            hangar.HeroShip = hero.HeroShip;
            hero.HeroShip.SetGarrison(hangar);
            hangar.Refresh(false);
        }
        // Skill descriptors are applied before listeners hear of the change.
        this.RefreshHeroDescriptors();
        this.OnAssignedHeroChanged();
    }

    /// <summary>
    /// With no argument the currently assigned hero is unassigned; AssignedHero must be set because
    /// its event handler is removed unconditionally.
    /// </summary>
    public void UnassignHero(Hero hero = null)
    {
        if (hero == null)
        {
            hero = this.AssignedHero;
        }
        this.AssignedHero.SkillsUpdated -= this.Hero_SkillsUpdated;
        this.AssignedHero = null;

        DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
        Hangar hangar = departmentOfDefense.GetHangar(NodePosition);
        if (hangar != null)
        {
            // The ship moves to a phantom garrison before the hangar drops it, so the ship always
            // has a garrison.
            departmentOfDefense.BindShipToPhantomGarrison(hero.HeroShip, false);
            hangar.HeroShip = null;
            hangar.Refresh(false);
        }
        this.RemoveAllHeroDescriptors();
        this.OnAssignedHeroChanged();
    }

    /// <summary>
    /// Makes the hero a simulation child of this system and its ship a child of the hangar, tags
    /// the hero with the assignment descriptor, then refreshes both this system and the hero's
    /// empire.
    /// </summary>
    public void BindHeroSimulation(Hero hero)
    {
        this.AddChild(hero);

        DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
        Hangar hangar = departmentOfDefense.GetHangar(NodePosition);
        if (hangar != null)
        {
            hangar.AddChild(hero.HeroShip);
            hangar.Refresh(false);
        }
        hero.AddDescriptor(ColonizedStarSystem.AssignedHeroDescriptor, false);

        this.Refresh(false);
        hero.Empire.Refresh(false);
    }

    /// <summary>
    /// Reverses BindHeroSimulation: the hero returns under its empire, its ship to a phantom
    /// garrison, and the assignment descriptor is removed.
    /// </summary>
    public void UnbindHeroSimulation(Hero hero)
    {
        hero.Empire.AddChild(hero);

        DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
        departmentOfDefense.BindShipToPhantomGarrison(hero.HeroShip, false);

        hero.RemoveDescriptor(ColonizedStarSystem.AssignedHeroDescriptor);

        this.Refresh(false);
        hero.Empire.Refresh(false);
    }

    public void OnAssignedHeroChanged()
    {
        if (this.AssignedHeroChanged != null)
        {
            this.AssignedHeroChanged(this, new EventArgs());
        }
    }
    #endregion IHeroAssignation Members

    public GameNode GetGameNode()
    {
        return this.Node;
    }

    public GalaxyPosition GetGalaxyPosition()
    {
        return this.GalaxyPosition;
    }

    /// <summary>
    /// Removes every descriptor of type HeroSkillSystem, which is the type RefreshHeroDescriptors
    /// requires for each skill descriptor it adds.
    /// </summary>
    public void RemoveAllHeroDescriptors()
    {
        if (base.SimulationObject == null)
        {
            return;
        }
        base.RemoveDescriptorByType("HeroSkillSystem");
        this.Refresh(false);
    }

    /// <summary>
    /// Rebuilds the hero skill descriptors from scratch: all are removed, then the assigned hero's
    /// current system skill descriptors are added. They must be non-serializable because they are
    /// rebuilt rather than loaded.
    /// </summary>
    private void RefreshHeroDescriptors()
    {
        if (base.SimulationObject == null)
        {
            return;
        }
        this.RemoveAllHeroDescriptors();
        if (this.AssignedHero == null)
        {
            return;
        }
        List<SimulationDescriptor> systemSkillDescriptors = this.AssignedHero.GetSystemSkillDescriptors();
        for (int i = 0; i < systemSkillDescriptors.Count; i++)
        {
            Game.Assert(systemSkillDescriptors[i].Type == "HeroSkillSystem", "The SimulationDescriptor '{0}' must be of type 'HeroSkillSystem'", new object[]
                                {
                                    systemSkillDescriptors[i].Name
                                });
            Game.Assert(!systemSkillDescriptors[i].IsSerializable, "The SimulationDescriptor '{0}' must NOT be serializable", new object[]
                                {
                                    systemSkillDescriptors[i].Name
                                });
            this.AddDescriptor(systemSkillDescriptors[i], false);
        }

        // The empire refreshes because its totals depend on this system's descriptors.
        this.empire.Refresh(false);
    }

    private void Hero_SkillsUpdated(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshHeroDescriptors();
    }

    #region IRankHolder Members

    /// <summary>
    /// The view wraps activeRanks, so it always shows the current list.
    /// </summary>
    public ReadOnlyCollection<RankDefinition> ActiveRanks
    {
        get
        {
            if (this.readOnlyActiveRanks == null)
            {
                this.readOnlyActiveRanks = this.activeRanks.AsReadOnly();
            }
            return this.readOnlyActiveRanks;
        }
    }

    /// <summary>
    /// The stored level is a float property, rounded to the nearest integer.
    /// </summary>
    public int Level
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.SystemLevel));
        }
    }

    /// <summary>
    /// Compares the level with the property descriptor's maximum, rounded the same way.
    /// </summary>
    public bool IsLevelMax
    {
        get
        {
            SimulationProperty simulationProperty = base.SimulationObject.GetProperty(SimulationProperties.StarSystem.SystemLevel);
            int levelMax = Mathf.RoundToInt(simulationProperty.PropertyDescriptor.MaxValue);
            return this.Level == levelMax;
        }
    }

    public LevelUpRuleDefinition LevelUpRule { get; private set; }

    /// <summary>
    /// Prerequisites evaluate against this system's simulation object.
    /// </summary>
    public PrerequisiteContext PrerequisiteContext
    {
        get
        {
            if (this.prerequisiteContext == null)
            {
                this.prerequisiteContext = new PrerequisiteContext(base.SimulationObject);
            }
            return this.prerequisiteContext;
        }
        private set
        {
            this.prerequisiteContext = value;
        }
    }

    /// <summary>
    /// Replaces the level-up rule's descriptors with those of the new rule; null just removes the
    /// old ones.
    /// </summary>
    public void SetLevelUpRule(LevelUpRuleDefinition levelUpRule)
    {
        if (this.LevelUpRule != null)
        {
            foreach (SimulationDescriptor simulationDescriptor in this.LevelUpRule.GetDescriptors())
            {
                this.RemoveDescriptor(simulationDescriptor);
            }
        }
        this.LevelUpRule = levelUpRule;
        if (this.LevelUpRule != null)
        {
            foreach (SimulationDescriptor newDescriptor in this.LevelUpRule.GetDescriptors())
            {
                this.AddDescriptor(newDescriptor, false);
            }
        }
    }

    /// <summary>
    /// Wraps UpdateLevel and sends the level-changed event only when the level changed and silent
    /// is false.
    /// </summary>
    public void UpdateLevel(bool silent)
    {
        int previousLevel = this.Level;
        this.UpdateLevel();
        int level = this.Level;
        if (level != previousLevel && !silent)
        {
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            if (eventService != null)
            {
                eventService.Notify(new EventColonizedStarSystemLevelChanged(this.Empire, this, this.Level));
            }
        }
    }

    /// <summary>
    /// Refreshes first so NbConstructedRecipes is current, then sets the level to that count plus
    /// one; for example 2 recipes give level 3. Ranks are re-evaluated only when the level changed.
    /// </summary>
    public virtual void UpdateLevel()
    {
        int previousLevel = this.Level;
        this.Refresh(false);
        int newLevel = (int)this.GetPropertyValue(ColonizedStarSystem.LevelProperty);
        newLevel++;
        if (newLevel != previousLevel)
        {
            this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemLevel, (float)newLevel);
            this.Refresh(true);
            this.UpdateRanks();
        }
    }

    /// <summary>
    /// Drops ranks whose level range no longer fits, then applies every available rank of each
    /// pattern whose prerequisites hold. Iterating backward is needed because UnapplyRank removes
    /// from activeRanks. If the pattern database is missing, only the removals happen.
    /// </summary>
    public void UpdateRanks()
    {
        for (int i = this.activeRanks.Count - 1; i >= 0; i--)
        {
            if (!this.activeRanks[i].IsLevelValid(this.Level))
            {
                this.UnapplyRank(this.activeRanks[i], false);
            }
        }
        // A silent refresh between removal and re-application makes prerequisites see the updated
        // properties.
        this.Refresh(true);
        if (this.rankPatternDefinitions == null)
        {
            IDatabase<RankPatternDefinition> database = Databases.GetDatabase<RankPatternDefinition>(false);
            if (database == null)
            {
                return;
            }
            this.rankPatternDefinitions = database.GetValues();
        }
        for (int i = 0; i < this.rankPatternDefinitions.Length; i++)
        {
            if (this.rankPatternDefinitions[i].CheckPrerequisites(this.PrerequisiteContext))
            {
                RankDefinition[] availableRanks = this.rankPatternDefinitions[i].GetAvailableRanks(this.Level).ToArray();
                for (int j = 0; j < availableRanks.Length; j++)
                {
                    this.ApplyRank(availableRanks[j], false);
                }
            }
        }
        this.Refresh(false);
    }

    /// <summary>
    /// A rank already active is skipped, so its descriptors are never added twice.
    /// </summary>
    public void ApplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if (this.ActiveRanks.Contains(rankDefinition))
        {
            return;
        }
        foreach (SimulationDescriptor simulationDescriptor in rankDefinition.GetDescriptors())
        {
            this.AddDescriptor(simulationDescriptor, false);
        }
        this.activeRanks.Add(rankDefinition);
        if (refresh)
        {
            this.Refresh(false);
        }
    }

    /// <summary>
    /// Descriptors are removed only if the rank was active, keeping add and remove balanced.
    /// </summary>
    public void UnapplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if (this.activeRanks.Remove(rankDefinition))
        {
            foreach (SimulationDescriptor simulationDescriptor in rankDefinition.GetDescriptors())
            {
                this.RemoveDescriptor(simulationDescriptor);
            }
            if (refresh)
            {
                this.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Applies the shared level-up rule, recomputes the level silently, then updates ranks; the
    /// explicit UpdateRanks covers loads where the level did not change, since UpdateLevel only
    /// calls it on a change.
    /// </summary>
    private void LoadRanks()
    {
        IDatabase<LevelUpRuleDefinition> database = Databases.GetDatabase<LevelUpRuleDefinition>(false);
        LevelUpRuleDefinition levelUpRule = database.GetValue(ColonizedStarSystem.ColonizedStarSystemLevelUpRule);
        this.SetLevelUpRule(levelUpRule);
        this.UpdateLevel(true);
        this.UpdateRanks();
    }

    #endregion IRankHolder Members

    #region ISerializable Members

    /// <summary>
    /// Attributes added after the first version are read only when the save's version is at least
    /// the one that introduced them.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", this.GUID);
        uint version = versionProvider.GetVersionNumber();
        if (version >= 6u)
        {
            this.OutpostLockedNotified = serializer.SerializeAttribute<bool>("OutpostLockedNotified", this.OutpostLockedNotified);
        }
        if (version >= 10u)
        {
            // On write this stores the current source's GUID, or Zero; on read the value lands in
            // outpostMigrationSourceGUID for LoadGame to resolve.
            this.outpostMigrationSourceGUID = serializer.SerializeAttribute<GameEntityGUID>("OutpostMigrationSourceGUID", (this.OutpostMigrationSource != null) ? this.OutpostMigrationSource.GUID : GameEntityGUID.Zero);
        }
        else
        {
            // Saves before version 10 used another attribute name and stored no flux, so LoadGame
            // is told to create one.
            this.needToCreateOutpostMigrationFlux = true;
            this.outpostMigrationSourceGUID = serializer.SerializeAttribute<GameEntityGUID>("ColonyWhichProvidesGrowthViaMigrationGUID", GameEntityGUID.Zero);
        }
        if (version >= 8u)
        {
            this.RebellionValue = serializer.SerializeAttribute<float>("RebellionValue", this.RebellionValue);
        }
        if (version >= 9u)
        {
            this.RebellionLuxuryResourceName = serializer.SerializeAttribute<string>("RebellionLuxuryResourceName", this.RebellionLuxuryResourceName);
        }

        this.isDecayingImprovements = serializer.SerializeAttribute<bool>("IsDecayingImprovements", this.isDecayingImprovements);
        this.empireWhoCausedDecayGUID = serializer.SerializeAttribute<GameEntityGUID>("EmpireWhoCausedDecayGUID", this.empireWhoCausedDecayGUID);
        this.FastForwardedImprovementGUID = serializer.SerializeAttribute<GameEntityGUID>("FastForwardedImprovementGUID", this.FastForwardedImprovementGUID);
        this.WasStolen = serializer.SerializeAttribute<bool>("WasStolen", this.WasStolen);
        this.TurnWhenCreated = serializer.SerializeAttribute<int>("TurnWhenCreated", this.TurnWhenCreated);

        // Before version 14 the displayed caster was not saved, so it defaults to the real caster.
        if (version >= 14u)
        {
            this.displayedEmpireWhoCausedDecayGUID = serializer.SerializeAttribute<GameEntityGUID>("DisplayedEmpireWhoCausedDecayGUID", this.displayedEmpireWhoCausedDecayGUID);
        }
        else
        {
            this.displayedEmpireWhoCausedDecayGUID = this.empireWhoCausedDecayGUID;
        }
    }

    /// <summary>
    /// Elements added after the first version are version-gated, and read-only steps such as
    /// attaching children run only when the mode is AttributesAndElementsRead.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.empireIndex = serializer.SerializeElement<int>("EmpireIndex", this.empireIndex);
        this.NodePosition = serializer.SerializeElement<NodePosition>("NodePosition", this.NodePosition);
        this.State = serializer.SerializeElement<StarSystemState>("State", this.State);
        // The happiness status set is stored as a database reference and resolved against the
        // database on read.
        this.CurrentHappinessStatusSet = serializer.SerializeElement<DatabaseElementSerializer<HappinessStatusSetDefinition>>("CurrentHappinessStatusSet", new DatabaseElementSerializer<HappinessStatusSetDefinition>(this.CurrentHappinessStatusSet, Databases.GetDatabase<HappinessStatusSetDefinition>(false)));
        // This element is skipped and not used.
        serializer.Skip("IsGrowthFrozen");
        this.PauseColonizationActionID = serializer.SerializeElement<ulong>("PauseColonizationActionID", this.PauseColonizationActionID);
        this.influenceConversionProgresses = serializer.SerializeElement<float>("InfluenceConversionProgresses", this.influenceConversionProgresses, "Progress");
        this.InfluenceState = serializer.SerializeElement<ColonizedStarSystem.ColonizedInfluenceState>("InfluenceState", this.InfluenceState);
        this.VisionActive = serializer.SerializeElement<bool>("VisionActive", this.VisionActive);
        this.FogOfWarActive = serializer.SerializeElement<bool>("FogOfWarActive", this.FogOfWarActive);
        // Populations are created through a factory and filled into the existing dictionary, so
        // the dictionary instance is kept.
        serializer.SerializeElement<StaticString, Population>("PopulationsByAffinity", this.PopulationsByAffinity, SerializationOption.Factoried);
        serializer.SerializeElement<ColonizedPlanet>("PlanetsColonized", this.planetsColonized, "PlanetColonized");
        // The list is replaced on read, which is why Load rebuilds readOnlyStarSystemImprovements.
        this.starSystemImprovements = serializer.SerializeElement<StarSystemImprovement>("StarSystemImprovements", this.starSystemImprovements, "StarSystemImprovement");
        // Encounter entities are saved by name. On write the names are gathered; on read each name
        // is looked up, and names the database does not know are dropped.
        ColonizedStarSystem.encounterEntitiesSerializationList.Clear();
        if (serializer.Mode == Serializer.SerializationMode.AttributesAndElementsWrite)
        {
            for (int i = 0; i < this.encounterEntityDefinitions.Count; i++)
            {
                ColonizedStarSystem.encounterEntitiesSerializationList.Add(this.encounterEntityDefinitions[i].Name);
            }
        }

        ColonizedStarSystem.encounterEntitiesSerializationList = serializer.SerializeElement<StaticString>("EncounterEntities", ColonizedStarSystem.encounterEntitiesSerializationList, "EncounterEntity");
        if (serializer.Mode == Serializer.SerializationMode.AttributesAndElementsRead)
        {
            IDatabase<EncounterEntityDefinition> database = Databases.GetDatabase<EncounterEntityDefinition>(false);
            EncounterEntityDefinition encounterEntityDefinition = null;
            this.encounterEntityDefinitions.Clear();
            for (int j = 0; j < ColonizedStarSystem.encounterEntitiesSerializationList.Count; j++)
            {
                if (database != null && database.TryGetValue(ColonizedStarSystem.encounterEntitiesSerializationList[j], out encounterEntityDefinition))
                {
                    this.encounterEntityDefinitions.Add(encounterEntityDefinition);
                }
            }
        }
        uint version = versionProvider.GetVersionNumber();
        // Saves before version 1 get the default of 100 turns since the last influence event.
        if (version >= 1u)
        {
            this.TurnsSinceLastInfluenceEvent = serializer.SerializeElement<int>("TimeSinceLastInfluenceEvent", this.TurnsSinceLastInfluenceEvent);
        }
        else
        {
            this.TurnsSinceLastInfluenceEvent = 100;
        }
        if (version >= 2u)
        {
            this.recipeImprovements = serializer.SerializeElement<RecipeImprovement>("RecipeImprovements", this.recipeImprovements);
        }
        else
        {
            this.recipeImprovements = new List<RecipeImprovement>();
        }
        if (version >= 3u)
        {
            this.privateIsScheduledForDecolonization = serializer.SerializeElement<bool>("IsScheduledForDecolonization", this.privateIsScheduledForDecolonization);
        }
        else
        {
            this.privateIsScheduledForDecolonization = false;
        }
        if (version >= 4u)
        {
            this.LeechedResources = serializer.SerializeElement<StaticString>("LeechedResources", this.LeechedResources);
        }
        else
        {
            this.LeechedResources = new List<StaticString>();
        }
        // Saves before version 5 had no ownership value, so it is derived from the state: colonies
        // get full ownership, outposts and lost systems none, and None throws.
        if (version < 5u && serializer.Mode == Serializer.SerializationMode.AttributesAndElementsRead)
        {
            switch (this.State)
            {
                case StarSystemState.Colony:
                    this.SetFullOwnership(true);
                    break;
                case StarSystemState.Outpost:
                case StarSystemState.Lost:
                    this.SetNoOwnership(true);
                    break;
                case StarSystemState.None:
                    throw new ArgumentException(this.State.ToString());
                default:
                    throw new ArgumentOutOfRangeException(this.State.ToString());
            }
        }
        // Defaults come from the current spaceport when writing; when Spaceport is null they are
        // empty, and saves before version 7 keep those defaults.
        Dictionary<StaticString, Population> populationsByAffinity = (this.Spaceport != null) ? this.Spaceport.PopulationsByAffinity : new Dictionary<StaticString, Population>();
        ulong destinationGuid = (ulong)((this.Spaceport != null && this.Spaceport.CurrentDestination != null) ? this.Spaceport.CurrentDestination.GUID : GameEntityGUID.Zero);
        if (version >= 7u)
        {
            populationsByAffinity = serializer.SerializeElement<StaticString, Population>("SpaceportPopulationsByAffinity", populationsByAffinity, SerializationOption.Factoried);
            destinationGuid = serializer.SerializeElement<ulong>("SpaceportDestinationGUID", destinationGuid);
        }
        // Only the parameterless path leaves Spaceport null, so a spaceport is built here from the
        // values read.
        if (this.Spaceport == null)
        {
            this.Spaceport = new Spaceport(populationsByAffinity, destinationGuid);
        }
        if (version >= 9u)
        {
            // On write the durations are taken from the current actions by name; on read the
            // dictionary is filled for LoadRebellion.
            this.rebellionSuppressionActionDurations = ((this.RebellionSuppressionActions != null) ? this.RebellionSuppressionActions.ToDictionary((RebellionSuppressionAction action) => action.Name, (RebellionSuppressionAction action) => action.Duration) : new Dictionary<StaticString, int>());
            this.rebellionSuppressionActionDurations = serializer.SerializeElement<StaticString, int>("RebellionSuppressionActionDurations", this.rebellionSuppressionActionDurations);
        }
        if (version >= 10u)
        {
            this.OutpostMigrationFlux = serializer.SerializeElement<OutpostMigrationFlux>("OutpostMigrationFlux", this.OutpostMigrationFlux);
        }
        if (version >= 11u)
        {
            this.Supervisor = serializer.SerializeElement<SystemSupervisor>("Supervisor", Supervisor);
        }
        // Saves up to version 11 kept the stock in LocalManpower; it is copied into
        // SystemManpowerStock.
        if (serializer.Mode == Serializer.SerializationMode.AttributesAndElementsRead)
        {
            if (version <= 11u)
            {
                float shipManpowerStockRef = this.GetPropertyValue((StaticString)"LocalManpower");
                this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, shipManpowerStockRef);
                this.Refresh(true);
            }
        }
        else if (planetsColonized.Count == 0 && this.State == StarSystemState.Colony &&
            GetType() == (typeof(ColonizedStarSystem)))
        {
            Diagnostics.LogError("Serializing corrupted star system #{0} of empire {1}", GUID, EmpireIndex);
        }
        // On read, planets, system improvements and populations are attached as simulation
        // children; recipe improvements are attached later by LoadImprovements.
        if (serializer.Mode == Serializer.SerializationMode.AttributesAndElementsRead)
        {
            for (int i = 0; i < this.planetsColonized.Count; i++)
            {
                this.AddChild(this.planetsColonized[i]);
            }
            for (int i = 0; i < this.starSystemImprovements.Count; i++)
            {
                this.AddChild(this.starSystemImprovements[i]);
            }
            foreach (KeyValuePair<StaticString, Population> item in this.PopulationsByAffinity)
            {
                this.AddChild(item.Value);
            }
        }
        // Saves before version 13 leave this null, and LoadGame allocates it filled with -1.
        if (version >= 13u)
        {
            lastInvasionTurnPerEmpireIndex = serializer.SerializeElement<int>("LastInvasionTurnPerEmpireIndex", this.lastInvasionTurnPerEmpireIndex);
        }
    }
    #endregion

    #region StarSystemImprovement

    /// <summary>
    /// Only colonies may build planet improvements; derived types can override this.
    /// </summary>
    public virtual bool CanBuildPlanetImprovements
    {
        get
        {
            return State == StarSystemState.Colony;
        }
    }

    /// <summary>
    /// GUID of the improvement created early by CreateFastForwardedImprovement, Zero when there is
    /// none.
    /// </summary>
    public GameEntityGUID FastForwardedImprovementGUID
    {
        get;
        set;
    }

    /// <summary>
    /// Adds a new star sytem improvement.
    /// </summary>
    public void AddStarSystemImprovement(StarSystemImprovement starSystemImprovement)
    {
        // The improvement's encounter entities and global effects are added first, then it joins
        // the list and becomes a simulation child.
        foreach (EncounterEntityDefinition encounterEntityDefinition in starSystemImprovement.GetEncounterEntities())
        {
            this.AddEncounterEntityDefinition(encounterEntityDefinition);
        }
        foreach (SimulationDescriptor encounterGlobalEffectDescriptor in starSystemImprovement.GetEncounterGlobalEffectDescriptors())
        {
            this.AddEncounterGlobalEffectDescriptor(encounterGlobalEffectDescriptor);
        }

        this.InternalAddStarSystemImprovement(starSystemImprovement);
        base.AddChild(starSystemImprovement);
    }

    /// <summary>
    /// Removes a star system improvement.
    /// </summary>
    /// <param name="erased">The star system improvement is destroyed otherwise it is only removed.</param>
    public bool RemoveStarSystemImprovement(GameEntityGUID starSystemImprovementGUID, bool erased)
    {
        // Only this overload removes the improvement's encounter entities and global effects
        // before delegating to the instance overload.
        for (int i = 0; i < this.starSystemImprovements.Count; i++)
        {
            if (this.starSystemImprovements[i].GUID == starSystemImprovementGUID)
            {
                foreach (EncounterEntityDefinition encounterEntityDefinition in this.starSystemImprovements[i].GetEncounterEntities())
                {
                    this.RemoveEncounterEntityDefinition(encounterEntityDefinition);
                }

                foreach (SimulationDescriptor encounterGlobalEffectDescriptor in this.starSystemImprovements[i].GetEncounterGlobalEffectDescriptors())
                {
                    this.RemoveEncounterGlobalEffectDescriptor(encounterGlobalEffectDescriptor);
                }

                return this.RemoveStarSystemImprovement(this.starSystemImprovements[i], erased);
            }
        }

        return false;
    }

    /// <summary>
    /// Removes a star system improvement.
    /// </summary>
    /// <param name="erased">The star system improvement is destroyed otherwise it is only removed.</param>
    public bool RemoveStarSystemImprovement(StarSystemImprovement starSystemImprovement, bool erased)
    {
        // An improvement not in the list returns false and nothing else is touched.
        if (!this.starSystemImprovements.Remove(starSystemImprovement))
        {
            return false;
        }

        // Erasing also removes the improvement's system-wide descriptors from the node's
        // simulation object, unregisters eternal ones from the eternal service, unregisters it
        // from the repository and disposes it. Without erasing, the object stays alive so it can
        // be added to another system.
        if (erased)
        {
            // Remove any system-wide bonus.
            SimulationDescriptor[] simulationDescriptors = starSystemImprovement.StarSystemImprovementDefinition.StarSystemDescriptors;
            if (simulationDescriptors != null)
            {
                for (int index = 0; index < simulationDescriptors.Length; index++)
                {
                    this.Node.SimulationObject.RemoveDescriptorByName(simulationDescriptors[index].Name);
                }
            }

            if (starSystemImprovement.IsEternal)
            {
                IEternalImprovementManagementService eternalImprovementManagementService = Cyrotor.Unity.Framework.Services.GetService<IEternalImprovementManagementService>();
                Game.AssertNotNull(eternalImprovementManagementService);
                eternalImprovementManagementService.UnregisterEternalImprovement(starSystemImprovement);
            }
            IGameEntityRepositoryService device = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(device);
            device.Unregister(starSystemImprovement);

            starSystemImprovement.Dispose();
        }

        // In both cases it is detached from the simulation, the combined cache is cleared, and a
        // refresh runs unless the system is destroyed.
        base.RemoveChild(starSystemImprovement);
        this.cachedAllImprovements = null;
        if (!this.Destroyed)
        {
            this.Refresh(false);
        }
        this.OnStarSystemImprovementCollectionChange(CollectionChangeAction.Remove, starSystemImprovement);
        return true;
    }

    /// <summary>
    /// Creates the improvement of an ongoing construction early, using the construction's first
    /// additional GUID, so AdditionalGUIDs must not be empty. Star system improvements need
    /// CanBeFastForwarded; planet improvements go to the construction's planet; other elements
    /// record Zero.
    /// </summary>
    public void CreateFastForwardedImprovement(Construction constructionInProgress)
    {
        IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(repositoryService);

        GameEntityGUID guid = constructionInProgress.AdditionalGUIDs[0];

        StarSystemImprovementDefinition starSystemImprovementDefinition = constructionInProgress.ConstructibleElement as StarSystemImprovementDefinition;
        if (starSystemImprovementDefinition != null && starSystemImprovementDefinition.CanBeFastForwarded)
        {
            StarSystemImprovement starSystemImprovement = this.departmentOfTheInterior.CreateStarSystemImprovement(constructionInProgress.ConstructibleElement, constructionInProgress.AdditionalGUIDs[0], this);

            this.ApplyFastForwardedDescriptor(starSystemImprovement);
            this.AddStarSystemImprovement(starSystemImprovement);
        }
        else if (constructionInProgress.ConstructibleElement is PlanetImprovementDefinition)
        {
            ColonizedPlanet colonizedPlanet;
            if (!repositoryService.TryGetValue(constructionInProgress.ConstructionContext.GUID, out colonizedPlanet))
            {
                Game.LogError("Could not retrieve entity #{0}", constructionInProgress.ConstructionContext.GUID);
                // When the planet cannot be found the method returns before recording the GUID.
                return;
            }

            PlanetImprovement planetImprovement = this.departmentOfTheInterior.CreatePlanetImprovement(constructionInProgress.ConstructibleElement, constructionInProgress.AdditionalGUIDs[0]);
            this.ApplyFastForwardedDescriptor(planetImprovement);
            this.departmentOfTheInterior.AddPlanetImprovement(colonizedPlanet, planetImprovement);
        }
        else
        {
            guid = GameEntityGUID.Zero;
        }

        this.FastForwardedImprovementGUID = guid;
    }

    /// <summary>
    /// Removes the early-created improvement, erasing it, and always resets the GUID, even when no
    /// entity was found; does nothing on a destroyed system.
    /// </summary>
    public void DestroyFastForwardedImprovement()
    {
        if (this.Destroyed)
        {
            return;
        }

        IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(repositoryService);

        Improvement improvement;
        if (repositoryService.TryGetValue(this.FastForwardedImprovementGUID, out improvement))
        {
            StarSystemImprovement starSystemImprovement = improvement as StarSystemImprovement;
            if (starSystemImprovement != null)
            {
                this.RemoveStarSystemImprovement(starSystemImprovement, true);
            }
            else
            {
                PlanetImprovement planetImprovement = improvement as PlanetImprovement;
                if (planetImprovement != null)
                {
                    ColonizedPlanet colonizedPlanet = planetImprovement.Context as ColonizedPlanet;
                    Game.AssertNotNull(colonizedPlanet);
                    this.departmentOfTheInterior.RemovePlanetImprovement(colonizedPlanet, planetImprovement);
                }
            }
        }

        this.FastForwardedImprovementGUID = GameEntityGUID.Zero;
    }

    /// <summary>
    /// Linear search by GUID; null when not found.
    /// </summary>
    public StarSystemImprovement GetStarSystemImprovementByGUID(GameEntityGUID guid)
    {
        for (int i = 0; i < this.StarSystemImprovements.Count; i++)
        {
            if (this.StarSystemImprovements[i].GUID == guid)
            {
                return this.StarSystemImprovements[i];
            }
        }

        return null;
    }
    #endregion

    #region RecipeImprovement
    /// <summary>
    /// The improvement becomes a child on every call, but enters the list only once. Level is
    /// recomputed because it depends on constructed recipes, and the Add event fires unless silent.
    /// </summary>
    public virtual void AddRecipeImprovement(RecipeImprovement recipeImprovement, bool silent = false)
    {
        base.AddChild(recipeImprovement);
        if (!this.recipeImprovements.Contains(recipeImprovement))
        {
            this.recipeImprovements.Add(recipeImprovement);
            this.cachedAllImprovements = null;
        }
        recipeImprovement.Context = this;
        this.UpdateLevel(silent);
        if (!silent)
        {
            this.OnRecipeImprovementCollectionChange(CollectionChangeAction.Add, recipeImprovement);
        }
    }

    /// <summary>
    /// dispose true unregisters and disposes the improvement. In every successful removal the cache
    /// is cleared, the simulation child is removed, the level is recomputed silently and the Remove
    /// event fires.
    /// </summary>
    public bool RemoveRecipeImprovement(RecipeImprovement recipeImprovement, bool dispose)
    {
        if (this.recipeImprovements.Remove(recipeImprovement))
        {
            if (dispose)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(gameEntityRepositoryService);
                gameEntityRepositoryService.Unregister(recipeImprovement);
                recipeImprovement.Dispose();
            }
            this.cachedAllImprovements = null;
            base.RemoveChild(recipeImprovement);
            this.Refresh(false);
            this.UpdateLevel(true);
            this.OnRecipeImprovementCollectionChange(CollectionChangeAction.Remove, recipeImprovement);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves every transferable system improvement and every recipe improvement to another system.
    /// Removal is done without erasing, so the same objects are re-added at the destination.
    /// </summary>
    public void TransferImprovementsToOtherSystem(ColonizedStarSystem destinationSystem)
    {
        if (this.starSystemImprovements != null)
        {
            // Walks backward because RemoveStarSystemImprovement shifts later entries down.
            for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
            {
                StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];
                if (!starSystemImprovement.IsTransferable)
                {
                    continue;
                }
                this.RemoveStarSystemImprovement(starSystemImprovement, false);
                destinationSystem.AddStarSystemImprovement(starSystemImprovement);
            }
        }

        if (this.recipeImprovements != null)
        {
            // Always takes index 0 because each removal shifts the list; the loop ends when the
            // list is empty.
            while (this.recipeImprovements.Count > 0)
            {
                RecipeImprovement recipeImprovement = this.recipeImprovements[0];
                this.RemoveRecipeImprovement(recipeImprovement, false);
                destinationSystem.AddRecipeImprovement(recipeImprovement, false);
            }
        }
    }

    /// <summary>
    /// Only improvements that are both transferable and eternal are removed.
    /// </summary>
    public void RemoveWonderImprovements(bool erased)
    {
        if (this.starSystemImprovements != null)
        {
            for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
            {
                StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];
                if (!starSystemImprovement.IsTransferable)
                {
                    continue;
                }
                if (!starSystemImprovement.IsEternal)
                {
                    continue;
                }
                this.RemoveStarSystemImprovement(starSystemImprovement, false);
            }
        }
    }

    /// <summary>
    /// Builds the list of improvements that decay can remove: system improvements that are
    /// destructible and lack the ImmuneToBombardmentAndDecay tag, plus destructible planet
    /// improvements. The list is sorted by ascending production cost, so index 0 is the cheapest.
    /// </summary>
    public List<ColonizedStarSystem.ImprovementWithProductionCost> GetDestructibleImprovementsOnSystem()
    {
        List<ColonizedStarSystem.ImprovementWithProductionCost> improvementsWithProductionCost = new List<ColonizedStarSystem.ImprovementWithProductionCost>();
        for (int i = 0; i < this.starSystemImprovements.Count; i++)
        {
            StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];

            if (starSystemImprovement.StarSystemImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.ImmuneToBombardmentAndDecay))
                continue;

            if (!starSystemImprovement.IsDestructible())
            {
                continue;
            }
            improvementsWithProductionCost.Add(new ColonizedStarSystem.ImprovementWithProductionCost(starSystemImprovement, this, starSystemImprovement.StarSystemImprovementDefinition));
        }
        if (this.PlanetsColonized != null)
        {
            for (int j = 0; j < this.planetsColonized.Count; j++)
            {
                ColonizedPlanet colonizedPlanet = this.PlanetsColonized[j];
                if (colonizedPlanet.PlanetImprovements != null)
                {
                    for (int k = 0; k < colonizedPlanet.PlanetImprovements.Count; k++)
                    {
                        PlanetImprovement planetImprovement = colonizedPlanet.PlanetImprovements[k];
                        if (!planetImprovement.IsDestructible())
                        {
                            continue;
                        }
                        improvementsWithProductionCost.Add(new ColonizedStarSystem.ImprovementWithProductionCost(planetImprovement, this, planetImprovement.PlanetImprovementDefinition));
                    }
                }
            }
        }
        improvementsWithProductionCost.Sort();
        return improvementsWithProductionCost;
    }

    /// <summary>
    /// Counts destructible system and planet improvements without building the costed list.
    /// </summary>
    public int GetDestructibleImprovementsCount()
    {
        int count = 0;

        for (int i = 0; i < starSystemImprovements.Count; i++)
        {
            StarSystemImprovement starSystemImprovement = starSystemImprovements[i];
            if (!starSystemImprovement.IsDestructible())
            {
                continue;
            }
            count++;
        }
        if (PlanetsColonized != null)
        {
            for (int j = 0; j < planetsColonized.Count; j++)
            {
                ColonizedPlanet colonizedPlanet = PlanetsColonized[j];
                if (colonizedPlanet.PlanetImprovements != null)
                {
                    for (int k = 0; k < colonizedPlanet.PlanetImprovements.Count; k++)
                    {
                        PlanetImprovement planetImprovement = colonizedPlanet.PlanetImprovements[k];
                        if (!planetImprovement.IsDestructible())
                        {
                            continue;
                        }
                        count++;
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// One turn per population unit and per entry of GetDestructibleImprovementsOnSystem.
    /// </summary>
    public int GetRemainingTurnsBeforeCleansingFinishes()
    {
        return this.PopulationCount + this.GetDestructibleImprovementsOnSystem().Count;
    }

    /// <summary>
    /// Called from Load after deserialization: system improvements get this system as context and
    /// raise Add events, and recipe improvements go through the silent AddRecipeImprovement so they
    /// become children and feed the level.
    /// </summary>
    protected void LoadImprovements()
    {
        for (int i = 0; i < this.starSystemImprovements.Count; i++)
        {
            this.InternalAddStarSystemImprovement(this.starSystemImprovements[i]);
        }
        for (int i = 0; i < this.recipeImprovements.Count; i++)
        {
            this.AddRecipeImprovement(this.recipeImprovements[i], true);
        }
    }

    /// <summary>
    /// Improvements without a definition are ignored. The list never gets duplicates, but the
    /// context is set and the Add event fires even when it was already present.
    /// </summary>
    private void InternalAddStarSystemImprovement(StarSystemImprovement starSystemImprovement)
    {
        if (starSystemImprovement.StarSystemImprovementDefinition == null)
        {
            return;
        }
        if (!this.starSystemImprovements.Contains(starSystemImprovement))
        {
            this.starSystemImprovements.Add(starSystemImprovement);
            this.cachedAllImprovements = null;
        }
        starSystemImprovement.Context = this;
        this.OnStarSystemImprovementCollectionChange(CollectionChangeAction.Add, starSystemImprovement);
    }

    /// <summary>
    /// Adds the fast-forward marker descriptor to the improvement; a missing descriptor is logged
    /// and nothing is added.
    /// </summary>
    private void ApplyFastForwardedDescriptor(SimulationObject target)
    {
        Game.AssertNotNull(this.DescriptorDatabase);

        SimulationDescriptor descriptor;
        if (!this.DescriptorDatabase.TryGetValue(ColonizedStarSystem.FastForwardedImprovementDescriptor, out descriptor))
        {
            Game.LogError("Could not retrieve SimulationDescriptor {0}", ColonizedStarSystem.FastForwardedImprovementDescriptor);
            return;
        }

        target.AddDescriptor(descriptor);
    }

    private void OnStarSystemImprovementCollectionChange(CollectionChangeAction action, object element)
    {
        if (this.StarSystemImprovementCollectionChange != null)
        {
            this.StarSystemImprovementCollectionChange(this, new CollectionChangeEventArgs(action, element));
        }
    }

    private void OnRecipeImprovementCollectionChange(CollectionChangeAction action, object element)
    {
        if (this.RecipeImprovementCollectionChange != null)
        {
            this.RecipeImprovementCollectionChange(this, new CollectionChangeEventArgs(action, element));
        }
    }

    /// <summary>
    /// StarSystemImprovement changed within this StarSystem
    /// </summary>
    public event CollectionChangeEventHandler StarSystemImprovementCollectionChange;

    /// <summary>
    /// RecipeImprovement changed within this StarSystem
    /// </summary>
    public event CollectionChangeEventHandler RecipeImprovementCollectionChange;
    #endregion

    #region StarSystemInfluence

    public event EventHandler<StarSystemInfluenceStateChangedEventArgs> OnInfluenceStateChanged;

    public event EventHandler<EventArgs> OnInfluenceConversionChanged;

    /// <summary>
    /// Minor empires influence others only above Suzerainty ownership; major empires always can;
    /// any other empire type cannot.
    /// </summary>
    public virtual bool CanInfluenceOthers
    {
        get
        {
            MinorEmpire minorEmpire = this.Empire as MinorEmpire;
            if (minorEmpire != null)
            {
                return minorEmpire.OwnershipType > MinorEmpireOwnershipType.Suzerainty;
            }
            return this.Empire is MajorEmpire;
        }
    }

    /// <summary>
    /// An integrated minor empire's influence counts for its owner; every other system's influence
    /// belongs to its own empire.
    /// </summary>
    public Empire InfluenceOwner
    {
        get
        {
            MinorEmpire minorEmpire = this.Empire as MinorEmpire;
            if (minorEmpire != null && minorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
            {
                return minorEmpire.Owner;
            }
            return this.empire;
        }
    }

    public float LastInfluenceValue { get; set; }

    public ColonizedInfluenceState InfluenceState { get; private set; }

    /// <summary>
    /// The influencing system is tracked by the node, not by this system.
    /// </summary>
    public ColonizedStarSystem SystemWhichInfluences
    {
        get
        {
            return this.Node.SystemWhichInfluences;
        }
    }

    public float SystemInfluenceStock
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
        }
    }

    public int TurnsSinceLastInfluenceEvent { get; private set; }

    /// <summary>
    /// The owner has no progress value, so asking for it or for null throws; otherwise the slot at
    /// the empire's index is returned.
    /// </summary>
    public float GetInfluenceConversionProgress(Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        if (empire.Index == this.Empire.Index)
        {
            throw new Cyrotor.Diagnostics.Exception("The owner of the system can't have an influence conversion progress value.");
        }
        Game.AssertNotNull(this.influenceConversionProgresses);
        return this.influenceConversionProgresses[empire.Index];
    }

    /// <summary>
    /// The value is clamped to 0..1 before storing, for example 1.3 is stored as 1, then listeners
    /// are told.
    /// </summary>
    public void SetInfluenceConversionProgress(Empire empire, float progress)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        if (empire.Index == this.Empire.Index)
        {
            throw new Cyrotor.Diagnostics.Exception("The owner of the system can't have an influence conversion progress value.");
        }
        Game.AssertNotNull(this.influenceConversionProgresses);
        this.influenceConversionProgresses[empire.Index] = Mathf.Clamp01(progress);
        if (this.OnInfluenceConversionChanged != null)
        {
            this.OnInfluenceConversionChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Called after each influence computation so the counter grows until the next conversion
    /// event.
    /// </summary>
    public void PostInfluenceComputation()
    {
        this.TurnsSinceLastInfluenceEvent++;
    }

    /// <summary>
    /// Resets the counter and notifies that this system is under influence of the influencing
    /// system's InfluenceOwner; SystemWhichInfluences must be set.
    /// </summary>
    public void NotifyInfluenceConversionEvent(float net)
    {
        this.TurnsSinceLastInfluenceEvent = 0;
        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        Game.AssertNotNull(this.SystemWhichInfluences);
        eventService.Notify(new EventSystemUnderInfluence(this.Empire, this, this.SystemWhichInfluences.InfluenceOwner, net));
    }

    #region IRefreshable Members

    /// <summary>
    /// Passing the same system twice means SetSystemWhichInfluences re-applies descriptors only if
    /// the computed state changed.
    /// </summary>
    public void RefreshInfluenceState()
    {
        this.SetSystemWhichInfluences(this.SystemWhichInfluences, this.SystemWhichInfluences);
    }

    #endregion IRefreshable Members

    /// <summary>
    /// The governor loses the role and is injured, and time bubble descriptors are removed.
    /// </summary>
    protected virtual void OnStarSystemLost()
    {
        Hero assignedHero = this.AssignedHero;
        if (assignedHero != null)
        {
            assignedHero.SetRole(null, false);
            assignedHero.Injure();
        }
        base.RemoveDescriptorByType("TimeBubble");
    }

    /// <summary>
    /// Derives the state from the influencing system: None when there is none, Owner for the same
    /// empire, otherwise from the diplomatic relation. The relation is read from the influencer's
    /// foreign affairs toward this empire, or from this empire's side when the influencer has none.
    /// </summary>
    private ColonizedInfluenceState GetInfluenceStateFromSystem(ColonizedStarSystem systemWhichInfluences)
    {
        if (systemWhichInfluences == null)
        {
            return ColonizedInfluenceState.None;
        }
        // A disposed system is logged but the state is still computed.
        if (this.disposed)
        {
            Game.LogError("{0} has been disposed but was still used for influence.", this.LocalizedName);
        }
        Game.AssertNotNull(this.Empire);
        Game.AssertNotNull(systemWhichInfluences.Empire);
        if (this.Empire.Index == systemWhichInfluences.Empire.Index)
        {
            return ColonizedInfluenceState.Owner;
        }
        DepartmentOfForeignAffairs empire2DDFA = systemWhichInfluences.Empire.GetAgency<DepartmentOfForeignAffairs>();
        DiplomaticRelation willDDRA;
        if (empire2DDFA != null)
        {
            willDDRA = empire2DDFA.GetDiplomaticRelation(this.Empire);
        }
        else
        {
            empire2DDFA = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(empire2DDFA);
            willDDRA = empire2DDFA.GetDiplomaticRelation(systemWhichInfluences.Empire);
        }
        Game.AssertNotNull(willDDRA);
        // Friendly influence outranks neutral; a relation with neither ability counts as foe.
        if (willDDRA.HasAbility(DiplomaticAbilityDefinition.Names.FriendlyInfluence))
        {
            return ColonizedInfluenceState.OwnerFriend;
        }
        if (willDDRA.HasAbility(DiplomaticAbilityDefinition.Names.NeutralInfluence))
        {
            return ColonizedInfluenceState.None;
        }
        return ColonizedInfluenceState.OwnerFoe;
    }

    /// <summary>
    /// Node changes update the state and mark the siege dirty, since influence can change siege
    /// conditions.
    /// </summary>
    private void Node_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs eventArgs)
    {
        this.SetSystemWhichInfluences(eventArgs.SystemWhichInfluenced, eventArgs.SystemWhichInfluences);
        this.SiegeDirty = true;
    }

    /// <summary>
    /// Replaces the influence-state descriptor with the one for the new state. It returns early
    /// only when the state is unchanged and both arguments name the same system. The local event
    /// fires on every pass, while the global event needs a real state change and a live system.
    /// </summary>
    private void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluenced, ColonizedStarSystem systemWhichInfluences)
    {
        ColonizedInfluenceState lastInfluenceState = this.InfluenceState;
        this.InfluenceState = this.GetInfluenceStateFromSystem(systemWhichInfluences);
        if (lastInfluenceState == this.InfluenceState && systemWhichInfluences == systemWhichInfluenced)
        {
            return;
        }
        this.RemoveDescriptorByType("ColonizedStarSystemInfluenceState");
        StaticString descriptorName;
        if (systemWhichInfluences != null && systemWhichInfluences.empire != null && systemWhichInfluences.empire.CanRootSystems)
        {
            // Empires that can root systems use the Root variant; for example OwnerFoe gives
            // ColonizedStarSystemInfluenceStateRootOwnerFoe instead of
            // ColonizedStarSystemInfluenceStateOwnerFoe.
            descriptorName = string.Format("ColonizedStarSystemInfluenceStateRoot{0}", this.InfluenceState);
        }
        else
        {
            descriptorName = string.Format("ColonizedStarSystemInfluenceState{0}", this.InfluenceState);
        }
        SimulationDescriptor simulationDescriptor;
        if (this.DescriptorDatabase.TryGetValue(descriptorName, out simulationDescriptor))
        {
            this.AddDescriptor(simulationDescriptor, false);
            this.Refresh(false);
        }
        else
        {
            Diagnostics.LogError("Cannot find descriptor {0}", descriptorName);
        }
        if (this.OnInfluenceStateChanged != null)
        {
            this.OnInfluenceStateChanged(this, new StarSystemInfluenceStateChangedEventArgs(this, lastInfluenceState, this.InfluenceState));
        }
        if (lastInfluenceState != this.InfluenceState && !this.Destroyed)
        {
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventSystemInfluenceChanged(this.Empire, (this.SystemWhichInfluences != null) ? this.SystemWhichInfluences.Empire : this.Empire, this));
        }
    }

    /// <summary>
    /// Returns -1 when no foreign system influences this one, when this system has no empire, when
    /// the influencer lacks the capture ability, or when it has no treasury; otherwise the
    /// treasury's conversion cost.
    /// </summary>
    private float GetSystemBuyOutCost()
    {
        if (this.SystemWhichInfluences == null || this.SystemWhichInfluences.empireIndex == this.Empire.Index)
        {
            return -1f;
        }
        if (this.empire == null)
        {
            return -1f;
        }
        Empire empireWhichInfluences = this.SystemWhichInfluences.Empire;
        if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(empireWhichInfluences, this.empire, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence))
        {
            return -1f;
        }
        DepartmentOfTheTreasury doT = empireWhichInfluences.GetAgency<DepartmentOfTheTreasury>();
        if (doT != null)
        {
            return doT.CalculateInfluenceConversionCost(this);
        }
        return -1f;
    }

    #endregion StarSystemInfluence

    #region StarSystemPopulation

    public float GetLocalManpowerStock()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
    }

    public float GetMaximumLocalManpower()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
    }

    /// <summary>
    /// Clamps the stock to 0..maximum before storing; with a maximum of 20, 25 becomes 20 and -3
    /// becomes 0.
    /// </summary>
    public void SetLocalManpowerStock(float localManpower)
    {
        float absoluteMax = Math.Min(localManpower, this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower));
        absoluteMax = Math.Max(absoluteMax, 0f);
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, absoluteMax);
        this.Refresh(false);
    }

    /// <summary>
    /// Compares the three manpower values with the last snapshot by exact equality, then stores
    /// them, so a second call without changes returns false.
    /// </summary>
    public bool CheckForManpowerPropertyChange()
    {
        float refillRate = this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpowerRefillRate);
        float maximumManpower = this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
        float systemManpowerStock = this.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
        bool result = refillRate != this.lastMaximumShipManpowerRefillRate || maximumManpower != this.lastMaximumShipManpower || systemManpowerStock != this.lastShipManpowerStock;
        this.lastMaximumShipManpowerRefillRate = refillRate;
        this.lastMaximumShipManpower = maximumManpower;
        this.lastShipManpowerStock = systemManpowerStock;
        return result;
    }

    #region Migration

    public bool IsPopulationEmigrating
    {
        get { return this.SimulationObject != null && this.SimulationObject.Tags.Contains(EmigratingSystem); }
    }

    public bool IsPopulationImmigrating
    {
        get { return this.SimulationObject != null && this.SimulationObject.Tags.Contains(ImmigratingSystem); }
    }

    /// <summary>
    /// Whether the selection of destination and source colonies needs to be re-evaluated.
    /// </summary>
    public bool MigrationDirty
    {
        get;
        set;
    }

    public ColonizedStarSystem MigrationDestinationSystem
    {
        get;
        private set;
    }
    public List<ColonizedStarSystem> MigrationSourceSystems
    {
        get { return this.migrationSourceSystems; }
    }

    public float MigrationScore
    {
        get { return this.GetPropertyValue(SimulationProperties.StarSystem.MigrationScore); }
    }

    /// <summary>
    /// An emigration source must be a colony that is neither blockaded nor invaded, has population,
    /// scores below 50 and is not frozen.
    /// </summary>
    public virtual bool IsSuitableForEmigration
    {
        get
        {
            if (this.State != StarSystemState.Colony)
            {
                return false;
            }

            if (this.IsBeingBlockaded || this.IsBeingInvaded)
            {
                return false;
            }

            if (this.PopulationCount <= 0)
            {
                return false;
            }

            if (this.MigrationScore >= 50f)
            {
                return false;
            }

            if (this.Node.IsLocked)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// An immigration target must be a colony that is neither blockaded nor invaded, has room below
    /// its maximum, scores at least 50 and is not frozen.
    /// </summary>
    public virtual bool IsSuitableForImmigration
    {
        get
        {
            if (this.State != StarSystemState.Colony)
            {
                return false;
            }

            if (this.IsBeingBlockaded || this.IsBeingInvaded)
            {
                return false;
            }

            if (this.PopulationCount >= this.MaximumPopulationCount)
            {
                return false;
            }

            if (this.MigrationScore < 50f)
            {
                return false;
            }

            if (this.Node.IsLocked)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Turns until migrants leave: MaxValue when nothing can move or growth is not positive, 0 when
    /// the growth range is empty, else ceil((range - stock) / rate). For limits 10 and 30, stock 5
    /// and rate 4: ceil(15 / 4) = 4.
    /// </summary>
    public int TurnsBeforeMigrationDeparture
    {
        get
        {
            if (this.MovablePopulationCount <= 0)
            {
                return Int32.MaxValue;
            }

            float min;
            float max;
            this.GetGrowthLimits(out min, out max);

            float range = max - min;

            if (range == 0f)
            {
                return 0;
            }

            float netSystemMigrationGrowth = this.NetSystemMigrationGrowth;

            if (netSystemMigrationGrowth <= 0f)
            {
                return Int32.MaxValue;
            }

            float stock = this.SystemMigrationGrowthStock;
            float delta = range - stock;

            return (int)Math.Ceiling(delta / netSystemMigrationGrowth);
        }
    }

    public float NetSystemMigrationGrowth
    {
        get { return this.GetPropertyValue(SimulationProperties.StarSystem.NetSystemMigrationGrowth); }
    }

    public float SystemMigrationGrowthStock
    {
        get { return this.GetPropertyValue(SimulationProperties.StarSystem.SystemMigrationGrowthStock); }
        set { this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemMigrationGrowthStock, value); }
    }

    /// <summary>
    /// Clears the previous emigration state, then picks among neighbouring systems of other empires
    /// that allow migration the one with the highest score of at least 50. Equal scores prefer the
    /// smaller squared distance, and an exact tie goes to the later neighbour.
    /// </summary>
    public void UpdateMigration()
    {
        this.RemoveDescriptorByName(EmigratingSystem);
        this.ResetImmigratingSystem();

        if (!this.IsSuitableForEmigration)
        {
            return;
        }

        const float MinimumImmigrationScore = 50f;

        float bestScore = MinimumImmigrationScore;
        float bestDistance = float.MaxValue;
        ColonizedStarSystem selectedDestination = null;

        // Neighbours are found with this empire's wormhole access.
        foreach (ColonizedStarSystem neighbourSystem in this.GetNeighbours(this.empire))
        {
            if (!neighbourSystem.IsSuitableForImmigration)
            {
                continue;
            }

            if (neighbourSystem.Empire == this.Empire)
            {
                continue;
            }

            // The Migration ability is checked from the neighbour's empire toward this one.
            if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(neighbourSystem.Empire, this.Empire, DiplomaticAbilityDefinition.Names.Migration))
            {
                continue;
            }

            float score = neighbourSystem.MigrationScore;

            if (score < bestScore)
            {
                continue;
            }

            float distance = (neighbourSystem.GalaxyPosition - this.GalaxyPosition).SquareMagnitude;

            if (score == bestScore && distance > bestDistance)
            {
                continue;
            }

            selectedDestination = neighbourSystem;
            bestScore = score;
            bestDistance = distance;
        }

        if (selectedDestination != null)
        {
            this.MigrationDestinationSystem = selectedDestination;
            // The destination records this source so ResetImmigratingSystem can tell when the last
            // source is gone.
            selectedDestination.MigrationSourceSystems.Add(this);

            Game.AssertNotNull(this.DescriptorDatabase);
            SimulationDescriptor simulationDescriptor;
            if (!this.DescriptorDatabase.TryGetValue(ColonizedStarSystem.EmigratingSystem, out simulationDescriptor))
            {
                Data.LogError("Could not retrieve SimulationDescriptor '{0}'", EmigratingSystem);
                return;
            }

            Data.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable", ColonizedStarSystem.EmigratingSystem);
            this.AddDescriptor(simulationDescriptor, false);
            this.Refresh(false);

            // The immigrating descriptor is added once per destination, however many sources it
            // has.
            if (!this.MigrationDestinationSystem.GetTags().Contains(ColonizedStarSystem.ImmigratingSystem))
            {
                if (!this.DescriptorDatabase.TryGetValue(ColonizedStarSystem.ImmigratingSystem, out simulationDescriptor))
                {
                    Data.LogError("Could not retrieve SimulationDescriptor '{0}'", ImmigratingSystem);
                    return;
                }

                Data.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable", ColonizedStarSystem.ImmigratingSystem);
                this.MigrationDestinationSystem.AddDescriptor(simulationDescriptor, false);
                this.MigrationDestinationSystem.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Marks this system and every neighbour reachable with wormholes, whatever their owner,
    /// because a score change affects their choices too.
    /// </summary>
    public void SetMigrationDirty()
    {
        this.MigrationDirty = true;

        foreach (ColonizedStarSystem neighbourSystem in this.GetNeighbours(null))
        {
            neighbourSystem.MigrationDirty = true;
        }
    }

    /// <summary>
    /// Leaves the current destination; its immigrating descriptor is removed only when no source
    /// remains and it is not destroyed.
    /// </summary>
    private void ResetImmigratingSystem()
    {
        if (this.MigrationDestinationSystem != null)
        {
            this.MigrationDestinationSystem.MigrationSourceSystems.Remove(this);

            if (!this.MigrationDestinationSystem.Destroyed &&
                this.MigrationDestinationSystem.MigrationSourceSystems.Count == 0)
            {
                this.MigrationDestinationSystem.RemoveDescriptorByName(ColonizedStarSystem.ImmigratingSystem);
            }

            this.MigrationDestinationSystem = null;
        }
    }

    #endregion Migration

    #region Outpost growth

    public event EventHandler<OutpostMigrationSourceChangedEventArgs> OnMigrationSourceChanged;

    /// <summary>
    /// The setter moves event subscriptions from the old source to the new one: state changes and
    /// its empire's colonized-system collection changes, which detect loss or removal of the
    /// source.
    /// </summary>
    public ColonizedStarSystem OutpostMigrationSource
    {
        get
        {
            return this.outpostMigrationSource;
        }
        private set
        {
            if (this.outpostMigrationSource != null)
            {
                this.outpostMigrationSource.OnStarSystemStateChanged -= this.OutpostMigrationSource_OnStarSystemStateChanged;
                DepartmentOfTheInterior doTI = this.outpostMigrationSource.Empire.GetAgency<DepartmentOfTheInterior>();
                if (doTI != null)
                {
                    doTI.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
                }
            }

            this.outpostMigrationSource = value;

            if (this.outpostMigrationSource != null)
            {
                this.outpostMigrationSource.OnStarSystemStateChanged += this.OutpostMigrationSource_OnStarSystemStateChanged;
                DepartmentOfTheInterior doTI = this.outpostMigrationSource.Empire.GetAgency<DepartmentOfTheInterior>();
                if (doTI != null)
                {
                    doTI.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
                }
            }
        }
    }

    public OutpostMigrationFlux OutpostMigrationFlux
    {
        get;
        private set;
    }

    public List<ColonizedStarSystem> OutpostMigrationDestinationSystems
    {
        get { return this.outpostMigrationDestinationSystems; }
    }

    /// <summary>
    /// An outpost receives migration only while its source can still send to it, it is not
    /// blockaded and its incoming ship limit is not reached.
    /// </summary>
    public bool IsReceivingOutpostMigration
    {
        get
        {
            if (this.OutpostMigrationSource == null)
            {
                return false;
            }

            if (!this.OutpostMigrationSource.CanEmigrateToOutpost(this))
            {
                return false;
            }

            if (this.IsBeingBlockaded)
            {
                return false;
            }

            if (this.HasReachedMaximumIncomingShips)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// A source for outpost migration must be a live colony that is neither blockaded nor invaded,
    /// has at least one population and is not frozen.
    /// </summary>
    public virtual bool IsSuitableForOutpostMigration
    {
        get
        {
            if (this.Destroyed)
            {
                return false;
            }

            if (this.State != StarSystemState.Colony)
            {
                return false;
            }

            if (this.IsBeingBlockaded || this.IsBeingInvaded)
            {
                return false;
            }

            if (this.PopulationCount < 1)
            {
                return false;
            }

            if (this.Node.IsLocked)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// 0 when there is no flux; otherwise the flux's value truncated to an integer.
    /// </summary>
    public int TurnsBeforeAutomatedShipRequest
    {
        get
        {
            if (this.OutpostMigrationFlux == null)
            {
                return 0;
            }
            return (int)this.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest;
        }
    }

    public float SystemOutpostMigrationGrowthStock
    {
        get
        {
            if (this.OutpostMigrationFlux == null)
            {
                return 0f;
            }
            return this.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock;
        }
    }

    public int TurnsSpentWithoutAColony
    {
        get;
        set;
    }

    /// <summary>
    /// Number of turns before a ship is requested to come colonize the outpost from a colony.
    /// </summary>
    public int BaseTurnsBeforeAutomatedShipRequest
    {
        // Rounded up so a fractional property value never shortens the wait.
        get { return (int)Math.Ceiling(this.GetPropertyValue(SimulationProperties.StarSystem.BaseTurnsBeforeAutomatedShipRequest)); }
    }

    /// <summary>
    /// Whether this outpost has reached the maximum amount of incoming ships.
    /// </summary>
    public bool HasReachedMaximumIncomingShips
    {
        // True once incoming ships reach the maximum; equal values count as reached.
        get
        {
            float incomingShips = this.GetPropertyValue(SimulationProperties.StarSystem.IncomingAutomatedShips);
            float maximumIncomingShip = this.GetPropertyValue(SimulationProperties.StarSystem.MaximumIncomingAutomatedShips);
            return incomingShips >= maximumIncomingShip;
        }
    }

    /// <summary>
    /// The target must be a live outpost, and one with no population type that should grow returns
    /// false without adding failure info. Other checks are delegated to the node overload.
    /// </summary>
    public bool CanEmigrateToOutpost(ColonizedStarSystem outpost, List<FailureInfo> failureInfos = null)
    {
        if (outpost == null || outpost.Destroyed || outpost.State != StarSystemState.Outpost)
        {
            FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
            return false;
        }

        // Cannot send migrants to an outpost which can't take migrants
        if (outpost.PopulationTypesWhichShouldGrowCount == 0)
        {
            return false;
        }

        return this.CanEmigrateToOutpost(outpost.Node, outpost.empire, failureInfos);
    }

    /// <summary>
    /// Checks in order: destroyed, same node, exploited system, not a colony, no path, frozen node,
    /// no population, invaded, blockaded. Every failure except the first two adds failure info. The
    /// path uses the target empire's pathfinding data and ignores closed borders.
    /// </summary>
    public bool CanEmigrateToOutpost(GameNode node, Empire empire, List<FailureInfo> failureInfos = null)
    {
        if (this.Destroyed)
        {
            return false;
        }

        if (this.node == node)
        {
            return false;
        }

        if (this is ExploitedStarSystem)
        {
            FailureInfo.Add(FailureFlags.EmpireCannotColonize, failureInfos);
            return false;
        }

        if (this.State != StarSystemState.Colony)
        {
            FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
            return false;
        }

        PathfindingData pathfindingData = new PathfindingData(empire);
        PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder);

        IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);
        if (!pathfindingService.CanFindValidPath(pathfindingData, this.NodePosition, node.NodePosition, pathfindingRequestSettings))
        {
            FailureInfo.Add(FailureFlags.CannotSeeValidPath, Movement.FreeMovementDescriptorName, failureInfos);
            return false;
        }

        if (node.IsLocked || this.Node.IsLocked)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
            return false;
        }

        if (this.PopulationCount < 1)
        {
            FailureInfo.Add(FailureFlags.SystemGrowthEmpty, failureInfos);
            return false;
        }

        if (this.IsBeingInvaded)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingInvaded, failureInfos);
            return false;
        }

        if (this.IsBeingBlockaded)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingBlockaded, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Finds a real path from the node and reports its cost; pathCost stays MaxValue on any
    /// failure. The path is computed before the lock test because its cost is needed.
    /// </summary>
    public bool CanImmigrateFromNode(GameNode node, out float pathCost)
    {
        pathCost = float.MaxValue;
        if (this.Destroyed)
        {
            return false;
        }

        if (this.State == StarSystemState.Lost)
        {
            return false;
        }

        if (this is ExploitedStarSystem)
        {
            return false;
        }

        PathfindingData pathfindingData = new PathfindingData(empire);
        PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder);

        IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);

        GalaxyPath path = pathfindingService.FindPath(pathfindingData, node.NodePosition, this.NodePosition, pathfindingRequestSettings);
        if (path == null)
        {
            return false;
        }

        if (node.IsLocked || this.Node.IsLocked)
        {
            return false;
        }

        pathCost = path.PathCost;
        return true;
    }

    /// <summary>
    /// Cheaper variant with no path cost: the lock test runs before pathfinding, and only path
    /// existence is checked.
    /// </summary>
    public bool CanImmigrateFromNode(GameNode node)
    {
        if (this.Destroyed)
        {
            return false;
        }

        if (this.State == StarSystemState.Lost)
        {
            return false;
        }

        if (this is ExploitedStarSystem)
        {
            return false;
        }

        if (node.IsLocked || this.Node.IsLocked)
        {
            return false;
        }

        PathfindingData pathfindingData = new PathfindingData(empire);
        PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder);

        IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);
        return pathfindingService.CanFindValidPath(pathfindingData, node.NodePosition, this.NodePosition, pathfindingRequestSettings);
    }

    /// <summary>
    /// Replaces the colony that feeds this outpost. The old flux is released and disposed, this
    /// outpost leaves the old source's destination list, and the old source loses its sending
    /// descriptor. A new source gets a fresh flux, resets TurnsSpentWithoutAColony and gains the
    /// sending descriptor. The event reports old and new sources.
    /// </summary>
    public void SetColonyWhichProvidesGrowthViaMigration(ColonizedStarSystem source)
    {
        if (source == this.OutpostMigrationSource)
        {
            return;
        }

        ColonizedStarSystem oldSource = this.OutpostMigrationSource;

        if (this.OutpostMigrationSource != null)
        {
            this.OutpostMigrationFlux.Release();
            this.OutpostMigrationFlux.Dispose();
            this.OutpostMigrationFlux = null;
            this.OutpostMigrationSource.OutpostMigrationDestinationSystems.Remove(this);
            if (!this.OutpostMigrationSource.Destroyed)
            {
                this.OutpostMigrationSource.RemoveDescriptorByName(ColonyGeneratingSendingOutpostMigration);
                this.OutpostMigrationSource.Refresh(false);
            }
        }

        this.OutpostMigrationSource = source;

        if (this.OutpostMigrationSource != null)
        {
            this.OutpostMigrationFlux = new OutpostMigrationFlux(this);
            this.OutpostMigrationFlux.Load(this.OutpostMigrationSource, this);
            this.TurnsSpentWithoutAColony = 0;

            this.Refresh(false);

            this.OutpostMigrationSource.OutpostMigrationDestinationSystems.Add(this);
            this.ApplyOutpostEmigrationDescriptor(this.OutpostMigrationSource);
        }

        if (this.OnMigrationSourceChanged != null)
        {
            this.OnMigrationSourceChanged.Invoke(this, new OutpostMigrationSourceChangedEventArgs(oldSource, source));
        }
    }

    /// <summary>
    /// Marks the colony as sending outpost migration; the descriptor must be non-serializable
    /// because LoadGame re-applies it.
    /// </summary>
    private void ApplyOutpostEmigrationDescriptor(ColonizedStarSystem colony)
    {
        Game.AssertNotNull(this.DescriptorDatabase);
        SimulationDescriptor simulationDescriptor;
        if (!this.DescriptorDatabase.TryGetValue(ColonyGeneratingSendingOutpostMigration, out simulationDescriptor))
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", ColonyGeneratingSendingOutpostMigration);
            return;
        }
        Data.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable", ColonyGeneratingSendingOutpostMigration);
        colony.AddDescriptor(simulationDescriptor, false);
        colony.Refresh(false);
    }

    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        // The colony might be destroyed if its homeworld is captured. So the outposts won't get
        // migration automatically anymore.
        if (e.Action != CollectionChangeAction.Remove)
        {
            return;
        }

        // The element is cast to ColonizedStarSystem, so the collection must hold only that type.
        if ((ColonizedStarSystem)e.Element != this.OutpostMigrationSource)
        {
            return;
        }

        this.SetColonyWhichProvidesGrowthViaMigration(null);
    }

    private void OutpostMigrationSource_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // The colony might be lost. So the outposts won't get migration automatically anymore.
        if (e.State != StarSystemState.Lost)
        {
            return;
        }

        this.SetColonyWhichProvidesGrowthViaMigration(null);
    }

    #endregion Outpost growth

    #region Ownership

    public bool WasStolen { get; set; }

    /// <summary>
    /// Applies one turn of ownership change. Colonies add the recovery rate. Lost systems add the
    /// decay rate and scale influence by the same fraction; with ownership 0.5, a decay rate of
    /// -0.1 and stock 40, influence changes by 40 × (-0.1 / 0.5) = -8 and ownership becomes 0.4.
    /// Outposts are unchanged and None throws.
    /// </summary>
    public void UpdateOwnership(bool silent = false)
    {
        float ownership = this.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
        float systemInfluenceStock = this.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
        float ownershipDelta = 0f;
        float influenceDelta = 0f;

        switch (this.State)
        {
            case StarSystemState.Colony:
                ownershipDelta = this.GetPropertyValue(SimulationProperties.StarSystem.OwnerShipRecoveryRate);
                break;
            case StarSystemState.Lost:
                ownershipDelta = this.GetPropertyValue(SimulationProperties.StarSystem.OwnerShipDecayRate);
                // Zero ownership skips the scaling, avoiding a division by zero.
                if (ownership > 0f)
                {
                    influenceDelta = systemInfluenceStock * (ownershipDelta / ownership);
                }
                break;
            case StarSystemState.Outpost:
                break;
            case StarSystemState.None:
                throw new ArgumentException(this.State.ToString());
            default:
                throw new ArgumentOutOfRangeException(this.State.ToString());
        }
        // No clamping happens here; values outside 0..1 are stored as computed.
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, ownership + ownershipDelta);
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, systemInfluenceStock + influenceDelta);

        this.Refresh(silent);
    }

    /// <summary>
    /// Same per-state rates as UpdateOwnership, without applying them; Outpost, None and unknown
    /// states give 0.
    /// </summary>
    public float GetOwnershipDelta()
    {
        switch (this.State)
        {
            case StarSystemState.Colony:
                return this.GetPropertyValue(SimulationProperties.StarSystem.OwnerShipRecoveryRate);
            case StarSystemState.Lost:
                return this.GetPropertyValue(SimulationProperties.StarSystem.OwnerShipDecayRate);
            case StarSystemState.Outpost:
            case StarSystemState.None:
            default:
                return 0f;
        }
    }

    public float GetOwnership()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
    }

    /// <summary>
    /// 1 or more counts as full ownership, 0 or less as none, and anything strictly between as
    /// partial.
    /// </summary>
    public bool HasFullOwnership()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.Ownership) >= 1f;
    }

    public bool HasNoOwnership()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.Ownership) <= 0f;
    }

    public bool HasPartialOwnership()
    {
        float ownership = this.GetOwnership();
        return 0f < ownership && ownership < 1f;
    }

    public void SetFullOwnership(bool silent = false)
    {
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, 1f);
        this.Refresh(silent);
    }

    public void SetNoOwnership(bool silent = false)
    {
       this.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, 0f);
       this.Refresh(silent);        
    }

    #endregion Ownership

    #region PoliticalAffiliation and State

    public void RefreshPoliticalOpposition(bool silent = false)
    {   

    }

    protected void ForceRemovePoliticalOpposition(bool silent = false)
    {

    }

    private bool IsInPoliticalOpposition()
    {
       return false;
    }

    #endregion PoliticalAffiliation and State

    #region IPopulationOwner

    public event EventHandler<PopulationCountChangeEventArgs> OnPopulationCountChange;

    public Dictionary<StaticString, Population> PopulationsByAffinity
    {
        get { return this.populationsByAffinity; }
    }

    /// <summary>
    /// Populations of this system's council owner; the base class is its own council owner, so this
    /// is the same dictionary unless CouncilOwner is overridden.
    /// </summary>
    public Dictionary<StaticString, Population> CouncilPopulationsByAffinity
    {
        get { return this.CouncilOwner.PopulationsByAffinity; }
    }

    /// <summary>
    /// The property is stored as a float and rounded to the nearest integer.
    /// </summary>
    public int PopulationCount
    {
        get { return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.Population)); }
    }

    public int PopulationWithGrowthCount
    {
        get { return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.PopulationWithGrowth)); }
    }

    /// <summary>
    /// Counts population types whose ShouldPopulationGrow flag is at least 1.
    /// </summary>
    public int PopulationTypesWhichShouldGrowCount
    {
        get
        {
            int number = 0;
            foreach (Population item in this.PopulationsByAffinity.Values)
            {
                if (item.GetPropertyValue(SimulationProperties.Population.ShouldPopulationGrow) >= 1f)
                {
                    number++;
                }
            }
            return number;
        }
    }

    /// <summary>
    /// Sums the counts of populations whose definition is not unmovable.
    /// </summary>
    public int MovablePopulationCount
    {
        get
        {
            int count = 0;

            foreach (Population population in this.PopulationsByAffinity.Values)
            {
                if (population.PopulationDefinition.IsUnmovable)
                    continue;

                count += population.Count;
            }

            return count;
        }
    }

    public int MaximumPopulationCount
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.MaximumPopulation));
        }
    }

    public float MaximumSystemGrowthStock
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock);
        }
    }

    public int MaximumPlanetPopulationCount
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.MaximumPlanetPopulation));
        }
    }

    public virtual float SystemGrowthStock
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
        }
    }

    public float NetSystemGrowth
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth);
        }
    }

    /// <summary>
    /// A frozen node blocks moves; otherwise outposts of any empire and systems of major empires
    /// can move population.
    /// </summary>
    public virtual bool CanMovePopulation
    {
        get
        {
            if (this.Node.IsLocked)
            {
                return false;
            }
            return this.State == StarSystemState.Outpost || this.Empire is MajorEmpire;
        }
    }

    public virtual ICouncilOwner CouncilOwner
    {
        get { return this; }
    }

    /// <summary>
    /// The council is looked up through the empire's domestic affairs for this system's council
    /// owner.
    /// </summary>
    public Council GetCouncil()
    {
        return this.Empire.GetAgency<DepartmentOfDomesticAffairs>().GetCouncil(this.CouncilOwner);
    }

    /// <summary>
    /// Creates the new major population entry, then moves each planet's old-major count and the
    /// spaceport's count to the new affinity and destroys the old entries, ending with one refresh.
    /// </summary>
    public void SwitchFaction(StaticString oldMajorPopulationAffinity, StaticString newMajorPopulationAffinity)
    {
        this.AddPopulation(newMajorPopulationAffinity, 0);
        for (int i = 0; i < this.PlanetsColonized.Count; i++)
        {
            ColonizedPlanet colonizedPlanet = this.PlanetsColonized[i];
            int populationCountByAffinity = colonizedPlanet.GetPopulationCountByAffinity(oldMajorPopulationAffinity);
            if (populationCountByAffinity > 0)
            {
                colonizedPlanet.RemovePopulation(oldMajorPopulationAffinity, populationCountByAffinity);
                colonizedPlanet.AddPopulation(newMajorPopulationAffinity, populationCountByAffinity);
            }
            colonizedPlanet.DestroyPopulation(oldMajorPopulationAffinity);
        }
        int spaceportPopulationCount = this.Spaceport.GetPopulationCountByAffinity(oldMajorPopulationAffinity);
        if (spaceportPopulationCount > 0)
        {
            this.Spaceport.RemovePopulation(oldMajorPopulationAffinity, spaceportPopulationCount);
            this.Spaceport.AddPopulation(newMajorPopulationAffinity, spaceportPopulationCount, false);
        }
        this.DestroyPopulation(oldMajorPopulationAffinity);
        this.Refresh(false);
    }

    /// <summary>
    /// Places population and returns how many could not be placed. A count of 0 only creates the
    /// entry. A full system returns the whole count. A new entry is destroyed when nothing could be
    /// placed. Example with surplus: adding 3, the best planet takes 2 and returns 1, the next
    /// takes 1, and 0 is returned.
    /// </summary>
    public virtual int AddPopulation(StaticString affinity, int populationToAddCount, ColonizedPlanet planet = null, bool addPopulationSurplusOnOtherPlanets = true, bool silent = false)
    {
        // The maximum growth stock is refreshed first because it depends on the maximum
        // population.
        this.UpdateMaximumPopulationGrowthStock();
        if (populationToAddCount == 0)
        {
            Population population = this.CreatePopulation(affinity);

            // Exploited systems create the entry without scanning population states.
            if (!(this is ExploitedStarSystem))
            {
                Game.Log("[PopulationEvent] ColonizedStarSystem.AddPopulation() => newPopulationCreated");
                PopulationStateHelper.ScanAllStatesAndRaiseEvents(this.Empire, this, population);
            }
            return populationToAddCount;
        }
        int maximumPopulation = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.MaximumPopulation));
        int currentPopulation = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.Population));
        if ((maximumPopulation - currentPopulation) == 0 && populationToAddCount != 0)
        {
            return populationToAddCount;
        }
        bool isPopulationNew = !this.populationsByAffinity.ContainsKey(affinity);
        Population getOrCreatePopulation = this.CreatePopulation(affinity);
        if (planet == null)
        {
            planet = this.GetBestPlanetToAddPopulation(getOrCreatePopulation);
            if (planet == null)
            {
                if (isPopulationNew)
                {
                    this.DestroyPopulation(getOrCreatePopulation);
                }
                return populationToAddCount;
            }
        }
        int value = populationToAddCount;
        // With surplus allowed, the best remaining planet is chosen again while anything is left,
        // until no planet has room.
        if (addPopulationSurplusOnOtherPlanets)
        {
            value = planet.AddPopulation(affinity, value);
            while(value > 0)
            {
                planet = this.GetBestPlanetToAddPopulation(getOrCreatePopulation);
                if (planet == null)
                {
                    break;
                }
                value = planet.AddPopulation(affinity, value);
            }
        }
        else
        {
            value = planet.AddPopulation(affinity, populationToAddCount);
        }
        // Follow-up work runs only when at least one unit was placed; the event carries the
        // system's total population, not the number added.
        if (value < populationToAddCount)
        {
            this.Refresh(false);
            DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
            if (departmentOfTheInterior != null)
            {
                departmentOfTheInterior.UpdatePopulationCollectionBonuses(affinity, 0, silent);
            }
            float newPopulation = this.GetPropertyValue(SimulationProperties.StarSystem.Population);

            if (this.OnPopulationCountChange != null)
            {
                this.OnPopulationCountChange.Invoke(this, new PopulationCountChangeEventArgs(affinity, Mathf.RoundToInt(newPopulation)));
            }

            if (isPopulationNew && !(this is ExploitedStarSystem))
            {
                Game.Log("[PopulationEvent] ColonizedStarSystem.AddPopulation() => newPopulationCreated");
                PopulationStateHelper.ScanAllStatesAndRaiseEvents(this.Empire, this, getOrCreatePopulation);
            }
        }
        else if (isPopulationNew)
        {
            this.DestroyPopulation(getOrCreatePopulation);
        }
        this.RefreshPoliticalOpposition(false);
        return value;
    }

    /// <summary>
    /// Removes population and returns how many could not be removed. An empty system or a missing
    /// planet with that affinity returns the whole count, and unmovable populations are refused
    /// unless ignoreUnmovable is set.
    /// </summary>
    public virtual int RemovePopulation(StaticString affinity, int populationToRemoveCount, ColonizedPlanet planet = null, bool removePopulationSurplusFromOtherPlanets = false, bool ignoreUnmovable = false, bool silent = false)
    {
        this.UpdateMaximumPopulationGrowthStock();
        int allPopulationCount = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.Population));
        if (allPopulationCount == 0)
        {
            return populationToRemoveCount;
        }
        if (planet == null)
        {
            planet = this.GetBestPlanetToRemovePopulation(affinity);
            if (planet == null)
            {
                return populationToRemoveCount;
            }
        }
        Population populationByAffinity = this.GetPopulationByAffinity(affinity);
        if (!ignoreUnmovable && populationByAffinity.PopulationDefinition.IsUnmovable)
        {
            Diagnostics.LogError("Population {0} is unmovable", affinity);
            return populationToRemoveCount;
        }
        int remainingCount = populationToRemoveCount;
        // With surplus allowed, the best planet holding the affinity is chosen again while
        // anything remains.
        if (removePopulationSurplusFromOtherPlanets)
        {
            while (remainingCount > 0)
            {
                remainingCount = planet.RemovePopulation(affinity, remainingCount, ignoreUnmovable);
                if (remainingCount > 0)
                {
                    planet = this.GetBestPlanetToRemovePopulation(affinity);
                    if (planet == null)
                    {
                        break;
                    }
                }
            }
        }
        else
        {
            remainingCount = planet.RemovePopulation(affinity, populationToRemoveCount, ignoreUnmovable);
        }
        if (remainingCount != populationToRemoveCount)
        {
            this.Refresh(false);
            if (populationByAffinity != null)
            {
                DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
                if (departmentOfTheInterior != null)
                {
                    // The bonus delta is negative, for example asking to remove 3 and removing 2
                    // gives 1 - 3 = -2.
                    departmentOfTheInterior.UpdatePopulationCollectionBonuses(affinity, remainingCount - populationToRemoveCount, silent);
                }
                // An emptied entry is destroyed only when it is not the major population and other
                // entries remain.
                if (populationByAffinity.Count == 0 && !populationByAffinity.IsMajorPopulation && this.populationsByAffinity.Count > 1)
                {
                    this.DestroyPopulation(populationByAffinity);
                }
            }
            allPopulationCount = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.Population));
            if (this.OnPopulationCountChange != null)
            {
                this.OnPopulationCountChange.Invoke(this, new PopulationCountChangeEventArgs(affinity, allPopulationCount));
            }
        }
        this.RefreshPoliticalOpposition(false);
        return remainingCount;
    }

    /// <summary>
    /// The maximum growth stock depends on the maximum population count. Being an update when the count for a specific population
    /// type changed, a refresh is also trigger to update the GUI.
    /// </summary>
    public virtual void UpdateMaximumPopulationGrowthStock()
    {
        // Gets the growth limits at MaximumPopulationCount from the department and stores the
        // lower limit as the base of MaximumSystemGrowthStock, then refreshes.
        float newSystemGrowthStockMinimum, newSystemGrowthStockMaximum;
        this.empire.GetAgency<DepartmentOfTheInterior>().GetGrowthLimits(this.MaximumPopulationCount, out newSystemGrowthStockMinimum, out newSystemGrowthStockMaximum);
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock, newSystemGrowthStockMinimum);
        this.Refresh(false);
    }

    /// <summary>
    /// Each dictionary value is cast to PopulationStarSystem by the foreach.
    /// </summary>
    public IEnumerable<KeyValuePair<StaticString, PopulationStarSystem>> GetPopulationsByAffinityAsEnumerable()
    {
        foreach (PopulationStarSystem populationStarSystem in this.populationsByAffinity.Values)
        {
            yield return new KeyValuePair<StaticString, PopulationStarSystem>(populationStarSystem.Affinity, populationStarSystem);
        }
    }

    /// <summary>
    /// Null when no population of that affinity exists.
    /// </summary>
    public Population GetPopulationByAffinity(StaticString affinity)
    {
        Population result = null;
        this.populationsByAffinity.TryGetValue(affinity, out result);
        return result;
    }

    /// <summary>
    /// 0 when no population of that affinity exists.
    /// </summary>
    public int GetPopulationCountByAffinity(StaticString affinity)
    {
        Population population = null;
        if (this.populationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count;
        }
        return 0;
    }

    /// <summary>
    /// Sums populations whose main politics is this definition.
    /// </summary>
    public int GetPopulationCountByPolitics(PoliticsDefinition politics)
    {
        int count = 0;
        foreach (PopulationStarSystem population in this.populationsByAffinity.Values)
        {
            if (population.MainPolitics.Politics == politics)
            {
                count += population.Count;
            }
        }
        return count;
    }

    /// <summary>
    /// Same sum, matching the main politics by name.
    /// </summary>
    public int GetPopulationCountByPolitics(StaticString politicsName)
    {
        int count = 0;
        foreach (PopulationStarSystem population in this.populationsByAffinity.Values)
        {
            if (population.MainPolitics.Politics.Name == politicsName)
            {
                count += population.Count;
            }
        }
        return count;
    }

    /// <summary>
    /// A null planet gives an empty list rather than an error.
    /// </summary>
    public List<Population> GetPopulationsOnPlanet(ColonizedPlanet planet)
    {
        List<Population> populations = new List<Population>(planet != null ? planet.PopulationsByAffinity.Count : 0);

        if (planet == null)
        {
            return populations;
        }

        populations.AddRange(planet.PopulationsByAffinity.Values);
        return populations;
    }

    public int GetPopulationCountOnPlanetByAffinity(StaticString affinity, ColonizedPlanet planet)
    {
        return planet.GetPopulationCountByAffinity(affinity);
    }

    /// <summary>
    /// Planet aspirations are refreshed before system ones, followed by a single refresh.
    /// </summary>
    public void RefreshPopulationsAspirations()
    {
        for (int i = 0; i < this.planetsColonized.Count; i++)
        {
            this.planetsColonized[i].RefreshPopulationsAspirations();
        }
        foreach (PopulationStarSystem populationStarSystem in this.populationsByAffinity.Values)
        {
            populationStarSystem.RefreshActiveAspirations();
        }
        this.Refresh(false);
    }

    /// <summary>
    /// Majority, assimilation and aspirations are refreshed per planet, then system aspirations,
    /// then one refresh.
    /// </summary>
    public void RefreshPopulationsRelationToEmpire()
    {
        for (int i = 0; i < this.planetsColonized.Count; i++)
        {
            this.planetsColonized[i].RefreshPopulationMajority();
            this.planetsColonized[i].RefreshPopulationAssimilation();
            this.planetsColonized[i].RefreshPopulationsAspirations();
        }
        foreach (PopulationStarSystem populationStarSystem in this.populationsByAffinity.Values)
        {
            populationStarSystem.RefreshActiveAspirations();
        }
        this.Refresh(false);
    }

    /// <summary>
    /// Works on the council owner's populations, which may differ from this system's when
    /// CouncilOwner is overridden.
    /// </summary>
    public void RefreshPopulationPolitics(bool selfRefresh = true)
    {
        foreach (PopulationStarSystem item in this.CouncilPopulationsByAffinity.Values)
        {
            item.RefreshPoliticsScores();
        }

        if (selfRefresh)
        {
            this.Refresh(false);
        }
    }

    /// <summary>
    /// Planet populations are destroyed first, then the system entries are disposed and cleared.
    /// </summary>
    public void DestroyAllPopulations()
    {
        foreach (ColonizedPlanet item in this.PlanetsColonized)
        {
            item.DestroyAllPopulations();
        }
        this.ClearPopulations(true);
    }

    /// <summary>
    /// Clears the dictionary; populations are disposed only when asked.
    /// </summary>
    public void ClearPopulations(bool disposePopulation = false)
    {
        if (disposePopulation)
        {
            foreach (Population item in this.populationsByAffinity.Values)
            {
                item.Dispose();
            }
        }
        this.populationsByAffinity.Clear();
    }

    /// <summary>
    /// Removes and disposes the entry of that affinity; an unknown affinity does nothing.
    /// </summary>
    public void DestroyPopulation(StaticString affinity)
    {
        Population population;
        if (this.PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            this.PopulationsByAffinity.Remove(affinity);
            population.Dispose();
        }
    }

    /// <summary>
    /// Takes one population unit when the parasite stock reaches its threshold. It stops when no
    /// type should grow, when the stock is below the threshold, or when no parasited population is
    /// found. Afterwards the chosen population's score stock and the parasite stock are reset to 0.
    /// </summary>
    public virtual void ComputeParasite()
    {
        this.MakeSureSomePopulationExists();

        DepartmentOfTheInterior doi = this.empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(doi);

        if (this.PopulationTypesWhichShouldGrowCount == 0)
        {
            // Nothing to do.
            return;
        }

        if (this.GetPropertyValue(SimulationProperties.StarSystem.ParasitePointsStock) < this.GetPropertyValue(SimulationProperties.StarSystem.ParasitePointsThreshold))
        {
            // Nothing to do.
            return;
        }

        Population populationToRemove = DepartmentOfTheInterior.GetParasitedPopulationWithLowestScoreOrHighestCount<Population>(this);
        if (populationToRemove == null)
        {
            // Nothing to do.
            return;
        }

        IEventService eventService = Services.GetService<IEventService>();
        // The loss event is sent before the transfer runs.
        eventService.Notify(new EventPopulationLost(this.empire, this, populationToRemove as PopulationStarSystem));

        if (!doi.TransferPopulationOnStarSystem(this, populationToRemove.Affinity, -1, null))
        {
            Game.LogError("[Population] Could not remove 1 {0} on {1}", populationToRemove.Affinity, this);
        }

        // The transfer may dispose the population, so its score is reset only if it still exists.
        if (!populationToRemove.Disposed)
        {
            populationToRemove.SetPropertyBaseValue(SimulationProperties.Population.PopulationScoreStock, 0.0f);
        }

        this.SetPropertyBaseValue(SimulationProperties.StarSystem.ParasitePointsStock, 0.0f);
    }

    /// <summary>
    /// Applies one turn of growth. With limits 10 and 20: stock 20 or more adds one unit, stock 9
    /// removes one, and stock 12 with net growth -4 (next 8, below 10) only warns. Without growable
    /// types only aspirations are refreshed.
    /// </summary>
    public virtual void ComputeGrowth()
    {
        this.Refresh(false);

        this.MakeSureSomePopulationExists();

        if (this.PopulationTypesWhichShouldGrowCount == 0)
        {
            this.RefreshPopulationsAspirations();
            return;
        }

        float systemGrowthStock = this.SystemGrowthStock;
        float netSystemGrowth = this.NetSystemGrowth;
        float minimum;
        float maximum = 0f;
        this.GetGrowthLimits(out minimum, out maximum);

        if (systemGrowthStock >= maximum)
        {
            Population populationToAddFirst = this.GetPopulationToAddFirst();

            // AddPopulation returns the unplaced count, so 0 means the unit was placed and the
            // gain event is sent.
            if (this.AddPopulation(populationToAddFirst.Affinity, 1, null, true) == 0)
            {
                IEventService eventService = Services.GetService<IEventService>();
                eventService.Notify(new EventPopulationGained(this.empire, this, populationToAddFirst as PopulationStarSystem));
            }

            // The score stock of the population that grew restarts at 0.
            populationToAddFirst.SetPropertyBaseValue(SimulationProperties.Population.PopulationScoreStock, 0.0f);
        }
        else if (systemGrowthStock < minimum)
        {
            Population populationToRemoveFirst = this.GetPopulationToRemoveFirst();

            if (populationToRemoveFirst != null && populationToRemoveFirst.Count > 0)
            {
                IEventService eventService = Services.GetService<IEventService>();
                eventService.Notify(new EventPopulationLost(this.empire, this, populationToRemoveFirst as PopulationStarSystem));

                // A non-zero return means the unit could not be removed, which is logged.
                if (RemovePopulation(populationToRemoveFirst.Affinity, 1, null, false, false) > 0)
                {
                    Game.LogError("[Population] Could not remove 1 {0} on {1}", populationToRemoveFirst.Affinity, this);
                }

                if (!populationToRemoveFirst.Disposed)
                {
                    populationToRemoveFirst.SetPropertyBaseValue(SimulationProperties.Population.PopulationScoreStock, 0.0f);
                }
            }
        }
        else if (systemGrowthStock + netSystemGrowth < minimum && this.PopulationWithGrowthCount > 0)
        {
            Population populationToRemoveFirst = this.GetPopulationToRemoveFirst();
            Game.AssertNotNull(populationToRemoveFirst);

            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventPopulationAlmostLost(this.empire, this, populationToRemoveFirst as PopulationStarSystem));
        }

        this.RefreshPopulationsAspirations();
    }

    /// <summary>
    /// Lets an outpost without population gain its first unit from production: when the production
    /// stock reaches its maximum, one unit of the first dictionary entry is transferred in.
    /// Expected only for outposts whose populations do not grow.
    /// </summary>
    public virtual void ComputeIndustryBasedOutpostProgress()
    {
        Game.Assert(this.State == StarSystemState.Outpost);
        Game.Assert(this.PopulationTypesWhichShouldGrowCount == 0);

        // This guarantees an entry exists for the loop below to take.
        this.MakeSureSomePopulationExists();

        if (this.PopulationCount > 0)
        {
            // Nothing to do.
            return;
        }

        float stock = this.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
        float maximum = this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);

        if (stock >= maximum)
        {
            DepartmentOfTheInterior doi = this.departmentOfTheInterior;

            Population population = null;

            // Take any existing population.
            foreach (KeyValuePair<StaticString, Population> keyValue in populationsByAffinity)
            {
                population = keyValue.Value;
                break;
            }

            if (doi.TransferPopulationOnStarSystem(this, population.Affinity, 1, null))
            {
                IEventService eventService = Services.GetService<IEventService>();
                eventService.Notify(new EventPopulationGained(this.empire, this, population as PopulationStarSystem));
            }
        }
    }

    /// <summary>
    /// Limits depend on the current population count and come from the empire's Department of the
    /// Interior.
    /// </summary>
    public virtual void GetGrowthLimits(out float min, out float max)
    {
        this.empire.GetAgency<DepartmentOfTheInterior>().GetGrowthLimits(this.PopulationCount, out min, out max);
    }

    /// <summary>
    /// Turns until the next change, rounded up. Gain: with max 20, stock 14 and net 4, ceil(6 / 4)
    /// = 2. Loss: with min 10, stock 16 and net -4, delta = min(-6, 0) = -6 and ceil(-6 / -4) = 2.
    /// No change gives int.MinValue.
    /// </summary>
    public virtual int GetTurnsBeforePopulationChange()
    {
        float min;
        float max = 0f;
        this.GetGrowthLimits(out min, out max);

        float netGrowth = this.NetSystemGrowth;
        float systemGrowthStock = this.SystemGrowthStock;

        switch (this.GetNextPopulationChange())
        {
            case PopulationChange.Gain:
                float delta = Math.Max(max - systemGrowthStock, 0f);
                return (int)Math.Ceiling(delta / netGrowth);

            case PopulationChange.Loss:
                delta = Math.Min(min - systemGrowthStock, 0f);
                return (int)Math.Ceiling(delta / netGrowth);

            default:
                return int.MinValue;
        }
    }

    /// <summary>
    /// Checks in order: no growable type gives None; next stock below min gives Loss and above max
    /// gives Gain; then negative growth gives Loss when there is population or this is an outpost,
    /// and positive growth with room gives Gain. With min 10, max 20, stock 15 and net 6, the next
    /// stock 21 gives Gain.
    /// </summary>
    public virtual PopulationChange GetNextPopulationChange()
    {
        if (this.PopulationTypesWhichShouldGrowCount == 0)
        {
            return PopulationChange.None;
        }
        float min;
        float max = 0f;
        this.GetGrowthLimits(out min, out max);
        float netGrowth = this.NetSystemGrowth;
        float stock = this.SystemGrowthStock;
        float delta = stock + netGrowth;
        if (delta < min)
        {
            return PopulationChange.Loss;
        }
        if (delta > max)
        {
            return PopulationChange.Gain;
        }
        if (netGrowth < 0f)
        {
            if (this.PopulationCount > 0 || this.State == StarSystemState.Outpost)
            {
                return PopulationChange.Loss;
            }
        }
        if ((netGrowth > 0f) && (this.PopulationCount < this.MaximumPopulationCount))
        {
            return PopulationChange.Gain;
        }
        return PopulationChange.None;
    }

    /// <summary>
    /// Outposts prefer the faction's major population when it exists. Otherwise the candidates from
    /// GetPopulationsIgnoringGrowth are ranked by lowest count under a diversity effect, or by
    /// highest score.
    /// </summary>
    public virtual Population GetPopulationToAddFirst()
    {
        if (this.State == StarSystemState.Outpost && this.empire.Faction.MajorPopulationAffinity != null)
        {
            Population population = this.GetPopulationByAffinity(this.empire.Faction.MajorPopulationAffinity.Affinity);
            if (population != null)
            {
                return population;
            }
        }
        if (this.empire.HasPopulationDiversityEffect)
        {
            return DepartmentOfTheInterior.GetPopulationWithLowestCountOrLowestScore<Population>(this, this.GetPopulationsIgnoringGrowth(false));
        }
        return DepartmentOfTheInterior.GetPopulationWithHighestScoreOrLowestCount<Population>(this, this.GetPopulationsIgnoringGrowth(false));
    }

    /// <summary>
    /// With no population any entry may be chosen; with non-positive growth the lowest score is
    /// chosen, otherwise the highest score, in both cases among GetPopulationsIgnoringGrowth.
    /// </summary>
    public virtual Population GetPopulationToRemoveFirst()
    {
        if (this.PopulationCount == 0)
        {
            return DepartmentOfTheInterior.GetPopulationWithLowestScoreOrHighestCount<Population>(this, null);
        }
        if (this.NetSystemGrowth <= 0f)
        {
            return DepartmentOfTheInterior.GetPopulationWithLowestScoreOrHighestCount<Population>(this, this.GetPopulationsIgnoringGrowth(false));
        }
        return DepartmentOfTheInterior.GetPopulationWithHighestScoreOrHighestCount<Population>(this, this.GetPopulationsIgnoringGrowth(false));
    }

    public virtual Population GetPopulationToRemoveForParasite()
    {
        return DepartmentOfTheInterior.GetParasitedPopulationWithLowestScoreOrHighestCount<Population>(this);
    }

    /// <summary>
    /// Keeps populations that have a simulation object and a ShouldPopulationGrow value below 1,
    /// optionally only major ones.
    /// </summary>
    public List<Population> GetPopulationsIgnoringGrowth(bool majorOnly = false)
    {
        List<Population> populations = new List<Population>();
        foreach (Population population in this.GetPopulations())
        {
            if (population != null)
            {
                if (majorOnly && !population.IsMajorPopulation)
                {
                    continue;
                }
                if (population.SimulationObject != null)
                {
                    if (population.GetPropertyValue(SimulationProperties.Population.ShouldPopulationGrow) < 1f)
                    {
                        populations.Add(population);
                    }
                }
            }
        }
        return populations;
    }

    /// <summary>
    /// Returns the lowest-scoring planet that holds this affinity; ties keep the earlier planet
    /// because the comparison is strict. Null when no planet holds it.
    /// </summary>
    public ColonizedPlanet GetBestPlanetToRemovePopulation(StaticString affinity)
    {
        ColonizedPlanet chosenPlanet = null;
        float lowestPlanetScore = 2.14748365E+09f;
        for (int i = 0; i < this.planetsColonized.Count; i++)
        {
            ColonizedPlanet planet = this.planetsColonized[i];

            int planetPopulationCount = planet.PopulationCount;
            if (planetPopulationCount <= 0)
            {
                // Empty planet...
                continue;
            }

            if (this.GetPopulationCountOnPlanetByAffinity(affinity, planet) == 0)
            {
                // No population of this type on the planet...
                continue;
            }

            float currentPlanetScore = DepartmentOfTheInterior.ComputePlanetScore(planet.SimulationObject);

            if (currentPlanetScore < lowestPlanetScore)
            {
                chosenPlanet = planet;
                lowestPlanetScore = currentPlanetScore;
            }
        }
        return chosenPlanet;
    }

    /// <summary>
    /// Each population is loaded against this system and its political score event is hooked again,
    /// since handlers are not serialized.
    /// </summary>
    protected virtual void LoadPopulation()
    {
        foreach (Population population in this.PopulationsByAffinity.Values)
        {
            population.Load(this);
            PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
            if (populationStarSystem != null)
            {
                populationStarSystem.OnPoliticalScoreChanged += this.PopulationActivePolitics_OnPoliticalScoreChanged;
            }
        }
    }

    /// <summary>
    /// Gets or creates the entry for an affinity. New entries need a database definition, otherwise
    /// a warning is logged and null returned; they are marked major when the affinity matches the
    /// faction's major population.
    /// </summary>
    private PopulationStarSystem CreatePopulation(StaticString affinity)
    {
        PopulationStarSystem result = null;
        if (!this.populationsByAffinity.ContainsKey(affinity))
        {
            IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
            PopulationDefinition populationDefinition = null;
            if (database.TryGetValue(affinity, out populationDefinition))
            {
                result = new PopulationStarSystem(this, populationDefinition);
                this.populationsByAffinity.Add(affinity, result);

                bool isMajorPopulation = this.Empire.Faction.MajorPopulationAffinity != null && this.Empire.Faction.MajorPopulationAffinity.Affinity == result.Affinity;

                result.SetAsMajorPopulation(isMajorPopulation, this.Empire.Faction);
                result.RefreshAssimilation(this.Empire);
                result.CheckForGuardianStatus(this.Empire);
                result.CheckForCustomAffinity();

                result.OnPoliticalScoreChanged += this.PopulationActivePolitics_OnPoliticalScoreChanged;
            }
            else
            {
                Diagnostics.LogWarning("The population based on the affinity '{0}' can not be created. The PopulationDefinitions.xml does not define a population linked to this affinity", affinity);
            }
        }
        else
        {
            result = this.populationsByAffinity[affinity] as PopulationStarSystem;
        }
        return result;
    }

    /// <summary>
    /// Removes the entry by its affinity, unhooks the political score handler and disposes the
    /// population.
    /// </summary>
    private void DestroyPopulation(Population population)
    {
        if (this.populationsByAffinity.ContainsKey(population.Affinity))
        {
            this.populationsByAffinity.Remove(population.Affinity);
        }
        PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
        if (populationStarSystem != null)
        {
            populationStarSystem.OnPoliticalScoreChanged -= this.PopulationActivePolitics_OnPoliticalScoreChanged;
        }
        population.Dispose();
    }

    /// <summary>
    /// A supervisor's choice wins. Otherwise the highest-scoring planet below its maximum
    /// population is chosen, with ties keeping the earlier planet; null when every planet is full.
    /// </summary>
    private ColonizedPlanet GetBestPlanetToAddPopulation(Population population)
    {
        if (this.Supervisor != null)
        {
            ColonizedPlanet supervisor = this.Supervisor.GetBestPlanetForPopulation(population);
            if (supervisor != null)
            {
                return supervisor;
            }
        }

        float highestScore = 2.14748365E+09f * -1;
        ColonizedPlanet chosenPlanet = null;
        population.UpdatePlanetScoreFormula();
        for (int i = 0; i < this.planetsColonized.Count; i++)
        {
            ColonizedPlanet planet = this.planetsColonized[i];

            int maxPopulation = planet.MaxPopulation;
            int planetPopulationCount = planet.PopulationCount;
            if (planetPopulationCount >= maxPopulation)
            {
                continue;
            }

            float currentPlanetScore = population.ComputePlanetScore(planet.SimulationObject);
            if (currentPlanetScore > highestScore)
            {
                chosenPlanet = planet;
                highestScore = currentPlanetScore;
            }
        }
        return chosenPlanet;
    }

    /// <summary>
    /// Guarantees at least one population entry, trying the faction's major affinity, then any
    /// affinity the department knows, then a fixed affinity name.
    /// </summary>
    private void MakeSureSomePopulationExists()
    {
        if (this.PopulationsByAffinity.Count > 0)
        {
            // Ok there is at least one population.
            return;
        }

        Game.LogWarning("{0} has no PopulationsByAffinity. Adding default population.", this);

        StaticString populationAffinity = null;
        if (this.Empire.Faction.MajorPopulationAffinity != null)
        {
            populationAffinity = this.Empire.Faction.MajorPopulationAffinity.Affinity;
        }
        else if (this.departmentOfTheInterior.PopulationsByAffinity.Count > 0)
        {
            // Take any existing population.
            foreach (KeyValuePair<StaticString, Population> item in this.departmentOfTheInterior.PopulationsByAffinity)
            {
                populationAffinity = item.Key;
                break;
            }
        }
        else
        {
            // Ultimately use the 'Sophon' population.
            populationAffinity = "AffinitySophons";
        }

        // A count of 0 only creates the entry; no population is placed.
        this.AddPopulation(populationAffinity, 0);
    }

    private void PopulationActivePolitics_OnPoliticalScoreChanged(object sender, PoliticalScoreChangedEventArgs e)
    {
        this.RefreshPoliticalOpposition(false);
    }
    #endregion IPopulationOwner
    #endregion StarSystemPopulation

    #region Rebellion

    public event Action<object> OnRebellionValueChanged;

    /// <summary>
    /// Values are clamped to 0..100; for example setting 120 stores 100 and setting -5 stores 0.
    /// </summary>
    public float RebellionValue
    {
        get
        {
            return this.rebellionValue;
        }
        set
        {
            float lastValue = this.rebellionValue;
            this.rebellionValue = Mathf.Clamp(value, 0f, 100f);
            if (lastValue != value && this.OnRebellionValueChanged != null)
            {
                this.OnRebellionValueChanged(this);
            }
        }
    }

    public bool ShouldTriggerRebellion { get; set; }

    public RebellionSuppressionAction[] RebellionSuppressionActions { get; private set; }

    public StaticString RebellionLuxuryResourceName { get; private set; }

    /// <summary>
    /// Read once from the registry and cached; a negative value means it has not been read yet.
    /// </summary>
    private float ImminentThreshold
    {
        get
        {
            if (this.imminentThreshold < 0f)
            {
                this.imminentThreshold = Runtime.Registry.GetValue<float>(ColonizedStarSystem.ImminentThresholdRegistry);
            }
            return this.imminentThreshold;
        }
    }

    private float ImminentHysteresis
    {
        get
        {
            if (this.imminentHysteresis < 0f)
            {
                this.imminentHysteresis = Runtime.Registry.GetValue<float>(ColonizedStarSystem.ImminentHysteresisRegistry);
            }
            return this.imminentHysteresis;
        }
    }

    /// <summary>
    /// Compute the turn rebellion data during one turn transition at game server level.
    /// </summary>
    public void UpdateRebellionStatus()
    {
        // An idle system that cannot start a rebellion is skipped entirely.
        if (this.RebellionValue == 0f && !this.CanStartRebellionProgress())
        {
            return;
        }

        float rebellionTriggerValue = this.GetRebellionTriggerValue();

        float perTurnProgressValue = this.GetRebellionProgressPerTurn();

        this.RebellionValue += perTurnProgressValue;

        if (this.RebellionValue >= this.ImminentThreshold && this.RebellionValue < rebellionTriggerValue)
        {
            if (!this.upcomingRebellionNotified)
            {
                IEventService eventService = Services.GetService<IEventService>();
                eventService.Notify(new EventRebellionImminent(this.empire, this.Node));
                this.upcomingRebellionNotified = true;
            }
        }
        else if (this.RebellionValue <= this.ImminentThreshold - this.ImminentHysteresis)
        {
            this.upcomingRebellionNotified = false;
        }

        // At or above the trigger value a uniform roll in 0..1 at or below the department's
        // probability sets ShouldTriggerRebellion; a failed roll is retried next turn.
        if (this.RebellionValue >= rebellionTriggerValue)
        {
            DepartmentOfTheInterior doI = this.departmentOfTheInterior;
            float triggreringProbability = doI.GetRebellionTriggerProbability(this);
            float uniformDice = UnityEngine.Random.Range(0f, 1f);
            if (uniformDice <= triggreringProbability)
            {
                this.ShouldTriggerRebellion = true;
            }
        }

        // Equality means the value was 0 before this turn, for example 0 + 5 = 5, so a fresh
        // rebellion picks its luxury.
        if (this.RebellionValue == perTurnProgressValue)
        {
            // The rebellion has just started, so the rebellion luxury hasn't been picked yet.
            this.PickRebellionLuxury();
        }
    }

    /// <summary>
    /// Actions with a positive duration count down; an action whose duration reaches 0 is stopped,
    /// and zero-duration actions are left alone.
    /// </summary>
    public void UpdateRebellionSuppressionActions()
    {
        for (int i = 0; i < this.RebellionSuppressionActions.Length; i++)
        {
            RebellionSuppressionAction rebellionSuppressionAction = this.RebellionSuppressionActions[i];
            if (rebellionSuppressionAction.Duration > 0)
            {
                rebellionSuppressionAction.Duration--;
                if (rebellionSuppressionAction.Duration == 0)
                {
                    rebellionSuppressionAction.StopAction();
                }
            }
        }
    }

    /// <summary>
    /// Returns the Senate's increase rate when the happiness status index is at or below the
    /// empire's minimum rebellion index, otherwise the decrease rate negated. Without a Senate, or
    /// on a frozen node, progress is 0. CurrentHappinessStatus must be set.
    /// </summary>
    public float GetRebellionProgressPerTurn()
    {
        if (this.departmentOfDomesticAffairs == null || this.departmentOfDomesticAffairs.Senate == null)
        {
            return 0f;
        }

        if (this.Node.IsLocked)
        {
            return 0f;
        }

        StaticString propertyName;
        int direction; // will be 1 or -1.
        float empireHappinessStatusMinimumRebellionIndex = this.empire.GetPropertyValue(SimulationProperties.Empire.HappinessStatusMinimumRebellionIndex);

        if (this.CurrentHappinessStatus.Index <= empireHappinessStatusMinimumRebellionIndex)
        {
            propertyName = SimulationProperties.Senate.RebellionStarSystemIncreasePerTurn;
            direction = 1;
        }
        else
        {
            propertyName = SimulationProperties.Senate.RebellionStarSystemDecreasePerTurn;
            direction = -1;
        }

        return direction * this.departmentOfDomesticAffairs.Senate.GetPropertyValue(propertyName);
    }

    /// <summary>
    /// Without a Senate the trigger is infinity, so a rebellion can never be reached.
    /// </summary>
    public float GetRebellionTriggerValue()
    {
        if (this.departmentOfDomesticAffairs == null || this.departmentOfDomesticAffairs.Senate == null)
        {
            return float.PositiveInfinity;
        }

        return this.departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireTriggerValue);
    }

    #region Callbacks
    
    /// <summary>
    /// Announces a rogue fleet once its creation order is processed and the fleet is found in the
    /// repository.
    /// </summary>
    public void OnRebelliousFleetCreated(object sender, TicketRaisedEventArgs args)
    {
        OrderCreateFleet orderCreateFleet = args.Order as OrderCreateFleet;

        if (orderCreateFleet != null)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Fleet fleet = null;

            if (gameEntityRepositoryService.TryGetValue<Fleet>(orderCreateFleet.FleetGUID, out fleet))
            {
                IEventService eventService = Services.GetService<IEventService>();
                eventService.Notify(new EventRebellionRogueFleetCreated(this.empire, fleet.GetGameNode() as StarSystemNode, fleet));
            }
        }
    }
    #endregion
    #region Overrides
    /// <summary>
    /// Creates the two suppression actions and restores saved durations by name; the saved map is
    /// then dropped so a second call does not apply them again.
    /// </summary>
    private void LoadRebellion()
    {
        this.RebellionSuppressionActions = new RebellionSuppressionAction[]
        {
            new RebellionSuppressionAction_InvestManpower(this),
            new RebellionSuppressionAction_InvestLuxury(this)
        };

        if (this.rebellionSuppressionActionDurations != null)
        {
            foreach (KeyValuePair<StaticString, int> item in this.rebellionSuppressionActionDurations)
            {
                for (int i = 0; i < this.RebellionSuppressionActions.Length; i++)
                {
                    RebellionSuppressionAction rebellionSuppressionAction = this.RebellionSuppressionActions[i];
                    if (rebellionSuppressionAction.Name == item.Key)
                    {
                        rebellionSuppressionAction.Duration = item.Value;
                        break;
                    }
                }
            }
            this.rebellionSuppressionActionDurations = null; // To prevent the reloading of this data.
        }
    }

    #endregion

    #region Private and Protected Method
    /// <summary>
    /// Progress can start only without siege or invasion, with full ownership and an unfrozen node.
    /// </summary>
    private bool CanStartRebellionProgress()
    {
        return !this.IsUnderSiege && !this.IsBeingInvaded && this.HasFullOwnership() && !this.Node.IsLocked;
    }

    /// <summary>
    /// Chooses at random the luxury needed to suppress this rebellion, among luxuries the major
    /// empire can access; if none, level 1 luxuries present in the galaxy are used. If still none,
    /// an error is logged and the name is left unchanged.
    /// </summary>
    private void PickRebellionLuxury()
    {
        MajorEmpire majorEmpire = this.Empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return;
        }

        ResourceDefinition[] values = Databases.GetDatabase<ResourceDefinition>(false).GetValues();
        List<LuxuryResourceDefinition> luxuryResourceDefinitions = new List<LuxuryResourceDefinition>();
        List<LuxuryResourceDefinition> luxuryResourcesWithNonZeroAllocation = new List<LuxuryResourceDefinition>();
        for (int i = 0; i < values.Length; i++)
        {
            LuxuryResourceDefinition luxuryResourceDefinition = values[i] as LuxuryResourceDefinition;
            if (luxuryResourceDefinition != null && luxuryResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
            {
                luxuryResourceDefinitions.Add(luxuryResourceDefinition);
                if (majorEmpire.GetLuxuryState(luxuryResourceDefinition.Name) >= LuxuryState.Accessible)
                {
                    luxuryResourcesWithNonZeroAllocation.Add(luxuryResourceDefinition);
                }
            }
        }
        // Starting luxuries are not set on the Empire at the start of the game.
        if (luxuryResourcesWithNonZeroAllocation.Count == 0)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Galaxy galaxy = (gameService.Game as Game).Galaxy;
            for (int i = 0; i < luxuryResourceDefinitions.Count; i++)
            {
                LuxuryResourceDefinition luxury = luxuryResourceDefinitions[i];
                if (luxury.Level == 1 && galaxy.IsLuxuryExistent(luxury.Name))
                {
                    luxuryResourcesWithNonZeroAllocation.Add(luxury);
                }
            }
        }
        if (luxuryResourcesWithNonZeroAllocation.Count == 0)
        {
            Diagnostics.LogError("Failed to choose a luxury for {0} rebellion", this.LocalizedName);
            return;
        }
        int index = UnityEngine.Random.Range(0, luxuryResourcesWithNonZeroAllocation.Count);
        this.RebellionLuxuryResourceName = luxuryResourcesWithNonZeroAllocation[index].Name;
    }

   
    #endregion
    #endregion Rebellion

    #region StarSystemSiege

    public bool SiegeDirty { get; set; }

    /// <summary>
    /// Looked up once from the entity action database and cached.
    /// </summary>
    private SiegeStarSystemActionDefinition SiegeStarSystemActionDefinition
    {
        get
        {
            if (this.privateSiegeStarSystemActionDefinition == null)
            {
                IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
                Game.AssertNotNull(database);
                EntityActionDefinition result;
                bool found = database.TryGetValue(SiegeStarSystemAction.ActionDefinitionReference, out result);
                Game.Assert(found, "Could not retrieve EntityActionDefinition '{0}'", new object[] { SiegeStarSystemAction.ActionDefinitionReference });
                this.privateSiegeStarSystemActionDefinition = (result as SiegeStarSystemActionDefinition);
            }
            return this.privateSiegeStarSystemActionDefinition;
        }
    }

    /// <summary>
    /// Only a server controller posts the siege order, and only when the system is not already
    /// besieged and the action can run.
    /// </summary>
    public void ServerStartSiegeIFN()
    {
        if (this.Empire == null || this.Empire.PlayerControllers.Server == null)
        {
            return;
        }

        if (this.IsUnderSiege)
        {
            return;
        }

        if (!this.SiegeStarSystemActionDefinition.CanBeExecuted(this, null))
        {
            return;
        }

        Order order = new OrderEntityAction(this.empireIndex, this.SiegeStarSystemActionDefinition.Name, this, null);

        this.Empire.PlayerControllers.Server.PostOrder(order);
    }

    /// <summary>
    /// Any change of docked fleets marks the siege for re-evaluation.
    /// </summary>
    private void Node_DockedFleetsModified(object sender, EventArgs e)
    {
        this.SiegeDirty = true;
    }

    #endregion StarSystemSiege

    #region System Supervisor

    public SystemSupervisor Supervisor { get; set; }

    /// <summary>
    /// Empty StaticString when no supervisor is set.
    /// </summary>
    public StaticString SupervisorName
    {
        get
        {
            if (this.Supervisor == null)
            {
                return StaticString.Empty;
            }
            return this.Supervisor.Definition.Name;
        }
    }
    #endregion System Supervisor

    #region IVision

    public GalaxyPosition GalaxyPosition
    {
        get
        {
            return this.Node.GalaxyPosition;
        }
    }

    public bool VisionActive { get; set; }

    public bool VisionDirty { get; set; }

    public float VisionRange
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.StarSystem.VisionRange);
        }
    }

    #endregion IVision

    #region IVisionEntityController

    /// <summary>
    /// Setting the range writes the base value, marks vision dirty and refreshes.
    /// </summary>
    float IVisionEntityController.VisionRange
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.StarSystem.VisionRange);
        }
        set
        {
            this.SetPropertyBaseValue(SimulationProperties.StarSystem.VisionRange, value);
            this.VisionDirty = true;
            this.Refresh(false);
        }
    }

    #endregion IVisionEntityController

    #region IFogOfWarProvider

    public bool FogOfWarActive { get; set; }

    public bool FogOfWarDirty { get; set; }

    /// <summary>
    /// The larger of vision range and fog range; vision 3 and fog 5 give 5.
    /// </summary>
    public float FogOfWarRadius
    {
        get
        {
            return Mathf.Max(this.VisionRange, this.GetPropertyValue(SimulationProperties.StarSystem.FogOfWarRange));
        }
    }

    float IVisionEntityController.FogOfWarRadius
    {
        get
        {
            return this.FogOfWarRadius;
        }
        // Setting the radius writes the fog range, records a fog diff and refreshes.
        set
        {
            this.SetPropertyBaseValue(SimulationProperties.StarSystem.FogOfWarRange, value);

            this.SetFogOfWarDirty();
            this.Refresh(false);
        }
    }

    public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

    #endregion IFogOfWarProvider

    #region IVisionEntity

    /// <summary>
    /// Only stores the flags; nothing is recomputed here.
    /// </summary>
    public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
    {
        this.VisionActive = visionActive;
        this.FogOfWarActive = fogOfWarProviderActive;
    }

    public void SetVisionAndFogOfWarDirty()
    {
        this.VisionDirty = true;
        this.SetFogOfWarDirty();
    }

    public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
    {
        this.FogOfWarDiffData = fogOfWarDiff;
        this.FogOfWarDirty = true;
    }

    /// <summary>
    /// Records a pending fog change as a diff from the last radius and position to the new ones.
    /// When nothing is pending, the last applied new values become the start; when a diff is
    /// pending, its original start is kept so intermediate changes merge into one diff.
    /// </summary>
    public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
    {
        if (!this.FogOfWarDirty)
        {
            // In this case, a 'new diff' will be calculated next visibility cycle.
            this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(this.FogOfWarDiffData.NewFogOfWarRadius, newRadius, this.FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
            this.FogOfWarDirty = true;
        }
        else
        {
            // In this case, the previous values of the pending diff are kept.
            this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(this.FogOfWarDiffData.LastFogOfWarRadius, newRadius, this.FogOfWarDiffData.LastGalaxyPosition, newGalaxyPosition);
        }
    }

    public void SetFogOfWarDirty()
    {
        this.SetFogOfWarDirty(this.FogOfWarRadius, this.GalaxyPosition);
    }

    #endregion IVisionEntity

    #region IGameEntityWithVision

    public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
    {
        // Intentionally ignored.
    }

    /// <summary>
    /// Another major empire that reaches at least discovery vision of this node gets an empire-seen
    /// event; the owner's own layers and destroyed systems are ignored.
    /// </summary>
    private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        if (this.Destroyed || this.Empire == null || e.MajorEmpire == this.Empire)
        {
            return;
        }
        if (e.Layer < EntityVisibility.Layer.DiscoveryVision)
        {
            return;
        }
        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventEmpireSeen(e.MajorEmpire, this.Empire, this, this));
    }

    #endregion

    #region Encounter

    #region IGameEntity

    public GameEntityGUID GUID { get; private set; }

    #endregion IGameEntity

    #region IEmpireProvider

    public Empire Empire
    {
        get
        {
            return this.empire;
        }
        // Besides storing the empire, the setter caches its index and two departments; null clears
        // them and sets the index to -1.
        private set
        {
            this.empire = value;
            if (this.empire != null)
            {
                this.empireIndex = this.empire.Index;
                this.departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
                this.departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
            }
            else
            {
                this.empireIndex = -1;
                this.departmentOfDomesticAffairs = null;
                this.departmentOfTheInterior = null;
            }
        }
    }

    /// <summary>
    /// Falls back to the cached index while Empire is null, for example before Load resolves the
    /// empire from the saved index.
    /// </summary>
    public int EmpireIndex
    {
        get
        {
            if (this.Empire != null)
            {
                return this.Empire.Index;
            }

            return this.empireIndex;
        }
    }

    #endregion IEmpireProvider

    public StarSystemNode Node
    {
        get
        {
            return this.node;
        }
        // NodePosition always follows the node, becoming Invalid when the node is null.
        private set
        {
            this.node = value;
            if (this.node != null)
            {
                this.NodePosition = this.node.NodePosition;
            }
            else
            {
                this.NodePosition = global::NodePosition.Invalid;
            }
        }
    }

    public StarSystemState State { get; protected set; }

    public NodePosition NodePosition { get; private set; }

    public bool IsHomeSystem
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            return this.Node.IsHomeSystem;
        }
    }

    public bool IsHomeSystemOfCurrentOwner
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            if (this.Empire == null)
            {
                return false;
            }
            // True only when the node is the home system of the current owner.
            return this.Node.HomeSystemEmpireIndex == this.Empire.Index;
        }
    }

    public bool IsMajorHomeSystem
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            return this.Node.IsMajorHomeSystem;
        }
    }

    /// <summary>
    /// The owner's home system is its main system. When none of the owner's colonized systems is
    /// its home, the first system in the department's list counts as main.
    /// </summary>
    public bool IsMainSystemOfCurrentOwner
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            if (this.Empire == null)
            {
                return false;
            }
            if (this.IsHomeSystemOfCurrentOwner)
            {
                return true;
            }
            if (departmentOfTheInterior.ColonizedStarSystems.Count > 0)
            {
                bool hasHomeSystem = false;
                for (int index = 0; index < departmentOfTheInterior.ColonizedStarSystems.Count; index++)
                {
                    if (departmentOfTheInterior.ColonizedStarSystems[index].IsHomeSystemOfCurrentOwner)
                    {
                        hasHomeSystem = true;
                        break;
                    }
                }
                if (!hasHomeSystem && departmentOfTheInterior.ColonizedStarSystems[0].GUID == this.GUID)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public int ColonizationTurn { get; private set; }

    public bool OutpostLockedNotified { get; set; }

    /// <summary>
    /// Changing the flag tells the node that colonization changed.
    /// </summary>
    public bool IsScheduledForDecolonization
    {
        get
        {
            return this.privateIsScheduledForDecolonization;
        }
        set
        {
            this.privateIsScheduledForDecolonization = value;
            if (this.Node != null)
            {
                this.Node.NotifyColonizationChanged();
            }
        }
    }

    public bool Destroyed
    {
        get
        {
            return this.disposed || this.destroyed;
        }
    }

    public bool IsBeingInvaded
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(StarSystemLabel.GroundBattleInProgressTag);
        }
    }

    public bool IsBeingGuarded
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(StarSystemLabel.GuardedColonizedStarSystem);
        }
    }

    public bool IsBeingBlockaded
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(StarSystemLabel.BlockadedColonizedStarSystem);
        }
    }

    public bool IsBeingProtected
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(StarSystemLabel.ProtectedColonizedStarSystem);
        }
    }

    public bool IsUnderSiege
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(global::SiegeStarSystemActionDefinition.BesiegedSystemTag);
        }
    }

    /// <summary>
    /// True when a foreign system influences this one, this empire cannot root systems, and the
    /// conversion gain for the influencer is positive.
    /// </summary>
    public bool IsBeingConverted
    {
        get
        {
            if (this.SystemWhichInfluences == null || this.SystemWhichInfluences.Empire == this.Empire)
            {
                return false;
            }
            if (this.empire != null && this.empire.CanRootSystems)
            {
                return false;
            }
            float influenceConversionGain = DepartmentOfTheInterior.GetInfluenceConversionGain(this, this.SystemWhichInfluences.empire);
            return influenceConversionGain > 0f;
        }
    }

    public bool IsUnderGoldenAge
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(StarSystemLabel.GoldenAgeInProgressTag);
        }
    }

    public float NeighbourRadius { get; private set; }

    public float GlobalScore
    {
        get { return this.GetPropertyValue(SimulationProperties.StarSystem.GlobalScore); }
    }

    /// <summary>
    /// Either tag counts, so a wonder under construction already qualifies.
    /// </summary>
    public bool HasVictoryWonder
    {
        get
        {
            return base.SimulationObject.Tags.Contains("BuildingVictoryWonder") || base.SimulationObject.Tags.Contains("HasVictoryWonder");
        }
    }

    public bool IsBeingLeeched
    {
        get
        {
            return this.LeechingEmpireIndex != -1;
        }
    }

    public int LeechingEmpireIndex { get; set; }

    public List<StaticString> LeechedResources { get; private set; }

    public bool LeechDirty { get; set; }

    public bool IntermediateTradingRouteIncomeDirty { get; set; }

    public ReadOnlyCollection<StarSystemImprovement> StarSystemImprovements
    {
        get { return this.readOnlyStarSystemImprovements; }
    }

    public ReadOnlyCollection<RecipeImprovement> RecipeImprovements
    {
        get { return this.readOnlyRecipeImprovements; }
    }

    /// <summary>
    /// Built on demand as system improvements followed by recipe improvements, and cached until one
    /// of the lists changes.
    /// </summary>
    public ReadOnlyCollection<Improvement> AllImprovements
    {
        get
        {
            if (this.cachedAllImprovements == null)
            {
                List<Improvement> allImprovements = new List<Improvement>();
                for (int index = 0; index < this.starSystemImprovements.Count; index++)
                {
                    allImprovements.Add(this.starSystemImprovements[index]);
                }
                for (int index = 0; index < this.recipeImprovements.Count; index++)
                {
                    allImprovements.Add(this.recipeImprovements[index]);
                }
                this.cachedAllImprovements = allImprovements.AsReadOnly();
            }
            return this.cachedAllImprovements;
        }
    }

    /// <summary>
    /// A new read-only view is created on each access.
    /// </summary>
    public ReadOnlyCollection<ColonizedPlanet> PlanetsColonized
    {
        get { return this.planetsColonized.AsReadOnly(); }
    }

    public Spaceport Spaceport { get; private set; }

    public string LocalizedName
    {
        get { return this.Node == null ? string.Empty : this.Node.LocalizedName; }
    }

    public bool DebugDisplayRepresentatives { get; set; }

    /// <summary>
    /// A changed value calls OnRefreshed so listeners see it.
    /// </summary>
    public ulong PauseColonizationActionID
    {
        get
        {
            return this.privatePauseColonizationActionID;
        }
        set
        {
            if (this.privatePauseColonizationActionID != value)
            {
                this.privatePauseColonizationActionID = value;
                this.OnRefreshed();
            }
        }
    }

    #endregion Encounter

    /// <summary>
    /// Resolved on first use and cached.
    /// </summary>
    public IDatabase<SimulationDescriptor> DescriptorDatabase
    {
        get
        {
            if (this.descriptorsDatabase == null)
            {
                this.descriptorsDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            }
            return this.descriptorsDatabase;
        }
    }

    public float DockedFleetsFlatHealthRegeneration { get; private set; }
    public float DockedFleetsHealthRegenerationRatio { get; private set; }

    public int TurnWhenCreated { get; private set; }

    /// <summary>
    /// Yields the colonized systems on neighbouring nodes. With an empire its wormhole access and
    /// index filter the neighbours; with null, wormholes are allowed with index 0. Enumeration is
    /// deferred, so lookups run while iterating.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetNeighbours(Empire empire = null)
    {
        IColonizedStarSystemRepositoryService repository = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(repository);
        IEnumerable<GameNode> nodes;
        if (empire != null)
        {
            nodes = this.Node.GetNeighbours(empire.HasWormholeTechnology, empire.Index);
        }
        else
        {
            nodes = this.Node.GetNeighbours(true, 0);
        }
        foreach (GameNode node in nodes)
        {
            foreach (ColonizedStarSystem originSystem in repository.GetValues(node.NodePosition))
            {
                yield return originSystem;
            }
        }
    }

    /// <summary>
    /// Changes state and runs every consequence. The same state or None is refused. An outpost
    /// becoming a colony gets full ownership first, drops its migration source and updates growth
    /// stock. The state descriptor is swapped, auto-improvements are requested on the server except
    /// for Lost, major empires update their council, and listeners are told before the colony hooks
    /// run.
    /// </summary>
    public virtual void SetState(StarSystemState state)
    {
        if (this.State == state)
        {
            return;
        }
        if (state == StarSystemState.None)
        {
            Game.LogError("State should not be 'None' at this point.");
            return;
        }
        StarSystemState previousState = this.State;
        bool updatedToColony = this.State != StarSystemState.Colony && state == StarSystemState.Colony;
        bool decolonized = this.State == StarSystemState.Colony && state != StarSystemState.Colony;
        bool outpostTurnedToColony = this.State == StarSystemState.Outpost && state == StarSystemState.Colony;
        if (state == StarSystemState.Colony && this.State == StarSystemState.Outpost)
        {
            this.SetFullOwnership(false);
        }
        this.State = state;
        base.RemoveDescriptorByType("ColonizedStarSystemState");
        SimulationDescriptor descriptor;
        if (this.DescriptorDatabase.TryGetValue(string.Format("ColonizedStarSystemState{0}", state), out descriptor))
        {
            this.AddDescriptor(descriptor, false);
        }
        this.Refresh(false);

        this.empire.Refresh(false);
        if (state != StarSystemState.Lost && this.Empire.PlayerControllers.Server != null)
        {
            Cyrotor.Unity.Game.Orders.Order order = new OrderUpdateAutoImprovements(this.GUID);
            this.Empire.PlayerControllers.Server.PostOrder(order);
        }
        if (this.empire is MajorEmpire)
        {
            this.UpdateCouncil(state);
        }

        this.NotifyStarSystemStateChanged(previousState, state);
        if (outpostTurnedToColony)
        {
            this.SetColonyWhichProvidesGrowthViaMigration(null);
            this.UpdateMaximumPopulationGrowthStock();
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventOutpostTurnedToColony(empire, this));
            eventService.Notify(new EventColonyEstablished(empire, this));
        }
        if (updatedToColony)
        {
            this.OnSystemStateSetToColony();
        }
        if (decolonized)
        {
            this.OnSystemStateSetToNoLongerColony();
        }
        // Colonies may discover curiosities at once; other states return early there.
        this.AutoDiscoverCuriosities();

        // Losing the system also clears the governor and time bubbles and forgets invasion turns.
        if (this.State == StarSystemState.Lost)
        {
            this.OnStarSystemLost();

            if (this.lastInvasionTurnPerEmpireIndex != null)
            {
                for (int i = 0; i < this.lastInvasionTurnPerEmpireIndex.Length; i++)
                {
                    this.lastInvasionTurnPerEmpireIndex[i] = -1;
                }
            }
        }
    }

    public void MarkAsDestroyed()
    {
        this.destroyed = true;
    }

    /// <summary>
    /// Null throws, and a duplicate planet only trips the assert. The maximum growth stock is
    /// updated because it depends on planet capacity.
    /// </summary>
    public void AddColonizedPlanet(ColonizedPlanet colonizedPlanet)
    {
        if (colonizedPlanet == null)
        {
            throw new NullReferenceException("planet");
        }
        Game.Assert(!this.planetsColonized.Contains(colonizedPlanet));
        this.planetsColonized.Add(colonizedPlanet);
        this.Refresh(false);
        this.UpdateMaximumPopulationGrowthStock();
    }

    /// <summary>
    /// The planet is removed from the list and detached from the simulation before the maximum
    /// growth stock is updated.
    /// </summary>
    public void RemovePlanetColonized(ColonizedPlanet colonizedPlanet)
    {
        if (colonizedPlanet == null)
        {
            throw new NullReferenceException("planet");
        }

        Game.Assert(this.planetsColonized.Contains(colonizedPlanet));
        this.planetsColonized.Remove(colonizedPlanet);
        base.SimulationObject.RemoveChild(colonizedPlanet);
        this.Refresh(false);
        this.UpdateMaximumPopulationGrowthStock();
    }

    /// <summary>
    /// Linear search by GUID; null when not found.
    /// </summary>
    public ColonizedPlanet GetColonizedPlanet(GameEntityGUID guid)
    {
        if (this.PlanetsColonized != null)
        {
            for (int index = 0; index < this.PlanetsColonized.Count; index++)
            {
                if (this.PlanetsColonized[index].GUID == guid)
                {
                    return this.PlanetsColonized[index];
                }
            }
        }
        return null;
    }

    public ColonizedPlanet GetColonizedPlanet(Planet planet)
    {
        if (this.PlanetsColonized != null)
        {
            for (int i = 0; i < this.PlanetsColonized.Count; i++)
            {
                if (this.PlanetsColonized[i].Planet == planet)
                {
                    return this.PlanetsColonized[i];
                }
            }
        }
        return null;
    }

    public Empire GetEmpire()
    {
        return this.Empire;
    }

    /// <summary>
    /// Colonies discover curiosities flagged DiscoverOnColonization that their empire can search,
    /// with a seed of galaxy seed plus current turn. After each discovery the same index is read
    /// again, and CuriosityCount is re-read on each pass.
    /// </summary>
    public void AutoDiscoverCuriosities()
    {
        if (this.State != StarSystemState.Colony)
        {
            return;
        }
        for (int i = 0; i < this.PlanetsColonized.Count; i++)
        {
            Planet planet = this.PlanetsColonized[i].Planet;
            for (int j = 0; j < planet.CuriosityCount; j++)
            {
                Curiosity curiosity = planet.Curiosities[j];
                if (curiosity.CuriosityDefinition.DiscoverOnColonization && curiosity.CanBeSearched(this.empire, null, null))
                {
                    IGameService gameService = Services.GetService<IGameService>();
                    Game.Assert(gameService != null);
                    Game game = gameService.Game as Game;
                    int seed = (int)game.Galaxy.Seed + game.Turn;
                    curiosity.Discover(new Empire[]
                    {
                        this.empire
                    }, seed);
                    j--;
                }
            }
        }
    }

    /// <summary>
    /// Transfers through the empire treasury, clamped unless asked otherwise, then refreshes this
    /// system and the empire.
    /// </summary>
    public virtual void TryTransferResources(StaticString resourceName, float amount, bool clamped = true)
    {
        DepartmentOfTheTreasury treasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(treasury);
        if (clamped)
        {
            treasury.TryTransferResources(this, resourceName, amount);
        }
        else
        {
            treasury.TryTransferResourcesUnclamped(this, resourceName, amount);
        }
        this.Refresh(false);

        this.Empire.Refresh(false);
    }

    public bool TryResolve(out InterpreterContext context)
    {
        context = null;
        return false;
    }

    /// <summary>
    /// One-time setup after deserialization. It drops corrupted improvements, rebuilds the
    /// read-only views over the replaced lists, resolves node and empire from their saved
    /// positions, and hooks node events. Planets load before populations and ranks after
    /// improvements, because level depends on recipe improvements.
    /// </summary>
    public virtual void Load()
    {
        if (this.isLoaded)
        {
            return;
        }
        this.isLoaded = true;

        // Walks backward so RemoveAt does not skip the entry after a removed one.
        for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
        {
            StarSystemImprovement improvement = this.starSystemImprovements[i];
            if (improvement == null || improvement.StarSystemImprovementDefinition == null)
            {
                this.starSystemImprovements.RemoveAt(i);
                Diagnostics.LogError("Removing a StarSystemImprovement from {0} because its data is corrupted", this.LocalizedName);
                continue;
            }
        }

        this.readOnlyStarSystemImprovements = this.starSystemImprovements.AsReadOnly();
        this.readOnlyRecipeImprovements = this.recipeImprovements.AsReadOnly();
        // The node is looked up when missing or when it does not match the saved position.
        if (this.Node == null || this.Node.NodePosition != this.NodePosition)
        {
            IPositioningService positioningService = Services.GetService<IPositioningService>();
            Game.AssertNotNull(positioningService);
            this.Node = (positioningService.GetGameNode(this.NodePosition) as StarSystemNode);
        }
        Game.AssertNotNull(this.Node);
        this.Node.Visibility.OnLayerChanged += this.Visibility_OnLayerChanged;
        this.Node.SystemWhichInfluencesChanged += this.Node_SystemWhichInfluencesChanged;
        this.Node.OnDockedEntitiesCollectionChanged += this.Node_OnDockedEntitiesCollectionChanged;
        this.Node.DockedFleetsModified += this.Node_DockedFleetsModified;
        this.Node.OnOrbitEntitiesCollectionChanged += this.Node_OnOrbitEntitiesCollectionChanged;
        if (this.Empire == null || this.Empire.Index != this.empireIndex)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            this.Empire = game.Empires[this.empireIndex];
        }
        Game.AssertNotNull(this.Empire);
        this.LoadPlanets();
        this.LoadPopulation();
        this.LoadRebellion();
        this.LoadImprovements();
        this.LoadRanks();
        if (this.Spaceport != null)
        {
            this.Spaceport.Load();
        }
        this.SetVisionAndFogOfWarDirty();
        this.Refresh(false);
    }

    /// <summary>
    /// Each planet is bound to this system, registered in the repository and then loaded.
    /// </summary>
    private void LoadPlanets()
    {
        IGameEntityRepositoryService device = Services.GetService<IGameEntityRepositoryService>();
        foreach (ColonizedPlanet colonizedPlanet in this.planetsColonized)
        {
            colonizedPlanet.Bind(this, false);
            device.Register(colonizedPlanet);

            colonizedPlanet.Load();
        }
    }

    /// <summary>
    /// Resolves references to other entities once every entity is loaded: migration source, decay
    /// casters and supervisor, plus defaults for older saves. If the migration source GUID cannot
    /// be resolved the error is logged and the rest of this method is skipped.
    /// </summary>
    public virtual void LoadGame(Game game)
    {
        this.RefreshHappinessStatus(false);

        if (this.Spaceport != null)
        {
            this.Spaceport.Bind(this);
        }
        if (this.OutpostMigrationSource == null && this.outpostMigrationSourceGUID.IsValid)
        {
            IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(repositoryService);
            ColonizedStarSystem system;
            if (!repositoryService.TryGetValue(this.outpostMigrationSourceGUID, out system))
            {
                Game.LogError("Could not retrieve entity #{0}", this.outpostMigrationSourceGUID);
                return;
            }
            // Saves before version 10 rebuild the flux through the normal setter; newer saves
            // reload the saved flux.
            if (this.needToCreateOutpostMigrationFlux)
            {
                this.SetColonyWhichProvidesGrowthViaMigration(system);
            }
            else
            {
                this.OutpostMigrationSource = system;
                if (this.OutpostMigrationFlux == null)
                {
                    this.OutpostMigrationFlux = new OutpostMigrationFlux(this);
                }
                this.OutpostMigrationFlux.Load(this.OutpostMigrationSource, this);
                this.OutpostMigrationSource.OutpostMigrationDestinationSystems.Add(this);
                this.ApplyOutpostEmigrationDescriptor(this.OutpostMigrationSource);
            }
        }

        // Decay is restored only when both casters resolve; a missing displayed GUID falls back to
        // the real caster.
        if (this.EmpireWhoCausedDecay == null && this.empireWhoCausedDecayGUID.IsValid)
        {
            IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(repositoryService);
            Empire empireWhoCausedDecay;
            if (!repositoryService.TryGetValue(this.empireWhoCausedDecayGUID, out empireWhoCausedDecay))
            {
                Game.LogError("Could not retrieve entity #{0}", this.empireWhoCausedDecayGUID);
            }

            Empire displayedEmpireWhoCausedDecay;
            if (!this.displayedEmpireWhoCausedDecayGUID.IsValid)
            {
                displayedEmpireWhoCausedDecay = empireWhoCausedDecay;
            }
            else
            {
                if (!repositoryService.TryGetValue(this.displayedEmpireWhoCausedDecayGUID, out displayedEmpireWhoCausedDecay))
                {
                    Game.LogError("Could not retrieve entity #{0}", this.displayedEmpireWhoCausedDecayGUID);
                }
            }

            if (empireWhoCausedDecay != null && displayedEmpireWhoCausedDecay != null)
            {
                this.SetEmpireWhoCausedDecay(empireWhoCausedDecay, displayedEmpireWhoCausedDecay);
            }
        }
        this.RefreshPoliticalOpposition(true);
        if (this.Supervisor != null)
        {
            // A supervisor whose definition did not resolve is dropped.
            if (this.Supervisor.Definition == null)
            {
                this.Supervisor = null;
            }
            else
            {
                this.Supervisor.LoadGame(game, this);
            }
        }
        this.RefreshInfluenceState();

        // Saves before version 13 start with -1 for every empire.
        if (this.lastInvasionTurnPerEmpireIndex == null && game != null)
        {
            this.lastInvasionTurnPerEmpireIndex = new int[game.EmpiresCount];
            for (int i = 0; i < this.lastInvasionTurnPerEmpireIndex.Length; i++)
            {
                this.lastInvasionTurnPerEmpireIndex[i] = -1;
            }
        }

        // Migration from older serialization version.
        if (this.TurnWhenCreated == -1)
        {
            this.TurnWhenCreated = (game != null) ? game.Turn : 0;
        }

        Game.AssertNotNull(this.Node);
        this.Node.Roots.UpdateColonizedStarSystem();
    }

    /// <summary>
    /// Detaches this system from others so it can be removed: planets are released, migration links
    /// cleared, outposts fed by it detached, decay ended and handlers unhooked. Node handlers are
    /// removed only if Load hooked them.
    /// </summary>
    public void Release()
    {
        if (this.planetsColonized != null)
        {
            foreach (ColonizedPlanet item in this.planetsColonized)
            {
                item.Release();
            }
            this.planetsColonized.Clear();
        }
        this.ResetImmigratingSystem();
        this.MigrationSourceSystems.Clear();
        // Walks backward because each outpost removes itself from this list.
        for (int i = this.OutpostMigrationDestinationSystems.Count - 1; i >= 0; i--)
        {
            this.OutpostMigrationDestinationSystems[i].SetColonyWhichProvidesGrowthViaMigration(null);
        }
        this.SetColonyWhichProvidesGrowthViaMigration(null);
        this.SetEmpireWhoCausedDecay(null, null, addDescriptor: true);
        foreach (KeyValuePair<StaticString, Population> populationEntry in this.populationsByAffinity)
        {
            PopulationStarSystem populationStarSystem = populationEntry.Value as PopulationStarSystem;
            if (populationStarSystem != null)
            {
                populationStarSystem.OnPoliticalScoreChanged -= this.PopulationActivePolitics_OnPoliticalScoreChanged;
            }
        }
        if (this.Node != null && this.isLoaded)
        {
            this.Node.DockedFleetsModified -= this.Node_DockedFleetsModified;
            this.Node.OnDockedEntitiesCollectionChanged -= this.Node_OnDockedEntitiesCollectionChanged;
            this.Node.SystemWhichInfluencesChanged -= this.Node_SystemWhichInfluencesChanged;
            this.Node.Visibility.OnLayerChanged -= this.Visibility_OnLayerChanged;
            this.Node.OnOrbitEntitiesCollectionChanged -= this.Node_OnOrbitEntitiesCollectionChanged;
        }
        if (this.AssignedHero != null)
        {
            DepartmentOfDefense doD = empire.GetAgency<DepartmentOfDefense>();
            Hangar hangar = doD.GetHangar(NodePosition);
            if (hangar != null)
            {
                hangar.HeroShip = null;
                hangar.Refresh(false);
            }

            this.AssignedHero.SkillsUpdated -= this.Hero_SkillsUpdated;
            this.AssignedHero = null;
        }
        this.isLoaded = false;
    }
    public bool TryResolve(out string mappingName)
    {
        mappingName = string.Empty;
        return false;
    }

    /// <summary>
    /// Computes the rank on first request for that index only; returns -1 when the index is out of
    /// range or no rank was computed.
    /// </summary>
    public int GetScoreRank(int empireIndex)
    {
        if (this.scoreRankPerEmpireIndex == null)
        {
            this.RefreshScoreRank(empireIndex);
        }

        if (this.scoreRankPerEmpireIndex != null && 0 <= empireIndex && empireIndex < this.scoreRankPerEmpireIndex.Length)
        {
            return this.scoreRankPerEmpireIndex[empireIndex];
        }

        return -1;
    }

    /// <summary>
    /// Ranks a colony for a viewer with at least Owner visibility of the node, as the number of
    /// other known colonies with a strictly higher global score; two such colonies give rank 2, and
    /// 0 is the top.
    /// </summary>
    public void RefreshScoreRank(int empireIndex)
    {
        if (this.State == StarSystemState.Colony)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            if (this.scoreRankPerEmpireIndex == null)
            {
                this.scoreRankPerEmpireIndex = new int[game.EmpiresCount];
                for (int i = 0; i < this.scoreRankPerEmpireIndex.Length; i++)
                {
                    this.scoreRankPerEmpireIndex[i] = -1;
                }
            }
            Empire empire = game.Empires[empireIndex];
            if (this.Node.Visibility[empire] >= EntityVisibility.Layer.Owner)
            {
                DepartmentOfIntelligence doI = empire.GetAgency<DepartmentOfIntelligence>();
                if (doI != null)
                {
                    int rank = 0;
                    foreach (ColonizedStarSystem knownSystem in doI.GetKnownColonizedStarSystems())
                    {
                        if (knownSystem != this && knownSystem.State == StarSystemState.Colony && knownSystem.GlobalScore > this.GlobalScore)
                        {
                            rank++;
                        }
                    }
                    this.scoreRankPerEmpireIndex[empireIndex] = rank;
                }
            }
        }
    }

    public override string ToString()
    {
        return this.LocalizedName + " (" + this.Name + ")";
    }

    /// <summary>
    /// Removes every system improvement, walking backward: eternal ones are removed without
    /// erasing, the rest are erased.
    /// </summary>
    public void Raze()
    {
        for (int i = this.StarSystemImprovements.Count - 1; i >= 0; i--)
        {
            var improvement = this.StarSystemImprovements[i];
            var erased = !improvement.IsEternal;
            this.RemoveStarSystemImprovement(improvement, erased);
        }
    }


    /// <summary>
    /// Requires the portal flag cached in OnRefreshed; major empires also need CanUsePortals;
    /// colonies and outposts then qualify, None and Lost do not.
    /// </summary>
    public virtual bool HasPortal()
    {
        if (!this.hasPortal)
        {
            return false;
        }

        if (this.empire is MajorEmpire && !this.empire.CanUsePortals)
        {
            return false;
        }

        switch (this.State)
        {
            case StarSystemState.None:
            case StarSystemState.Lost:
                return false;
            case StarSystemState.Colony:
            case StarSystemState.Outpost:
                return true;
        }

        return true;
    }

    public void NotifyStarSystemSiegeStateChanged()
    {
        if (this.OnSiegeStateChanged != null)
        {
            this.OnSiegeStateChanged.Invoke(this, new EventArgs());
        }
    }

    public event EventHandler<StarSystemStateChangedEventArgs> OnStarSystemStateChanged;

    public event EventHandler<EventArgs> OnSiegeStateChanged;

    /// <summary>
    /// Sums defensive power of docked fleets that are not destroyed, not attached to the system and
    /// not privateering. Own fleets always count; others count when their displayed empire has an
    /// alliance with this empire.
    /// </summary>
    public float AlliedFleetsInOrbitDefensiveMilitaryPower
    {
        get
        {
            float militaryPower = 0f;
            foreach (Fleet fleet in this.node.DockedEntities)
            {
                if (fleet.Destroyed)
                {
                    continue;
                }
                if (fleet.IsAttachedToSystem)
                {
                    continue;
                }
                if (fleet.IsPrivateering)
                {
                    continue;
                }

                if (fleet.Empire.Index == this.empire.Index)
                {
                    militaryPower += fleet.MilitaryPower(SimulationProperties.Ship.DefensiveMilitaryPower);
                    continue;
                }

                DepartmentOfForeignAffairs doFA = fleet.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
                if (doFA == null)
                {
                    continue;
                }
                if (doFA.GetDiplomaticRelation(this.empire).HasAbility(DiplomaticAbilityDefinition.Names.Alliance))
                {
                    militaryPower += fleet.MilitaryPower(SimulationProperties.Ship.DefensiveMilitaryPower);
                }
            }
            return militaryPower;
        }
    }

    /// <summary>
    /// -1 when no array exists or the index is out of range.
    /// </summary>
    public int GetEmpireLastInvasionTurn(int empireIndex)
    {
        if (this.lastInvasionTurnPerEmpireIndex == null || empireIndex < 0 || empireIndex >= this.lastInvasionTurnPerEmpireIndex.Length)
        {
            return -1;
        }
        return this.lastInvasionTurnPerEmpireIndex[empireIndex];
    }

    /// <summary>
    /// Out-of-range indexes and a missing array are ignored.
    /// </summary>
    public void SetEmpireLastInvasionTurn(int empireIndex, int turn)
    {
        if (this.lastInvasionTurnPerEmpireIndex == null || empireIndex < 0 || empireIndex >= this.lastInvasionTurnPerEmpireIndex.Length)
        {
            return;
        }
        this.lastInvasionTurnPerEmpireIndex[empireIndex] = turn;
    }

    /// <summary>
    /// Tells the department of the new colony and the node that colonization changed.
    /// </summary>
    protected virtual void OnSystemStateSetToColony()
    {
        DepartmentOfTheInterior doTI = this.empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(doTI);
        doTI.OnSystemTurnedToColony(this);
        this.Node.NotifyColonizationChanged();
    }

    protected virtual void OnSystemStateSetToNoLongerColony()
    {
        DepartmentOfTheInterior doTI = this.empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(doTI);
        doTI.OnSystemNoLongerColony(this);
    }

    /// <summary>
    /// Colonies get a council if they lack one; any other state removes an existing council.
    /// </summary>
    protected virtual void UpdateCouncil(StarSystemState state)
    {
        if (state == StarSystemState.Colony)
        {
            if (this.GetCouncil() == null)
            {
                this.empire.GetAgency<DepartmentOfDomesticAffairs>().AddCouncilTo(this);
            }
        }
        else if (this.GetCouncil() != null)
        {
            this.empire.GetAgency<DepartmentOfDomesticAffairs>().RemoveCouncilFrom(this);
        }
    }

    /// <summary>
    /// Starts from a copy of the node's simulation data, strips descriptor types named in a
    /// registry value, then adds the class descriptor. Errors in the stripping step are logged so
    /// the class descriptor is still added.
    /// </summary>
    protected virtual void BuildSimulationObject(StarSystemNode node)
    {
        // Copy everything from node
        SimulationObjectExtension.Copy(this.SimulationObject, node.SimulationObject);
        this.Refresh(false);

        try
        {
            // The registry value contains the descriptor types separated by ';'.
            string descriptorTypesToIgnore = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfTheInterior/DescriptorTypesToIgnoreOnSystemCreation", string.Empty);
            string[] typeArray = descriptorTypesToIgnore.Split(new char[]{';' });
            if (typeArray != null)
            {
                for (int index = 0; index < typeArray.Length; index++)
                {
                    base.SimulationObject.RemoveDescriptorsByType(typeArray[index]);
                }
            }
        }
        catch(Exception e)
        {
            Game.LogException(e);
        }

        SimulationDescriptor simulationDescriptor = this.DescriptorDatabase.GetValue("ClassColonizedStarSystem");
        this.AddDescriptor(simulationDescriptor, false);
       
        this.Refresh(false);
    }

    /// <summary>
    /// Reacts to recomputed properties: commerce is notified when base income plus net luxury
    /// changed, migration is marked dirty when the score changed, vision and fog are marked dirty
    /// on every refresh, and manpower changes flag the defense department. Derived values are
    /// cached for quick reads.
    /// </summary>
    protected override void OnRefreshed()
    {
        base.OnRefreshed();
        float baseIncome = this.GetPropertyValue(SimulationProperties.StarSystem.TradingRouteSystemBaseIncome);
        float totalNetLuxury = this.GetPropertyValue(SimulationProperties.StarSystem.TotalNetLuxury);
        float tradingRouteIncome = baseIncome + totalNetLuxury;
        if (this.lastTradingRouteIncomeValues != tradingRouteIncome)
        {
            DepartmentOfCommerce.NotifyColonizedStarSystemIncomeChanged(this);
        }
        this.lastTradingRouteIncomeValues = tradingRouteIncome;

        if (this.lastObservedMigrationScore != this.MigrationScore)
        {
            this.lastObservedMigrationScore = this.MigrationScore;
            this.SetMigrationDirty();
        }
        this.SetVisionAndFogOfWarDirty();

        if (this.Empire != null && this.CheckForManpowerPropertyChange())
        {
            DepartmentOfDefense empire2DD = this.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(empire2DD);
            empire2DD.ManpowerRefillDirty = true;
        }

        this.DockedFleetsFlatHealthRegeneration = GetPropertyValue(SimulationProperties.StarSystem.DockedFleetsFlatHealthRegeneration);
        this.DockedFleetsHealthRegenerationRatio = GetPropertyValue(SimulationProperties.StarSystem.DockedFleetsHealthRegenerationRatio);
        this.NeighbourRadius = this.GetPropertyValue(SimulationProperties.Empire.NeighbourRadius);
        this.hasPortal = this.GetPropertyValue(SimulationProperties.StarSystem.HasPortal) > 0f;
    }

    /// <summary>
    /// Runs once. It clears references, disposes owned planets, populations and improvements, and
    /// releases suppression actions. The OutpostMigrationSource setter is used so its event
    /// handlers are removed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            if (this.Supervisor != null)
            {
                this.Supervisor.Unbind();
                this.Supervisor = null;
            }
            this.Empire = null;
            this.influenceConversionProgresses = null;
            this.AssignedHero = null;
            this.MigrationDestinationSystem = null;
            this.EmpireWhoCausedDecay = null;
            for (int i = 0; i < this.planetsColonized.Count; i++)
            {
                this.planetsColonized[i].Dispose();
            }
            this.planetsColonized.Clear();
            foreach (KeyValuePair<StaticString, Population> item in this.populationsByAffinity)
            {
                item.Value.Dispose();
            }
            this.populationsByAffinity.Clear();
            for (int j = 0; j < this.starSystemImprovements.Count; j++)
            {
                this.starSystemImprovements[j].Dispose();
            }
            this.starSystemImprovements.Clear();
            for (int index = 0; index < this.recipeImprovements.Count; index++)
            {
                this.recipeImprovements[index].Dispose();
            }
            this.recipeImprovements.Clear();
            this.ReleaseEncounterEntityDefinitions();
            this.ReleaseEncounterGlobalEffectDescriptors();
            if(this.Spaceport!= null)
            {
                this.Spaceport.Dispose();
                this.Spaceport = null;
            }
            if (this.RebellionSuppressionActions != null)
            {
                for (int i = 0; i < this.RebellionSuppressionActions.Length; i++)
                {
                    this.RebellionSuppressionActions[i].Release();
                }
            }
            this.RebellionSuppressionActions = null;
            this.OutpostMigrationSource = null;
            this.outpostMigrationDestinationSystems.Clear();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Commerce is updated before listeners hear of the change.
    /// </summary>
    private void NotifyStarSystemStateChanged(StarSystemState oldState, StarSystemState state)
    {
        DepartmentOfCommerce.NotifyColonizedStarSystemUpdated(this);
        if (this.OnStarSystemStateChanged != null)
        {
            this.OnStarSystemStateChanged(this, new StarSystemStateChangedEventArgs(this, oldState, state));
        }
    }

    public static readonly StaticString GlobalRankName = "GlobalRankByEmpire";
        
    /// <summary>
    /// Registry keys read by ImminentThreshold and ImminentHysteresis.
    /// </summary>
    private static readonly StaticString ImminentThresholdRegistry = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/RebellionImminentThreshold";
        private static readonly StaticString ImminentHysteresisRegistry = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/RebellionImminentHysteresis";

        /// <summary>
        /// GetInfluenceStateFromSystem never returns Undefined; None covers both no influencer and
        /// a neutral relation.
        /// </summary>
        public enum ColonizedInfluenceState
        {
            Undefined,
            None,
            Owner,
            OwnerFriend,
            OwnerFoe
        }

    /// <summary>
    /// Pairs an improvement with its production cost so a list of them sorts from cheapest to most
    /// expensive.
    /// </summary>
    public class ImprovementWithProductionCost : IComparable
    {
        /// <summary>
        /// Only SystemProduction costs count, each including bonuses for this context; an empty
        /// cost array gives a cost of 0.
        /// </summary>
        public ImprovementWithProductionCost(Improvement improvement, ICostResolutionContext costResolutionContext, ICostProvider costProvider)
        {
            this.Improvement = improvement;
            float cost = 0f;
            if (costProvider.Costs != null)
            {
                for (int index = 0; index < costProvider.Costs.Length; index++)
                {
                    if (costProvider.Costs[index].ResourceName != DepartmentOfTheTreasury.Resources.SystemProduction)
                    {
                        continue;
                    }
                    ICost productionCost = costProvider.Costs[index];
                    cost += DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, productionCost, null);
                }
            }
            this.Cost = cost;
        }

        /// <summary>
        /// The argument is cast, so comparing with another type throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((ImprovementWithProductionCost)obj);
        }

        public int CompareTo(ImprovementWithProductionCost other)
        {
            return this.Cost.CompareTo(other.Cost);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1} production)", this.Improvement.Name, this.Cost);
        }

        /// <summary>
        /// Public fields set once by the constructor.
        /// </summary>
        public Improvement Improvement;
        public float Cost;

    }
}
