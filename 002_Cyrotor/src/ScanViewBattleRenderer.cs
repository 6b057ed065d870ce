/*
 * Draws a battle's scan view as an overlay on the world camera. It shows hull markers, shot lines,
 * flotilla trajectory curves with start, end and cursor markers, range icons as text, and glyphs
 * for squadron duels. Load runs as a coroutine that waits for the camera pre-render hook service,
 * creates the command buffer and GPU buffers, attaches them to the camera and publishes the
 * renderer as a service; Unload undoes each of these steps. Other components register hulls and
 * targeting infos into dynamic slot buffers, which are mirrored into CPU arrays and uploaded to
 * GPU structured buffers. Show builds the per-battle data on its first visible call and starts a
 * fade, and OnCameraPreCull advances time and the fade, sets the global shader values and
 * re-records the command buffer on each pre-cull while the view is visible or fading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Implements the graphics service interfaces so that Load can publish the instance under
/// RendererContextIndex and other code can look it up there.
/// </summary>
public class ScanViewBattleRenderer : GalaxyViewTechniqueAncillary, IGraphicsService, IService
{
    /// <summary>
    /// True only between the end of a Load coroutine and the next Unload.
    /// </summary>
    public bool Loaded
    {
        get { return loaded; }
    }

    public CameraEvent CameraRenderingEvent
    {
        get { return cameraRenderingEvent; }
        // The command buffer is removed from the old event before the new one is stored and added
        // again, so it is never attached under two events at once. Before Load or after Unload the
        // camera is null, so only the stored event changes and Load attaches under it later.
        set
        {
            if (renderingCamera != null && commandBuffer != null)
            {
                renderingCamera.RemoveCommandBuffer(cameraRenderingEvent, commandBuffer);
            }

            cameraRenderingEvent = value;

            if (renderingCamera != null && commandBuffer != null)
            {
                renderingCamera.AddCommandBuffer(cameraRenderingEvent, commandBuffer);
            }
        }
    }

    public GalaxyEncounter GalaxyEncounter
    {
        get
        {
            // The lookup runs on first access and the result is cached. If no parent holds a
            // GalaxyEncounter, the field stays null and the search repeats on every access.
            if (this.galaxyEncounter == null)
            {
                this.galaxyEncounter = base.GetComponentInParent<GalaxyEncounter>();
            }
            return this.galaxyEncounter;
        }
    }

    public bool IsVisible
    {
        get
        {
            return isVisible;
        }
        private set
        {
            // Assigning the current value does nothing, so a repeated Show(true) does not restart
            // the fade.
            if (isVisible != value)
            {
                isVisible = value;

                animateTransition = true;
                // The fade starts from the current proportion rather than from 0 or 1, so a
                // reversal in mid-fade continues from where it is. Hiding at proportion 0.7 sets
                // start 0.7 and target 0.
                animationTransitionTimeStart = animationTransitionProportion;
                animationTransitionTimeTarget = (isVisible) ? 1.0f : 0.0f;
            }
        }
    }

    public float CurrentTime { get { return currentTime; } }

    /// <summary>
    /// Scaled frame time that drives CurrentTime. A 0.016 s frame with TimeScale 2 advances it by
    /// 0.032.
    /// </summary>
    public float DeltaTime { get { return Time.deltaTime * TimeScale; } }

    public float TimeScale = 1.0f;
    public float TargetingDeathDuration = 1.0f;
    public float OverviewPlaneHeight { get { return battleScanViewOverviewPlaneHeight; } }
    /// <summary>
    /// Seconds any fade takes. The fade speed is computed from the distance still to cover, so a
    /// fade that reverses at 0.7 also takes the full duration.
    /// </summary>
    public float AnimationTransitionDuration = 0.5f;

    /// <summary>
    /// Returns the slot index in shipHullBuffer. The caller's hull writes its data at the same
    /// index in shipHullDataBuffer and the GPU buffer. Adding past capacity grows the buffer, which
    /// fires OnHullBufferCapacityChanged to recreate the arrays. The buffer exists only after
    /// CheckResources has run, which Load does.
    /// </summary>
    public int RegisterHull(GalaxyModuleHull hull)
    {
        return shipHullBuffer.Add(hull);
    }

    /// <summary>
    /// Frees the slot and zeroes its CPU entry, which clears the visible flag, then sets the
    /// caller's index to -1 so a stale index is not kept. The GPU copy changes at the next
    /// UpdateHulls.
    /// </summary>
    public void UnregisterHull(ref int index)
    {
        shipHullBuffer.ReleaseIndex(index);
        shipHullDataBuffer[index] = new GPUHullData();
        index = -1;
    }

    /// <summary>
    /// Returns a slot index shared by shipTargetBuffer and shipTargetingDataBuffer. Growth goes
    /// through OnShipTargetBufferCapacityChanged.
    /// </summary>
    public int RegisterShipTargeting(GalaxyModuleHull.TargetInfos targeting)
    {
        return shipTargetBuffer.Add(targeting);
    }

    /// <summary>
    /// Frees the slot, zeroes its data so the slot draws nothing, and resets the caller's index to
    /// -1.
    /// </summary>
    public void UnregisterShipTargeting(ref int index)
    {
        shipTargetBuffer.ReleaseIndex(index);
        shipTargetingDataBuffer[index] = new GPUShipTargetingData();
        index = -1;
    }

    public override IEnumerator Load()
    {
        // loadCalled is set at once, so a second Load started while the first is still waiting for
        // the hook does nothing.
        if (!loadCalled)
        {
            loadCalled = true;

            // Get the service asynchronously (Load() method is a coroutine)
            var warnIndex = 0;
            var warnLoopWarning = 100;
            // Polls the service once per frame through yield return null. The warning interval
            // doubles after each warning, so warnings appear at iterations 100, 200, 400, 800 and
            // so on.
            while (this.cameraPreRenderHook == null)
            {
                this.cameraPreRenderHook = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)this.RendererContextIndex);
                if (this.cameraPreRenderHook == null)
                {
                    warnIndex++;
                    if ((warnIndex % warnLoopWarning) == 0)
                    {
                        string message = string.Empty;
                        // Builds the object's hierarchy path, root first, joined by "/" for the
                        // warning text.
                        for (Transform t = this.transform; t != null; t = t.parent)
                        {
                            if (message != string.Empty) { message = "/" + message; }
                            message = t.gameObject.name + message;
                        }
                        warnLoopWarning *= 2;
                        Cyrotor.Unity.Graphics.Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.",
                        typeof(CameraPreRenderHookHandler), this.RendererContextIndex, this.GetType(), message, warnIndex);
                    }
                    yield return null;
                }
            }

            // Fetched once without waiting, unlike the pre-render hook.
            textRenderer = Cyrotor.Unity.Graphics.Services.GetService<ITextRendererService>((int)this.RendererContextIndex);

            // This subscription drives all per-frame updates and drawing.
            cameraPreRenderHook.OnPreCullHook += this.OnCameraPreCull;
            this.renderingCamera = cameraPreRenderHook.WorldCamera;

            // Show returns early while this is null, so any Show call before Load reaches this
            // point does nothing.
            this.curvedLineRenderer = new CurvedLineRenderer(curvedLineParameters);
            this.curvedLineRenderer.Init();

            // Must come before the camera attachment, because CheckResources creates the command
            // buffer that is added next.
            this.CheckResources();

            if (this.renderingCamera != null)
            {
                this.renderingCamera.AddCommandBuffer(CameraRenderingEvent, commandBuffer);
                this.renderingCamera.AddCommandBuffer(CameraRenderingEvent, curvedLineRenderer.CommandBuffer);
            }

            // Trajectories, max DPS and squadron tracking are built on the next Show, when the
            // encounter is known.
            this.needToBuildOncePerBattleThings = true;

            // Published only after every resource exists, so the service is never found half
            // built.
            Cyrotor.Unity.Graphics.Services.AddService<ScanViewBattleRenderer>((int)this.RendererContextIndex, this);
            loaded = true;
        }
    }

    public override void Unload()
    {
        // Unload does nothing while Load is still waiting, because loaded is still false.
        if (loaded)
        {
            this.IsVisible = false;

            if (this.renderingCamera != null)
            {
                // Removed before ReleaseResources releases commandBuffer.
                this.renderingCamera.RemoveCommandBuffer(CameraRenderingEvent, commandBuffer);
                this.renderingCamera.RemoveCommandBuffer(CameraRenderingEvent, curvedLineRenderer.CommandBuffer);
            }

            if (this.cameraPreRenderHook != null)
            {
                this.cameraPreRenderHook.OnPreCullHook -= this.OnCameraPreCull;
            }

            this.renderingCamera = null;

            // Hull and targeting slot buffers are dropped here, so indices handed out before this
            // do not carry over to a later Load.
            this.ReleaseResources();

            Cyrotor.Unity.Graphics.Services.RemoveService<ScanViewBattleRenderer>((int)this.RendererContextIndex);
            this.loaded = false;
            // Resetting loadCalled lets a later Load run its setup again.
            this.loadCalled = false;
            this.currentTime = 0.0f;
        }
    }

    public void Show(bool visible)
    {
        // Returns when the visibility is unchanged, or before Load has created the curved line
        // renderer.
        if (IsVisible == visible || curvedLineRenderer == null)
        {
            return;
        }

        IsVisible = visible;

        if (needToBuildOncePerBattleThings)
        {
            // Max DPS and ship size come first, then trajectories, which need the player empire,
            // then squadrons with the camera. InitilizeSquadrons reads the galaxyEncounter field
            // directly and relies on the calls before it having filled it through the
            // GalaxyEncounter property.
            ExtractMaxTheoricalDPSAndShipSize(out theoricalMaxDPS, out maxShipSizeIndex);
            BuildTrajectories(GetPlayerEmpireIndex());
            InitilizeSquadrons(renderingCamera);

            // Must come after BuildTrajectories, because its ReleaseTrajectories call sets the
            // flag back to true.
            needToBuildOncePerBattleThings = false;
        }

        int count = trajectories.Count;

        // Lines are shown at once when showing. OnFadeOffEnd hides them when a fade-out finishes.
        if (IsVisible)
        {
            for (int i = 0; i < count; i++)
            {
                TrajectoryCurve c = trajectories[i];
                for (int j = 0; j < c.CurvedLines.Count; j++)
                {
                    if (c.CurvedLines[j].Visible == false)
                    {
                        curvedLineRenderer.ShowLine(c.CurvedLines[j]);
                    }
                }
            }
        }
        else if (animateTransition == false)
        {
            for (int i = 0; i < count; i++)
            {
                TrajectoryCurve c = trajectories[i];
                for (int j = 0; j < c.CurvedLines.Count; ++j)
                {
                    if (c.CurvedLines[j].Visible)
                    {
                        curvedLineRenderer.HideLine(c.CurvedLines[j]);
                    }
                }
            }
        }

        // Range icon text changes at once and does not follow the fade.
        for (int index = 0; index < rangeIcons.Count; index++)
        {
            rangeIcons[index].TextToRender.Visible = visible;
        }
    }

    protected override void OnDestroy()
    {
        // Unloading here releases GPU buffers and the pre-cull subscription before the component
        // goes away.
        this.Unload();
        base.OnDestroy();
    }

    [SerializeField]
    private ProceduralGeometryMaterial squadronDuelMaterial;

    [AgeLabelProperty("Assets/Fonts/System/CyrotorFont.otf")]
    [SerializeField]
    private string squadronDuelIconsText;

    [SerializeField]
    private AgeFont font;

    /// <summary>
    /// Created in InitilizeSquadrons on the first Show and used by UpdateSquadrons every visible
    /// frame.
    /// </summary>
    private ProceduralGeometryRenderer<SquadronDuelData> squadronDuelRenderer;

    private MaterialPropertyBlock materialProperties;

    private List<SquadronDuel> squadronDuels;

    /// <summary>
    /// Key for the hook and text service lookups and for publishing this renderer.
    /// </summary>
    public RendererContextIndex RendererContextIndex;

    public Mesh BackgroundMesh;
    public Mesh GridPlaneMesh;

    public Material BackgroundMaterial;
    public Material GridPlaneMaterial;
    public Material HullBaseMaterial;

    public Material TrajectoryTipMaterial;
    public Material TrajectoryCursorMaterial;
    public Material ShootLineMaterial;

    /// <summary>
    /// The four layers are packed two per Vector4 into global shader vectors on each pre-cull.
    /// </summary>
    public Layer Layer0;
    public Layer Layer1;
    public Layer Layer2;
    public Layer Layer3;

    private GalaxyEncounter galaxyEncounter;

    /// <summary>
    /// Highest ship DamagePerSecond in the encounter, found once per battle and sent to shaders
    /// every frame.
    /// </summary>
    private float theoricalMaxDPS = 0.0f;
    /// <summary>
    /// Largest ship size present: 0 for any size other than the three below, 1 medium, 2 large, 3
    /// mothership.
    /// </summary>
    private int maxShipSizeIndex = 0;

    [SerializeField]
    private CameraEvent cameraRenderingEvent;

    [SerializeField]
    private CurvedLineRenderer.Parameters curvedLineParameters = default(CurvedLineRenderer.Parameters);

    private Camera renderingCamera = null;
    private CameraPreRenderHookHandler cameraPreRenderHook = null;
    /// <summary>
    /// Recorded again on each visible pre-cull and executed at cameraRenderingEvent.
    /// </summary>
    private CommandBuffer commandBuffer = null;
    private MaterialPropertyBlock materialPropertyBlock = null;
    private ITextRendererService textRenderer = null;

    private bool isVisible;
    private bool loadCalled;
    private bool loaded;
    /// <summary>
    /// True while the fade proportion is still moving. The view keeps drawing during a fade-out
    /// even though isVisible is already false.
    /// </summary>
    private bool animateTransition;
    private float animationTransitionTimeStart;
    private float animationTransitionTimeTarget;
    /// <summary>
    /// Current fade amount between 0 (hidden) and 1 (shown), sent to shaders each frame.
    /// </summary>
    private float animationTransitionProportion;
    /// <summary>
    /// Scaled time since Load, sent to shaders. Unload resets it to 0.
    /// </summary>
    private float currentTime;
    private int glyphTexturePropertyId = -1;

    /// <summary>
    /// Starting capacity of both the hull and targeting slot buffers.
    /// </summary>
    private static readonly int DefaultShipHullBufferSize = 16;
    /// <summary>
    /// Vertices drawn for each targeting slot: 192, so 16 slots draw 3072.
    /// </summary>
    private static readonly int VertexPerShootLineMaterial = 24 * 8;
    private static readonly string HullBufferShaderProperty = "_ScanViewHullBuffer";
    private static readonly string HullCountProperty = "_ScanViewHullCount";
    private static readonly string ShipTargetingBufferShaderProperty = "_ScanViewShipTargetingBuffer";
    private static readonly string TrajectoryTipsBufferShaderProperty = "_TrajectoryTipsBuffer";
    private static readonly string TrajectoryCursorsBufferShaderProperty = "_TrajectoryCursorsBuffer";
    private static readonly string Layer01ShaderProperty = "_ScanViewLayerSettings01";
    private static readonly string Layer23ShaderProperty = "_ScanViewLayerSettings23";
    private static readonly string AnimationShaderProperty = "_ScanViewAnimation";
    private static readonly string TimeShaderProperty = "_ScanViewTime";
    private static readonly string MaxDPSProperty = "_ScanViewMaxDPS";
    private static readonly string MaxShipSizeSelectorProperty = "_ScanViewMaxShipSizeSelector";
    private static readonly string PlaneHeightProperty = "_ScanViewPlaneHeight";
    private static readonly string OverviewPlaneHeightProperty = "_ScanViewOverviewPlaneHeight";
    private static readonly string HullBaseMaxRadius = "_ScanViewHullBaseMaxRadius";
    private static readonly string OverviewSizeMultiplier = "_OverviewSizeMultiplier";

    /// <summary>
    /// Shared by all instances. -1 means not yet looked up, and CheckResources fills every id the
    /// first time it runs in the process.
    /// </summary>
    private static int hullBufferShaderPropertyId = -1;
    private static int hullCountPropertyId = -1;
    private static int shipTargetingBufferShaderPropertyId = -1;
    private static int trajectoryTipsBufferShaderPropertyId = -1;
    private static int trajectoryCursorsBufferShaderPropertyId = -1;
    private static int layer01ShaderPropertyId = -1;
    private static int layer23ShaderPropertyId = -1;
    private static int animationShaderPropertyId = -1;
    private static int timeShaderPropertyId = -1;
    private static int maxDPSPropertyId = -1;
    private static int maxShipSizeSelectorPropertyId = -1;
    private static int planeHeightPropertyId = -1;
    private static int overviewPlaneHeightPropertyId = -1;
    private static int hullBaseMaxRadiusPropertyId = -1;
    private static int overviewSizeMultiplierPropertyId = -1;

    [SerializeField]
    private float battleScanViewPlaneHeight = -25.0f;

    [SerializeField]
    private float battleScanViewOverviewPlaneHeight = 50.0f;

    [SerializeField]
    private float battleScanViewOverviewSizeMultiplier = 3.0f;

    [SerializeField]
    private float battleScanViewHullBaseMaxRadius = 32.13f;

    [SerializeField]
    private float rangeIconTextSize = 1.0f;

    [Serializable]
    public struct RangeIconConfiguration
    {
        public string RangeName;

        [AgeLabelProperty("Assets/Fonts/System/CyrotorFont.otf")]
        public string RangeIconText;

        private StaticString rangeNameToken;
        public StaticString RangeNameToken
        {
            get
            {
                // Converts RangeName to a StaticString on first access, and stores it only in the
                // struct value the getter runs on.
                if (rangeNameToken == null) { rangeNameToken = RangeName; }
                return rangeNameToken;
            }
        }
    }

    /// <summary>
    /// Searched in order by UpdateRangeIcons; the first entry whose token matches wins.
    /// </summary>
    public List<RangeIconConfiguration> RangeIconConfigurations = new List<RangeIconConfiguration>();

    /// <summary>
    /// Set by Load and ReleaseTrajectories, cleared by Show once the per-battle data is built.
    /// </summary>
    private bool needToBuildOncePerBattleThings = false;
    /// <summary>
    /// CPU mirror of the hull GPU buffer, indexed by hull slot, with length equal to the slot
    /// buffer's capacity.
    /// </summary>
    private GPUHullData[] shipHullDataBuffer = null;
    private HxFxRWBuffer<GPUHullData> shipHullDataComputeBuffer = null;

    /// <summary>
    /// Two entries per trajectory: the start tip at 2k and the end tip at 2k+1.
    /// </summary>
    private GPUTrajectoryTipsData[] trajectoryTipsDataBuffer = null;
    private HxFxRWBuffer<GPUTrajectoryTipsData> trajectoryTipsComputeBuffer = null;

    private CurvedLineRenderer curvedLineRenderer = null;
    /// <summary>
    /// One curve per flotilla, ordered by group and then by flotilla. The tip and cursor arrays use
    /// the same order, which BuildTrajectories, BuildTrajectoryCursors and UpdateTrajectoryCursors
    /// each rebuild by walking the groups again.
    /// </summary>
    private List<TrajectoryCurve> trajectories = new List<TrajectoryCurve>();
    private List<TrajectoryRangeIcon> rangeIcons = new List<TrajectoryRangeIcon>();

    /// <summary>
    /// One cursor per trajectory, at the same index as its curve.
    /// </summary>
    private GPUTrajectoryCursorData[] trajectoryCursorsDataBuffer = null;
    private HxFxRWBuffer<GPUTrajectoryCursorData> trajectoryCursorsComputeBuffer = null;

    private AgeDynamicBuffer<GalaxyModuleHull> shipHullBuffer = null;
    private AgeDynamicBuffer<GalaxyModuleHull.TargetInfos> shipTargetBuffer = null;
    /// <summary>
    /// CPU mirror of the targeting GPU buffer, indexed by targeting slot.
    /// </summary>
    private GPUShipTargetingData[] shipTargetingDataBuffer = null;
    private HxFxRWBuffer<GPUShipTargetingData> shipTargetingDataComputeBuffer = null;

    [Serializable]
    public struct Layer
    {
        public float Distance;
        public float TransitionSize;
    }

    public struct GPUHullData
    {
        public Vector3 WorldPosition;
        public Vector2 Forward;
        public float Size;
        /// <summary>
        /// Bit 0 is visible, bit 1 has shield and bit 2 is player empire.
        /// </summary>
        public int Flags;
        public float Health;

        public bool IsVisible
        {
            get { return ((Flags & VisibleFlagMask) == VisibleFlagMask); }
            set
            {
                SetFlagValue((value) ? 1 : 0, VisibleFlagOffset, VisibleFlagSize);
            }
        }

        public bool HasShield
        {
            get { return ((Flags & HasShieldFlagMask) == HasShieldFlagMask); }
            set
            {
                SetFlagValue((value) ? 1 : 0, HasShieldFlagOffset, HasShieldFlagSize);
            }
        }

        public bool IsPlayerEmpire
        {
            // Compares against zero rather than against the mask. For a one-bit field both tests
            // give the same result.
            get { return ((Flags & IsPlayerFlagMask) != 0); }
            set
            {
                SetFlagValue((value) ? 1 : 0, IsPlayerFlagOffset, IsPlayerFlagSize);
            }
        }

        private void SetFlagValue(int value, int offset, int size)
        {
            // Clears the field's bits and writes the new value masked to the field width. With
            // offset 2 and size 1 the mask is 0b100, so Flags 0b011 with value 1 becomes 0b111,
            // and value 0 leaves 0b011.
            int mask = ((1 << size) - 1) << offset;
            this.Flags = (this.Flags & ~mask) | ((value << offset) & mask);
        }

        private static readonly int VisibleFlagOffset = 0;
        private static readonly int VisibleFlagSize = 1;
        private static readonly int VisibleFlagMask = ((1 << VisibleFlagSize) - 1) << VisibleFlagOffset;

        /// <summary>
        /// Each offset follows the end of the previous field, so the flags pack into consecutive
        /// bits.
        /// </summary>
        private static readonly int HasShieldFlagOffset = VisibleFlagSize;
        private static readonly int HasShieldFlagSize = 1;
        private static readonly int HasShieldFlagMask = ((1 << HasShieldFlagSize) - 1) << HasShieldFlagOffset;

        private static readonly int IsPlayerFlagOffset = VisibleFlagSize + HasShieldFlagSize;
        private static readonly int IsPlayerFlagSize = 1;
        private static readonly int IsPlayerFlagMask = ((1 << IsPlayerFlagSize) - 1) << IsPlayerFlagOffset;
    }

    public struct GPUTrajectoryTipsData
    {
        public Vector3 Position;
        public Vector3 Direction;
        public int Flags;
        /// <summary>
        /// Set by BuildTrajectories to the flotilla's index within its group plus one.
        /// </summary>
        public int OtherValue;

        public bool IsTipEnd
        {
            get { return ((Flags & TipTypeFlagMask) == TipTypeFlagMask); }
            set
            {
                SetFlagValue((value) ? 1 : 0, TipTypeFlagOffset, TipTypeFlagSize);
            }
        }

        public bool IsPlayerEmpire
        {
            get { return ((Flags & IsPlayerEmpireFlagMask) == IsPlayerEmpireFlagMask); }
            set
            {
                SetFlagValue((value) ? 1 : 0, IsPlayerEmpireFlagOffset, IsPlayerEmpireFlagSize);
            }
        }

        private void SetFlagValue(int value, int offset, int size)
        {
            int mask = ((1 << size) - 1) << offset;
            this.Flags = (this.Flags & ~mask) | ((value << offset) & mask);
        }

        private static readonly int TipTypeFlagOffset = 0;
        private static readonly int TipTypeFlagSize = 1;
        private static readonly int TipTypeFlagMask = ((1 << TipTypeFlagSize) - 1) << TipTypeFlagOffset;

        private static readonly int IsPlayerEmpireFlagOffset = TipTypeFlagOffset + TipTypeFlagSize;
        private static readonly int IsPlayerEmpireFlagSize = 1;
        private static readonly int IsPlayerEmpireFlagMask = ((1 << IsPlayerEmpireFlagSize) - 1) << IsPlayerEmpireFlagOffset;
    }

    public struct GPUTrajectoryCursorData
    {
        public Vector3 Position;
        public Vector3 Direction;
        public int Flags;
        public int SubCurveIndex;

        public bool IsPlayerEmpire
        {
            get { return ((Flags & IsPlayerEmpireFlagMask) == IsPlayerEmpireFlagMask); }
            set
            {
                SetFlagValue((value) ? 1 : 0, IsPlayerEmpireFlagOffset, IsPlayerEmpireFlagSize);
            }
        }

        private void SetFlagValue(int value, int offset, int size)
        {
            int mask = ((1 << size) - 1) << offset;
            this.Flags = (this.Flags & ~mask) | ((value << offset) & mask);
        }

        private static readonly int IsPlayerEmpireFlagOffset = 0;
        private static readonly int IsPlayerEmpireFlagSize = 1;
        private static readonly int IsPlayerEmpireFlagMask = ((1 << IsPlayerEmpireFlagSize) - 1) << IsPlayerEmpireFlagOffset;
    }

    public class TrajectoryCurve
    {
        public TrajectoryCurve() { }

        public Vector3 StartPosition { get { return CurvedLines[0].Position0; } }
        /// <summary>
        /// Normalized vector from the first point to its handle, pointing in the direction of
        /// travel at the start.
        /// </summary>
        public Vector3 StartDirection { get { return (CurvedLines[0].Handle0 - CurvedLines[0].Position0).normalized; } }

        public Vector3 EndPosition { get { return CurvedLines[CurvedLines.Count - 1].Position1; } }
        /// <summary>
        /// Normalized vector from the last handle to the end point, pointing in the direction of
        /// travel at the end.
        /// </summary>
        public Vector3 EndDirection { get { return (CurvedLines[CurvedLines.Count - 1].Position1 - CurvedLines[CurvedLines.Count - 1].Handle1).normalized; } }

        public List<CurvedLineToRender> CurvedLines = new List<CurvedLineToRender>();
    }

    /// <summary>
    /// Phase for which the range icons were last updated. ReleaseTrajectories sets it to -1 so the
    /// next UpdateRangeIcons refreshes them.
    /// </summary>
    private int currentPhaseIndex;

    private struct SquadronDuelData
    {
        public Vector3 Position;
        public Vector4 GlyphTexcoords;
        public Vector2 GlyphWidthHeight;
        public Vector3 BalanceStartTimeEndTime;
    }

    /// <summary>
    /// Creates the batch renderer and subscribes to the encounter's squadron match events. Duels
    /// registered before this call are not tracked.
    /// </summary>
    private void InitilizeSquadrons(Camera camera)
    {
        this.materialProperties = new MaterialPropertyBlock();

        squadronDuelRenderer = new ProceduralGeometryRenderer<SquadronDuelData>(squadronDuelMaterial, materialProperties, camera);

        glyphTexturePropertyId = Shader.PropertyToID("_glyphTexture");

        this.squadronDuels = new List<SquadronDuel>();

        if (galaxyEncounter)
        {
            galaxyEncounter.SquadronMatchRegistered += GalaxyEncounter_SquadronMatchRegistered;
            galaxyEncounter.SquadronMatchUnregistered += GalaxyEncounter_SquadronMatchUnregistered;
        }
    }

    private void GalaxyEncounter_SquadronMatchUnregistered(object sender, GalaxyEncounter.SquadronMatchEventArgs e)
    {
        // Only duel matches were added on registration, so other match types are ignored here too.
        if (e.Match is GalaxySquadronMatch_Duel)
        {
            // i holds the count and z is the index.
            for (int i = squadronDuels.Count, z = 0; z < i; z++)
            {
                var duel = squadronDuels[z];

                if (duel.Match == e.Match)
                {
                    // The duel stays in the list with Match cleared, so it keeps being drawn with
                    // its ended glyph and end time, and stops updating its balance.
                    duel.Match = null;
                    duel.EndTime = Time.timeSinceLevelLoad;
                    break;
                }
            }
        }
    }

    private void GalaxyEncounter_SquadronMatchRegistered(object sender, GalaxyEncounter.SquadronMatchEventArgs e)
    {
        if (e.Match is GalaxySquadronMatch_Duel)
        {
            var duel = new SquadronDuel(e.Match);

            // Created with start time now and end time float.MaxValue.
            squadronDuels.Add(duel);
        }
    }

    /// <summary>
    /// Opens a batch, writes one record per duel and renders it. Glyph rectangles come from the
    /// glyph manager's atlas in pixels and are divided by the atlas size.
    /// </summary>
    private void UpdateSquadrons()
    {
        squadronDuelRenderer.Open();

        foreach (var item in squadronDuels)
        {
            int playerEmpireIndex = GetPlayerEmpireIndex();

            item.Update(playerEmpireIndex);

            char glyphChar;

            if (item.Match == null)
            {
                // An ended duel shows character 1 if the eased balance favoured the player,
                // otherwise character 2.
                glyphChar = (item.Balance > 0.5f) ? this.squadronDuelIconsText[1] : this.squadronDuelIconsText[2];
            }
            else
            {
                glyphChar = this.squadronDuelIconsText[0];
            }

            IGlyphManager glyphManager = Cyrotor.Unity.Framework.Services.GetService<IGlyphManager>();

            Rect glyphCoordinates = glyphManager.GetOrCreateInAtlas(glyphChar, font, (uint)font.DefaultFontSize, true);

            Texture atlasTexture = glyphManager.Texture(true);

            int textureWidth = atlasTexture.width;
            int textureHeight = atlasTexture.height;

            Vector2 screenExtents;
            Vector2 coordinatesNormalized;
            float offset;
            glyphManager.GetGlyphPositioning(glyphChar, font, font.FreeTypeFont.EMSize(), true, out coordinatesNormalized, out screenExtents, out offset);

            Vector4 texCoord = new Vector4(glyphCoordinates.xMin, glyphCoordinates.yMin, glyphCoordinates.width, glyphCoordinates.height);

            // Pixel to normalized coordinates: a rect at x 64, width 16 in a 256-wide atlas gives
            // x 0.25 and width 0.0625.
            texCoord.x /= textureWidth;
            texCoord.y /= textureHeight;
            texCoord.z /= textureWidth;
            texCoord.w /= textureHeight;

            SquadronDuelData data;
            data.Position = item.Position;
            data.GlyphTexcoords = texCoord;
            data.GlyphWidthHeight = new Vector2(screenExtents.x, screenExtents.y);
            data.BalanceStartTimeEndTime = new Vector3(item.Balance, item.StartTime, item.EndTime);

            // Sets the atlas texture on the shared property block used by squadronDuelRenderer.
            materialProperties.SetTexture(glyphTexturePropertyId, atlasTexture);
            squadronDuelRenderer.Write(data);
        }

        squadronDuelRenderer.CloseAndRender();
    }

    /// <summary>
    /// Tracks one duel's position and player balance between registration and end.
    /// </summary>
    private class SquadronDuel
    {
        public GalaxySquadronMatch Match;

        public Vector3 Position;

        public float Balance;

        public float StartTime;
        public float EndTime;

        public SquadronDuel(GalaxySquadronMatch match)
        {
            this.Match = match;
            this.StartTime = Time.timeSinceLevelLoad;
            // float.MaxValue marks a duel still in progress.
            this.EndTime = float.MaxValue;
        }

        public void Update(int playerEmpireIndex)
        {
            // Once the match is cleared, position and balance stay at their last values.
            if (Match != null)
            {
                this.Position = Match.Position;
                float b = ComputeBalance(playerEmpireIndex);
                float dt = Time.deltaTime;
                // Eases the balance toward the current share. At dt 0.016 it covers 3.2% of the
                // gap per frame, and at dt 0.5 or more it jumps straight to the target.
                float t = Mathf.Clamp01(dt * 2f);
                this.Balance = Mathf.Lerp(this.Balance, b, t);
            }
        }

        /// <summary>
        /// The player's share of the summed health of every entity in every group. Player squadrons
        /// with 30 of 120 total health give 0.25. Entities that are not squadron modules count only
        /// toward the total.
        /// </summary>
        private float ComputeBalance(int playerEmpireIndex)
        {
            float playerHealth = 0f;
            float totalHealth = 0f;

            foreach (var group in Match.Groups)
            {
                foreach (var e in group.InvolvedEntities)
                {
                    float health = e.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Health);

                    var groupEntity = e as GalaxyEncounterModule_Squadron;

                    if (groupEntity && groupEntity.Empire.Index == playerEmpireIndex)
                    {
                        playerHealth += health;
                    }

                    totalHealth += health;
                }
            }

            return playerHealth / totalHealth;
        }
    }

    /// <summary>
    /// Refreshes range icon text only when the encounter phase changes.
    /// </summary>
    private void UpdateRangeIcons()
    {
        // Find the current phase index
        var encounter = this.GalaxyEncounter;
        if (encounter == null) { return; }

        int newPhaseIndex = encounter.Encounter.CurrentPhaseIndex;
        if (newPhaseIndex != currentPhaseIndex)
        {
            currentPhaseIndex = newPhaseIndex;

            for (int rangeIconIndex = 0; rangeIconIndex < rangeIcons.Count; rangeIconIndex++)
            {
                var item = rangeIcons[rangeIconIndex];

                var flotillaAttacker = item.FlotillaMatch.Attacker;
                EncounterFlotillaMatchTargetingRangeDefinition flotillaAttackerRange = null;
                // If several ranges match the phase, the last one found is used.
                for (int index = 0; index < flotillaAttacker.AvailableTargetingRanges.Length; index++)
                {
                    if (flotillaAttacker.AvailableTargetingRanges[index].PhaseIndex == currentPhaseIndex)
                    {
                        flotillaAttackerRange = flotillaAttacker.AvailableTargetingRanges[index];
                    }
                }

                var flotillaDefender = item.FlotillaMatch.Defender;
                EncounterFlotillaMatchTargetingRangeDefinition flotillaDefenderRange = null;
                for (int index = 0; index < flotillaDefender.AvailableTargetingRanges.Length; index++)
                {
                    if (flotillaDefender.AvailableTargetingRanges[index].PhaseIndex == currentPhaseIndex)
                    {
                        flotillaDefenderRange = flotillaDefender.AvailableTargetingRanges[index];
                    }
                }

                // If either side has no range for this phase, the icon keeps its previous text.
                if (flotillaAttackerRange != null && flotillaDefenderRange != null)
                {
                    if (flotillaAttackerRange.RangeName == flotillaDefenderRange.RangeName)
                    {
                        StaticString currentRange = flotillaAttackerRange.RangeName;
                        for (int index = 0; index < RangeIconConfigurations.Count; index++)
                        {
                            RangeIconConfiguration rangeConfig = RangeIconConfigurations[index];
                            if (rangeConfig.RangeNameToken == currentRange)
                            {
                                string newText = rangeConfig.RangeIconText;
                                // StartTime restarts only when the text actually changes, so an
                                // unchanged icon does not replay its appearance.
                                if (newText != item.TextToRender.Text)
                                {
                                    item.TextToRender.StartTime = Time.timeSinceLevelLoad;
                                    item.TextToRender.Text = newText;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Different ranges on the two sides show both names joined by " vs ".
                        item.TextToRender.Text = (string)flotillaAttackerRange.RangeName + " vs " + (string)flotillaDefenderRange.RangeName;
                    }
                }
            }
        }
    }

    public struct GPUShipTargetingData
    {
        public int SourceHullIndex;
        public int DestinationHullIndex;
        public float Dps;
        public float TotalDamage;
    }

    public struct GPUTurretTargetingData
    {
        public int SourceHullIndex;
        public int DestinationHullIndex;
        public Vector3 SourceTurretPosition;
        public float Intensity;
    }

    /// <summary>
    /// Walks every slot up to capacity. Allocated hulls write their own entry and free slots are
    /// marked invisible, then the whole array is uploaded.
    /// </summary>
    private void UpdateHulls()
    {
        int playerEmpireIndex = GetPlayerEmpireIndex();

        for (int i = 0; i < shipHullBuffer.Capacity; i++)
        {
            if (shipHullBuffer.IsIndexAllocated(i))
            {
                shipHullBuffer.GetContent(i).UpdateGPUData(ref shipHullDataBuffer[i], playerEmpireIndex);
            }
            else
            {
                shipHullDataBuffer[i].IsVisible = false;
            }
        }

        shipHullDataComputeBuffer.SetData(shipHullDataBuffer);
    }

    /// <summary>
    /// Only allocated slots are refreshed, with the smoothed frame time. Free slots keep the zeroed
    /// data written on unregister, and the whole array is uploaded.
    /// </summary>
    private void UpdateTargets()
    {
        var smoothDeltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
        for (int i = 0; i < shipTargetBuffer.Capacity; i++)
        {
            if (shipTargetBuffer.IsIndexAllocated(i))
            {
                shipTargetBuffer.GetContent(i).UpdateGPUShipTargetingData(ref shipTargetingDataBuffer[i], smoothDeltaTime);
            }
        }

        shipTargetingDataComputeBuffer.SetData(shipTargetingDataBuffer);
    }

    private void OnHullBufferCapacityChanged(AgeDynamicBuffer<GalaxyModuleHull> hullBuffer, int previousCapacity, int newCapacity)
    {
        // Recreates the CPU array and GPU buffer at the new capacity, keeping the existing
        // entries.
        CreateHullComputeBuffer(newCapacity);
    }

    private void OnShipTargetBufferCapacityChanged(AgeDynamicBuffer<GalaxyModuleHull.TargetInfos> targetBuffer, int previousCapacity, int newCapacity)
    {
        CreateShipTargetingComputeBuffer(newCapacity);
    }

    /// <summary>
    /// Allocates the CPU array at the new capacity and copies the old entries, so the new capacity
    /// must be at least the old length.
    /// </summary>
    private void CreateHullComputeBuffer(int capacity)
    {
        // Create the hull buffer.
        GPUHullData[] newShipHullDataBuffer = new GPUHullData[capacity];
        if (shipHullDataBuffer != null)
        {
            System.Array.Copy(shipHullDataBuffer, newShipHullDataBuffer, shipHullDataBuffer.Length);
        }
        shipHullDataBuffer = newShipHullDataBuffer;

        // Create the GPU hull buffer.
        if ( shipHullDataComputeBuffer != null )
        {
            // The global binding is removed before release, so shaders are not left bound to a
            // released buffer.
            shipHullDataComputeBuffer.ResetGlobalShaderState(hullBufferShaderPropertyId);
            shipHullDataComputeBuffer.Release();
            shipHullDataComputeBuffer = null;
        }

        shipHullDataComputeBuffer = new HxFxRWBuffer<GPUHullData>("ShipHullDataComputeBuffer", capacity, new GPUHullData(), HxFxRwBufferOption.UseStructuredBuffer | HxFxRwBufferOption.MakeRwBuffer | HxFxRwBufferOption.NoCreate, 64);
        shipHullDataComputeBuffer.Create(true);

        // Bound globally so every material reads the same hull buffer.
        shipHullDataComputeBuffer.SetGlobalShaderState(hullBufferShaderPropertyId);
        // The shaders get the slot capacity, not the number of allocated hulls: 16 until the
        // buffer grows.
        HxGlobalShaderState.SetGlobalFloat(hullCountPropertyId, shipHullDataBuffer.Length);
    }

    /// <summary>
    /// Same steps as CreateHullComputeBuffer for the targeting data, without a count global.
    /// </summary>
    private void CreateShipTargetingComputeBuffer(int capacity)
    {
        // Create the targeting buffer.
        GPUShipTargetingData[] newShipTargetingDataBuffer = new GPUShipTargetingData[capacity];
        if (shipTargetingDataBuffer != null)
        {
            System.Array.Copy(shipTargetingDataBuffer, newShipTargetingDataBuffer, shipTargetingDataBuffer.Length);
        }
        shipTargetingDataBuffer = newShipTargetingDataBuffer;

        // Create the GPU targeting buffer.
        if (shipTargetingDataComputeBuffer != null)
        {
            shipTargetingDataComputeBuffer.ResetGlobalShaderState(shipTargetingBufferShaderPropertyId);
            shipTargetingDataComputeBuffer.Release();
            shipTargetingDataComputeBuffer = null;
        }

        shipTargetingDataComputeBuffer = new HxFxRWBuffer<GPUShipTargetingData>("ShipTargetingDataComputeBuffer", capacity, new GPUShipTargetingData(), HxFxRwBufferOption.UseStructuredBuffer | HxFxRwBufferOption.MakeRwBuffer | HxFxRwBufferOption.NoCreate, 64);
        shipTargetingDataComputeBuffer.Create(true);

        shipTargetingDataComputeBuffer.SetGlobalShaderState(shipTargetingBufferShaderPropertyId);
    }

    /// <summary>
    /// Creates each missing resource and skips the ones that exist. It runs from Load and on every
    /// visible pre-cull, so resources released elsewhere come back.
    /// </summary>
    private void CheckResources()
    {
        // Compute the global shader property Ids (for async loading).
        if (hullBufferShaderPropertyId == -1)
        {
            hullBufferShaderPropertyId = HxGlobalShaderState.PropertyToId(HullBufferShaderProperty);
            hullCountPropertyId = HxGlobalShaderState.PropertyToId(HullCountProperty);
            shipTargetingBufferShaderPropertyId = HxGlobalShaderState.PropertyToId(ShipTargetingBufferShaderProperty);
            trajectoryTipsBufferShaderPropertyId = HxGlobalShaderState.PropertyToId(TrajectoryTipsBufferShaderProperty);
            trajectoryCursorsBufferShaderPropertyId = HxGlobalShaderState.PropertyToId(TrajectoryCursorsBufferShaderProperty);
            layer01ShaderPropertyId = HxGlobalShaderState.PropertyToId(Layer01ShaderProperty);
            layer23ShaderPropertyId = HxGlobalShaderState.PropertyToId(Layer23ShaderProperty);
            animationShaderPropertyId = HxGlobalShaderState.PropertyToId(AnimationShaderProperty);
            timeShaderPropertyId = HxGlobalShaderState.PropertyToId(TimeShaderProperty);
            maxDPSPropertyId = HxGlobalShaderState.PropertyToId(MaxDPSProperty);
            maxShipSizeSelectorPropertyId = HxGlobalShaderState.PropertyToId(MaxShipSizeSelectorProperty);
            planeHeightPropertyId = HxGlobalShaderState.PropertyToId(PlaneHeightProperty);
            overviewPlaneHeightPropertyId = HxGlobalShaderState.PropertyToId(OverviewPlaneHeightProperty);
            hullBaseMaxRadiusPropertyId = HxGlobalShaderState.PropertyToId(HullBaseMaxRadius);
            overviewSizeMultiplierPropertyId = HxGlobalShaderState.PropertyToId(OverviewSizeMultiplier);
        }

        // Create Command Buffer
        if (commandBuffer == null)
        {
            commandBuffer = new CommandBuffer();
            commandBuffer.name = "ScanViewBattleRenderer";
        }

        // Create Material Property Block
        if (materialPropertyBlock == null)
        {
            materialPropertyBlock = new MaterialPropertyBlock();
        }

        // Create the dynamic buffer
        if (shipHullBuffer == null)
        {
            // Both slot buffers start with DefaultShipHullBufferSize slots, and their GPU buffers
            // are created at the same capacity.
            int newCapacity = DefaultShipHullBufferSize;
            shipHullBuffer = new AgeDynamicBuffer<GalaxyModuleHull>(newCapacity);
            CreateHullComputeBuffer(newCapacity);

            // Subscribed after the first GPU buffer exists, so each later growth recreates it at
            // the new size.
            shipHullBuffer.OnCapacityChanged += OnHullBufferCapacityChanged;
        }

        if (shipTargetBuffer == null)
        {
            int newCapacity = DefaultShipHullBufferSize;
            shipTargetBuffer = new AgeDynamicBuffer<GalaxyModuleHull.TargetInfos>(newCapacity);
            CreateShipTargetingComputeBuffer(newCapacity);

            shipTargetBuffer.OnCapacityChanged += OnShipTargetBufferCapacityChanged;
        }
    }

    /// <summary>
    /// Releases GPU buffers and clears their global bindings, and drops CPU arrays and slot
    /// buffers. A later Load recreates them through CheckResources.
    /// </summary>
    private void ReleaseResources()
    {
        if (commandBuffer != null)
        {
            commandBuffer.Release();
            commandBuffer = null;
        }

        materialPropertyBlock = null;

        if (shipHullBuffer != null)
        {
            shipHullBuffer = null;
            shipHullDataBuffer = null;
            shipHullDataComputeBuffer.ResetGlobalShaderState(hullBufferShaderPropertyId);
            shipHullDataComputeBuffer.Release();
            shipHullDataComputeBuffer = null;
        }

        if (shipTargetBuffer != null)
        {
            shipTargetBuffer = null;
            shipTargetingDataBuffer = null;
            shipTargetingDataComputeBuffer.ResetGlobalShaderState(shipTargetingBufferShaderPropertyId);
            shipTargetingDataComputeBuffer.Release();
            shipTargetingDataComputeBuffer = null;
        }

        // The tip and cursor buffers exist only after the first Show built trajectories.
        if (trajectoryTipsComputeBuffer != null)
        {
            trajectoryTipsComputeBuffer.ResetGlobalShaderState(trajectoryTipsBufferShaderPropertyId);
            trajectoryTipsComputeBuffer.Release();
            trajectoryTipsComputeBuffer = null;
            trajectoryTipsDataBuffer = null;
        }

        if (trajectoryCursorsComputeBuffer != null)
        {
            trajectoryCursorsComputeBuffer.ResetGlobalShaderState(trajectoryCursorsBufferShaderPropertyId);
            trajectoryCursorsComputeBuffer.Release();
            trajectoryCursorsComputeBuffer = null;
            trajectoryCursorsDataBuffer = null;
        }

        // clear the number of hull.
        HxGlobalShaderState.SetGlobalFloat(hullCountPropertyId, 0.0f);
    }

    /// <summary>
    /// Uses renderingCamera and ignores the camera argument. Global values are set every call, even
    /// when hidden; buffer uploads and recording happen only while visible or fading.
    /// </summary>
    private void OnCameraPreCull(Camera camera)
    {
        this.currentTime += this.DeltaTime;

        if (animateTransition)
        {
            // Moves the proportion at (target - start) / duration per second. From 0 to 1 over 0.5
            // s with a 0.02 s frame it gains 0.04 per frame and finishes in about 25 frames.
            this.animationTransitionProportion += (animationTransitionTimeTarget - animationTransitionTimeStart) / AnimationTransitionDuration * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;

            // Compares the distance covered with the full distance, so the check works for fades
            // in either direction. Clamping removes the last step's overshoot.
            if (Mathf.Abs(animationTransitionProportion - animationTransitionTimeStart) >= Mathf.Abs(animationTransitionTimeTarget - animationTransitionTimeStart))
            {
                animationTransitionProportion = Mathf.Clamp01(animationTransitionProportion);
                animateTransition = false;

                if (isVisible == false)
                {
                    // A finished fade-out hides the lines and clears the command buffer, because
                    // recording stops after this frame.
                    this.OnFadeOffEnd();
                }
            }
        }

        Vector4 layer01 = new Vector4(Layer0.Distance, Layer0.TransitionSize, Layer1.Distance, Layer1.TransitionSize);
        Vector4 layer23 = new Vector4(Layer2.Distance, Layer2.TransitionSize, Layer3.Distance, Layer3.TransitionSize);

        HxGlobalShaderState.SetGlobalVector(layer01ShaderPropertyId, layer01);
        HxGlobalShaderState.SetGlobalVector(layer23ShaderPropertyId, layer23);
        HxGlobalShaderState.SetGlobalFloat(animationShaderPropertyId, animationTransitionProportion);
        HxGlobalShaderState.SetGlobalFloat(timeShaderPropertyId, currentTime);
        HxGlobalShaderState.SetGlobalFloat(maxDPSPropertyId, theoricalMaxDPS);
        HxGlobalShaderState.SetGlobalFloat(planeHeightPropertyId, battleScanViewPlaneHeight);
        HxGlobalShaderState.SetGlobalFloat(overviewPlaneHeightPropertyId, battleScanViewOverviewPlaneHeight);
        HxGlobalShaderState.SetGlobalFloat(overviewSizeMultiplierPropertyId, battleScanViewOverviewSizeMultiplier);
        HxGlobalShaderState.SetGlobalFloat(hullBaseMaxRadiusPropertyId, battleScanViewHullBaseMaxRadius);

        // One-hot selector: maxShipSizeIndex 2 gives (0, 0, 1, 0).
        Vector4 sizeMask = new Vector4((this.maxShipSizeIndex == 0) ? 1 : 0, (this.maxShipSizeIndex == 1) ? 1 : 0, (this.maxShipSizeIndex == 2) ? 1 : 0, (this.maxShipSizeIndex == 3) ? 1 : 0);
        HxGlobalShaderState.SetGlobalVector(maxShipSizeSelectorPropertyId, sizeMask);
        
        // We might awake the renderer while the resources haven't be completely loaded yet.
        if (isVisible == false && animateTransition == false) { return; }
        // Recreates any resource that is missing before the upload steps below use it.
        this.CheckResources();


        // Data is uploaded before recording, so the draws read this frame's values.
        this.UpdateHulls();
        this.UpdateTargets();
        this.UpdateRangeIcons();
        this.UpdateSquadrons();


        // The buffer is recorded again each frame and runs when the camera reaches
        // cameraRenderingEvent.
        this.commandBuffer.Clear();

        // Draw instances accross the screen.
        this.commandBuffer.DrawMesh(this.BackgroundMesh, this.renderingCamera.transform.localToWorldMatrix, this.BackgroundMaterial, submeshIndex: 0, shaderPass: 0, properties: this.materialPropertyBlock);
        this.commandBuffer.DrawMesh(this.GridPlaneMesh, this.renderingCamera.transform.localToWorldMatrix, this.GridPlaneMaterial, submeshIndex: 0, shaderPass: 0, properties: this.materialPropertyBlock);

        if (curvedLineRenderer != null)
        {
            // The curved line renderer appends its own draw calls into this buffer.
            curvedLineRenderer.RefreshCommandBuffer(this.commandBuffer);
        }

        if (TrajectoryTipMaterial != null && trajectoryTipsDataBuffer != null)
        {
            // Six vertices, two triangles, per tip entry. Three trajectories give 6 tips and 36
            // vertices.
            this.commandBuffer.DrawProcedural(Matrix4x4.identity, TrajectoryTipMaterial, 0, MeshTopology.Triangles, trajectoryTipsDataBuffer.Length * 6, 1, materialPropertyBlock);
        }

        if (TrajectoryCursorMaterial != null && trajectoryCursorsDataBuffer != null)
        {
            // Cursor positions are refreshed from the flotillas' live motion before they are
            // drawn.
            UpdateTrajectoryCursors(GetPlayerEmpireIndex());

            this.commandBuffer.DrawProcedural(Matrix4x4.identity, TrajectoryCursorMaterial, 0, MeshTopology.Triangles, trajectoryCursorsDataBuffer.Length * 6, 1, materialPropertyBlock);
        }


        // Passes 0 and 1 of the hull material each draw every slot up to capacity, invisible ones
        // included: 16 slots give 96 vertices per pass.
        this.commandBuffer.DrawProcedural(Matrix4x4.identity, this.HullBaseMaterial, 0, MeshTopology.Triangles, shipHullDataBuffer.Length * 6, 1, materialPropertyBlock);
        this.commandBuffer.DrawProcedural(Matrix4x4.identity, this.HullBaseMaterial, 1, MeshTopology.Triangles, shipHullDataBuffer.Length * 6, 1, materialPropertyBlock);

        if (this.ShootLineMaterial != null)
        {
            this.commandBuffer.DrawProcedural(Matrix4x4.identity, this.ShootLineMaterial, 0, MeshTopology.Triangles, VertexPerShootLineMaterial * shipTargetingDataBuffer.Length, 1, materialPropertyBlock);
        }
    }

    /// <summary>
    /// Runs once at the end of a fade-out. It hides every shown line and empties the command
    /// buffer, since OnCameraPreCull stops recording while hidden.
    /// </summary>
    private void OnFadeOffEnd()
    {
        for (int i = 0; i < trajectories.Count; i++)
        {
            TrajectoryCurve c = this.trajectories[i];
            for (int j = 0; j < c.CurvedLines.Count; j++)
            {
                if (c.CurvedLines[j].Visible)
                {
                    curvedLineRenderer.HideLine(c.CurvedLines[j]);
                }
            }
        }
        this.commandBuffer.Clear();
    }

    /// <summary>
    /// Both outputs are 0 without an encounter. Otherwise every ship of every flotilla is scanned:
    /// maxDPS is the highest DamagePerSecond above 0, and shipSizeIndex the largest size index, so
    /// a fleet of small and large ships gives 2.
    /// </summary>
    private void ExtractMaxTheoricalDPSAndShipSize(out float maxDPS, out int shipSizeIndex)
    {
        var encounter = this.GalaxyEncounter;
        maxDPS = 0.0f;
        shipSizeIndex = 0;

        if (encounter == null) { return; }

        float ingameMaxDps = 0.0f;
        var encounterGroupCount = encounter.Groups.Count;
        for (int encounterGroupIndex = 0; encounterGroupIndex < encounterGroupCount; encounterGroupIndex++)
        {
            GalaxyEncounterGroup encounterGroup = encounter.Groups[encounterGroupIndex];
            IList<GalaxyEncounterFlotilla> encounterFlotillas = encounterGroup.Flotillas;

            for (int flotillaIndex = encounterFlotillas.Count, i = 0; i < flotillaIndex; i++)
            {
                // Every flotilla entity is treated as an EncounterFlotilla.
                var encounterFlotilla = encounterFlotillas[i].EncounterEntity as EncounterFlotilla;
                var ships = encounterFlotilla.Ships;

                for (int shipIndex = ships.Length, j = 0; j < shipIndex; j++)
                {
                    var ship = ships[j];
                    var shipTheoricalMaxDPS = ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecond);

                    if (shipTheoricalMaxDPS > ingameMaxDps) { ingameMaxDps = shipTheoricalMaxDPS; maxDPS = shipTheoricalMaxDPS; }

                    StaticString shipSize = ship.ShipSize;
                    int currentShipSizeIndex = 0;
                    if (shipSize == Ship.ShipSizeMedium) { currentShipSizeIndex = 1; }
                    else if (shipSize == Ship.ShipSizeLarge) { currentShipSizeIndex = 2; }
                    else if (shipSize == Ship.ShipSizeMothership) { currentShipSizeIndex = 3; }

                    if (currentShipSizeIndex > shipSizeIndex) { shipSizeIndex = currentShipSizeIndex; }
                }
            }
        }
    }

    /// <summary>
    /// Builds one curve per flotilla from its refined Bezier control points, then the tip buffer,
    /// the cursor buffer and one range icon per flotilla match. Previous trajectories are released
    /// first.
    /// </summary>
    private void BuildTrajectories(int playerEmpireIndex)
    {
        ReleaseTrajectories();

        var encounter = this.GalaxyEncounter;
        if (encounter == null) { return; }

        int encounterGroupCount = encounter.Groups.Count;
        for (int encounterGroupIndex = 0; encounterGroupIndex < encounter.Groups.Count; encounterGroupIndex++)
        {
            GalaxyEncounterGroup encounterGroup = encounter.Groups[encounterGroupIndex];
            Empire empire = encounterGroup.EncounterGroup.Leader.Empire;

            bool isPlayerEmpire = (empire != null && empire.Index == playerEmpireIndex);
            IList<GalaxyEncounterFlotilla> encounterFlotillas = encounterGroup.Flotillas;
            for (int flotillaIndex = encounterFlotillas.Count, i = 0; i < flotillaIndex; i++)
            {
                EncounterFlotilla encounterFlotilla = encounterFlotillas[i].EncounterEntity as EncounterFlotilla;
                // Segments share end points, so 3n+1 points form n segments. 7 points give (7+2)/3
                // = 3, so 2 segments on points 0-3 and 3-6. 8 points also give 2 segments and
                // leave the last point unused.
                float points = (encounterFlotilla.Trajectory.BezierPath.RefinedControlPoints.Count + 2.0f) / 3.0f;
                int count = (int)points - 1;

                TrajectoryCurve c = new TrajectoryCurve();
                Color32 gropupAndIndex = Color.white;
                // Per-line colour data: r is 255 for the player empire and 0 otherwise, and g is
                // groupIndex * flotillaCount + i reduced to its low byte by the cast.
                gropupAndIndex.r = (isPlayerEmpire) ? (byte)255 : (byte)0;
                gropupAndIndex.g = (byte)(encounterGroupIndex * flotillaIndex + i);

                Color32 targetId = Color.white;
                for (UInt16 curveIndex = 0; curveIndex < count; ++curveIndex)
                {
                    // The segment index is split into b (low byte) and a (high byte). Segment 300
                    // gives b 44 and a 1.
                    gropupAndIndex.b = (byte)(curveIndex & 255);
                    gropupAndIndex.a = (byte)((curveIndex & 65280) >> 8);

                    // The end point at 3k+3 is passed before its handle at 3k+2, following the
                    // point-handle-point-handle order that TrajectoryCurve reads back.
                    CurvedLineToRender curvedLine = this.curvedLineRenderer.CreateLine(
                                                  encounterFlotilla.Trajectory.BezierPath.RefinedControlPoints[3 * curveIndex + 0],
                                                  encounterFlotilla.Trajectory.BezierPath.RefinedControlPoints[3 * curveIndex + 1],
                                                  encounterFlotilla.Trajectory.BezierPath.RefinedControlPoints[3 * curveIndex + 3],
                                                  encounterFlotilla.Trajectory.BezierPath.RefinedControlPoints[3 * curveIndex + 2],
                                                  1.0f,
                                                  gropupAndIndex,
                                                  targetId,
                                                  0);
                    c.CurvedLines.Add(curvedLine);
                }
                trajectories.Add(c);
            }
        }

        // The second pass walks groups and flotillas in the same order as the first, so
        // trajectoryIndex lines up with the curves just added.
        trajectoryTipsDataBuffer = new GPUTrajectoryTipsData[trajectories.Count * 2];

        int trajectoryIndex = 0;
        for (int encounterGroupIndex = 0; encounterGroupIndex < encounterGroupCount; encounterGroupIndex++)
        {
            GalaxyEncounterGroup encounterGroup = encounter.Groups[encounterGroupIndex];
            Empire empire = encounterGroup.EncounterGroup.Leader.Empire;

            bool isPlayerEmpire = (empire != null && empire.Index == playerEmpireIndex);
            IList<GalaxyEncounterFlotilla> encounterFlotillas = encounterGroup.Flotillas;
            for (int flotillaIndex = encounterFlotillas.Count, i = 0; i < flotillaIndex; i++)
            {
                var c = trajectories[trajectoryIndex];

                int dataBufferIndex = trajectoryIndex * 2;
                trajectoryTipsDataBuffer[dataBufferIndex].Position = c.StartPosition;
                trajectoryTipsDataBuffer[dataBufferIndex].Direction = c.StartDirection;
                trajectoryTipsDataBuffer[dataBufferIndex].IsTipEnd = false;
                trajectoryTipsDataBuffer[dataBufferIndex].OtherValue = i + 1;
                trajectoryTipsDataBuffer[dataBufferIndex].IsPlayerEmpire = isPlayerEmpire;

                int endTipIndex = dataBufferIndex + 1;
                trajectoryTipsDataBuffer[endTipIndex].Position = c.EndPosition;
                trajectoryTipsDataBuffer[endTipIndex].Direction = c.EndDirection;
                trajectoryTipsDataBuffer[endTipIndex].IsTipEnd = true;
                trajectoryTipsDataBuffer[endTipIndex].OtherValue = i + 1;
                trajectoryTipsDataBuffer[endTipIndex].IsPlayerEmpire = isPlayerEmpire;

                trajectoryIndex++;
            }
        }

        // Sized to the tips array, filled once and bound globally. The tips do not change until
        // the next build.
        trajectoryTipsComputeBuffer = new HxFxRWBuffer<GPUTrajectoryTipsData>("TrajectoryTipsComputeBuffer", trajectoryTipsDataBuffer.Length, new GPUTrajectoryTipsData(), HxFxRwBufferOption.UseStructuredBuffer | HxFxRwBufferOption.MakeRwBuffer | HxFxRwBufferOption.NoCreate, 64);
        trajectoryTipsComputeBuffer.Create(true);

        trajectoryTipsComputeBuffer.SetData(trajectoryTipsDataBuffer);

        trajectoryTipsComputeBuffer.SetGlobalShaderState(trajectoryTipsBufferShaderPropertyId);

        // Built after the curves because each cursor starts at its curve's start position.
        BuildTrajectoryCursors(playerEmpireIndex);

        // One icon per match with both trajectories, placed halfway between the midpoints, by
        // curve length, of the attacker and defender paths. The text starts empty and
        // UpdateRangeIcons fills it.
        foreach (var flotillaMatch in encounter.Encounter.FlotillaMatches)
        {
            if (flotillaMatch == null) continue;
            var attackerTrajectory = flotillaMatch.AttackerTrajectory;
            var defenderTrajectory = flotillaMatch.DefenderTrajectory;

            if (attackerTrajectory == null || defenderTrajectory == null) { continue; }

            var attackerPath = flotillaMatch.AttackerTrajectory.BezierPath;
            Vector3 attackerJunctionPosition;
            Quaternion attackerJunctionRotation;
            attackerPath.GetCurvePositionAndRotation(attackerPath.CurveLength * 0.5f, out attackerJunctionPosition, out attackerJunctionRotation);

            var defenderPath = flotillaMatch.DefenderTrajectory.BezierPath;
            Vector3 defenderJunctionPosition;
            Quaternion defenderJunctionRotation;
            defenderPath.GetCurvePositionAndRotation(defenderPath.CurveLength * 0.5f, out defenderJunctionPosition, out defenderJunctionRotation);

            Vector3 junctionPosition = (attackerJunctionPosition + defenderJunctionPosition) * 0.5f;

            var item = new TrajectoryRangeIcon()
            {
                TextToRender = this.textRenderer.AddText(string.Empty, junctionPosition, this.rangeIconTextSize, Vector4.zero, (int)TextAlignment.Right),
                FlotillaMatch = flotillaMatch
            };

            rangeIcons.Add(item);
        }
    }

    /// <summary>
    /// Falls back to 0 when no active player controller or empire is found.
    /// </summary>
    private int GetPlayerEmpireIndex()
    {
        int playerEmpireIndex = 0;
        IPlayerControllerRepositoryService playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
        {
            Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
            if (empire != null)
            {
                playerEmpireIndex = empire.Index;
            }
        }
        return playerEmpireIndex;
    }

    /// <summary>
    /// Frees the tip buffer, every curved line and the cursor buffer, then clears the lists. The
    /// phase is set to -1 so range icons refresh, and the build flag is set so the next Show
    /// rebuilds.
    /// </summary>
    private void ReleaseTrajectories()
    {
        if (trajectoryTipsComputeBuffer != null)
        {
            trajectoryTipsComputeBuffer.Release();
            trajectoryTipsComputeBuffer = null;
            trajectoryTipsDataBuffer = null;
            HxGlobalShaderState.ResetGlobalBuffer(TrajectoryTipsBufferShaderProperty);
        }

        if (this.curvedLineRenderer != null)
        {
            for (int i = 0, count = trajectories.Count; i < count; ++i)
            {
                TrajectoryCurve c = trajectories[i];
                for (int j = 0; j < c.CurvedLines.Count; ++j)
                {
                    curvedLineRenderer.ReleaseLine(c.CurvedLines[j]);
                }
            }
        }

        this.ReleaseTrajectoryCursors();

        this.trajectories.Clear();
        this.rangeIcons.Clear();
        this.currentPhaseIndex = -1;
        this.needToBuildOncePerBattleThings = true;
    }

    /// <summary>
    /// One cursor per curve, placed at the curve's start with sub-curve 0 until
    /// UpdateTrajectoryCursors moves it.
    /// </summary>
    private void BuildTrajectoryCursors(int playerEmpireIndex)
    {
        this.ReleaseTrajectoryCursors();

        var encounter = this.GalaxyEncounter;
        if (encounter == null) { return; }

        int encounterGroupCount = encounter.Groups.Count;

        trajectoryCursorsDataBuffer = new GPUTrajectoryCursorData[trajectories.Count];

        int trajectoryIndex = 0;
        for (int encounterGroupIndex = 0; encounterGroupIndex < encounterGroupCount; encounterGroupIndex++)
        {
            GalaxyEncounterGroup encounterGroup = encounter.Groups[encounterGroupIndex];
            Empire empire = encounterGroup.EncounterGroup.Leader.Empire;

            bool isPlayerEmpire = (empire != null && empire.Index == playerEmpireIndex);
            IList<GalaxyEncounterFlotilla> encounterFlotillas = encounterGroup.Flotillas;
            for (int flotillaIndex = encounterFlotillas.Count, i = 0; i < flotillaIndex; i++)
            {
                var c = trajectories[trajectoryIndex];
                trajectoryCursorsDataBuffer[trajectoryIndex].Position = c.StartPosition;
                trajectoryCursorsDataBuffer[trajectoryIndex].Direction = c.StartDirection;
                trajectoryCursorsDataBuffer[trajectoryIndex].IsPlayerEmpire = isPlayerEmpire;
                trajectoryCursorsDataBuffer[trajectoryIndex].SubCurveIndex = 0;
                trajectoryIndex++;
            }
        }

        trajectoryCursorsComputeBuffer = new HxFxRWBuffer<GPUTrajectoryCursorData>("TrajectoryCursorsComputeBuffer", trajectoryCursorsDataBuffer.Length, new GPUTrajectoryCursorData(), HxFxRwBufferOption.UseStructuredBuffer | HxFxRwBufferOption.MakeRwBuffer | HxFxRwBufferOption.NoCreate, 64);
        trajectoryCursorsComputeBuffer.Create(true);

        trajectoryCursorsComputeBuffer.SetData(trajectoryCursorsDataBuffer);

        trajectoryCursorsComputeBuffer.SetGlobalShaderState(trajectoryCursorsBufferShaderPropertyId);
    }

    /// <summary>
    /// Overwrites each cursor from its flotilla's motion controller and uploads the array. The
    /// groups and flotillas must match the counts at build time, since the array size is fixed
    /// then.
    /// </summary>
    private void UpdateTrajectoryCursors(int playerEmpireIndex)
    {
        var encounter = this.GalaxyEncounter;
        if (encounter == null) { return; }

        int encounterGroupCount = encounter.Groups.Count;

        int trajectoryIndex = 0;
        for (int encounterGroupIndex = 0; encounterGroupIndex < encounterGroupCount; encounterGroupIndex++)
        {
            GalaxyEncounterGroup encounterGroup = encounter.Groups[encounterGroupIndex];
            Empire empire = encounterGroup.EncounterGroup.Leader.Empire;

            bool isPlayerEmpire = (empire != null && empire.Index == playerEmpireIndex);
            IList<GalaxyEncounterFlotilla> encounterFlotillas = encounterGroup.Flotillas;
            for (int flotillaIndex = encounterFlotillas.Count, i = 0; i < flotillaIndex; i++)
            {
                var galaxyFlotilla = encounterFlotillas[i];
                trajectoryCursorsDataBuffer[trajectoryIndex].Position = galaxyFlotilla.MotionController.Position;
                // The flotilla's forward direction, taken from its rotation.
                trajectoryCursorsDataBuffer[trajectoryIndex].Direction = galaxyFlotilla.MotionController.Rotation * Vector3.forward;
                trajectoryCursorsDataBuffer[trajectoryIndex].IsPlayerEmpire = isPlayerEmpire;
                // Index of the curve segment the flotilla is on at the encounter's current time.
                trajectoryCursorsDataBuffer[trajectoryIndex].SubCurveIndex = galaxyFlotilla.GetSubCurveIndex(encounter.CurrentTime);
                trajectoryIndex++;
            }
        }

        trajectoryCursorsComputeBuffer.SetData(trajectoryCursorsDataBuffer);
    }

    /// <summary>
    /// Releases the cursor buffer and clears its global binding. With no buffer it does nothing, so
    /// it can run before any build.
    /// </summary>
    private void ReleaseTrajectoryCursors()
    {
        if (trajectoryCursorsComputeBuffer != null)
        {
            trajectoryCursorsComputeBuffer.Release();
            trajectoryCursorsComputeBuffer = null;
            trajectoryCursorsDataBuffer = null;
            HxGlobalShaderState.ResetGlobalBuffer(TrajectoryCursorsBufferShaderProperty);
        }
    }

    /// <summary>
    /// Pairs a text handle from the text renderer with the flotilla match whose ranges it shows.
    /// </summary>
    private struct TrajectoryRangeIcon
    {
        public TextToRender TextToRender;
        public EncounterFlotillaMatch FlotillaMatch;
    }
}
