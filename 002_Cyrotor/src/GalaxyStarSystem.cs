/*
 * Builds and maintains the galaxy-map view of one star-system node. That view covers orbit layout,
 * the sun, the vision and influence disks, siege, manpower and ownership feedback, FIDSI yields,
 * ambient galaxy-life ships, the economic and diplomatic scan views, and a metaplot effect. Ignite
 * subscribes to the node, each empire's treasury, each colonized system at the node, and the event
 * and intelligence sources, then builds the visuals; Release removes those subscriptions and frees
 * the slots and renderers it tracks. Node and colony events run a shared refresh chain: the
 * colonized-system array, the player's system and the active system are rebuilt first, then the
 * range, scan-view and feedback updates read them. Color-slot indexes reach shaders by splitting
 * each index into two bytes of a Color32.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.Event;
using Services = Cyrotor.Unity.Framework.Services;
using Diagnostics = Cyrotor.Diagnostics;
using AI;

/// <summary>
/// A view component for one star-system node; instances sort by the node's GUID through CompareTo.
/// </summary>
public class GalaxyStarSystem : GalaxyNode, IComparable, IComparable<GalaxyStarSystem>
{
    /// <summary>
    /// Planet arrangements that SetPlanetsAlignment maps onto each planet: Aligned starts
    /// alignment, Spread spreads, and Unaligned stops alignment. Focus start requests Spread and
    /// focus end requests Unaligned.
    /// </summary>
    public enum PlanetsAlignmentType
    {
        Aligned,
        Unaligned,
        Spread
    }

    /// <summary>
    /// UpdateInfluenceRange multiplies the gap between the next and current influence radius by
    /// this value to set the disk's outer Radius2. With radius 10 and next radius 11, the outer
    /// radius is 10 + 1 × 5 = 15.
    /// </summary>
    public static readonly float InfluenceRadius2ModificationMultiplier = 5f;

    /// <summary>
    /// FindMetaplotState reads this tag and the next one on the first major empire; either tag
    /// marks the metaplot as finished.
    /// </summary>
    private static StaticString metaplotLostBackTag = new StaticString("MetaplotLostBack");

    private static StaticString metaplotLostNotBackTag = new StaticString("MetaplotLostNotBack");

    /// <summary>
    /// UpdateMetaplotEffect spawns the metaplot object only on nodes whose simulation tags contain
    /// this tag or the destroyed tag below.
    /// </summary>
    private static StaticString metaplotSystemRestoredTag = new StaticString("MetaplotSystemRestored");

    private static StaticString metaplotSystemDestroyedTag = new StaticString("MetaplotSystemDestroyed");

    /// <summary>
    /// Material passed to every curved diplomatic line, both when it is created and when it is
    /// re-initialized in UpdateDiplomaticScanView.
    /// </summary>
    private static readonly int CurvedLineRendererMaterialIndex = 1;

    /// <summary>
    /// Weight applied to the perpendicular vector given as the start-side control value of each
    /// diplomatic Bezier; the end side uses the smaller 0.25 below.
    /// </summary>
    private static readonly float BezierLineStartWeight = 0.33f;

    private static readonly float BezierLineEndWeight = 0.25f;

    /// <summary>
    /// Resting color of the guard/manpower slot. It is also the first color of the ownership slot
    /// when UpdateFeedbacks registers that slot.
    /// </summary>
    private static readonly Color DefaultGuardAndManPowerFeedbackColor = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// Resting color of the siege slot (opaque yellow), used at registration and when
    /// UpdateSlotColor finds nothing to show.
    /// </summary>
    private static readonly Color DefaultSiegeFeedbackColor = new Color(1f, 1f, 0f, 1f);

    /// <summary>
    /// Color the ownership slot eases back to in UpdateSlotColor when no feedback condition holds
    /// (opaque magenta).
    /// </summary>
    private static readonly Color DefaultOwnershipFeedbackColor = new Color(1f, 0f, 1f, 1f);

    /// <summary>
    /// Inner bound of the orbit band. GenerateOrbitDistances places planets strictly between this
    /// value and maxOrbitDistance, with one equal step of margin at each end.
    /// </summary>
    [SerializeField]
    private float minOrbitDistance = 1.0f;

    [SerializeField]
    private float maxOrbitDistance = 1.0f;

    /// <summary>
    /// Multiplied by the sun's own multiplier in PlanetRevolutionSpeedMultiplier.
    /// </summary>
    [SerializeField]
    private float planetRevolutionSpeedMultiplier = 2.5f;

    /// <summary>
    /// Orbit color slot, registered in Ignite and freed in Release; -1 means no slot is held.
    /// </summary>
    private int orbitColorIndex = -1;

    /// <summary>
    /// Fetched once UpdateGalaxyLifeAnchorAndShips finds population at this node; reset to null by
    /// UnloadGalaxyLifeShipsAndAnchor.
    /// </summary>
    private GalaxyLifeRendererManager galaxyLifeRendererManager;

    /// <summary>
    /// Anchor registered around the sun for ambient ships; -1 while no anchor is registered.
    /// </summary>
    private int anchorIndex = -1;

    /// <summary>
    /// Ship command ids held with the galaxy-life manager, trimmed down to the population count;
    /// null until galaxy life is loaded.
    /// </summary>
    private List<int> registeredShips;

    /// <summary>
    /// Set once the ship list and manager have been fetched, so later updates reuse them; cleared
    /// by unloading.
    /// </summary>
    private bool galaxyLifeLoaded;

    private GameObject galaxyLifeObject;

    /// <summary>
    /// Prefab the current galaxy-life object was cloned from. It is compared by reference so the
    /// same asset is not instantiated twice.
    /// </summary>
    private GameObject galaxyLifePrefab;

    public GameObject DiplomaticScanViewHomeSystemPrefab;

    public GameObject DiplomaticScanViewOtherEmpireCenterPrefab;

    /// <summary>
    /// Material type forwarded to the line renderer for the straight links from the home system to
    /// other empires' centers.
    /// </summary>
    public int DiplomaticScanViewLinkMaterialType = 0;

    public float DiplomaticScanViewLinkWidth = 1f;

    private ICurvedLineRendererService curvedLineRendererService;

    /// <summary>
    /// Non-null only while this node is a home system whose diplomatic circle and links are shown;
    /// cleared in ReleaseScanView or when the owning empire's system here is no longer its home.
    /// </summary>
    private GalaxyStarSystem.ContentForDiplomaticScanViewForHomeSystem contentForDiplomaticScanViewForHomeSystem;

    private IQuadRendererService quadRendererService;

    /// <summary>
    /// Pooled curved lines, one per major-empire system here whose position is known. Lines are
    /// reused by index and hidden rather than released when fewer are needed.
    /// </summary>
    private List<CurvedLineToRender> diplomaticCurvedLineToRenders = new List<CurvedLineToRender>();

    /// <summary>
    /// Pooled economic scan-view quads, one per colonized system of the active player at this node.
    /// Surplus quads are hidden, not freed.
    /// </summary>
    private List<QuadToRender> diplomaticQuadToRenders = new List<QuadToRender>();

    // This variable will remember which empire has its scan is currently being fetched.
    private DepartmentOfIntelligence departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered;

    public GameObject SiegeFeedbackPrefab;

    public GameObject ManPowerFeedbackPrefab;

    public GameObject ColonizationFeedbackPrefab;

    /// <summary>
    /// Rate passed to ChangeColorSlot for the siege and ownership slots.
    /// </summary>
    public float SiegeAnimationSpeed = 0.2f;

    private GameObject siegeFeedback;

    private GameObject manPowerFeedback;

    private GameObject ownershipFeedback;

    /// <summary>
    /// These three slots are shared with the feedback prefabs through encoded vertex colors. Each
    /// stays -1 until UpdateFeedbacks first has something to show, and returns to -1 in
    /// ReleaseFeedbacks.
    /// </summary>
    private int manPowerAndGuardFeedbackFirstSlotIndex = -1;

    private int siegeFeedbackFirstSlotIndex = -1;

    private int ownershipFeedbackFirstSlotIndex = -1;

    public Transform SystemManagementCameraAnchor;

    /// <summary>
    /// Planet views in orbit order, filled by FetchPlanets. Release replaces the array with an
    /// empty one so later loops over it run zero times.
    /// </summary>
    private AbstractGalaxyPlanet[] galaxyPlanets;

    /// <summary>
    /// Taken from the first direct child that has a SunRenderer, else from a deeper search. It is
    /// fetched again whenever the star-system body prefab is rebuilt.
    /// </summary>
    private SunRenderer sunRenderer;

    /// <summary>
    /// Chosen in Ignite among child disk renderers by ManagerIndex 0; index 1 selects the influence
    /// disk.
    /// </summary>
    private DiskRenderer visionRangeDiskRenderer;

    private DiskRenderer influenceRangeDiskRenderer;

    private GameObject starSystemTypeObject;

    private GameObject starSystemTypePrefab;

    private GameObject victoryWonderFeedbackObject;

    /// <summary>
    /// Weak reference taken in Ignite; handlers dereference Target to query the colonized systems
    /// at this node position.
    /// </summary>
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepository;

    /// <summary>
    /// Colonized systems at this node, each with Refreshed, state and siege handlers attached; null
    /// when there are none.
    /// </summary>
    private ColonizedStarSystem[] colonizedStarSystems;

    /// <summary>
    /// The active player's colonized system at this node, if there is one; FIDSI data is built only
    /// from it.
    /// </summary>
    private ColonizedStarSystem playerColonizedStarSystem;

    /// <summary>
    /// Chosen by UpdateActiveColonizedStarSystem; the vision disk reads its range, its vision flag
    /// and its empire bits.
    /// </summary>
    private ColonizedStarSystem activeColonizedStarSystem;

    /// <summary>
    /// The three view flags together decide the planetoid quality level and whether the galaxy-life
    /// object is active.
    /// </summary>
    private bool inOverviewViewOrInTransition;

    private bool inManagementViewOrInTransition;

    private bool inPlanetViewOrInTransition;

    /// <summary>
    /// Last alignment applied; RequestPlanetsAlignment compares against it to skip repeated
    /// requests.
    /// </summary>
    public PlanetsAlignmentType PlanetsAlignmentTypeCurrent { get; private set; }

    public StarSystemNode StarSystemNode
    {
        // Null when the bound node is of another type; Ignite throws in that case.
        get { return this.Node as StarSystemNode; }
    }

    public AbstractGalaxyPlanet[] Planets
    {
        get { return this.galaxyPlanets; }
    }

    /// <summary>
    /// These getters fall back to white, or to intensity 1, while no sun renderer is attached, for
    /// example after the body prefab has been destroyed.
    /// </summary>
    public Color SunColor
    {
        get { return this.sunRenderer != null ? this.sunRenderer.LightColor : Color.white; }
    }

    public Color OrbitColor
    {
        get { return this.sunRenderer != null ? this.sunRenderer.OrbitColor : Color.white; }
    }

    public float SunIntensity
    {
        get { return this.sunRenderer != null ? this.sunRenderer.LightIntensity : 1f; }
    }

    public float PlanetRevolutionSpeedMultiplier
    {
        // The serialized speed times the sun's own multiplier, or times 1 without a sun. 2.5 with no
        // sun gives 2.5.
        get { return this.planetRevolutionSpeedMultiplier * (this.sunRenderer != null ? this.sunRenderer.PlanetRevolutionSpeedMultiplier : 1.0f); }
    }

    /// <summary>
    /// 0 in the galaxy view, 1 in overview, 2 in management or planet view; computed by
    /// GetPlanetoidQualityLevel.
    /// </summary>
    public int PlanetoidQualityLevel
    {
        get { return this.GetPlanetoidQualityLevel(); }
    }

    public bool InOverviewViewOrInTransition
    {
        get { return this.inOverviewViewOrInTransition; }

        // Each view flag pushes the new quality level to every planet and re-evaluates the
        // galaxy-life object, but only when the value actually changes.
        set
        {
            if (this.inOverviewViewOrInTransition != value)
            {
                this.inOverviewViewOrInTransition = value;
                this.UpdatePlanetoidRendererQuality();
                this.UpdateGalaxyLifeObjectState();
            }
        }
    }

    public bool InManagementViewOrInTransition
    {
        get { return this.inManagementViewOrInTransition; }

        set
        {
            if (this.inManagementViewOrInTransition != value)
            {
                this.inManagementViewOrInTransition = value;
                this.UpdatePlanetoidRendererQuality();
                this.UpdateGalaxyLifeObjectState();
            }
        }
    }

    public bool InPlanetViewOrInTransition
    {
        get { return this.inPlanetViewOrInTransition; }

        set
        {
            if (this.inPlanetViewOrInTransition != value)
            {
                this.inPlanetViewOrInTransition = value;
                this.UpdatePlanetoidRendererQuality();
                this.UpdateGalaxyLifeObjectState();
            }
        }
    }

    /// <summary>
    /// Added to this game object on the first Ignite while unset; Release releases it and clears
    /// the reference.
    /// </summary>
    private GalaxyProbeBay ProbeBay { get; set; }

    /// <summary>
    /// Runs as a coroutine. The base ignition finishes first so Node is bound before StarSystemNode
    /// is checked, and a node of another type throws InvalidOperationException. The method then
    /// subscribes node and treasury events, finds the sun and the two range disks, registers the
    /// orbit slot, lays out orbits, and gathers colonized systems before the visuals that read
    /// them. The probe bay, scan view and metaplot come last.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);

        if (this.StarSystemNode == null)
        {
            throw new InvalidOperationException("The game entity is not a StarSystemNode.");
        }

        // Starts as Unaligned; otherwise the enum default would be Aligned, and the first request
        // for Unaligned would not be ignored.
        this.PlanetsAlignmentTypeCurrent = PlanetsAlignmentType.Unaligned;
        this.colonizedStarSystemRepository = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
        Game.Assert(this.colonizedStarSystemRepository != null && this.colonizedStarSystemRepository.IsAlive);
        // -1 marks that no FIDSI slot is held; Update keeps polling for the renderer service until
        // fidsiLoaded is set.
        this.fidsiRendererSlot = -1;
        this.fidsiLoaded = false;
        this.StarSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
        this.StarSystemNode.DefinitionApplied += this.StarSystemNode_DefinitionApplied;
        this.StarSystemNode.PlanetsChanged += this.StarSystemNode_PlanetsChanged;
        this.sunRenderer = this.FetchSunRenderer();

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        // One pair of handlers is attached per empire that has a treasury; Release removes the
        // same pair from every empire.
        for (int index = 0; index < game.Empires.Length; index++)
        {
            Empire empire = game.Empires[index];
            DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            if (departmentOfTheTreasury != null)
            {
                departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }

        // The sun is always toggled hidden and then shown. If it starts visible, a warning is
        // logged and its planetoid is force-updated before the toggle.
        if (this.sunRenderer)
        {
            if (!this.sunRenderer.Hidden)
            {
                Diagnostics.LogWarning("In component of type GalaxyStarSystem in object {0}, the sunRenderer should be hidden at start.", this.gameObject.name);
                this.sunRenderer.ForceUpdatePlanetoid();
                this.sunRenderer.Hidden = true;
            }

            this.sunRenderer.Hidden = false;
        }

        // ManagerIndex 0 and 1 select the vision and influence disks; if several renderers share
        // an index, the last one found wins.
        DiskRenderer[] diskRenderers = this.transform.GetComponentsInChildren<DiskRenderer>();
        for (int index = 0; index < diskRenderers.Length; index++)
        {
            if (diskRenderers[index].ManagerIndex == 0)
            {
                this.visionRangeDiskRenderer = diskRenderers[index];
            }

            if (diskRenderers[index].ManagerIndex == 1)
            {
                this.influenceRangeDiskRenderer = diskRenderers[index];
            }
        }

        View.Assert(this.influenceRangeDiskRenderer != null);
        View.Assert(this.visionRangeDiskRenderer != null);
        // The orbit slot must not be held yet. It starts as white with zero alpha until a body
        // prefab supplies the sun's orbit color.
        View.Assert(this.orbitColorIndex == -1);
        this.orbitColorIndex = this.colorEvolutionService.RegisterColorSlot(new Color32(255, 255, 255, 0));
        // Orbits are laid out before the colonized systems are gathered.
        // UpdatePlayerColonisedStarSystem runs after the array exists, so the active-system choice
        // it repeats sees both the array and the player's system.
        this.GenerateOrbitDistances();
        this.UpdateColonisedStarSystems();
        this.UpdatePlayerColonisedStarSystem();
        this.UpdateVisualAccordingToExploration();
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        // Prevents a second GalaxyProbeBay from being added while ProbeBay is already set.
        if (this.ProbeBay == null)
        {
            this.ProbeBay = this.gameObject.AddComponent<GalaxyProbeBay>();
            this.ProbeBay.Ignite();
        }

        this.IgniteScanView();
        this.IgniteMetaplot();
    }

    /// <summary>
    /// Spreads planets evenly across the orbit band with a step of (max − min) / (planet count +
    /// 1). With min 1, max 5 and three planets, the step is 1 and the orbits are 2, 3 and 4. The
    /// node's lower and wider orbits take the first and last planet orbits, or 1 and 1 when there
    /// are no planets. The sphere collider radius becomes three quarters of the widest orbit.
    /// Planets are fetched first when none are cached.
    /// </summary>
    public void GenerateOrbitDistances()
    {
        if (this.galaxyPlanets == null)
        {
            this.FetchPlanets();
        }

        // The divisor counts the node's planets, while the loop walks the fetched views, which are
        // already in orbit order.
        float orbitStep = (this.maxOrbitDistance - this.minOrbitDistance) / (this.StarSystemNode.Planets.Count + 1);
        for (int index = 0; index < this.galaxyPlanets.Length; index++)
        {
            this.galaxyPlanets[index].OrbitDistance = this.minOrbitDistance + orbitStep * (index + 1);
            // InitialOrbitDistance keeps the laid-out value next to the current one before the
            // orbit is refreshed.
            this.galaxyPlanets[index].InitialOrbitDistance = this.galaxyPlanets[index].OrbitDistance;
            this.galaxyPlanets[index].RefreshOrbit();
        }

        if (this.galaxyPlanets.Length > 0)
        {
            this.StarSystemNode.LowerOrbitDistance = this.galaxyPlanets[0].OrbitDistance;
            this.StarSystemNode.WiderOrbitDistance = this.galaxyPlanets[this.galaxyPlanets.Length - 1].OrbitDistance;
        }
        else
        {
            this.StarSystemNode.LowerOrbitDistance = 1f;
            this.StarSystemNode.WiderOrbitDistance = 1f;
        }

        SphereCollider sphereCollider = base.GetComponent<SphereCollider>();
        if (sphereCollider != null)
        {
            // A widest orbit of 4 gives a collider radius of 3.
            sphereCollider.radius = this.StarSystemNode.WiderOrbitDistance * 0.75f;
        }
    }

    /// <summary>
    /// Frees the orbit and FIDSI slots first, then runs the base release before tearing down the
    /// metaplot and scan view. It then unsubscribes every empire's treasury and the node events,
    /// unbinds the colonized systems, and releases the probe bay, both disks, the cursor target and
    /// galaxy life. Null checks on the game service, game and empire list let it finish when those
    /// are unavailable.
    /// </summary>
    public override void Release(UnbindType unbindType)
    {
        if (this.colorEvolutionService != null)
        {
            this.colorEvolutionService.FreeColorSlot(this.orbitColorIndex);
            this.orbitColorIndex = -1;
        }

        if (this.fidsiRendererService != null && this.fidsiRendererSlot != -1)
        {
            this.fidsiRendererService.UnregisterFIDSISlot(this.fidsiRendererSlot);
            this.fidsiRendererSlot = -1;
        }

        // fidsiLoaded stays set while the service is cleared, so Update does not fetch the service
        // again.
        this.fidsiRendererService = null;
        base.Release(unbindType);
        this.ReleaseMetaplot();
        this.ReleaseScanView(unbindType);

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService != null ? gameService.Game as Game : null;
        if (game != null && game.Empires != null)
        {
            for (int index = 0; index < game.Empires.Length; index++)
            {
                Empire empire = game.Empires[index];
                if (empire == null)
                {
                    continue;
                }

                DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
                if (departmentOfTheTreasury != null)
                {
                    departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                    departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
                }
            }
        }

        this.colonizedStarSystemRepository = null;
        if (this.StarSystemNode != null)
        {
            // Removing a handler that is not attached to a C# event has no effect.
            this.StarSystemNode.Refreshed -= this.StarSystem_Refreshed;
            this.StarSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
            this.StarSystemNode.DefinitionApplied -= this.StarSystemNode_DefinitionApplied;
            this.StarSystemNode.PlanetsChanged -= this.StarSystemNode_PlanetsChanged;
        }

        this.UnbindStarSystemIFN();
        if (this.ProbeBay != null)
        {
            this.ProbeBay.Release();
        }

        if (this.visionRangeDiskRenderer != null)
        {
            this.visionRangeDiskRenderer.Release();
            this.visionRangeDiskRenderer = null;
        }

        if (this.influenceRangeDiskRenderer != null)
        {
            this.influenceRangeDiskRenderer.Release();
            this.influenceRangeDiskRenderer = null;
        }

        CursorTarget cursorTarget = base.GetComponent<CursorTarget>();
        if (cursorTarget != null)
        {
            cursorTarget.Release();
        }

        this.UnloadGalaxyLifeShipsAndAnchor();
        this.sunRenderer = null;
        this.ProbeBay = null;
        // An empty array rather than null lets OnCullingVisibilityChange and
        // UpdatePlanetoidRendererQuality loop zero times after release.
        this.galaxyPlanets = new AbstractGalaxyPlanet[0];
    }

    /// <summary>
    /// Casts and delegates to the typed overload; an object of another type throws
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
        return this.CompareTo((GalaxyStarSystem)obj);
    }

    /// <summary>
    /// Orders by node GUID. Systems without a node sort after all others and compare equal to each
    /// other.
    /// </summary>
    public int CompareTo(GalaxyStarSystem other)
    {
        if (this.StarSystemNode == null && other.StarSystemNode == null)
        {
            return 0;
        }

        if (this.StarSystemNode == null)
        {
            return 1;
        }

        if (other.StarSystemNode == null)
        {
            return -1;
        }

        return this.StarSystemNode.GUID.CompareTo(other.StarSystemNode.GUID);
    }

    public override string ToString()
    {
        return string.Format("GalaxyConstellation: {0} (GUID: {1})", this.StarSystemNode.Name, this.StarSystemNode.GUID);
    }

    /// <summary>
    /// Focusing spreads the planets over half a second; ending focus returns them to Unaligned over
    /// the same time.
    /// </summary>
    public override void OnFocusStart()
    {
        base.OnFocusStart();
        this.RequestPlanetsAlignment(PlanetsAlignmentType.Spread, 0.5f);
    }

    public override void OnFocusEnd()
    {
        base.OnFocusEnd();
        this.RequestPlanetsAlignment(PlanetsAlignmentType.Unaligned, 0.5f);
    }

    /// <summary>
    /// Rebuilds the body prefab and galaxy-life object when the mapping service now returns
    /// different prefabs for this node, then re-evaluates the victory-wonder feedback.
    /// </summary>
    protected override void UpdateVisualAccordingToExploration()
    {
        base.UpdateVisualAccordingToExploration();
        this.CreateOrRegenerateStarSystemIFN();
        this.UpdateVictoryWonderFeedback();
    }

    /// <summary>
    /// Culling is forwarded to each planet and to the sun. Galaxy-life ships are cleared when
    /// culled and re-registered when visible again.
    /// </summary>
    protected override void OnCullingVisibilityChange(bool visibilityNow)
    {
        int planetCount = (this.galaxyPlanets != null) ? this.galaxyPlanets.Length : 0;
        for (int i = 0; i < planetCount; i++)
        {
            AbstractGalaxyPlanet abstractGalaxyPlanet = this.galaxyPlanets[i];
            abstractGalaxyPlanet.SetStarSystemCullingVisibility(visibilityNow);
        }

        if (this.sunRenderer != null)
        {
            this.sunRenderer.Hidden = !visibilityNow;
        }

        this.OnCullingVisibilityChangeGalaxyLife(visibilityNow);
    }

    /// <summary>
    /// Recomputes both range disks and the economic quads from current values each time the camera
    /// pre-render hook fires.
    /// </summary>
    protected override void OnPreRenderHook(Camera camera)
    {
        base.OnPreRenderHook(camera);
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        this.UpdateScanViewFidsi();
    }

    // Here we limit the number of time influenceRange will be updated, this way we update only when the influence changes
    // instead of recomputing every frame.
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Only SystemInfluence changes matter, and only when the changed location matches a
        // colonized system at this node by simulation name. Each match requests the pre-render
        // pass in which OnPreRenderHook recomputes the influence disk.
        if (e.ResourceDefinition.Name != DepartmentOfTheTreasury.Resources.SystemInfluence)
        {
            return;
        }
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.StarSystemNode.NodePosition);
        if (colonizedStarSystems != null)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                if (colonizedStarSystem.SimulationObject.Name == e.Location.Name)
                {
                    this.RegisterInCameraPreRenderHookHandlerAutoClearIFN();
                }
            }
        }
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        // After any collection pass, the pre-render refresh is requested whenever the repository
        // returns a sequence for this position, even an empty one.
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.StarSystemNode.NodePosition);
        if (colonizedStarSystems != null)
        {
            this.RegisterInCameraPreRenderHookHandlerAutoClearIFN();
        }
    }

    /// <summary>
    /// Looks up the active player's colonized system at this node. The active system and the
    /// galaxy-life ships both depend on it, so both are refreshed right after.
    /// </summary>
    private void UpdatePlayerColonisedStarSystem()
    {
        this.playerColonizedStarSystem = null;
        this.colonizedStarSystemRepository.Target.TryGetValue(this.playerControllerRepository.ActivePlayerController.Empire as Empire, this.Node.NodePosition, out this.playerColonizedStarSystem);
        this.UpdateActiveColonizedStarSystem();
        this.UpdateGalaxyLifeAnchorAndShips();
    }

    /// <summary>
    /// Picks the last colonized system that is not Lost, but stops early at the player's own system
    /// when it is not Lost. [A lost, B, P player, C] selects P; [A, B] with no player system
    /// selects B. When all systems are Lost, or there are none, the result is null.
    /// </summary>
    private void UpdateActiveColonizedStarSystem()
    {
        this.activeColonizedStarSystem = null;
        if (this.colonizedStarSystems != null)
        {
            for (int i = 0; i < this.colonizedStarSystems.Length; i++)
            {
                if (this.colonizedStarSystems[i].State != StarSystemState.Lost)
                {
                    this.activeColonizedStarSystem = this.colonizedStarSystems[i];
                    if (this.colonizedStarSystems[i] == this.playerColonizedStarSystem)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Detaches the three handlers from each held colonized system and clears its entry. The array
    /// is set to null even when none was held.
    /// </summary>
    private void UnbindStarSystemIFN()
    {
        if (this.colonizedStarSystems != null)
        {
            for (int i = 0; i < this.colonizedStarSystems.Length; i++)
            {
                ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
                colonizedStarSystem.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.StarSystem_Refreshed);
                colonizedStarSystem.OnStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
                colonizedStarSystem.OnSiegeStateChanged -= new EventHandler<EventArgs>(this.ColonizedStarSystem_OnSiegeStateChanged);
                this.colonizedStarSystems[i] = null;
            }
        }

        this.colonizedStarSystems = null;
    }

    /// <summary>
    /// Rebuilds the array from the repository and attaches handlers to each system. Only the first
    /// ExploitedStarSystem found has its mothership fleet docked; when there is none, any docked
    /// mothership is detached. The active system and galaxy-life ships are then recomputed from the
    /// new array.
    /// </summary>
    private void UpdateColonisedStarSystems()
    {
        this.UnbindStarSystemIFN();
        View.Assert(this.colonizedStarSystems == null);
        IEnumerable<ColonizedStarSystem> values = this.colonizedStarSystemRepository.Target.GetValues(this.Node.NodePosition);
        bool isMothershipAttached = false;
        if (values != null)
        {
            // Count enumerates the sequence once and the foreach enumerates it again. An empty
            // sequence leaves the array null.
            int systemCount = values.Count<ColonizedStarSystem>();
            if (systemCount > 0)
            {
                this.colonizedStarSystems = new ColonizedStarSystem[systemCount];
                int systemIndex = 0;
                foreach (ColonizedStarSystem colonizedStarSystem in values)
                {
                    this.colonizedStarSystems[systemIndex] = colonizedStarSystem;
                    colonizedStarSystem.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.StarSystem_Refreshed);
                    colonizedStarSystem.OnStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
                    colonizedStarSystem.OnSiegeStateChanged += new EventHandler<EventArgs>(this.ColonizedStarSystem_OnSiegeStateChanged);
                    ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
                    if (!isMothershipAttached && exploitedStarSystem != null)
                    {
                        Game.Assert(exploitedStarSystem.Mothership.Garrison is Fleet);
                        this.FleetDockingController.AttachMothership(exploitedStarSystem.Mothership.Garrison as Fleet);
                        isMothershipAttached = true;
                    }

                    systemIndex++;
                }
            }
        }

        if (!isMothershipAttached)
        {
            this.FleetDockingController.DetachMothership();
        }

        this.UpdateActiveColonizedStarSystem();
        this.UpdateGalaxyLifeAnchorAndShips();
    }

    /// <summary>
    /// Collects planet views in orbit order from the entity factory and skips planets that have no
    /// game object. An object lacking AbstractGalaxyPlanet throws MissingComponentException. Each
    /// collected view gets this system set as its star system.
    /// </summary>
    private void FetchPlanets()
    {
        IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
        List<AbstractGalaxyPlanet> planetComponents = new List<AbstractGalaxyPlanet>();
        IEnumerable<Planet> enumerable = this.StarSystemNode.Planets.OrderBy((Planet p) => p.Orbit);
        foreach (Planet planet in enumerable)
        {
            GameObject gameObject;
            if (galaxyEntityFactoryService.TryGetValue(planet.GUID, out gameObject))
            {
                AbstractGalaxyPlanet component = gameObject.GetComponent<AbstractGalaxyPlanet>();
                if (component == null)
                {
                    throw new MissingComponentException("AbstractGalaxyPlanet");
                }

                planetComponents.Add(component);
                component.GalaxyStarSystem = this;
            }
        }

        this.galaxyPlanets = planetComponents.ToArray();
    }

    /// <summary>
    /// Direct children are checked first, so a sun on the body prefab's root wins over one nested
    /// deeper. GetComponentInChildren then searches this object and all its descendants, and
    /// returns null if none is found.
    /// </summary>
    private SunRenderer FetchSunRenderer()
    {
        for (int i = base.transform.childCount, index = 0; index < i; index++)
        {
            Transform child = base.transform.GetChild(index);
            var ss = child.GetComponent<SunRenderer>();
            if (ss != null)
            {
                return ss;
            }
        }

        return base.transform.GetComponentInChildren<SunRenderer>();
    }

    /// <summary>
    /// Clearing the cache forces GenerateOrbitDistances to fetch the planets again before laying
    /// them out.
    /// </summary>
    private void RefreshPlanets()
    {
        this.galaxyPlanets = null;
        this.GenerateOrbitDistances();
    }

    /// <summary>
    /// The body prefab and the galaxy-life prefab are both looked up for this node through the same
    /// mapping service.
    /// </summary>
    private void CreateOrRegenerateStarSystemIFN()
    {
        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);
        this.CreateOrRegenerateStarSystemTypeIFN(mappingService);
        this.CreateOrRegenerateGalaxyLifeObjectIFN(mappingService);
    }

    /// <summary>
    /// Rebuilds the star body only when the mapping service returns a different prefab. Equal
    /// prefabs, including both null, return at once. A null prefab after a non-null one destroys
    /// the body and leaves none.
    /// </summary>
    private void CreateOrRegenerateStarSystemTypeIFN(IGalaxyEntityMappingService mappingService)
    {
        GameObject prefab = mappingService.GetPrefab(this.StarSystemNode, "ClassStarSystem.Body");
        if (prefab == this.starSystemTypePrefab)
        {
            return;
        }

        if (this.starSystemTypePrefab != null)
        {
            this.DestroyStarSystemType();
            Game.Assert(this.starSystemTypeObject == null);
            Game.Assert(this.starSystemTypePrefab == null);
        }

        if (prefab == null)
        {
            return;
        }

        this.starSystemTypePrefab = prefab;
        this.starSystemTypeObject = UnityEngine.Object.Instantiate(this.starSystemTypePrefab);
        Game.AssertNotNull(this.starSystemTypeObject);
        // The instance is named after the mapping service's last instantiated asset name.
        this.starSystemTypeObject.name = mappingService.LastInstanciedObjectAssetName;
        this.starSystemTypeObject.transform.parent = base.transform;
        // Convention for star systems is that they are position in the middle of sun.
        this.starSystemTypeObject.transform.localPosition = Vector3.zero;
        this.starSystemTypeObject.transform.localScale = Vector3.one;
        // The new body may contain the sun, so the sun is fetched again. The orbit slot then eases
        // to the sun's orbit color, or to black without a sun, at rate 0.02.
        this.sunRenderer = this.FetchSunRenderer();
        if (this.orbitColorIndex > 0)
        {
            Color32 orbitColor = this.sunRenderer != null ? this.sunRenderer.OrbitColor : Color.black;
            this.colorEvolutionService.ChangeColorSlot(this.orbitColorIndex, orbitColor, 0.02f);
        }

        // The whole system is moved to the node's galaxy position after the body is attached.
        base.transform.position = (Vector3)Node.GalaxyPosition;
        // Same hide-then-show sequence as in Ignite, applied to the sun just found.
        if (this.sunRenderer)
        {
            if (!this.sunRenderer.Hidden)
            {
                Diagnostics.LogWarning("In component of type GalaxyStarSystem in object {0}, the sunRenderer should be hidden at start.", this.gameObject.name);
                this.sunRenderer.ForceUpdatePlanetoid();
                this.sunRenderer.Hidden = true;
            }

            this.sunRenderer.Hidden = false;
        }
    }

    /// <summary>
    /// DestroyImmediate removes the body in the same frame. The sun reference, which may point
    /// inside it, is cleared together with the prefab.
    /// </summary>
    private void DestroyStarSystemType()
    {
        if (this.starSystemTypeObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.starSystemTypeObject);
            this.starSystemTypeObject = null;
            this.starSystemTypePrefab = null;
            this.sunRenderer = null;
        }
    }

    /// <summary>
    /// A property refresh on a colonized system updates the wonder feedback, FIDSI data and
    /// pirate-lair flags, and requests a pre-render pass for the disks and quads.
    /// </summary>
    private void StarSystem_Refreshed(object sender)
    {
        this.UpdateVictoryWonderFeedback();
        this.UpdateFIDSI();
        this.UpdatePirateLairs();
        this.RegisterInCameraPreRenderHookHandlerAutoClearIFN();
    }

    /// <summary>
    /// The player's system is resolved before the array is rebuilt; UpdateColonisedStarSystems then
    /// recomputes the active system with both current. Exploration, range, scan-view, feedback,
    /// FIDSI and pirate-lair visuals follow in that order.
    /// </summary>
    private void StarSystemNode_OnColonizationChanged(object sender)
    {
        this.UpdatePlayerColonisedStarSystem();
        this.UpdateColonisedStarSystems();
        this.UpdateVisualAccordingToExploration();
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        this.UpdateScanView();
        this.UpdateFeedbacks();
        this.UpdateFIDSI();
        this.UpdatePirateLairs();
    }

    /// <summary>
    /// Planets are fetched again and orbits relaid first. The same chain as a colonization change
    /// then runs, without the FIDSI and pirate-lair updates.
    /// </summary>
    private void StarSystemNode_DefinitionApplied(object sender, EventArgs e)
    {
        this.RefreshPlanets();
        this.UpdatePlayerColonisedStarSystem();
        this.UpdateColonisedStarSystems();
        this.UpdateVisualAccordingToExploration();
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        this.UpdateScanView();
        this.UpdateFeedbacks();
    }

    /// <summary>
    /// Only removals trigger a refresh; any other collection action leaves the cached planets and
    /// orbits unchanged.
    /// </summary>
    private void StarSystemNode_PlanetsChanged(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Remove)
        {
            this.RefreshPlanets();
            this.UpdatePlayerColonisedStarSystem();
            this.UpdateColonisedStarSystems();
            this.UpdateVisualAccordingToExploration();
            this.UpdateVisionRange();
            this.UpdateInfluenceRange();
            this.UpdateScanView();
            this.UpdateFeedbacks();
            this.UpdatePirateLairs();
        }
    }

    /// <summary>
    /// A siege change affects only the feedback objects and slot colors.
    /// </summary>
    private void ColonizedStarSystem_OnSiegeStateChanged(object sender, EventArgs e)
    {
        this.UpdateFeedbacks();
    }

    /// <summary>
    /// A state change can move the player's system into or out of Colony, which decides whether a
    /// FIDSI slot is held.
    /// </summary>
    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        this.UpdateFIDSI();
    }

    /// <summary>
    /// The disk is hidden first. It is shown only when the active colonized system has vision on
    /// and its empire's bits overlap the active player's vision-sharing bits, and then it is drawn
    /// at that system's vision range.
    /// </summary>
    private void UpdateVisionRange()
    {
        if (this.visionRangeDiskRenderer != null)
        {
            this.visionRangeDiskRenderer.Hidden = true;
            if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null)
            {
                Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
                View.AssertNotNull(empire);
                if (this.activeColonizedStarSystem != null && this.activeColonizedStarSystem.VisionActive && (empire.VisionSharingBits & this.activeColonizedStarSystem.Empire.Bits) != 0L)
                {
                    this.visionRangeDiskRenderer.Radius = this.activeColonizedStarSystem.VisionRange;
                    this.visionRangeDiskRenderer.Hidden = false;
                    this.visionRangeDiskRenderer.Draw();
                    if (!this.visionRangeDiskRenderer.enabled)
                    {
                        this.visionRangeDiskRenderer.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hidden when the node is invisible to the active player or when the influence service reports
    /// no radius here. Otherwise the disk takes the owner's color, opaque only for the player's own
    /// empire. Its outer Radius2 exaggerates next turn's change: radius 10 with next radius 9 gives
    /// 10 + (−1) × 5 = 5.
    /// </summary>
    private void UpdateInfluenceRange()
    {
        if (this.influenceRangeDiskRenderer != null)
        {
            Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
            if (this.Node.Visibility.IsInvisible(empire))
            {
                this.influenceRangeDiskRenderer.Hidden = true;
                return;
            }
         
            float influenceRadius, nextInfluenceRadius;
            ColonizedStarSystem colonizedStarSystem;
            if (this.influenceService.TryGetInfluenceRadius(this.Node.NodePosition, out colonizedStarSystem, out influenceRadius, out nextInfluenceRadius))
            {
                Color32 color = colonizedStarSystem.Empire.Color;
                color.a = (byte)((empire == colonizedStarSystem.Empire) ? 255 : 0);
                this.influenceRangeDiskRenderer.Color = color;
                this.influenceRangeDiskRenderer.Radius = influenceRadius;
                this.influenceRangeDiskRenderer.Radius2 = influenceRadius + (nextInfluenceRadius - influenceRadius) * InfluenceRadius2ModificationMultiplier;
                this.influenceRangeDiskRenderer.Draw();
                this.influenceRangeDiskRenderer.Hidden = false;
                if (!this.influenceRangeDiskRenderer.enabled)
                {
                    this.influenceRangeDiskRenderer.enabled = true;
                }
            }
            else
            {
                this.influenceRangeDiskRenderer.Hidden = true;
            }
        }
    }

    /// <summary>
    /// Planet and management views take priority over overview; with no flag set the level is 0.
    /// </summary>
    private int GetPlanetoidQualityLevel()
    {
        if (this.inPlanetViewOrInTransition || this.inManagementViewOrInTransition)
        {
            return 2;
        }

        if (this.inOverviewViewOrInTransition)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Pushes the current level to every cached planet view; galaxyPlanets must be non-null here.
    /// </summary>
    private void UpdatePlanetoidRendererQuality()
    {
        int planetoidQualityLevel = this.GetPlanetoidQualityLevel();
        for (int i = 0; i < this.galaxyPlanets.Length; i++)
        {
            this.galaxyPlanets[i].SetStarSystemQualityLevel(planetoidQualityLevel);
        }
    }

    /// <summary>
    /// Shows the wonder feedback when any colonized system here has a victory wonder and the active
    /// player has at least revealed the node. The object is instantiated only once, and is released
    /// and destroyed when the condition no longer holds.
    /// </summary>
    private void UpdateVictoryWonderFeedback()
    {
        bool visible = false;
        if (this.colonizedStarSystems != null)
        {
            for (int i = 0; i < this.colonizedStarSystems.Length; i++)
            {
                ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
                if (colonizedStarSystem.HasVictoryWonder)
                {
                    visible = true;
                    break;
                }
            }
        }

        // Without a player repository the exploration check is skipped, so any wonder shows.
        if (visible && this.playerControllerRepository != null)
        {
            Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
            visible = (visible && this.Node.Exploration.GetState(empire) >= EntityExploration.State.Revealed);
        }

        if (visible && this.victoryWonderFeedbackObject == null)
        {
            IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
            Game.AssertNotNull(galaxyEntityMappingService);
            this.victoryWonderFeedbackObject = galaxyEntityMappingService.Instantiate("VictoryWonderFeedback", null);
            this.victoryWonderFeedbackObject.transform.SetParent(base.transform);
            this.victoryWonderFeedbackObject.transform.localPosition = Vector3.zero;
            this.victoryWonderFeedbackObject.GetComponent<GalaxyWonderVictoryFeedback>().Init();
        }
        else if (!visible && this.victoryWonderFeedbackObject != null)
        {
            this.victoryWonderFeedbackObject.GetComponent<GalaxyWonderVictoryFeedback>().Release();
            UnityEngine.Object.Destroy(this.victoryWonderFeedbackObject);
            this.victoryWonderFeedbackObject = null;
        }
    }

    /// <summary>
    /// FIDSI slot index, or -1 when none is registered.
    /// </summary>
    private int fidsiRendererSlot;

    private bool fidsiLoaded;

    private IFIDSIRendererService fidsiRendererService;

    /// <summary>
    /// Polls every frame until the FIDSI renderer service exists. Once it is found, fidsiLoaded
    /// stops further polling and the current data is pushed right away.
    /// </summary>
    private void Update()
    {
        if (!this.fidsiLoaded && this.fidsiRendererService == null)
        {
            this.fidsiRendererService = Cyrotor.Unity.Graphics.Services.GetService<IFIDSIRendererService>(0);

            if (this.fidsiRendererService != null)
            {
                this.fidsiLoaded = true;
                this.UpdateFIDSI();
            }
        }
    }

    /// <summary>
    /// Holds a FIDSI slot only while the player's system here is in Colony state. The slot is
    /// registered lazily and filled with five net yields (growth, production, money, research,
    /// empire points), the population totals, and one count per affinity in dictionary value order.
    /// Otherwise any held slot is unregistered.
    /// </summary>
    private void UpdateFIDSI()
    {
        if (this.fidsiRendererService != null)
        {
            var col = this.playerColonizedStarSystem != null && this.playerColonizedStarSystem.State == StarSystemState.Colony ? this.playerColonizedStarSystem : null;
            if (col != null)
            {
                if (this.fidsiRendererSlot == -1)
                {
                    this.fidsiRendererSlot = this.fidsiRendererService.RegisterFIDSISlot();
                }

                if (this.fidsiRendererSlot != -1)
                {
                    var fidrtr = new FIDSIToRender();
                    fidrtr.Position = this.Position;
                    fidrtr.FIDSI = new float[]
                    {
                        col.GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth),
                        col.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction),
                        col.GetPropertyValue(SimulationProperties.StarSystem.NetSystemMoney),
                        col.GetPropertyValue(SimulationProperties.StarSystem.NetSystemResearch),
                        col.GetPropertyValue(SimulationProperties.StarSystem.NetSystemEmpirePoint),
                    };
                    fidrtr.CurrentMaxPop = col.MaximumPopulationCount;
                    fidrtr.CurrentPop = col.PopulationCount;
                    fidrtr.PopTypeCount = col.PopulationsByAffinity.Count;
                    fidrtr.PopCounts = new float[col.PopulationsByAffinity.Count];
                    int popCountIndex = 0;
                    foreach (var pop in col.PopulationsByAffinity.Values)
                    {          
                        fidrtr.PopCounts[popCountIndex] = pop.Count;
                        popCountIndex += 1;
                    }
                    this.fidsiRendererService.SetFIDSIData(this.fidsiRendererSlot, fidrtr);
                }
            }
            else if (fidsiRendererSlot != -1)
            {
                this.fidsiRendererService.UnregisterFIDSISlot(this.fidsiRendererSlot);
                this.fidsiRendererSlot = -1;
            }
        }
    }

    /// <summary>
    /// Sets the lair flag when any colonized system here is a PirateLair, then passes the flag to
    /// each planet marked as a lair holder, cast to GalaxyPlanet.
    /// </summary>
    private void UpdatePirateLairs()
    {
        bool isPirateLair = false;
        if (colonizedStarSystems != null)
        {
            for (int i = 0; i < colonizedStarSystems.Length; i++)
            {
                ColonizedStarSystem colonizedStarSystem = colonizedStarSystems[i];
                if (colonizedStarSystem is PirateLair)
                {
                    isPirateLair = true;
                    break;
                }
            }
        }

        int planetCount = this.galaxyPlanets.Length;
        for (int i = 0; i < planetCount; i++)
        {
            bool isPirateLairHolder = this.galaxyPlanets[i].Planet.IsPirateLairHolder;
            if (isPirateLairHolder)
            {
                var pirateLairScanfeedback = this.galaxyPlanets[i] as GalaxyPlanet;
                pirateLairScanfeedback.UpdatePirateLairs(isPirateLair);
            }
        }
    }

    /// <summary>
    /// Clears the blue channel of the base status color while the node is visible to the player
    /// empire and guarded; otherwise blue is 255.
    /// </summary>
    protected override Color32 GetStatusColor()
    {
        Color32 statusColor = base.GetStatusColor();
        bool visible = this.Node.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Visible;
        statusColor.b = (byte)((visible && this.Node.IsGuarded) ? 0 : 255);
        return statusColor;
    }

    protected override void IgniteFeedbacks()
    {
        base.IgniteFeedbacks();
    }

    /// <summary>
    /// Returns all three feedback color slots before the base release, resetting each index to -1.
    /// </summary>
    protected override void ReleaseFeedbacks()
    {
        if (this.manPowerAndGuardFeedbackFirstSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.manPowerAndGuardFeedbackFirstSlotIndex);
            this.manPowerAndGuardFeedbackFirstSlotIndex = -1;
        }

        if (this.siegeFeedbackFirstSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.siegeFeedbackFirstSlotIndex);
            this.siegeFeedbackFirstSlotIndex = -1;
        }

        if (this.ownershipFeedbackFirstSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.ownershipFeedbackFirstSlotIndex);
            this.ownershipFeedbackFirstSlotIndex = -1;
        }

        base.ReleaseFeedbacks();
    }

    /// <summary>
    /// Among the colonized systems here, picks the last one under siege, the last guarded or
    /// blockaded, the last below full manpower now or next turn, and the last player system with
    /// partial ownership. Nothing is picked unless the node is visible to the player. Slots are
    /// registered on first need, and on that call UpdateSlotColor is skipped, so the slots keep
    /// their defaults for one update. Feedback objects are then created or destroyed per condition.
    /// </summary>
    protected override void UpdateFeedbacks()
    {
        base.UpdateFeedbacks();
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.StarSystemNode.NodePosition);
        ColonizedStarSystem colonizedStarSystemUnderSiege = null;
        ColonizedStarSystem colonizedStarSystemUnderGuardOrBlockade = null;
        ColonizedStarSystem colonizedStarSystemWithNotFullManPower = null;
        ColonizedStarSystem colonizedStarSystemPartialOwnership = null;
        Color32 manPowerFeedbackColor = Color.white;
        Color32 siegeFeedbackColor = Color.white;
        Color32 ownershipFeedbackColor = Color.white;
        bool slotsJustRegistered = false;
        bool visible = this.Node.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Visible;
        if (visible)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                if (colonizedStarSystem.IsUnderSiege)
                {
                    colonizedStarSystemUnderSiege = colonizedStarSystem;
                }

                if (colonizedStarSystem.IsBeingGuarded || colonizedStarSystem.IsBeingBlockaded)
                {
                    colonizedStarSystemUnderGuardOrBlockade = colonizedStarSystem;
                }

                Game.AssertNotNull(this.playerControllerRepository);
                bool isPlayerStarSystem = this.playerControllerRepository.ActivePlayerController.Empire.Index == colonizedStarSystem.Empire.Index;
                if (isPlayerStarSystem && colonizedStarSystem.HasPartialOwnership())
                {
                    colonizedStarSystemPartialOwnership = colonizedStarSystem;
                    // Partial ownership replaces the manpower pick, and every later system in the
                    // loop skips the manpower check.
                    colonizedStarSystemWithNotFullManPower = null;
                }

                if (colonizedStarSystemPartialOwnership == null)
                {
                    float manPowerProportion, nextTurnManPowerProportion;
                    this.ExtractManPowerProportion(colonizedStarSystem, out manPowerProportion, out nextTurnManPowerProportion);
                    if (manPowerProportion < 1f || nextTurnManPowerProportion < 1f)
                    {
                        colonizedStarSystemWithNotFullManPower = colonizedStarSystem;
                    }
                }
            }

            if (colonizedStarSystemUnderSiege != null || colonizedStarSystemUnderGuardOrBlockade != null || colonizedStarSystemWithNotFullManPower != null || colonizedStarSystemPartialOwnership != null || this.Node.IsGuarded)
            {
                if (this.manPowerAndGuardFeedbackFirstSlotIndex == -1)
                {
                    slotsJustRegistered = true;
                    this.manPowerAndGuardFeedbackFirstSlotIndex = this.colorEvolutionService.RegisterColorSlot(DefaultGuardAndManPowerFeedbackColor);
                }

                if (this.siegeFeedbackFirstSlotIndex == -1)
                {
                    slotsJustRegistered = true;
                    this.siegeFeedbackFirstSlotIndex = this.colorEvolutionService.RegisterColorSlot(DefaultSiegeFeedbackColor);
                }

                if (this.ownershipFeedbackFirstSlotIndex == -1)
                {
                    slotsJustRegistered = true;
                    this.ownershipFeedbackFirstSlotIndex = this.colorEvolutionService.RegisterColorSlot(DefaultGuardAndManPowerFeedbackColor);
                }

                // Each slot index is split into low and high bytes for red and green, and the
                // status slot into blue and alpha; index 300 gives 44 and 1. Only the low 16 bits
                // of each index are carried.
                int lowByteMask = 255;
                int highByteMask = lowByteMask << 8;
                manPowerFeedbackColor = new Color32((byte)(this.manPowerAndGuardFeedbackFirstSlotIndex & lowByteMask), (byte)((this.manPowerAndGuardFeedbackFirstSlotIndex & highByteMask) >> 8), (byte)(this.StatusColorIndex & lowByteMask), (byte)((this.StatusColorIndex & highByteMask) >> 8));
                siegeFeedbackColor = new Color32((byte)(this.siegeFeedbackFirstSlotIndex & lowByteMask), (byte)((this.siegeFeedbackFirstSlotIndex & highByteMask) >> 8), (byte)(this.StatusColorIndex & lowByteMask), (byte)((this.StatusColorIndex & highByteMask) >> 8));
                ownershipFeedbackColor = new Color32((byte)(this.ownershipFeedbackFirstSlotIndex & lowByteMask), (byte)((this.ownershipFeedbackFirstSlotIndex & highByteMask) >> 8), (byte)(this.StatusColorIndex & lowByteMask), (byte)((this.StatusColorIndex & highByteMask) >> 8));
            }
        }

        // On the call that just registered slots, their colors stay at the registered defaults.
        if (!slotsJustRegistered)
        {
            this.UpdateSlotColor(colonizedStarSystemUnderSiege, colonizedStarSystemUnderGuardOrBlockade, colonizedStarSystemWithNotFullManPower, colonizedStarSystemPartialOwnership);
        }

        if (colonizedStarSystemUnderSiege != null)
        {
            if (this.siegeFeedback == null)
            {
                this.CreateFeedbackObjectIFN(this.SiegeFeedbackPrefab, siegeFeedbackColor, ref this.siegeFeedback);
            }
        }
        else if (this.siegeFeedback != null)
        {
            // The siege object is destroyed after the fade-off delay, while the manpower and
            // ownership objects are destroyed at once.
            UnityEngine.Object.Destroy(this.siegeFeedback, GalaxyNode.DefaultWaitingTimeForFadeOffAnimation);
            this.siegeFeedback = null;
        }

        // Manpower feedback also appears under siege; creating it refreshes the status color.
        if (visible && (colonizedStarSystemWithNotFullManPower != null || colonizedStarSystemUnderSiege != null))
        {
            if (this.ManPowerFeedbackPrefab != null)
            {
                this.CreateFeedbackObjectIFN(this.ManPowerFeedbackPrefab, manPowerFeedbackColor, ref this.manPowerFeedback);
                this.UpdateStatusColor();
            }
        }
        else if (this.manPowerFeedback != null)
        {
            UnityEngine.Object.DestroyImmediate(this.manPowerFeedback);
            this.manPowerFeedback = null;
        }

        if (visible && colonizedStarSystemPartialOwnership != null)
        {
            if (this.ColonizationFeedbackPrefab != null)
            {
                this.CreateFeedbackObjectIFN(this.ColonizationFeedbackPrefab, ownershipFeedbackColor, ref this.ownershipFeedback);
            }
        }
        else if (this.ownershipFeedback != null)
        {
            UnityEngine.Object.DestroyImmediate(this.ownershipFeedback);
            this.ownershipFeedback = null;
        }
    }

    /// <summary>
    /// With no condition active, each held slot eases back to its default color. Otherwise one
    /// reference system is picked in the priority siege, guard or blockade, low manpower, partial
    /// ownership, and colors are written only while the color service is loaded. The manpower slot
    /// carries current and next-turn proportions plus the owner's hue and saturation. The siege
    /// slot carries the proportions and 1 or 0 for siege. The ownership slot carries ownership
    /// twice plus hue and saturation.
    /// </summary>
    private void UpdateSlotColor(ColonizedStarSystem colonizedStarSystemUnderSiege, ColonizedStarSystem colonizedStarSystemUnderGuardOrBlockade, ColonizedStarSystem colonizedStarSystemWithNotFullManPower, ColonizedStarSystem colonizedStarSystemPartialOwnership)
    {
        if (colonizedStarSystemUnderSiege == null && colonizedStarSystemUnderGuardOrBlockade == null && colonizedStarSystemWithNotFullManPower == null && colonizedStarSystemPartialOwnership == null && !this.Node.IsGuarded)
        {
            if (this.manPowerAndGuardFeedbackFirstSlotIndex != -1)
            {
                this.colorEvolutionService.ChangeColorSlot(this.manPowerAndGuardFeedbackFirstSlotIndex, DefaultGuardAndManPowerFeedbackColor, GuardAnimationSpeed);
            }

            if (this.siegeFeedbackFirstSlotIndex != -1)
            {
                this.colorEvolutionService.ChangeColorSlot(this.siegeFeedbackFirstSlotIndex, DefaultSiegeFeedbackColor, this.SiegeAnimationSpeed);
            }

            if (this.ownershipFeedbackFirstSlotIndex != -1)
            {
                this.colorEvolutionService.ChangeColorSlot(this.ownershipFeedbackFirstSlotIndex, DefaultOwnershipFeedbackColor, this.SiegeAnimationSpeed);
            }
        }
        else if (this.siegeFeedbackFirstSlotIndex != -1 || this.manPowerAndGuardFeedbackFirstSlotIndex != -1 || this.ownershipFeedbackFirstSlotIndex != -1)
        {
            ColonizedStarSystem referenceStarSystem = colonizedStarSystemUnderSiege ?? colonizedStarSystemUnderGuardOrBlockade ?? colonizedStarSystemWithNotFullManPower ?? colonizedStarSystemPartialOwnership;
            float manPowerProportion = 1f;
            float nextTurnManPowerProportion = 1f;
            float ownership = 1f;
            Vector3 empireColorHsv = new Vector3(1f, 1f, 1f);
            if (referenceStarSystem != null)
            {
                // Manpower figures come from the low-manpower system when there is one, even if
                // another system is the reference.
                ColonizedStarSystem manPowerStarSystem = colonizedStarSystemWithNotFullManPower ?? referenceStarSystem;
                this.ExtractManPowerProportion(manPowerStarSystem, out manPowerProportion, out nextTurnManPowerProportion);
                ownership = referenceStarSystem.GetOwnership();
                empireColorHsv = this.Rgb2Hsv(referenceStarSystem.Empire.Color);
            }

            if (this.manPowerAndGuardFeedbackFirstSlotIndex != -1 && this.colorEvolutionService.Loaded)
            {
                this.colorEvolutionService.ChangeColorSlot(this.manPowerAndGuardFeedbackFirstSlotIndex, new Color(manPowerProportion, nextTurnManPowerProportion, empireColorHsv.x, empireColorHsv.y), GuardAnimationSpeed);
            }

            if (this.siegeFeedbackFirstSlotIndex != -1 && this.colorEvolutionService.Loaded)
            {
                float underSiege = colonizedStarSystemUnderSiege != null ? 1f : 0f;
                this.colorEvolutionService.ChangeColorSlot(this.siegeFeedbackFirstSlotIndex, new Color(manPowerProportion, nextTurnManPowerProportion, underSiege, 0f), this.SiegeAnimationSpeed);
            }

            if (this.ownershipFeedbackFirstSlotIndex != -1 && this.colorEvolutionService.Loaded)
            {
                this.colorEvolutionService.ChangeColorSlot(this.ownershipFeedbackFirstSlotIndex, new Color(ownership, ownership, empireColorHsv.x, empireColorHsv.y), GuardAnimationSpeed);
            }
        }
    }

    /// <summary>
    /// Branch-free RGB to HSV conversion returning (hue, saturation, value); the epsilon keeps
    /// grays and black from dividing by zero. Pure red (1, 0, 0) gives q = (1, 0, −1, 0), chroma 1
    /// and a result of (1, 1, 1), and hue 1 is the same angle as 0. Gray 0.5 gives chroma 0 and
    /// saturation 0. UpdateSlotColor uses only hue and saturation.
    /// </summary>
    private Vector3 Rgb2Hsv(Color c)
    {
        Vector4 k = new Vector4(0f, -1f / 3f, 2f / 3f, -1f);
        Vector4 p = Vector4.Lerp(new Vector4(c.b, c.g, k.w, k.z), new Vector4(c.g, c.b, k.x, k.y), c.b < c.g ? 1f : 0f);
        Vector4 q = Vector4.Lerp(new Vector4(p.x, p.y, p.w, c.r), new Vector4(c.r, p.y, p.z, p.x), p.x < c.r ? 1f : 0f);
        float chroma = q.x - Math.Min(q.w, q.y);
        float epsilon = 1e-10f;
        return new Vector3(Math.Abs(q.z + (q.w - q.y) / (6f * chroma + epsilon)), chroma / (q.x + epsilon), q.x);
    }

    /// <summary>
    /// The current proportion is stock over maximum, or 0 with no maximum. Next turn adds net
    /// manpower minus loss to the stock and clamps the result to [0, maximum]. Stock 40, maximum
    /// 100, net 15 and loss 5 give 0.4 now and 50 / 100 = 0.5 next turn. With maximum 0 the clamp
    /// yields 0, so the second division is never reached.
    /// </summary>
    private void ExtractManPowerProportion(ColonizedStarSystem colonizedStarSystem, out float manPowerProportion, out float nextTurnManPowerProportion)
    {
        float manPowerStock = colonizedStarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
        float maximumManPower = colonizedStarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
        manPowerProportion = maximumManPower > 0f ? manPowerStock / maximumManPower : 0f;
        float manPowerLoss = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerLoss);
        float netManPower = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemManpower);
        float manPowerDelta = netManPower - manPowerLoss;
        float nextTurnManPower = Math.Max(0f, Math.Min(maximumManPower, manPowerStock + manPowerDelta));
        nextTurnManPowerProportion = nextTurnManPower > 0f ? nextTurnManPower / maximumManPower : 0f;
    }

    /// <summary>
    /// Acts only once a galaxy-life manager has been fetched. Becoming visible re-registers the
    /// anchor and ships; being culled unregisters them.
    /// </summary>
    protected void OnCullingVisibilityChangeGalaxyLife(bool visibilityNow)
    {
        if (visibilityNow)
        {
            if (this.galaxyLifeRendererManager != null)
            {
                this.UpdateGalaxyLifeAnchorAndShips();
            }
        }
        else if (this.galaxyLifeRendererManager != null)
        {
            this.ClearGalaxyLifeAnchorAndShips();
        }
    }

    /// <summary>
    /// Rebuilds the galaxy-life object only when the mapped prefab changes. The prefab asset is
    /// deactivated before Instantiate, so the clone starts inactive until
    /// UpdateGalaxyLifeObjectState decides its state.
    /// </summary>
    protected void CreateOrRegenerateGalaxyLifeObjectIFN(IGalaxyEntityMappingService mappingService)
    {
        GameObject prefab = mappingService.GetPrefab(this.StarSystemNode, "ClassStarSystemGalaxyLife");
        if (prefab == this.galaxyLifePrefab)
        {
            return;
        }

        this.DestroyGalaxyLifeObject();
        this.galaxyLifePrefab = prefab;
        if (this.galaxyLifePrefab != null && this.galaxyLifePrefab.activeSelf)
        {
            this.galaxyLifePrefab.SetActive(false);
        }

        if (this.galaxyLifePrefab != null)
        {
            this.galaxyLifeObject = UnityEngine.Object.Instantiate(this.galaxyLifePrefab);
            this.galaxyLifeObject.name = mappingService.LastInstanciedObjectAssetName;
            this.galaxyLifeObject.transform.parent = base.transform;
            this.galaxyLifeObject.transform.localPosition = Vector3.zero;
            this.galaxyLifeObject.transform.localScale = Vector3.one;
            // The prefab's own local rotation is kept, unlike the star body, whose rotation is not
            // set.
            this.galaxyLifeObject.transform.localRotation = this.galaxyLifePrefab.transform.localRotation;
            this.UpdateGalaxyLifeObjectState();
        }
    }

    /// <summary>
    /// Active only in management or planet view; SetActive is called only when the state actually
    /// differs.
    /// </summary>
    protected void UpdateGalaxyLifeObjectState()
    {
        if (this.galaxyLifeObject != null)
        {
            bool active = this.inManagementViewOrInTransition || this.inPlanetViewOrInTransition;
            if (this.galaxyLifeObject.activeSelf != active)
            {
                this.galaxyLifeObject.SetActive(active);
            }
        }
    }

    protected void DestroyGalaxyLifeObject()
    {
        if (this.galaxyLifeObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.galaxyLifeObject);
            this.galaxyLifeObject = null;
        }
    }

    /// <summary>
    /// Clears the registrations, then drops the list and manager so the next update fetches them
    /// again.
    /// </summary>
    protected void UnloadGalaxyLifeShipsAndAnchor()
    {
        this.ClearGalaxyLifeAnchorAndShips();
        this.registeredShips = null;
        this.galaxyLifeRendererManager = null;
        this.galaxyLifeLoaded = false;
    }

    /// <summary>
    /// Unregisters only while the manager reports Loaded; otherwise the ship ids and anchor index
    /// are left as they are.
    /// </summary>
    private void ClearGalaxyLifeAnchorAndShips()
    {
        if (this.galaxyLifeRendererManager != null && this.galaxyLifeRendererManager.Loaded)
        {
            for (int count = this.registeredShips.Count, index = 0; index < count; index++)
            {
                this.galaxyLifeRendererManager.UnregisterShipCommand(this.registeredShips[index]);
            }

            this.registeredShips.Clear();
            if (this.anchorIndex >= 0)
            {
                this.galaxyLifeRendererManager.UnregisterAnchor(this.anchorIndex);
                this.anchorIndex = -1;
            }
        }
    }

    /// <summary>
    /// Tears galaxy life down when the repository is gone, when the active player has not revealed
    /// the node, or when the colonized systems here have no population in total. With no active
    /// player the node counts as revealed. Otherwise the manager is fetched once, an anchor is
    /// registered around the sun at three times its radius, and registered ships are trimmed to the
    /// population count. Without a sun, the anchor and ships are cleared.
    /// </summary>
    private void UpdateGalaxyLifeAnchorAndShips()
    {
        if (this.colonizedStarSystemRepository == null)
        {
            this.UnloadGalaxyLifeShipsAndAnchor();
            return;
        }

        EntityExploration.State nodeExplorationState = EntityExploration.State.Revealed;
        if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null && this.playerControllerRepository.ActivePlayerController.Empire != null)
        {
            Empire activePlayerEmpire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
            nodeExplorationState = this.Node.Exploration.GetState(activePlayerEmpire.Index);
        }

        if (nodeExplorationState < EntityExploration.State.Revealed)
        {
            this.UnloadGalaxyLifeShipsAndAnchor();
            return;
        }

        int populationCount = 0;
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.StarSystemNode.NodePosition);
        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
        {
            populationCount += colonizedStarSystem.PopulationCount;
        }

        if (populationCount == 0)
        {
            this.UnloadGalaxyLifeShipsAndAnchor();
            return;
        }

        if (!this.galaxyLifeLoaded)
        {
            this.registeredShips = new List<int>();
            this.galaxyLifeRendererManager = Cyrotor.Unity.Graphics.Services.GetService<GalaxyLifeRendererManager>(0);
            this.galaxyLifeLoaded = true;
        }

        if (this.sunRenderer != null)
        {
            if (this.anchorIndex < 0)
            {
                this.anchorIndex = this.galaxyLifeRendererManager.RegisterAnchor(this.sunRenderer.transform, 3f * this.sunRenderer.Radius, 0);
            }

            // Removes entries from the end: with five registered ships and a population of 3,
            // indexes 4 and 3 are unregistered.
            for (int index = this.registeredShips.Count - 1; index >= populationCount; index--)
            {
                this.galaxyLifeRendererManager.UnregisterShipCommand(this.registeredShips[index]);
                this.registeredShips.RemoveAt(index);
            }
        }
        else
        {
            this.ClearGalaxyLifeAnchorAndShips();
        }
    }

    /// <summary>
    /// Metaplot outcome as read from the first major empire's tags.
    /// </summary>
    enum MetaplotState
    {
        Unfinished,
        LostBack,
        LostNotBack
    }

    /// <summary>
    /// A request for the current alignment is ignored, so an alignment already under way is not
    /// started again.
    /// </summary>
    public void RequestPlanetsAlignment(PlanetsAlignmentType alignmentType, float alignmentDuration)
    {
        if (alignmentType == this.PlanetsAlignmentTypeCurrent)
        {
            return;
        }

        this.SetPlanetsAlignment(alignmentType, alignmentDuration);
    }

    /// <summary>
    /// Unaligned falls to the default branch, which stops any alignment. The new type is recorded
    /// after every planet has been told.
    /// </summary>
    private void SetPlanetsAlignment(PlanetsAlignmentType alignmentType, float alignmentDuration)
    {
        switch (alignmentType)
        {
            case PlanetsAlignmentType.Spread:
                for (int i = 0; i < this.Planets.Length; i++)
                {
                    this.Planets[i].SpreadAlignment(alignmentDuration);
                }
                break;
            case PlanetsAlignmentType.Aligned:
                for (int i = 0; i < this.Planets.Length; i++)
                {
                    this.Planets[i].StartAlignment(alignmentDuration);
                }
                break;
            default:
                for (int i = 0; i < this.Planets.Length; i++)
                {
                    this.Planets[i].StopAlignment(alignmentDuration);
                }
                break;
        }

        this.PlanetsAlignmentTypeCurrent = alignmentType;
    }

    #region Scan View
    // Scan View part

    private void IgniteScanView()
    {
        // The curved-line service and quad renderer index 4 are fetched once; UpdateScanView then
        // builds both scan views.
        this.curvedLineRendererService = Services.GetService<ICurvedLineRendererService>();
        this.quadRendererService = Cyrotor.Unity.Graphics.Services.GetService<IQuadRendererService>(4);
        this.UpdateScanView();
    }

    /// <summary>
    /// Releases the pooled curved lines, drops the intelligence subscription and clears the
    /// home-system content.
    /// </summary>
    private void ReleaseScanView(UnbindType unbindType)
    {
        if (this.curvedLineRendererService != null && this.diplomaticCurvedLineToRenders != null)
        {
            for (int index = 0; index < this.diplomaticCurvedLineToRenders.Count; index++)
            {
                this.curvedLineRendererService.ReleaseLine(this.diplomaticCurvedLineToRenders[index]);
            }

            this.diplomaticCurvedLineToRenders.Clear();
        }

        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != null)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged -= this.EmpirePositionChanged;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = null;
        }

        this.ClearDiplomaticScanViewForHomeSystemContent();
    }

    private void ClearDiplomaticScanViewForHomeSystemContent()
    {
        if (this.contentForDiplomaticScanViewForHomeSystem != null)
        {
            this.contentForDiplomaticScanViewForHomeSystem.Clear();
        }

        this.contentForDiplomaticScanViewForHomeSystem = null;
    }

    private void UpdateScanView()
    {
        // The diplomatic links and the economic quads both read the same sequence of colonized
        // systems at this node.
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.StarSystemNode.NodePosition);
        this.UpdateDiplomaticScanView(colonizedStarSystems);
        this.UpdateEconomicScanView(colonizedStarSystems);
    }

    // Some info are only updated in FIDSI update, we'll fetch them here for better simplicity.
    private void UpdateScanViewFidsi()
    {
        // Runs from the pre-render hook, so the economic quads follow values that change between
        // colonization events.
        var colonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.StarSystemNode.NodePosition);
        UpdateEconomicScanView(colonizedStarSystems);
    }

    /// <summary>
    /// Gives each colonized system of the active player here one pooled quad and packs its five net
    /// yields into vector components. Growth, production and money go into the forward vector;
    /// research and empire points go into the right vector's x and y. New quads are created when
    /// the pool is short, and quads past the last used index are hidden, so going from two systems
    /// to one hides quad 1.
    /// </summary>
    private void UpdateEconomicScanView(IEnumerable<ColonizedStarSystem> colonizedStarSystems)
    {
        var index = 0;

        int playerIndex = this.playerControllerRepository.ActivePlayerController.Empire.Index;
        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
        {
            if (colonizedStarSystem.Empire.Index != playerIndex)
            {
                continue;
            }
            // We need to gather the info we want to render in the forward and right vectors of the quadRenderer.

            // We'll process here the vector3s given to the renderers.
            UnityEngine.Vector3 renderForward = base.transform.forward;
            UnityEngine.Vector3 renderRight = base.transform.right;
            UnityEngine.Vector3 renderPosition = base.transform.position;
            // Position, size and color are fixed; the yields reach the renderer only through the
            // packed vectors.
            UnityEngine.Vector2 renderSize = Vector2.one;
            UnityEngine.Color32 renderColor = new Color32(255, 255, 255, 255);

            Cyrotor.Unity.Simulation.SimulationObject simulationObject = colonizedStarSystem.SimulationObject;
            float netSystemGrowth = simulationObject.GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth);
            float netSystemProduction = simulationObject.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
            float netSystemMoney = simulationObject.GetPropertyValue(SimulationProperties.StarSystem.NetSystemMoney);
            float netSystemResearch = simulationObject.GetPropertyValue(SimulationProperties.StarSystem.NetSystemResearch);
            float netSystemEmpirePoint = simulationObject.GetPropertyValue(SimulationProperties.StarSystem.NetSystemEmpirePoint);

            renderForward.x = netSystemGrowth;
            renderForward.y = netSystemProduction;
            renderForward.z = netSystemMoney;
            renderRight.x = netSystemResearch;
            renderRight.y = netSystemEmpirePoint;

            // We check here if we need to add more quads to render.
            if(index >= this.diplomaticQuadToRenders.Count)
            {
                this.diplomaticQuadToRenders.Add(this.quadRendererService.CreateQuad(renderPosition, renderForward, renderRight, renderSize, renderColor, 
                    0, null, PrimitiveLayer.Index.EconomicScanViewBackground));
            }

            var quadToRender = this.diplomaticQuadToRenders[index];

            // Existing quads are re-initialized on every pass with the latest values.
            quadToRender.Init(renderPosition, renderForward, renderRight, renderSize, renderColor, 0, null);

            if (!quadToRender.Visible)
            {
                this.quadRendererService.ShowQuad(quadToRender);
            }

            index++;
        }

        // Now for useless link to hide
        for (; index < this.diplomaticQuadToRenders.Count; index++)
        {
            if (this.diplomaticQuadToRenders[index].Visible)
            {
                this.quadRendererService.HideQuad(this.diplomaticQuadToRenders[index]);
            }
        }
    }

    /// <summary>
    /// Another empire's position changed, so the diplomatic links are rebuilt.
    /// </summary>
    private void EmpirePositionChanged(object sender, EventArgs args)
    {
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = this.colonizedStarSystemRepository.Target.GetValues(this.StarSystemNode.NodePosition);
        this.UpdateDiplomaticScanView(colonizedStarSystems);
    }

    /// <summary>
    /// Keeps at most one EmpirePositionChanged subscription, on the active player's intelligence
    /// department, and moves it when that department changes. For each system owned by a major
    /// empire, it shows the home-system content if this node is that empire's home, or clears the
    /// content when it belongs to that empire but this node is not its home. It then draws a pooled
    /// curved line toward the empire's known position.
    /// </summary>
    private void UpdateDiplomaticScanView(IEnumerable<ColonizedStarSystem> colonizedStarSystems)
    {
        int index = 0;

        GalaxyPosition myPosition = this.Node.GalaxyPosition;

        // Without an active player the node counts as revealed, but no department is found, so no
        // link is drawn.
        int activePlayerEmpireIndex = -1;

        EntityExploration.State nodeExplorationState = EntityExploration.State.Revealed;
        DepartmentOfIntelligence departmentOfIntelligence = null;

        if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null && this.playerControllerRepository.ActivePlayerController.Empire != null)
        {
            Empire activePlayerEmpire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;

            departmentOfIntelligence = activePlayerEmpire.GetAgency<DepartmentOfIntelligence>();

            activePlayerEmpireIndex = activePlayerEmpire.Index;

            nodeExplorationState = this.Node.Exploration.GetState(activePlayerEmpireIndex);
        }

        // We'll first check if we already register the DepartmentOfIntelligence for a center change.
        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != null && this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != departmentOfIntelligence)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged -= this.EmpirePositionChanged;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = null;
        }

        // Now we'll check if we need to register to a DepartmentOfIntelligence center change.
        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered == null && departmentOfIntelligence != null)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = departmentOfIntelligence;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged += this.EmpirePositionChanged;
        }

        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
        {
            EmpirePosition otherEmpirePosition = null;

            bool isMyColonizedStarSystem = false;

            MajorEmpire majorEmpire = colonizedStarSystem.Empire as MajorEmpire;
            if (majorEmpire != null)
            {
                // We need the position of other empire to create the link. Without an active
                // player there is none.
                otherEmpirePosition = departmentOfIntelligence != null ? departmentOfIntelligence.GetEmpirePosition(majorEmpire) : null;

                DepartmentOfTheInterior departmentOfTheInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
                ColonizedStarSystem homeSystem = departmentOfTheInterior.HomeSystem;
                if (homeSystem != null)
                {
                    GalaxyPosition homeSystemGalaxyPosition = homeSystem.GalaxyPosition;
                    // The home system is detected by matching galaxy X and Y with this node.
                    isMyColonizedStarSystem = homeSystemGalaxyPosition.X == myPosition.X && homeSystemGalaxyPosition.Y == myPosition.Y;
                }
            }
            else
            {
                continue;
            }

            if (isMyColonizedStarSystem)
            {
                this.UpdateScanViewForHomeSystem(majorEmpire);
            }
            else if (this.contentForDiplomaticScanViewForHomeSystem != null && this.contentForDiplomaticScanViewForHomeSystem.Empire == majorEmpire)
            {
                this.contentForDiplomaticScanViewForHomeSystem.Clear();
                this.contentForDiplomaticScanViewForHomeSystem = null;
            }

            // Unknown or null positions get no link and use no line slot.
            if (nodeExplorationState < EntityExploration.State.Revealed || otherEmpirePosition == null || !otherEmpirePosition.Known)
            {
                // Links whose empire position is missing or unknown, or on a node the player has
                // not revealed, use no line slot.
                continue;
            }

            // We need start and end positions for the bezier.
            Vector3 startPosition = base.transform.position;
            Vector3 endPosition = (Vector3)otherEmpirePosition.GalaxyPosition;

            Vector3 positionDiff = endPosition - startPosition;
            // A vector at right angles to the link in the horizontal plane. A difference of (10,
            // 0, 0) gives (0, 0, 10), which is scaled to (0, 0, 3.3) at the start and (0, 0, 2.5)
            // at the end.
            Vector3 rotationUp = new Vector3((-positionDiff.z), positionDiff.y, positionDiff.x);

            // The status slot index is encoded in the red and green bytes, as elsewhere; blue and
            // alpha are zero.
            Color32 targetBezierColor = new Color32((byte)(this.StatusColorIndex & 255), (byte)((this.StatusColorIndex & 65280) >> 8), 0, 0);

            // If the link renderer has been destroyed for some reason, we re-create a new one.
            while (index >= diplomaticCurvedLineToRenders.Count)
            {
                // The index never runs more than one past the list, so this loop adds at most one
                // line per pass.
                CurvedLineToRender newBezier = this.curvedLineRendererService.CreateLine(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, 0.0f,
                    Color.white, Color.white, CurvedLineRendererMaterialIndex);
                diplomaticCurvedLineToRenders.Add(newBezier);
            }

            // The line for the empire whose home is this node is re-initialized but not made
            // visible here; only lines for other systems are shown.
            CurvedLineToRender bezierToChange = diplomaticCurvedLineToRenders[index];

            // Process position, size and color

            // We use the rotationUp to put the p1 & p2 control point of bezier away from the end and start points.
            // The bezier start / end weights will decide how much the lerp will be made.

            bezierToChange.Init(startPosition,
                                rotationUp * BezierLineStartWeight,
                                endPosition,
                                rotationUp * BezierLineEndWeight,
                                1.0f,
                                targetBezierColor, Color.white,
                                CurvedLineRendererMaterialIndex);

            if (!bezierToChange.Visible && !isMyColonizedStarSystem)
            {
                curvedLineRendererService.ShowLine(bezierToChange);
            }

            index++;
        }

        // Lines past the last used index are hidden, not released, so the pool keeps its size.
        for (; index < this.diplomaticCurvedLineToRenders.Count; index++)
        {
            if (this.diplomaticCurvedLineToRenders[index].Visible)
            {
                this.curvedLineRendererService.HideLine(this.diplomaticCurvedLineToRenders[index]);
            }
        }
    }

    /// <summary>
    /// Content is created only for the active player's own empire, or for any empire when there is
    /// no active player. Once it exists, later calls only refresh it.
    /// </summary>
    private void UpdateScanViewForHomeSystem(Empire empire)
    {
        // Let's create the content
        if (this.contentForDiplomaticScanViewForHomeSystem == null)
        {
            // Let's check if we are processing the active player empire
            if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null && this.playerControllerRepository.ActivePlayerController.Empire != null)
            {
                Empire activePlayerEmpire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
                if (activePlayerEmpire.Index != empire.Index)
                {
                    // If not, do not show anything
                    return;
                }
            }

            this.contentForDiplomaticScanViewForHomeSystem = new GalaxyStarSystem.ContentForDiplomaticScanViewForHomeSystem(empire, this);
        }
        else
        {
            this.contentForDiplomaticScanViewForHomeSystem.Update();
        }
    }

    /// <summary>
    /// Owns the diplomatic view around a home system: a circle instance parented to the star
    /// system, and one link for each other major empire whose position is known. It subscribes
    /// itself to the home empire's intelligence department so that position changes refresh the
    /// links. Clear destroys the objects and drops that subscription.
    /// </summary>
    private class ContentForDiplomaticScanViewForHomeSystem
    {
        private GameObject homeSystemDiplomaticCircleInstance;

        private List<GalaxyStarSystem.LinkBetweenAnotherEmpire> linkBetweenAnotherEmpires;

        private Empire empire;

        private GalaxyStarSystem galaxyStarSystem;

        private UnityEngine.Color32 defaultWhiteEncodedColor;

        private DepartmentOfIntelligence departmentOfIntelligence;

        /// <summary>
        /// Guards Clear against removing the handler twice.
        /// </summary>
        private bool empireCenterChangeEventRegistered;

        public ContentForDiplomaticScanViewForHomeSystem(Empire empire, GalaxyStarSystem galaxyStarSystem)
        {
            this.empire = empire;
            this.galaxyStarSystem = galaxyStarSystem;
            this.linkBetweenAnotherEmpires = new List<LinkBetweenAnotherEmpire>();
            // Both halves use the WhiteOpaque predefined slot from color service 5. Its index is
            // split into low and high bytes like the other encoded colors.
            IGPUColorEvolutionService igpuColorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
            int redGreenSlotIndex = igpuColorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
            int blueAlphaSlotIndex = igpuColorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
            int lowByteMask = 255;
            int highByteMask = 65280;
            this.defaultWhiteEncodedColor = new Color32((byte)(redGreenSlotIndex & lowByteMask), (byte)((redGreenSlotIndex & highByteMask) >> 8), (byte)(blueAlphaSlotIndex & lowByteMask), (byte)((blueAlphaSlotIndex & highByteMask) >> 8));
            this.departmentOfIntelligence = this.empire.GetAgency<DepartmentOfIntelligence>();
            // Each circle renderer in the prefab is drawn at its own radius around the instance
            // and shown in the encoded white.
            if (galaxyStarSystem.DiplomaticScanViewHomeSystemPrefab != null)
            {
                this.homeSystemDiplomaticCircleInstance = UnityEngine.Object.Instantiate(galaxyStarSystem.DiplomaticScanViewHomeSystemPrefab);
                this.homeSystemDiplomaticCircleInstance.transform.parent = galaxyStarSystem.transform;
                this.homeSystemDiplomaticCircleInstance.transform.localPosition = Vector3.zero;

                CircleRenderer[] circleRenderers = this.homeSystemDiplomaticCircleInstance.GetComponentsInChildren<CircleRenderer>();
                for (int i = circleRenderers != null ? circleRenderers.Length : 0, j = 0; j < i; j++)
                {
                    CircleRenderer circleRenderer = circleRenderers[j];
                    circleRenderer.Color = this.defaultWhiteEncodedColor;
                    circleRenderer.Draw(Vector3.zero, circleRenderer.Radius);
                    circleRenderer.Hidden = false;
                }
            }

            // Subscribed before the first Update, which builds the initial links.
            this.departmentOfIntelligence.EmpirePositionChanged += this.EmpirePositionChanged;
            this.empireCenterChangeEventRegistered = true;

            this.Update();
        }

        public Empire Empire
        {
            get { return this.empire; }
        }

        /// <summary>
        /// Walks all empires in order, skipping non-major ones, the home empire and unknown
        /// positions. Each remaining empire reuses the link at the running index or appends a new
        /// one. Surplus links are cleared and removed from the end, so with four links and two
        /// known empires, links 3 and 2 are removed.
        /// </summary>
        public void Update()
        {
            IGameService gameService = Services.GetService<IGameService>();
            View.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            View.AssertNotNull(game);
            View.AssertNotNull(this.departmentOfIntelligence);

            Vector3 position = this.galaxyStarSystem.transform.position;
            int index = 0;
            for (int otherEmpireIndex = 0, empireCount = (game.Empires != null) ? game.Empires.Length : 0; otherEmpireIndex < empireCount; otherEmpireIndex++)
            {
                MajorEmpire otherMajorEmpire = game.Empires[otherEmpireIndex] as MajorEmpire;
                if (otherMajorEmpire == null || otherMajorEmpire == this.empire)
                {
                    continue;
                }

                EmpirePosition empirePosition = this.departmentOfIntelligence.GetEmpirePosition(otherMajorEmpire);
                if (empirePosition == null || !empirePosition.Known)
                {
                    continue;
                }

                if (index >= linkBetweenAnotherEmpires.Count)
                {
                    this.linkBetweenAnotherEmpires.Add(new LinkBetweenAnotherEmpire(position, (Vector3)empirePosition.GalaxyPosition, this.defaultWhiteEncodedColor, this.galaxyStarSystem));
                }
                else
                {
                    this.linkBetweenAnotherEmpires[index].Update(position, (Vector3)empirePosition.GalaxyPosition);
                }

                index++;
            }

            if (index < this.linkBetweenAnotherEmpires.Count)
            {
                while (index < this.linkBetweenAnotherEmpires.Count)
                {
                    this.linkBetweenAnotherEmpires[this.linkBetweenAnotherEmpires.Count - 1].Clear();
                    this.linkBetweenAnotherEmpires.RemoveAt(this.linkBetweenAnotherEmpires.Count - 1);
                }
            }
        }

        public void Clear()
        {
            if (this.homeSystemDiplomaticCircleInstance != null)
            {
                GameObject.DestroyImmediate(this.homeSystemDiplomaticCircleInstance);
                this.homeSystemDiplomaticCircleInstance = null;
            }

            for (int index = 0; index < linkBetweenAnotherEmpires.Count; index++)
            {
                linkBetweenAnotherEmpires[index].Clear();
            }

            linkBetweenAnotherEmpires.Clear();

            if (this.empireCenterChangeEventRegistered)
            {
                this.departmentOfIntelligence.EmpirePositionChanged -= this.EmpirePositionChanged;
                this.empireCenterChangeEventRegistered = false;
            }
        }

        private void EmpirePositionChanged(object sender, EventArgs args)
        {
            this.Update();
        }
    }

    /// <summary>
    /// One straight line from the home system to another empire's center, plus an optional marker
    /// instance at that center. The line is shown on creation; Update moves its endpoints and the
    /// marker, and Clear releases the line and destroys the marker.
    /// </summary>
    private class LinkBetweenAnotherEmpire
    {
        private LineToRender lineToRender;

        private UnityEngine.GameObject diplomaticScanViewOtherEmpireCenter;

        public LinkBetweenAnotherEmpire(Vector3 playerEmpireCenter, Vector3 otherEmpireCenter, UnityEngine.Color32 defaultWhiteEncodedColor, GalaxyStarSystem galaxyStarSystem)
        {
            ILineRendererService lineRendererService = Cyrotor.Unity.Framework.Services.GetService<ILineRendererService>();
            this.lineToRender = lineRendererService.CreateLine(playerEmpireCenter, otherEmpireCenter, galaxyStarSystem.DiplomaticScanViewLinkWidth, defaultWhiteEncodedColor, defaultWhiteEncodedColor, galaxyStarSystem.DiplomaticScanViewLinkMaterialType);
            lineRendererService.ShowLine(this.lineToRender);
            if (galaxyStarSystem.DiplomaticScanViewOtherEmpireCenterPrefab != null)
            {
                this.diplomaticScanViewOtherEmpireCenter = UnityEngine.Object.Instantiate(galaxyStarSystem.DiplomaticScanViewOtherEmpireCenterPrefab);
                this.diplomaticScanViewOtherEmpireCenter.transform.parent = galaxyStarSystem.transform;
                // The world position is set, so the marker sits at the other empire's center even
                // though it is parented to this star system.
                this.diplomaticScanViewOtherEmpireCenter.transform.position = otherEmpireCenter;

                CircleRenderer[] circleRenderers = this.diplomaticScanViewOtherEmpireCenter.GetComponentsInChildren<CircleRenderer>();
                for (int i = circleRenderers != null ? circleRenderers.Length : 0, j = 0; j < i; j++)
                {
                    CircleRenderer circleRenderer = circleRenderers[j];
                    circleRenderer.Color = defaultWhiteEncodedColor;
                    circleRenderer.Draw(Vector3.zero, circleRenderer.Radius);
                    circleRenderer.Hidden = false;
                }
            }
        }

        public void Update(Vector3 playerEmpireCenter, Vector3 otherEmpireCenter)
        {
            this.lineToRender.Position0 = playerEmpireCenter;
            this.lineToRender.Position1 = otherEmpireCenter;
            if (this.diplomaticScanViewOtherEmpireCenter != null)
            {
                this.diplomaticScanViewOtherEmpireCenter.transform.position = otherEmpireCenter;
            }
        }

        public void Clear()
        {
            if (this.lineToRender != null)
            {
                ILineRendererService lineRendererService = Cyrotor.Unity.Framework.Services.GetService<ILineRendererService>();
                lineRendererService.ReleaseLine(this.lineToRender);
                this.lineToRender = null;
            }

            if (this.diplomaticScanViewOtherEmpireCenter != null)
            {
                GameObject.DestroyImmediate(this.diplomaticScanViewOtherEmpireCenter);
                this.diplomaticScanViewOtherEmpireCenter = null;
            }
        }
    }
    #endregion

    /// <summary>
    /// Subscribes to raised events so that a finished metaplot updates the effect later, and
    /// applies the effect once for the current state.
    /// </summary>
    private void IgniteMetaplot()
    {
        // We need to check here if the metaplot is finished so we will update the effect.
        var eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        eventService.EventRaised += OnEventRaised;
        UpdateMetaplotEffect();
    }

    /// <summary>
    /// Removes the event handler added by IgniteMetaplot.
    /// </summary>
    private void ReleaseMetaplot()
    {
        var eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        eventService.EventRaised -= OnEventRaised;
    }

    /// <summary>
    /// Does nothing while the metaplot is unfinished, or when this node carries neither the
    /// restored nor the destroyed tag. Otherwise it instantiates the ClassMetaplot object with
    /// State set to LostBack or LostNotBack and parents it here, keeping local coordinates. Each
    /// call that passes both checks instantiates one object.
    /// </summary>
    private void UpdateMetaplotEffect()
    {
        MetaplotState metaplotState = this.FindMetaplotState();
        if (metaplotState != MetaplotState.Unfinished)
        {
            Tags tags = StarSystemNode.SimulationObject.Tags;
            if(tags.Contains(GalaxyStarSystem.metaplotSystemRestoredTag)  || tags.Contains(GalaxyStarSystem.metaplotSystemDestroyedTag)) 
            {
                var context = new InterpreterContext();
                switch (metaplotState)
                {
                    case MetaplotState.LostBack:
                        context.Register((StaticString)"State", "LostBack");
                        break;
                    case MetaplotState.LostNotBack:
                        context.Register((StaticString)"State", "LostNotBack");
                        break;
                }

                IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
                GameObject gameObject = galaxyEntityMappingService.Instantiate("ClassMetaplot", null, context);
                gameObject.transform.SetParent(base.transform, false);
            }
        }
    }

    /// <summary>
    /// Only EventMetaplotFinished triggers a recheck of the metaplot effect.
    /// </summary>
    private void OnEventRaised(object sender, EventRaisedEventArgs e)
    {
        if (e.RaisedEvent is EventMetaplotFinished)
        {
            this.UpdateMetaplotEffect();
        }
    }

    /// <summary>
    /// Reads the tags of the first major empire. LostBack wins when both tags are present, and with
    /// neither tag the state is Unfinished.
    /// </summary>
    private MetaplotState FindMetaplotState()
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game gameEntity = (Game)gameService.Game;

        Empire player = gameEntity.EnumerableMajorEmpires.FirstOrDefault();
        Tags tags = player.SimulationObject.Tags;

        bool lostBack = tags.Contains(GalaxyStarSystem.metaplotLostBackTag);
        bool lostNotBack = tags.Contains(GalaxyStarSystem.metaplotLostNotBackTag);

        bool lost = lostBack || lostNotBack;

        if (lost)
        {
            return lostBack ? MetaplotState.LostBack : MetaplotState.LostNotBack;
        }

        return MetaplotState.Unfinished;
    }
}
