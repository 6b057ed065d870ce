/*
 * Shows one fleet on the galaxy map and animates it between docking slots and travel lanes. Ignite
 * binds it to a Fleet entity, hooks the fleet's events through the Fleet setter, and builds the
 * ship visual, vision disk and status colour slot; Release undoes that setup. Move events go
 * through OnPrepareMove and OnAfterMove, which build Bezier transitions stored in
 * moveTransitionData. FixedUpdate then calls UpdateMove each physics step to advance along that
 * curve, or to ease toward the simulated lane position when no curve is playing. RefreshVisibility
 * decides label, mesh and disk visibility for the active player, and coroutines time effects,
 * sounds and flying modules to Game.Time.
 */
#pragma warning disable 0162

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Math;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using UnityEngine;
using Time = UnityEngine.Time;
using Services = Cyrotor.Unity.Framework.Services;

public class GalaxyFleet : GalaxyGarrison, IPathfindingRendererDataProvider
{
    /// <summary>
    /// Curve precision handed to BezierPathDetailedInterpolation.SetConstructionParameters whenever
    /// StartTransition builds a path.
    /// </summary>
    public static readonly float BezierPathPrecision = 0.005f;

    /// <summary>
    /// UTurnMaxAngle, UTurnRadius and AngleMinPrecision are always passed together to
    /// ComputeControlPointsForArcAroundNode, which shapes the arc a fleet flies around a node
    /// between its slot and a lane.
    /// </summary>
    public static readonly float UTurnMaxAngle = 20f;

    public static readonly float UTurnRadius = 0.3f;

    /// <summary>
    /// Seconds subtracted, together with GoToFleetAction.FleetStartDelay, from the estimated
    /// departure time, so the curve to the lane start ends before departure.
    /// </summary>
    private static readonly float TransitionTimeMargin = 0.2f;

    /// <summary>
    /// Distance threshold used three ways: a transition is finished when it gets this close to the
    /// curve end, free movement snaps to the target inside it, and a shorter run-up is treated as
    /// none.
    /// </summary>
    private static readonly float MovePrecision = 0.005f;

    private static readonly float AngleMinPrecision = 0.5f;

    /// <summary>
    /// Lower bound on the path distance gained per fixed step, scaled by Time.fixedDeltaTime, so a
    /// transition still creeps forward when the smoothed step becomes tiny.
    /// </summary>
    private static readonly float MinTransitionSpeed = 0.1f;

    /// <summary>
    /// Shader property that receives the colour slot index packed into the red and green bytes, set
    /// on every DashedMeshRenderer of the ship and of flying modules.
    /// </summary>
    private static readonly string EncodedInfoColorPropertyName = "_EncodeInfo";

    /// <summary>
    /// The four registry keys are read once in RetrieveMovementRegistryValues, with defaults 0.09
    /// and 0.5 for the smoothing range and 1 and 5 for the speed-multiplier range.
    /// </summary>
    private static readonly StaticString MinSmoothingFactorRegistryKey = new StaticString("View/Galaxy/GalaxyFleet/MinSmoothingFactor");

    private static readonly StaticString MaxSmoothingFactorRegistryKey = new StaticString("View/Galaxy/GalaxyFleet/MaxSmoothingFactor");

    private static readonly StaticString MinSpeedMultiplierInfluencingSmoothRegistryKey = new StaticString("View/Galaxy/GalaxyFleet/MinSpeedMultiplierInfluencingSmooth");

    private static readonly StaticString MaxSpeedMultiplierInfluencingSmoothRegistryKey = new StaticString("View/Galaxy/GalaxyFleet/MaxSpeedMultiplierInfluencingSmooth");

    /// <summary>
    /// Child names looked up under the instantiated visual's root in UpdateVisual; if a child is
    /// absent, its field stays null and the effect helpers skip it.
    /// </summary>
    private static readonly string EngineStartAnimationObjectName = "FX_Warp";

    private static readonly string MoveAnimationObjectName = "FX_Reactor_On_Lane";

    /// <summary>
    /// Suffixes appended to a module name to fetch three curves in FlyModuleToEntity: the share of
    /// the way to the target, the height above the straight line, and the offset toward the camera.
    /// </summary>
    private static readonly string ModuleMovementCurveXName = "MovementTowardsTarget";

    private static readonly string ModuleMovementCurveYName = "MovementUpwards";

    private static readonly string ModuleMovementCurveZName = "MovementTowardsCamera";

    /// <summary>
    /// -1 means the shader id has not been looked up yet; the static property fills it on first
    /// access.
    /// </summary>
    private static int encodedInfoColorMaterialPropertyId = -1;

    /// <summary>
    /// Set by OnPrepareMove and cleared by OnAfterMove and ResetPosition; while set, it holds the
    /// point on the lane where the move will stop and the movement points the fleet had at its
    /// start.
    /// </summary>
    private GalaxyFleet.MoveData moveData;

    /// <summary>
    /// NotInTransition lets UpdateMove follow the simulation, InTransition plays
    /// moveTransitionData, and TransitionFinished keeps the fleet at the curve end while still
    /// following the simulation once it moves.
    /// </summary>
    private GalaxyFleet.TransitionState transitionState;

    /// <summary>
    /// Non-null exactly while IsPlayingTransition is true; a lane-start transition keeps its data
    /// after reaching the end, until OnPrepareMove or ResetPosition calls StopTransition.
    /// </summary>
    private GalaxyFleet.MoveTransitionData moveTransitionData;

    /// <summary>
    /// Smoothing range read from the registry; GetMoveSmoothingFactor blends between the two ends.
    /// </summary>
    private float minSmoothFactor;

    private float maxSmoothFactor;

    /// <summary>
    /// Speed-multiplier range over which the smoothing factor moves from its minimum to its
    /// maximum; values outside it are clamped.
    /// </summary>
    private float minSpeedMultiplierForSmooth;

    private float maxSpeedMultiplierForSmooth;

    /// <summary>
    /// Four portal effect materials played by Fleet_OnPortalPrepare: the open effects at once, and
    /// the use effects at the jump time, at the departure and arrival lane starts.
    /// </summary>
    [SerializeField]
    private HxFxEvolverMaterial openDeparturePortalFxMaterial;

    [SerializeField]
    private HxFxEvolverMaterial useDeparturePortalFxMaterial;

    [SerializeField]
    private HxFxEvolverMaterial openArrivalPortalFxMaterial;

    [SerializeField]
    private HxFxEvolverMaterial useArrivalPortalFxMaterial;

    /// <summary>
    /// Posted only for the active player's own fleets: the first at departure time by
    /// PlayStartMovementSoundAtTime, the second at the portal jump by PlayTeleportDeparture.
    /// </summary>
    [SerializeField]
    private AudioMaterial fleetStartMovementAudioMaterial;

    [SerializeField]
    private AudioMaterial teleportFleetDeparture;

    /// <summary>
    /// Backing field of Fleet; assign it only through the property so that event handlers are
    /// always moved from the old fleet to the new one.
    /// </summary>
    private Fleet privateFleet;

    /// <summary>
    /// Vision-range disk taken from the children in Ignite and then reparented next to this object,
    /// so its position is set by hand wherever the fleet moves or docks.
    /// </summary>
    private DiskRenderer diskRenderer;

    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    private GalaxyFleet.ViewTypeEnum viewType;

    private IGPUColorEvolutionService colorEvolutionService;

    /// <summary>
    /// Fade speeds given to ChangeColorSlot when UpdateShipStatus switches the status colour,
    /// fadeInSpeed for the default view and fadeOutSpeed for the other view.
    /// </summary>
    [SerializeField]
    private float fadeInSpeed = 0.05f;

    [SerializeField]
    private float fadeOutSpeed = 0.05f;

    /// <summary>
    /// Slot in the GPU colour evolution service that drives the ship's status colour; -1 after
    /// Release frees it.
    /// </summary>
    private int statusColorIndex = -1;

    /// <summary>
    /// Instance of visualPrefab under this transform; UpdateVisual compares prefabs to avoid
    /// rebuilding the same visual.
    /// </summary>
    private GameObject visualObject;

    private GameObject visualPrefab;

    /// <summary>
    /// Object of the first DashedMeshRenderer in the visual; its local offset is removed when
    /// placing the fleet on a docking slot so the mesh, not the root, sits on the slot.
    /// </summary>
    private GameObject meshObject;

    /// <summary>
    /// Particle effect holders inside the visual, cleared whenever the visual is destroyed because
    /// they are destroyed with it.
    /// </summary>
    private GameObject startEngineAnimationObject;

    private GameObject moveAnimationObject;

    /// <summary>
    /// OnVisibilityChanged is raised only when IsLabelVisible flips; OnUsedPortal is raised after
    /// the fleet has been moved to the arrival side of a portal.
    /// </summary>
    public event EventHandler OnVisibilityChanged;

    public event EventHandler OnUsedPortal;

    /// <summary>
    /// Looks up the shader id lazily on first use and caches it in the static field for all fleets.
    /// </summary>
    public static int EncodedInfoColorMaterialPropertyId
    {
        get
        {
            if (GalaxyFleet.encodedInfoColorMaterialPropertyId == -1)
            {
                GalaxyFleet.encodedInfoColorMaterialPropertyId = Shader.PropertyToID(GalaxyFleet.EncodedInfoColorPropertyName);
            }
            return GalaxyFleet.encodedInfoColorMaterialPropertyId;
        }
    }

    /// <summary>
    /// The setter first detaches every handler from the previous fleet, then attaches the same set
    /// to the new one; assigning null, as Release does, only detaches.
    /// </summary>
    public Fleet Fleet
    {
        get
        {
            return this.privateFleet;
        }
        private set
        {
            if (this.privateFleet != null)
            {
                this.privateFleet.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
                this.privateFleet.EmpireChanged -= new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
                this.privateFleet.CuriosityExplored -= new EventHandler<CuriosityExploredByFleetEventArgs>(this.Fleet_CuriosityExplored);
                this.privateFleet.MothershipReclaimStarted -= new EventHandler<MothershipReclaimStartedEventArgs>(this.Fleet_MothershipReclaimStarted);
                this.privateFleet.PlanetColonized -= new EventHandler<PlanetColonizedByFleetEventArgs>(this.Fleet_PlanetColonized);
                this.privateFleet.OnMoveToStarted -= new EventHandler<FleetMoveToStartedEventArgs>(this.Fleet_OnMoveToStarted);
                this.privateFleet.OnMoveToFinished -= new EventHandler(this.Fleet_OnMoveToFinished);
                this.privateFleet.OnPortalPrepare -= new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalPrepare);
                this.privateFleet.OnPortalUsed -= new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalUsed);
                this.privateFleet.Visibility.OnLayerChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.EntityVisibility_OnLayerChanged);
                this.privateFleet.VisualChanged -= new EventHandler(this.Fleet_VisualChanged);
                this.privateFleet.CompositionChanged -= new EventHandler(this.Fleet_CompositionChanged);
				this.privateFleet.Teleported -= new EventHandler(this.Fleet_Teleported);
			}
            this.privateFleet = value;
            if (this.privateFleet != null)
            {
                this.privateFleet.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
                this.privateFleet.EmpireChanged += new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
                this.privateFleet.CuriosityExplored += new EventHandler<CuriosityExploredByFleetEventArgs>(this.Fleet_CuriosityExplored);
                this.privateFleet.MothershipReclaimStarted += new EventHandler<MothershipReclaimStartedEventArgs>(this.Fleet_MothershipReclaimStarted);
                this.privateFleet.PlanetColonized += new EventHandler<PlanetColonizedByFleetEventArgs>(this.Fleet_PlanetColonized);
                this.privateFleet.OnMoveToStarted += new EventHandler<FleetMoveToStartedEventArgs>(this.Fleet_OnMoveToStarted);
                this.privateFleet.OnMoveToFinished += new EventHandler(this.Fleet_OnMoveToFinished);
                this.privateFleet.OnPortalPrepare += new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalPrepare);
                this.privateFleet.OnPortalUsed += new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalUsed);
                this.privateFleet.Visibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.EntityVisibility_OnLayerChanged);
                this.privateFleet.VisualChanged += new EventHandler(this.Fleet_VisualChanged);
                this.privateFleet.CompositionChanged += new EventHandler(this.Fleet_CompositionChanged);
				this.privateFleet.Teleported += new EventHandler(this.Fleet_Teleported);
			}
        }
    }

    /// <summary>
    /// Set only by RefreshVisibility and kept in step with registration in
    /// IVisibleGalaxyFleetRepositoryService.
    /// </summary>
    public bool IsLabelVisible { get; private set; }

    /// <summary>
    /// Maps to this GameObject's active flag, so hiding the mesh deactivates the whole object;
    /// Unity does not call FixedUpdate on inactive objects, so UpdateMove pauses and the transform
    /// can be stale when shown again.
    /// </summary>
    public bool IsMeshVisible
    {
        get
        {
            return this.gameObject.activeSelf;
        }
        set
        {
            this.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// True whenever transition data exists, including the TransitionFinished state where the curve
    /// has already been completed.
    /// </summary>
    public bool IsPlayingTransition
    {
        get
        {
            return this.moveTransitionData != null;
        }
    }

    public bool IsTransitionFinished
    {
        get
        {
            return this.transitionState == GalaxyFleet.TransitionState.TransitionFinished;
        }
    }

    /// <summary>
    /// A fleet that is in orbit in the simulation but still flying its arc to the slot counts as
    /// not docked, which keeps its label shown until the arc is done.
    /// </summary>
    public bool IsVisuallyDocked
    {
        get
        {
            return this.Fleet.Position.IsInOrbit && !this.IsPlayingTransition;
        }
    }

    /// <summary>
    /// The setter only pushes a colour change when the value really changes.
    /// </summary>
    public GalaxyFleet.ViewTypeEnum ViewType
    {
        get
        {
            return this.viewType;
        }
        set
        {
            if (this.viewType != value)
            {
                this.viewType = value;
                this.UpdateShipStatus(this.viewType);
            }
        }
    }

    /// <summary>
    /// Order matters: base.Ignite first, then the Fleet cast, which throws if the entity is another
    /// kind, then the disk and colour slot, because UpdateVisual encodes the slot index and
    /// RefreshVisibility drives the disk.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);
        this.Fleet = (gameEntity as Fleet);
        if (this.Fleet == null)
        {
            throw new InvalidOperationException("The game entity is not a Fleet.");
        }
        // Starts at the simulated position; a fleet in orbit is then handed to its node's docking
        // controller below.
        this.Transform.position = this.Fleet.GalaxyPosition;
        this.transitionState = GalaxyFleet.TransitionState.NotInTransition;
        this.RetrieveMovementRegistryValues();
        this.diskRenderer = this.Transform.GetComponentInChildren<DiskRenderer>();
        this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(this.playerControllerRepositoryService);
        this.playerControllerRepositoryService.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
        // The disk is renamed with the fleet GUID and moved out of this hierarchy to the same
        // parent, so it is no longer destroyed with the fleet object and Release destroys it by
        // itself.
        this.diskRenderer.transform.name = "Fleet(" + this.Fleet.GUID + ") Vision";
        this.diskRenderer.transform.parent = base.transform.parent;
        this.diskRenderer.transform.position = this.Fleet.Position.GalaxyPosition;
        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
        // Registers a white status colour slot; UpdateShipStatus later changes this same slot's
        // colour.
        this.statusColorIndex = this.colorEvolutionService.RegisterColorSlot(new Color32(255, 255, 255, 255));
        // When the fleet already orbits a node whose view exists, the node's
        // FleetDockingController docks this view; a node without a view is skipped.
        GameNode node = this.Fleet.Position.GetOrbit();
        if (node != null)
        {
            IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
            View.AssertNotNull(galaxyEntityFactoryService);
            GameObject gameObject = null;
            if (galaxyEntityFactoryService.TryGetValue(node.GUID, out gameObject))
            {
                GalaxyNode component = gameObject.GetComponent<GalaxyNode>();
                if (component != null)
                {
                    component.FleetDockingController.DockGalaxyEntity(this);
                }
            }
        }
        // Builds the visual only after statusColorIndex is set, since the encoded info colour is
        // written from it.
        this.UpdateVisual();
        this.RefreshVisibility();
    }

    /// <summary>
    /// Clearing Fleet first detaches all fleet handlers before the services and renderers they use
    /// are released.
    /// </summary>
    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        this.Fleet = null;
        // Unhooks the player-change handler added in Ignite.
        if (this.playerControllerRepositoryService != null && this.playerControllerRepositoryService != null)
        {
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
        }
        if (this.colorEvolutionService != null)
        {
            // Gives back the colour slot and marks the index as -1 so it is not freed twice.
            this.colorEvolutionService.FreeColorSlot(this.statusColorIndex);
            this.statusColorIndex = -1;
        }
        this.colorEvolutionService = null;
        if (this.CursorTarget != null)
        {
            this.CursorTarget.Release();
        }
        if (this.diskRenderer != null)
        {
            this.diskRenderer.Release();
            // The disk was reparented in Ignite, so it has to be destroyed explicitly or it would
            // stay in the scene.
            DestroyImmediate(this.diskRenderer.gameObject);
            this.diskRenderer = null;
        }
        base.Release(unbindType);
    }

    /// <summary>
    /// Asks the mapping service for the body prefab of this fleet, using the fleet's own
    /// interpreter context when it resolves one, and rebuilds only when the prefab changes; callers
    /// that need a rebuild for the same prefab, such as an empire change, first set visualPrefab to
    /// null.
    /// </summary>
    public void UpdateVisual()
    {
        IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(galaxyEntityMappingService);

        IGalaxyEntityMappingOverride mappingOverride = this.Fleet;
        InterpreterContext interpreterContext = null;
        mappingOverride.TryResolve(out interpreterContext);

        GameObject prefab = galaxyEntityMappingService.GetPrefab(this.Fleet, "ClassGarrisonFleet.Body", interpreterContext);

        // Same prefab: returns before touching colours, so colours are only rewritten when a new
        // visual is built.
        if (prefab == this.visualPrefab)
        {
            return;
        }
        // Drops the old visual and the effect objects that lived inside it before the new one is
        // made.
        if (this.visualObject != null)
        {
            DestroyImmediate(this.visualObject);
            this.visualObject = null;
            this.startEngineAnimationObject = null;
            this.moveAnimationObject = null;
        }
        this.visualPrefab = prefab;

        if (this.visualPrefab != null)
        {
            this.visualObject = UnityEngine.Object.Instantiate<GameObject>(this.visualPrefab);
            this.visualObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;
            Transform transform = this.visualObject.transform;
            transform.parent = this.Transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            // Uniform scale from the fleet's ScaleMultiplier property, e.g. 1.5 makes the visual
            // 1.5 times its prefab size.
            transform.localScale = Vector3.one * this.Fleet.GetPropertyValue(SimulationProperties.Fleet.ScaleMultiplier);
        }
        IPlayerControllerRepositoryService playerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(playerRepositoryService);
        Empire playerEmpire = playerRepositoryService.ActivePlayerController.Empire as Empire;
        // The active player's own fleets use the player's empire colour, other fleets use their
        // DisplayedEmpire; no empire gives white.
        Empire empire = (this.Fleet.Empire == playerEmpire) ? playerEmpire : this.Fleet.DisplayedEmpire;
        Color empireColor = (empire != null) ? empire.Color : Color.white;
        // Packs the slot index into two bytes: red holds the low 8 bits and green the next 8, e.g.
        // index 300 gives red 44 and green 1.
        int lowBits = 255;
        int highBits = 65280;
        Color32 encodedInfoColor = new Color32((byte)(this.statusColorIndex & lowBits), (byte)((this.statusColorIndex & highBits) >> 8), 0, 0);
        // Includes inactive children, so renderers on disabled parts also receive the colours.
        DashedMeshRenderer[] dashedMeshRenderers = this.visualObject.GetComponentsInChildren<DashedMeshRenderer>(true);
        if (dashedMeshRenderers.Length > 0)
        {
            this.meshObject = dashedMeshRenderers[0].gameObject;
        }
        // Each renderer gets the packed slot index and the empire glow colour through its own
        // MaterialPropertyBlock.
        for (int i = 0; i < dashedMeshRenderers.Length; i++)
        {
            dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(GalaxyFleet.EncodedInfoColorMaterialPropertyId, encodedInfoColor);
            dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, empireColor);
        }
        // FindChild looks below the visual's root; when a name is not found, the matching field
        // stays null.
        Transform engineStartAnimationTransform = this.visualObject.transform.FindChild(GalaxyFleet.EngineStartAnimationObjectName);
        if (engineStartAnimationTransform != null)
        {
            this.startEngineAnimationObject = engineStartAnimationTransform.gameObject;
        }
        Transform moveAnimationTransform = this.visualObject.transform.FindChild(GalaxyFleet.MoveAnimationObjectName);
        if (moveAnimationTransform != null)
        {
            this.moveAnimationObject = moveAnimationTransform.gameObject;
        }
    }

    /// <summary>
    /// Only acts while a curve is being played; it snaps the fleet to its simulated place and then
    /// refreshes visibility for the new docked or moving state.
    /// </summary>
    public void AbortTransition()
    {
        if (this.transitionState == GalaxyFleet.TransitionState.InTransition)
        {
            this.ResetPosition();
            this.RefreshVisibility();
        }
    }

    /// <summary>
    /// Called when the docking controller releases the fleet: visibility is refreshed and, if no
    /// transition is playing, the fleet is put on the slot of the node it starts from.
    /// </summary>
    public void OnUndockFromController()
    {
        this.RefreshVisibility();
        this.SetToDockPositionIfNecessary();
    }

    /// <summary>
    /// Puts the vision disk on the orbited node; this assumes the fleet is in orbit, as GetOrbit is
    /// used without a null check.
    /// </summary>
    public void OnDockToController()
    {
        this.diskRenderer.transform.position = this.Fleet.Position.GetOrbit().GalaxyPosition;
    }

    /// <summary>
    /// Chooses the path start and movement points to draw: docked with a prepared move uses its
    /// lane destination, docked without one uses the slot position, a running lane-start curve uses
    /// its recorded start, and otherwise no start is given; -1 is passed when no movement point
    /// count applies.
    /// </summary>
    public PathfindingRendererData GeneratePathfindingRendererData()
    {
        PathfindingRendererData result = null;
        if (this.IsVisuallyDocked)
        {
            if (this.moveData != null)
            {
                result = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), this.moveData.Destination, this.moveData.MovementPointsAtStart);
            }
            else
            {
                // GetDockingSlot returns null for a null node, which leads to the branch without a
                // start position.
                DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(this.Fleet.GetGameNode());
                if (dockingSlot != null)
                {
                    Vector3 start;
                    Quaternion quaternion;
                    this.GetDockingSlotPositionAndOrientation(dockingSlot, out start, out quaternion);
                    result = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), start, -1f);
                }
                else
                {
                    result = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), null, -1f);
                }
            }
        }
        else if (this.IsPlayingTransition && this.moveTransitionData.Type == GalaxyFleet.TransitionType.TransitionToLaneStart && this.transitionState == GalaxyFleet.TransitionState.InTransition)
        {
            result = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), this.moveTransitionData.StartPositionForPathRendering, -1f);
        }
        else if (this.moveData != null)
        {
            result = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), null, this.moveData.MovementPointsAtStart);
        }
        else
        {
            result = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), null, -1f);
        }
        return result;
    }

    /// <summary>
    /// Runs each fixed step: while InTransition it moves along the Bezier curve on a time schedule,
    /// otherwise it eases toward the simulated lane position and faces along the lane.
    /// </summary>
    private void UpdateMove()
    {
        switch (this.transitionState)
        {
            case GalaxyFleet.TransitionState.InTransition:
                {
                    // A duration of zero or less ends the transition at once; an elapsed time of
                    // zero or less leaves the fleet where it is for this step.
                    double elapsed = Game.Time - this.moveTransitionData.TransitionStartTime;
                    double duration = this.moveTransitionData.TransitionEndTime - this.moveTransitionData.TransitionStartTime;
                    bool finished = duration <= 0.0;
                    if (!(finished || elapsed <= 0.0))
                    {
                        float curveLength = this.moveTransitionData.Path.CurveLength;
                        // Target distance along the curve grows linearly with time, e.g. a 2-unit
                        // curve over 1 s gives 0.5 units after 0.25 s; it is clamped to the curve.
                        float targetPathPosition = (float)(elapsed * curveLength / duration);
                        targetPathPosition = Mathf.Clamp(targetPathPosition, 0f, curveLength);
                        // Closes a share of the remaining gap set by the smoothing factor, e.g. a
                        // gap of 0.4 with factor 0.09 moves 0.036; the clamp raises tiny steps to
                        // MinTransitionSpeed times fixedDeltaTime and otherwise caps the step at
                        // the gap.
                        float gap = targetPathPosition - this.moveTransitionData.PathPosition;
                        float step = gap * this.GetMoveSmoothingFactor();
                        step = Mathf.Clamp(step, GalaxyFleet.MinTransitionSpeed * Time.fixedDeltaTime, gap);
                        float pathPosition = this.moveTransitionData.PathPosition + step;
                        this.moveTransitionData.PathPosition = pathPosition;
                        // Within MovePrecision of the curve end counts as arrival.
                        if (curveLength - pathPosition < GalaxyFleet.MovePrecision)
                        {
                            finished = true;
                        }
                        else if (pathPosition < 0f)
                        {
                            Vector3 firstControlPoint = this.moveTransitionData.Path.ControlPoints[0];
                            Vector3 fleetPositionAtTransitionStart = this.moveTransitionData.FleetPositionAtTransitionStart;
                            Vector3 normalized = (firstControlPoint - fleetPositionAtTransitionStart).normalized;
                            this.Transform.position = firstControlPoint + normalized * pathPosition;
                            this.Transform.rotation = Quaternion.LookRotation(normalized, Vector3.up);
                        }
                        else
                        {
                            Vector3 position = default(Vector3);
                            Quaternion rotation = default(Quaternion);
                            // Inside the curve, position and rotation are both read from the
                            // interpolation at the current distance.
                            this.moveTransitionData.Path.GetCurvePositionAndRotation(pathPosition, out position, out rotation);
                            this.Transform.position = position;
                            this.Transform.rotation = rotation;
                        }
                    }
                    // On arrival the fleet snaps to the last control point and the curve's final
                    // rotation; only docking transitions drop their data here, while lane-start
                    // transitions keep it in TransitionFinished until the next move is prepared.
                    if (finished)
                    {
                        this.Transform.position = this.moveTransitionData.Path.ControlPoints[this.moveTransitionData.Path.ControlPoints.Count - 1];
                        this.Transform.rotation = this.moveTransitionData.Path.FinalRotation;
                        this.transitionState = GalaxyFleet.TransitionState.TransitionFinished;
                        if (this.moveTransitionData.Type == GalaxyFleet.TransitionType.TransitionToDockingSlot)
                        {
                            this.StopTransition();
                            // After docking, IsVisuallyDocked becomes true, so visibility is
                            // recomputed to hide the label and mesh.
                            this.RefreshVisibility();
                        }
                    }
                    break;
                }
            case GalaxyFleet.TransitionState.TransitionFinished:
            case GalaxyFleet.TransitionState.NotInTransition:
                {
                    Movement movement = this.Fleet.Position.Movement;
                    View.AssertNotNull(movement);
                    // With no valid movement, the transform is left as is, e.g. at the end of a
                    // finished curve.
                    if (movement.IsValid)
                    {
                        Vector3 targetPosition = this.Fleet.Position.GalaxyPosition;
                        Vector3 currentPosition = this.Transform.position;
                        Vector3 toTarget = targetPosition - currentPosition;
                        // Farther than MovePrecision, the fleet closes a fraction of the distance
                        // each step; inside it, it snaps to the exact simulated position.
                        if (toTarget.sqrMagnitude > GalaxyFleet.MovePrecision * GalaxyFleet.MovePrecision)
                        {
                            this.Transform.position = currentPosition + toTarget * this.GetMoveSmoothingFactor();
                        }
                        else
                        {
                            this.Transform.position = this.Fleet.Position.GalaxyPosition;
                        }
                        IPositioningService positioningService = Services.GetService<IPositioningService>();
                        GalaxyPosition startPosition = positioningService.Get3DPosition(movement.Start);
                        GalaxyPosition goalPosition = positioningService.Get3DPosition(movement.Goal);
                        Vector2 laneVector = goalPosition - startPosition;
                        // Turns the lane direction into a yaw: atan2 gives the angle from the x
                        // axis and 90 minus it gives the y rotation, so a lane along +x (0°)
                        // yields 90 and one along +y (90°) yields 0.
                        float laneAngle = Mathf.Atan2(laneVector.y, laneVector.x) * Mathf.Rad2Deg;
                        this.Transform.eulerAngles = new Vector3(0f, 90f - laneAngle, 0f);
                        // The disk follows the ship while it moves.
                        this.diskRenderer.transform.position = this.Transform.position;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Handles the start of a move or portal jump: it stores the destination on the lane and, when
    /// the fleet has not left its node yet, plays the departure effects and starts or adjusts a
    /// curve from the current spot to the lane start that ends before departure.
    /// </summary>
    private void OnPrepareMove(Fleet fleet, double estimatedTimeOfDeparture, NodePosition start, NodePosition goal, float arrivalProgress)
    {
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        FleetPosition position = fleet.Position;
        Vector3 startNodePosition = positioningService.Get3DPosition(start);
        // GetMovementStartPosition with the nodes swapped gives the two ends of the drawn lane;
        // the arrival orientation for the curve faces from the start end toward the far end.
        Vector3 laneStart = positioningService.GetMovementStartPosition(start, goal);
        Vector3 laneEnd = positioningService.GetMovementStartPosition(goal, start);
        Vector3 currentPosition = this.Transform.position;
        Vector3 currentPositionForPath = laneStart;
        Quaternion rotation = this.Transform.rotation;
        Quaternion endOrientationForPath = Quaternion.LookRotation(laneEnd - laneStart, Vector3.up);
        // arrivalProgress picks the stopping point along the lane, e.g. 0.5 is its midpoint and 1
        // its far end, as portal jumps use.
        Vector3 destination = laneStart + (laneEnd - laneStart) * arrivalProgress;
        this.moveData = new GalaxyFleet.MoveData
        {
            Destination = destination,
            MovementPointsAtStart = this.Fleet.CurrentMovementPoints
        };
        // Only a move that has not started along the lane gets a departure curve; a fleet already
        // partway along just drops any transition and keeps following the simulation.
        if (!position.Movement.IsValid || position.Movement.Progress == 0f)
        {
            float startDelay = GoToFleetAction.FleetStartDelay;
            if (this.IsMeshVisible)
            {
                // Engine and reactor effects start FleetStartDelay before departure, while the
                // sound plays at departure itself; all are skipped when the mesh is hidden.
                double playAnimTime = estimatedTimeOfDeparture - (double)startDelay;
                Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayFXOnObjectAtTime(this.startEngineAnimationObject, playAnimTime), null);
                Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayFXOnObjectAtTime(this.moveAnimationObject, playAnimTime), null);
                Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayStartMovementSoundAtTime(estimatedTimeOfDeparture), null);
            }
            double time = Game.Time;
            // E.g. departure at 10 s with a start delay of 1 s ends the curve at 8.8 s, the 0.2 s
            // margin included.
            double transitionEndTime = estimatedTimeOfDeparture - TransitionTimeMargin - (double)startDelay;
            bool overrideTransition = false;
            // A running curve that ends elsewhere is replaced; one ending at the same lane start
            // is kept, and its end time is only ever moved earlier.
            if (this.IsPlayingTransition)
            {
                Vector3 transitionEnd = this.moveTransitionData.Path.ControlPoints[this.moveTransitionData.Path.ControlPoints.Count - 1];
                if (transitionEnd != currentPositionForPath)
                {
                    overrideTransition = true;
                }
                else if (transitionEndTime < this.moveTransitionData.TransitionEndTime)
                {
                    this.moveTransitionData.TransitionEndTime = transitionEndTime;
                }
            }
            if (!this.IsPlayingTransition || overrideTransition)
            {
                // A past end time becomes now, giving a zero duration that UpdateMove completes on
                // its next step.
                if (transitionEndTime < time)
                {
                    transitionEndTime = time;
                }
                IFleetTrajectoryComputingService trajectoryService = Services.GetService<IFleetTrajectoryComputingService>();
                Game.AssertNotNull(trajectoryService);
                List<Vector3> arcControlPoints = trajectoryService.ComputeControlPointsForArcAroundNode(startNodePosition, currentPosition, currentPositionForPath, rotation, endOrientationForPath, GalaxyFleet.UTurnMaxAngle, GalaxyFleet.UTurnRadius, GalaxyFleet.AngleMinPrecision);
                // Current and start positions are the same, so this curve has no run-up and starts
                // from where the fleet is.
                this.StartTransition(GalaxyFleet.TransitionType.TransitionToLaneStart, time, transitionEndTime, currentPosition, currentPosition, rotation, currentPositionForPath, endOrientationForPath, arcControlPoints, overrideTransition);
            }
            else if (this.IsTransitionFinished)
            {
                this.StopTransition();
            }
        }
        else
        {
            this.StopTransition();
        }
    }

    /// <summary>
    /// Handles the end of a move, or the arrival after a portal: once the fleet has stopped, it
    /// builds a curve either into a docking slot or to the start of the next lane, and moveData is
    /// always cleared.
    /// </summary>
    private void OnAfterMove(Fleet fleet)
    {
        Game.AssertNotNull(fleet);
        Game.Assert(fleet == this.Fleet);
        Vector3 position = this.Transform.position;
        // A fleet still in movement only gets moveData cleared.
        if (!fleet.Position.IsInMovement)
        {
            this.StopFXOnObject(this.moveAnimationObject);
            Vector3 galaxyPosition = this.Fleet.Position.GetOrbit().GalaxyPosition;
            double startTime = Game.Time;
            // Transition time is the registry base divided by the global speed multiplier, e.g. 1
            // s at multiplier 2 gives 0.5 s; a multiplier of zero or less keeps the base.
            float value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GoToFleetAction.FleetBaseTransitionTimeRegistryKey);
            float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
            if (fleetSpeedMultiplier > 0f)
            {
                value /= fleetSpeedMultiplier;
            }
            double endTime = Game.Time + (double)value;
            // The arc starts at the lane point the move was prepared for, or at the current
            // transform when no move was prepared; any gap to the current transform becomes a
            // run-up.
            Vector3 arcStartPosition = (this.moveData != null) ? this.moveData.Destination : this.Transform.position;
            Quaternion quaternion = this.Transform.rotation;
            Vector3 endPositionForPath;
            Quaternion endOrientationForPath;
            GalaxyFleet.TransitionType type;
            float transitionCost = float.PositiveInfinity;
            // Finds the first path node other than the current one and asks the pathfinding
            // service what stepping onto it costs; with no such node the cost stays infinite.
            if (fleet.Path != null && fleet.Path.PathPositions != null)
            {
                NodePosition next = NodePosition.Invalid;
                for (int i = 0; i < fleet.Path.PathPositions.Length; i++)
                {
                    NodePosition nodePosition = fleet.Path.PathPositions[i];
                    if (nodePosition != fleet.NodePosition)
                    {
                        next = nodePosition;
                        break;
                    }
                }
                if (next != NodePosition.Invalid)
                {
                    IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
                    View.AssertNotNull(pathfindingService);
                    transitionCost = pathfindingService.GetTransitionCost(fleet.GeneratePathfindingData(), fleet.NodePosition, next, fleet.Path.Settings).Cost;
                }
            }
            // Docks when the fleet was intercepted, has no path, is at its destination, has no
            // movement points left, or the next step has an infinite cost; otherwise it lines up
            // on the next lane.
            if (fleet.HasBeenIntercepted || fleet.Path == null || fleet.Path.Destination == fleet.NodePosition || this.Fleet.CurrentMovementPoints <= 0f || float.IsInfinity(transitionCost))
            {
                GameNode node = this.Fleet.Position.GetOrbit();
                DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(node);
                View.AssertNotNull(dockingSlot);
                this.GetDockingSlotPositionAndOrientation(dockingSlot, out endPositionForPath, out endOrientationForPath);
                // Turns the slot orientation by 180° around the up axis for the curve's end.
                endOrientationForPath = endOrientationForPath * Quaternion.AngleAxis(180f, Vector3.up);
                type = GalaxyFleet.TransitionType.TransitionToDockingSlot;
            }
            else
            {
                IPositioningService positioningService = Services.GetService<IPositioningService>();
                View.AssertNotNull(positioningService);
                NodePosition currentNode = fleet.Position.NodePosition;
                NodePosition farNode;
                // When Path.Next is invalid, the destination is the far end used for the lane.
                if (fleet.Path.Next == NodePosition.Invalid)
                {
                    farNode = fleet.Path.Destination;
                }
                else
                {
                    farNode = fleet.Path.Next;
                }
                endPositionForPath = positioningService.GetMovementStartPosition(currentNode, farNode);
                Vector3 movementStartPosition = positioningService.GetMovementStartPosition(farNode, currentNode);
                // The curve ends at the lane start, facing toward the other end of that lane.
                endOrientationForPath = Quaternion.LookRotation(movementStartPosition - endPositionForPath, Vector3.up);
                type = GalaxyFleet.TransitionType.TransitionToLaneStart;
            }
            IFleetTrajectoryComputingService trajectoryService = Services.GetService<IFleetTrajectoryComputingService>();
            Game.AssertNotNull(trajectoryService);
            List<Vector3> additionalControlPoints = trajectoryService.ComputeControlPointsForArcAroundNode(galaxyPosition, arcStartPosition, endPositionForPath, quaternion, endOrientationForPath, GalaxyFleet.UTurnMaxAngle, GalaxyFleet.UTurnRadius, GalaxyFleet.AngleMinPrecision);
            // Passes the current transform as the place the run-up starts from, so a fleet away
            // from arcStartPosition first flies a straight line to it.
            this.StartTransition(type, startTime, endTime, position, arcStartPosition, quaternion, endPositionForPath, endOrientationForPath, additionalControlPoints, false);
        }
        this.moveData = null;
    }

    /// <summary>
    /// Drops any transition and prepared move, then puts the fleet on its docking slot when in
    /// orbit, or on its simulated lane position facing along the lane, moving the disk with it in
    /// both cases.
    /// </summary>
    private void ResetPosition()
    {
        Fleet fleet = this.Fleet;
        Game.AssertNotNull(fleet);
        this.StopTransition();
        this.moveData = null;
        this.Transform.position = this.Fleet.GalaxyPosition;
        if (fleet.Position.IsInOrbit)
        {
            DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(this.Fleet.Position.GetOrbit());
            View.AssertNotNull(dockingSlot);
            Vector3 slotPosition;
            Quaternion quaternion;
            this.GetDockingSlotPositionAndOrientation(dockingSlot, out slotPosition, out quaternion);
            this.Transform.position = slotPosition;
            this.Transform.rotation = quaternion;
            this.diskRenderer.transform.position = fleet.Position.GetOrbit().GalaxyPosition;
        }
        else
        {
            Movement movement = fleet.Position.Movement;
            View.AssertNotNull(movement);
            // Outside orbit, the fleet is expected to have a valid movement.
            View.Assert(movement.IsValid);
            IPositioningService positioningService = Services.GetService<IPositioningService>();
            GalaxyPosition position = positioningService.Get3DPosition(movement.Start);
            GalaxyPosition goalPosition = positioningService.Get3DPosition(movement.Goal);
            Vector2 laneVector = goalPosition - position;
            float laneAngle = Mathf.Atan2(laneVector.y, laneVector.x) * Mathf.Rad2Deg;
            this.Transform.eulerAngles = new Vector3(0f, 90f - laneAngle, 0f);
            this.Transform.position = fleet.GalaxyPosition;
            this.diskRenderer.transform.position = this.Transform.position;
        }
    }

    /// <summary>
    /// Builds a Bezier path through start, the extra control points and end, and records it with
    /// its time window; the distance from currentPosition to startPosition becomes a straight
    /// run-up played before the curve.
    /// </summary>
    private void StartTransition(GalaxyFleet.TransitionType transitionType, double startTime, double endTime, Vector3 currentPosition, Vector3 startPosition, Quaternion startOrientation, Vector3 endPosition, Quaternion endOrientation, List<Vector3> additionalControlPoints = null, bool overrideOldTransition = false)
    {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        List<SerializableVector3> pathControlPoints = new List<SerializableVector3>();
        pathControlPoints.Add(new SerializableVector3(startPosition));
        if (additionalControlPoints != null)
        {
            for (int i = 0; i < additionalControlPoints.Count; i++)
            {
                pathControlPoints.Add(new SerializableVector3(additionalControlPoints[i]));
            }
        }
        pathControlPoints.Add(new SerializableVector3(endPosition));
        BezierPathDetailedInterpolation bezierPathDetailedInterpolation = new BezierPathDetailedInterpolation();
        // The start and end orientations are given to the path; the assert checks the construction
        // parameters before the curve is built.
        bezierPathDetailedInterpolation.SetConstructionParameters(pathControlPoints, GalaxyFleet.BezierPathPrecision, startOrientation, endOrientation);
        View.Assert(bezierPathDetailedInterpolation.AreConstructionParametersValid);
        bezierPathDetailedInterpolation.BuildCurve();
        // Run-ups shorter than MovePrecision are ignored so the curve starts at once.
        float runUpLength = (startPosition - currentPosition).magnitude;
        if (runUpLength < GalaxyFleet.MovePrecision)
        {
            runUpLength = 0f;
        }
        // A curve that replaces another records no start for path rendering, so
        // GeneratePathfindingRendererData passes null then.
        GalaxyPosition? startPositionForPathRendering = null;
        if (!overrideOldTransition)
        {
            startPositionForPathRendering = new GalaxyPosition?(startPosition);
        }
        this.moveTransitionData = new GalaxyFleet.MoveTransitionData
        {
            Type = transitionType,
            Path = bezierPathDetailedInterpolation,
            PathPosition = -runUpLength,
            FleetPositionAtTransitionStart = currentPosition,
            TransitionStartTime = startTime,
            TransitionEndTime = endTime,
            StartPositionForPathRendering = startPositionForPathRendering
        };
        this.transitionState = GalaxyFleet.TransitionState.InTransition;
    }

    /// <summary>
    /// Clearing the data and state together keeps IsPlayingTransition and transitionState
    /// consistent.
    /// </summary>
    private void StopTransition()
    {
        this.moveTransitionData = null;
        this.transitionState = GalaxyFleet.TransitionState.NotInTransition;
    }

    /// <summary>
    /// Reads the smoothing and speed-multiplier ranges once in Ignite; later registry changes have
    /// no effect on an already ignited fleet.
    /// </summary>
    private void RetrieveMovementRegistryValues()
    {
        this.minSmoothFactor = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MinSmoothingFactorRegistryKey, 0.09f);
        this.maxSmoothFactor = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MaxSmoothingFactorRegistryKey, 0.5f);
        this.minSpeedMultiplierForSmooth = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MinSpeedMultiplierInfluencingSmoothRegistryKey, 1f);
        this.maxSpeedMultiplierForSmooth = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MaxSpeedMultiplierInfluencingSmoothRegistryKey, 5f);
    }

    /// <summary>
    /// Maps the global speed multiplier onto the smoothing range through a squared ratio, e.g. with
    /// defaults a multiplier of 3 gives ratio 0.5, squared 0.25, and factor 0.09 + 0.41 × 0.25 =
    /// 0.1925; multipliers of 1 or less give the minimum.
    /// </summary>
    private float GetMoveSmoothingFactor()
    {
        float speedMultiplier = FleetAction.FleetSpeedMultiplier;
        if (speedMultiplier <= 1f)
        {
            speedMultiplier = 1f;
        }
        float speedRatio = Mathf.Clamp((speedMultiplier - this.minSpeedMultiplierForSmooth) / (this.maxSpeedMultiplierForSmooth - this.minSpeedMultiplierForSmooth), 0f, 1f);
        speedRatio *= speedRatio;
        return Mathf.Lerp(this.minSmoothFactor, this.maxSmoothFactor, speedRatio);
    }

    /// <summary>
    /// Returns null for a null node; otherwise the node's view must exist, and its docking
    /// controller provides the slot assigned to this fleet.
    /// </summary>
    private DockingSlotCursorTarget GetDockingSlot(GameNode node)
    {
        DockingSlotCursorTarget result = null;
        if (node != null)
        {
            IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
            View.AssertNotNull(galaxyEntityFactoryService);
            GameObject gameObject = null;
            galaxyEntityFactoryService.TryGetValue(node.GUID, out gameObject);
            View.AssertNotNull(gameObject);
            GalaxyNode component = gameObject.GetComponent<GalaxyNode>();
            View.AssertNotNull(component);
            result = component.FleetDockingController.GetDockingSlotForFleet(this.Fleet, true);
        }
        return result;
    }

    /// <summary>
    /// Puts the root so that the mesh object lands on the slot: the mesh's local offset is negated,
    /// turned into slot space and added to the slot position, e.g. a mesh 0.1 ahead on local z puts
    /// the root 0.1 behind the slot; orientation is the slot's rotation.
    /// </summary>
    private void GetDockingSlotPositionAndOrientation(DockingSlotCursorTarget dockingSlot, out Vector3 position, out Quaternion orientation)
    {
        Game.AssertNotNull(dockingSlot);
        position = Vector3.zero;
        orientation = Quaternion.identity;
        if (this.meshObject != null)
        {
            Vector3 meshOffset = -this.meshObject.transform.localPosition;
            meshOffset = dockingSlot.transform.TransformVector(meshOffset);
            position = dockingSlot.transform.position + meshOffset;
            orientation = dockingSlot.transform.rotation;
        }
        else
        {
            // Without a mesh object, zero and identity are returned and an error is logged.
            View.LogError("No mesh object defined for galaxy fleet, cannot retrieve docking position", new object[0]);
        }
    }

    /// <summary>
    /// Waits until the given game time, then, if the mesh is visible, fast-forwards each particle
    /// system by the time it is late and plays it, e.g. starting 0.1 s late simulates 0.1 s first;
    /// a null object does nothing.
    /// </summary>
    private IEnumerator PlayFXOnObjectAtTime(GameObject gameObject, double playAnimTime)
    {
        if (gameObject != null)
        {
            while (Game.Time < playAnimTime)
            {
                yield return null;
            }
            if (this.IsMeshVisible)
            {
                float time = (float)(Game.Time - playAnimTime);
                ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems != null)
                {
                    for (int i = 0; i < particleSystems.Length; i++)
                    {
                        particleSystems[i].Simulate(time);
                        particleSystems[i].Play();
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Waits until the given game time, then adds one HxFx particle with the material's evolver at
    /// the position, facing the direction, with world up as its up vector.
    /// </summary>
    private IEnumerator PlayHXFXAtTime(HxFxEvolverMaterial hxFxMaterial, Vector3 position, Vector3 direction, double playAnimTime)
    {
        if (base.gameObject != null)
        {
            while (Game.Time < playAnimTime)
            {
                yield return null;
            }
            IHxFxSystem hxFxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(0);
            HxFxSystemComponentShurikenNewParticle particleAdder = hxFxSystem.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();
            HxShurikenNewParticle startPortalParticle = HxShurikenNewParticle.CreateDefaultHxShurikenNewParticle();
            startPortalParticle.EvolverMaterialIndex = hxFxMaterial.Index;
            startPortalParticle.UniqueId = particleAdder.GetNewParticleUniqueId();
            startPortalParticle.Pos = position;
            startPortalParticle.Direction = direction;
            startPortalParticle.Up = Vector3.up;
            particleAdder.AddParticle(startPortalParticle, 0f, hxFxMaterial.Evolver);
        }
        yield break;
    }

    /// <summary>
    /// Waits for the departure time, then posts the start sound only if the emitter is initialized
    /// and the fleet belongs to the active player's empire.
    /// </summary>
    private IEnumerator PlayStartMovementSoundAtTime(double playTime)
    {
        AudioEmitter emitter = base.GetComponent<AudioEmitter>();
        if (emitter != null && this.fleetStartMovementAudioMaterial != null)
        {
            while (Game.Time < playTime)
            {
                yield return null;
            }
            if (emitter.Initialized)
            {
                IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
                if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.Empire == this.Fleet.Empire)
                {
                    emitter.PostEvent(this.fleetStartMovementAudioMaterial);
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Same timing and ownership rules as the start sound, for the portal departure sound.
    /// </summary>
    private IEnumerator PlayTeleportDeparture(double playTeleportTime)
    {
        AudioEmitter emitter = base.GetComponent<AudioEmitter>();
        if (emitter != null && this.teleportFleetDeparture != null)
        {
            while (Game.Time < playTeleportTime)
            {
                yield return null;
            }
            if (emitter.Initialized)
            {
                IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
                if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.Empire == this.Fleet.Empire)
                {
                    emitter.PostEvent(this.teleportFleetDeparture);
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Stops the particle systems under the object, but only while the mesh is visible.
    /// </summary>
    private void StopFXOnObject(GameObject gameObject)
    {
        if (gameObject != null && this.IsMeshVisible)
        {
            ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
            if (particleSystems != null)
            {
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    particleSystems[i].Stop();
                }
            }
        }
    }

    /// <summary>
    /// Passes the lane ends and the arrival progress from the event to OnPrepareMove; the movement
    /// is asserted to be valid already.
    /// </summary>
    private void Fleet_OnMoveToStarted(object sender, FleetMoveToStartedEventArgs e)
    {
        Fleet fleet = e.Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);
        View.Assert(fleet.Position.Movement.IsValid);
        FleetPosition position = fleet.Position;
        this.OnPrepareMove(fleet, e.EstimatedTimeOfDeparture, position.Movement.Start, position.Movement.Goal, e.MovementProgressAtArrival);
    }

    /// <summary>
    /// The finishing fleet is taken from the sender and checked against the bound fleet.
    /// </summary>
    private void Fleet_OnMoveToFinished(object sender, EventArgs e)
    {
        Fleet fleet = sender as Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);
        this.OnAfterMove(fleet);
    }

    /// <summary>
    /// Jumps the view to the arrival lane start facing along the lane, clears trails so no streak
    /// is drawn across the jump, moves the disk there, then lets OnAfterMove choose docking or the
    /// next lane before OnUsedPortal is raised.
    /// </summary>
    private void Fleet_OnPortalUsed(object sender, FleetUsedPortalEventArgs e)
    {
        Fleet fleet = e.Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        FleetPosition position = fleet.Position;
        Vector3 departureLaneStart = positioningService.GetMovementStartPosition(e.Start, e.Goal);
        Vector3 arrivalLaneStart = positioningService.GetMovementStartPosition(e.Goal, e.Start);
        GalaxyPosition startPosition = positioningService.Get3DPosition(e.Start);
        GalaxyPosition goalPosition = positioningService.Get3DPosition(e.Goal);
        Vector2 laneVector = goalPosition - startPosition;
        float laneAngle = Mathf.Atan2(laneVector.y, laneVector.x) * Mathf.Rad2Deg;
        this.Transform.position = arrivalLaneStart;
        this.Transform.eulerAngles = new Vector3(0f, 90f - laneAngle, 0f);
        TrailRenderer[] trailRenderers = base.GetComponentsInChildren<TrailRenderer>();
        for (int i = 0; i < trailRenderers.Length; i++)
        {
            trailRenderers[i].Clear();
        }
        this.diskRenderer.transform.position = this.Transform.position;
        this.diskRenderer.ForceDiskPosition();
        this.OnAfterMove(fleet);
        if (this.OnUsedPortal != null)
        {
            this.OnUsedPortal(this, new EventArgs());
        }
    }

    /// <summary>
    /// Puts the fleet on its slot if no curve is playing, prepares a move to the far lane end,
    /// refreshes visibility and, when the mesh is shown, plays the portal-opening effects now and
    /// the portal-use effects and sound at the jump time.
    /// </summary>
    private void Fleet_OnPortalPrepare(object sender, FleetUsedPortalEventArgs e)
    {
        Fleet fleet = e.Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);
        this.SetToDockPositionIfNecessary();
        this.OnPrepareMove(fleet, e.Time, e.Start, e.Goal, 1f);
        this.RefreshVisibility();
        if (this.IsMeshVisible)
        {
            IPositioningService positioningService = Services.GetService<IPositioningService>();
            Game.AssertNotNull(positioningService);
            Vector3 startPosition = positioningService.Get3DPosition(e.Start);
            Vector3 goalPosition = positioningService.Get3DPosition(e.Goal);
            Vector3 departureLaneStart = positioningService.GetMovementStartPosition(e.Start, e.Goal);
            Vector3 arrivalLaneStart = positioningService.GetMovementStartPosition(e.Goal, e.Start);
            // The departure effects face toward the arrival side and the arrival effects face back
            // toward the departure side.
            Vector3 direction = (arrivalLaneStart - departureLaneStart).normalized;
            Vector3 reverseDirection = (departureLaneStart - arrivalLaneStart).normalized;
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.openDeparturePortalFxMaterial, departureLaneStart, direction, Game.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.openArrivalPortalFxMaterial, arrivalLaneStart, reverseDirection, Game.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.useDeparturePortalFxMaterial, departureLaneStart, direction, e.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.useArrivalPortalFxMaterial, arrivalLaneStart, reverseDirection, e.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayTeleportDeparture(e.Time), null);
        }
    }

    /// <summary>
    /// Does nothing while a transition plays; otherwise it uses the movement start node for a
    /// moving fleet or the orbited node, and places the fleet on that node's docking slot.
    /// </summary>
    private void SetToDockPositionIfNecessary()
    {
        if (!this.IsPlayingTransition)
        {
            IPositioningService positioningService = Services.GetService<IPositioningService>();
            View.AssertNotNull(positioningService);
            GameNode node;
            if (this.Fleet.Position.Movement.IsValid)
            {
                node = positioningService.GetGameNode(this.Fleet.Position.Movement.Start);
            }
            else
            {
                node = this.Fleet.Position.GetOrbit();
            }
            View.AssertNotNull(node);
            DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(node);
            Vector3 slotPosition;
            Quaternion quaternion;
            this.GetDockingSlotPositionAndOrientation(dockingSlot, out slotPosition, out quaternion);
            this.Transform.position = slotPosition;
            this.Transform.rotation = quaternion;
        }
    }

    /// <summary>
    /// Simulation property refreshes may change vision range or activity, so the disk is updated.
    /// </summary>
    private void Fleet_Refreshed(object sender)
    {
        this.UpdateVisionRange();
    }

    /// <summary>
    /// Forces a rebuild so the glow colour follows the new empire; a change to no empire keeps the
    /// old visual.
    /// </summary>
    private void Fleet_EmpireChanged(object sender, EventArgs e)
    {
        if (this.Fleet.Empire != null)
        {
            this.visualPrefab = null;
            this.UpdateVisual();
        }
    }

    /// <summary>
    /// Shown only when the player can see the fleet and the planet's view is active; the module
    /// flight coroutine is started on the planet's entity with the event's start and end times.
    /// </summary>
    private void Fleet_PlanetColonized(object sender, PlanetColonizedByFleetEventArgs e)
    {
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }
        View.Assert(this.Fleet.Position.IsInOrbit, "{0} cannot show the colonization feedback as it is not docked.", new object[0]);
        GalaxyEntity galaxyEntity = GalaxyEntity.GetGalaxyEntity(e.Planet);
        if (!galaxyEntity.gameObject.activeInHierarchy)
        {
            return;
        }
        Cyrotor.Unity.UnityCoroutine.StartCoroutine(galaxyEntity, this.FlyModuleToEntity("ColonizationModule", galaxyEntity.transform, e.StartTime, e.EndTime), null);
    }

    /// <summary>
    /// Same checks as colonization, but a fleet not in orbit only logs a warning and shows nothing.
    /// </summary>
    private void Fleet_CuriosityExplored(object sender, CuriosityExploredByFleetEventArgs e)
    {
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }
        if (!this.Fleet.Position.IsInOrbit)
        {
            View.LogWarning("{0} cannot show the colonization feedback as it is not docked.", new object[]
            {
                this.Fleet
            });
            return;
        }
        GalaxyEntity galaxyEntity = GalaxyEntity.GetGalaxyEntity(e.Curiosity.CuriosityController);
        if (!galaxyEntity.gameObject.activeInHierarchy)
        {
            return;
        }
        Transform targetTransform = galaxyEntity.transform;
        Cyrotor.Unity.UnityCoroutine.StartCoroutine(galaxyEntity, this.FlyModuleToEntity("ExpeditionProbe", targetTransform, e.StartTime, e.EndTime), null);
    }

    /// <summary>
    /// Also needs the node to have a wrecked mothership cursor target, whose feedback target is
    /// where the probe flies.
    /// </summary>
    private void Fleet_MothershipReclaimStarted(object sender, MothershipReclaimStartedEventArgs e)
    {
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }
        View.Assert(this.Fleet.Position.IsInOrbit, "{0} cannot show the colonization feedback as it is not docked.", new object[0]);
        GalaxyNode galaxyNode = GalaxyEntity.GetGalaxyEntity(e.WreckedMothership.GameNode) as GalaxyNode;
        if (!galaxyNode.gameObject.activeInHierarchy || !galaxyNode.WreckedMothershipCursorTarget)
        {
            return;
        }
        Transform transform = galaxyNode.WreckedMothershipCursorTarget.FeedbackTarget;
        Cyrotor.Unity.UnityCoroutine.StartCoroutine(galaxyNode, this.FlyModuleToEntity("MothershipProbe", transform, e.StartTime, e.EndTime), null);
    }

    /// <summary>
    /// Visual and composition changes rebuild only if the mapped prefab differs.
    /// </summary>
    private void Fleet_VisualChanged(object sender, EventArgs e)
    {
        this.UpdateVisual();
    }

    private void Fleet_CompositionChanged(object sender, EventArgs e)
    {
        this.UpdateVisual();
    }

	/// <summary>
	/// Forces the disk to its position, snaps the fleet to its new simulated place and refreshes
	/// visibility.
	/// </summary>
	private void Fleet_Teleported(object sender, EventArgs e)
	{
		if (this.diskRenderer != null)
		{
			this.diskRenderer.ForceDiskPosition();
		}
		this.ResetPosition();
		this.RefreshVisibility();
	}

	/// <summary>
	/// Visibility depends on the active player's empire, so it is recomputed; a fleet whose label
	/// has just appeared is snapped into place, and privateering fleets get a forced rebuild so
	/// their displayed empire colour is applied.
	/// </summary>
	private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        bool isLabelVisible = this.IsLabelVisible;
        this.RefreshVisibility();
        if (this.IsLabelVisible && !isLabelVisible)
        {
            this.ResetPosition();
        }
        if (this.Fleet != null && this.Fleet.IsPrivateering)
        {
            this.visualPrefab = null;
            this.UpdateVisual();
        }
    }

    /// <summary>
    /// A fleet becoming at least Marked while its label is hidden is snapped to its simulated place
    /// first, so it does not appear at a stale position.
    /// </summary>
    private void EntityVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        MajorEmpire majorEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
        if (this.Fleet.Visibility[majorEmpire] >= EntityVisibility.Layer.Marked && !this.IsLabelVisible)
        {
            this.ResetPosition();
        }
        this.RefreshVisibility();
    }

    /// <summary>
    /// Shows the label when the fleet is not visually docked and at least Marked for the active
    /// player, and the mesh only at Visible; registration, the change event and the disk follow
    /// these flags, and the vision range is updated last.
    /// </summary>
    private void RefreshVisibility()
    {
        MajorEmpire majorEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
        if (!this.IsVisuallyDocked && this.Fleet.Visibility[majorEmpire] >= EntityVisibility.Layer.Marked)
        {
            if (!this.IsLabelVisible)
            {
                this.IsLabelVisible = true;
                IVisibleGalaxyFleetRepositoryService visibleGalaxyFleetRepositoryService = Services.GetService<IVisibleGalaxyFleetRepositoryService>();
                View.AssertNotNull(visibleGalaxyFleetRepositoryService);
                visibleGalaxyFleetRepositoryService.Register(this);
                this.NotifyVisibilityChanged();
            }
            this.IsMeshVisible = (this.Fleet.Visibility[majorEmpire] >= EntityVisibility.Layer.Visible);
        }
        else
        {
            if (this.IsLabelVisible)
            {
                this.IsLabelVisible = false;
                IVisibleGalaxyFleetRepositoryService visibleFleetRepositoryService = Services.GetService<IVisibleGalaxyFleetRepositoryService>();
                View.AssertNotNull(visibleFleetRepositoryService);
                visibleFleetRepositoryService.Unregister(this);
                this.NotifyVisibilityChanged();
            }
            this.IsMeshVisible = false;
        }
        this.diskRenderer.gameObject.SetActive(this.IsMeshVisible);
        this.UpdateVisionRange();
    }

    /// <summary>
    /// Waits until the start time, then flies a module prefab from the fleet's slot or position to
    /// the target along three database curves, opens its feedback group at the target, shrinks its
    /// mesh over 0.5 s and destroys it later.
    /// </summary>
    private IEnumerator FlyModuleToEntity(string moduleName, Transform targetTransform, double startTime, double endTime)
    {
        // The target's position and x scale are read when the coroutine starts, before the wait.
        Vector3 endPosition = targetTransform.position;
        float targetLocalScaleX = targetTransform.localScale.x;
        while (Game.Time < startTime)
        {
            yield return null;
        }
        // Visibility is checked again after the wait, since it may have changed.
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            yield break;
        }
        double duration = endTime - startTime;
        ICameraService cameraService = Services.GetService<ICameraService>();
        View.AssertNotNull(cameraService);
        Vector3 cameraDirection = -cameraService.Camera.transform.forward;
        Vector3 startPosition;
        if (this.IsVisuallyDocked)
        {
            DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(this.Fleet.Position.GetOrbit());
            Game.AssertNotNull(dockingSlot);
            startPosition = dockingSlot.transform.position;
        }
        else
        {
            startPosition = this.Transform.position;
        }
        Vector3 movement = endPosition - startPosition;
        // The curves are looked up with the module name before the enemy prefix is added, so
        // friendly and enemy modules share the same curves.
        IDatabase<Cyrotor.Unity.Framework.AnimationCurve> curvesDatabase = Databases.GetDatabase<Cyrotor.Unity.Framework.AnimationCurve>(false);
        View.AssertNotNull(curvesDatabase);
        Cyrotor.Unity.Framework.AnimationCurve animationCurveX;
        bool result = curvesDatabase.TryGetValue(moduleName + GalaxyFleet.ModuleMovementCurveXName, out animationCurveX);
        Game.Assert(result, "Could not retrieve AnimationCurve '{0}", new object[]
        {
            moduleName + GalaxyFleet.ModuleMovementCurveXName
        });
        Cyrotor.Unity.Framework.AnimationCurve animationCurveY;
        result = curvesDatabase.TryGetValue(moduleName + GalaxyFleet.ModuleMovementCurveYName, out animationCurveY);
        Game.Assert(result, "Could not retrieve AnimationCurve '{0}", new object[]
        {
            moduleName + GalaxyFleet.ModuleMovementCurveYName
        });
        Cyrotor.Unity.Framework.AnimationCurve animationCurveZ;
        result = curvesDatabase.TryGetValue(moduleName + GalaxyFleet.ModuleMovementCurveZName, out animationCurveZ);
        Game.Assert(result, "Could not retrieve AnimationCurve '{0}", new object[]
        {
            moduleName + GalaxyFleet.ModuleMovementCurveZName
        });
        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(mappingService);
        // Enemy fleets use the prefab named with an "Enemy" prefix.
        if (this.Fleet.Empire != Gui.PlayerEmpire)
        {
            moduleName = "Enemy" + moduleName;
        }
        GameObject moduleObject = mappingService.Instantiate("Class" + moduleName);
        moduleObject.name = mappingService.LastInstanciedObjectAssetName;
        Transform moduleTransform = moduleObject.transform;
        moduleTransform.parent = base.transform.parent;
        moduleTransform.position = startPosition;
        IPlayerControllerRepositoryService playerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(playerRepositoryService);
        Empire playerEmpire = playerRepositoryService.ActivePlayerController.Empire as Empire;
        Empire empire = (this.Fleet.Empire == playerEmpire) ? playerEmpire : this.Fleet.DisplayedEmpire;
        Color empireColor = Color.white;
        if (empire != null)
        {
            empireColor = empire.Color;
        }
        int lowBits = 255;
        int highBits = 65280;
        // Same two-byte slot encoding as UpdateVisual, so the module shares the fleet's status
        // colour.
        Color32 encodedInfoColor = new Color32((byte)(this.statusColorIndex & lowBits), (byte)((this.statusColorIndex & highBits) >> 8), 0, 0);
        DashedMeshRenderer[] dashedMeshRenderers = moduleObject.GetComponentsInChildren<DashedMeshRenderer>(true);
        for (int i = 0; i < dashedMeshRenderers.Length; i++)
        {
            dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(GalaxyFleet.EncodedInfoColorMaterialPropertyId, encodedInfoColor);
            dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, empireColor);
        }
        // Position is start plus the movement scaled by curve X, plus up times curve Y, plus the
        // camera direction times curve Z; e.g. from 10 s to 12 s, 11 s evaluates the curves at
        // 0.5. The module faces its step direction before moving.
        while (Game.Time < endTime)
        {
            float ratio = (float)((Game.Time - startTime) / duration);
            SerializableVector3 serializableVector = new SerializableVector3(startPosition);
            serializableVector += movement * animationCurveX.Evaluate(ratio);
            serializableVector += Vector3.up * animationCurveY.Evaluate(ratio);
            serializableVector += cameraDirection * animationCurveZ.Evaluate(ratio);
            moduleTransform.forward = serializableVector - moduleTransform.position;
            moduleTransform.position = serializableVector;
            yield return null;
        }
        // Snaps to the exact target in case the last frame stopped short, or no frame ran because
        // start and end times were equal.
        moduleTransform.position = endPosition;
        GalaxyFleetActionModule galaxyFleetActionModule = moduleTransform.GetComponent<GalaxyFleetActionModule>();
        View.AssertNotNull(galaxyFleetActionModule);
        galaxyFleetActionModule.FeedbackGroup.gameObject.SetActive(true);
        // The feedback offset is scaled by the target's x scale read at the start.
        galaxyFleetActionModule.FeedbackGroup.localPosition *= targetLocalScaleX;
        float disappearanceDuration = 0.5f;
        Vector3 initialScale = galaxyFleetActionModule.MeshGroup.localScale;
        while (Game.Time < endTime + (double)disappearanceDuration)
        {
            // The mesh shrinks linearly, e.g. 0.25 s after the end time it is half its initial
            // scale.
            float ratio = (float)((Game.Time - endTime) / (double)disappearanceDuration);
            galaxyFleetActionModule.MeshGroup.localScale = initialScale * (1f - ratio);
            yield return null;
        }
        galaxyFleetActionModule.MeshGroup.localScale = Vector3.zero;
        // Destroyed 3.5 s after the mesh vanishes, 4 s after the end time in total.
        UnityEngine.Object.Destroy(moduleObject, 4f - disappearanceDuration);
        yield break;
    }

    /// <summary>
    /// Draws the vision radius in the Scene view for cameras named "Default Camera" when the
    /// fleet's vision is active.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (UnityEngine.Camera.current.name == "Default Camera" && this.Fleet.VisionActive)
        {
            Gizmos.DrawWireSphere(this.Transform.position, this.Fleet.VisionRange);
        }
    }

    private void NotifyVisibilityChanged()
    {
        if (this.OnVisibilityChanged != null)
        {
            this.OnVisibilityChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Movement uses the fixed step, so the smoothing factor applies per physics step and
    /// MinTransitionSpeed is scaled by fixedDeltaTime.
    /// </summary>
    private void FixedUpdate()
    {
        this.UpdateMove();
    }

    /// <summary>
    /// Default view turns the status slot white using fadeInSpeed; the other view turns it cyan
    /// using fadeOutSpeed.
    /// </summary>
    private void UpdateShipStatus(GalaxyFleet.ViewTypeEnum viewType)
    {
        if (viewType == GalaxyFleet.ViewTypeEnum.defaultView)
        {
            this.colorEvolutionService.ChangeColorSlot(this.statusColorIndex, new Color32(255, 255, 255, 255), 0f, this.fadeInSpeed);
        }
        else
        {
            this.colorEvolutionService.ChangeColorSlot(this.statusColorIndex, new Color32(0, 255, 255, 255), 0f, this.fadeOutSpeed);
        }
    }

    /// <summary>
    /// Shows the disk only if the fleet's vision is active, the active player sees it at Visible or
    /// higher, and the player shares vision with the fleet's empire; otherwise the disk is hidden.
    /// </summary>
    private void UpdateVisionRange()
    {
        if (this.diskRenderer == null)
        {
            return;
        }
        // Without a disk or an active player controller there is nothing to update.
        if (this.playerControllerRepositoryService == null || this.playerControllerRepositoryService.ActivePlayerController == null)
        {
            return;
        }
        Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        View.AssertNotNull(empire);
        if (this.Fleet != null && this.Fleet.VisionActive && this.Fleet.Visibility[empire] >= EntityVisibility.Layer.Visible && (empire.VisionSharingBits & this.Fleet.Empire.Bits) != 0L)
        {
            float radius = this.Fleet.VisionRange;
            // Redraws only when the radius changes or the disk was hidden.
            if (this.diskRenderer.Radius != radius || this.diskRenderer.Hidden)
            {
                this.diskRenderer.Radius = radius;
                this.diskRenderer.Hidden = false;
                this.diskRenderer.Draw();
            }
            if (!this.diskRenderer.enabled)
            {
                this.diskRenderer.enabled = true;
            }
        }
        else
        {
            this.diskRenderer.Hidden = true;
        }
    }

    /// <summary>
    /// State of one playing curve; PathPosition is negative during the run-up and reaches the curve
    /// length at the end.
    /// </summary>
    private class MoveTransitionData
    {
        public GalaxyFleet.TransitionType Type;

        public BezierPathDetailedInterpolation Path;

        public float PathPosition;

        public Vector3 FleetPositionAtTransitionStart;

        public GalaxyPosition? StartPositionForPathRendering;

        public double TransitionStartTime;

        public double TransitionEndTime;
    }

    /// <summary>
    /// Created by OnPrepareMove and consumed by OnAfterMove and path rendering.
    /// </summary>
    private class MoveData
    {
        public Vector3 Destination;

        public float MovementPointsAtStart;
    }

    /// <summary>
    /// TransitionFinished means the curve end was reached while the data is kept.
    /// </summary>
    private enum TransitionState
    {
        NotInTransition,
        InTransition,
        TransitionFinished
    }

    /// <summary>
    /// Docking transitions stop themselves on arrival; lane-start transitions wait at the lane
    /// start for the next move.
    /// </summary>
    private enum TransitionType
    {
        TransitionToDockingSlot,
        TransitionToLaneStart
    }

    /// <summary>
    /// Picks the status colour that UpdateShipStatus applies when ViewType changes.
    /// </summary>
    public enum ViewTypeEnum
    {
        defaultView,
        Overview
    }
}
