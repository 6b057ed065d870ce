/*
 * A GUI screen component that owns a root AgeTransform hierarchy, registers with a screen
 * container and draws that hierarchy through a GUI technique chosen by its GuiMode. The technique,
 * the camera and the root transform are created on first access and cached. Camera changes and
 * root position changes mark the technique's matrix dirty, and mode changes rebuild the technique.
 * Each frame, UpdateGUI first delivers any resolution change recorded by OnResolutionChanged. It
 * then pushes projection, GUI matrix and mask contexts on the main command buffer around drawing
 * the root.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class AgeScreen : AgeComponent, IAgeScreen
{
    /// <summary>
    /// Each value maps to one technique class in SetupGuiTechnique, built with the matching
    /// settings field.
    /// </summary>
    public enum GuiMode
    {
        Mode2D,
        Mode3DCamera,
        Mode3DWorld,
    }

    /// <summary>
    /// Filled by OnResolutionChanged and sent to child components by BroadcastMessage in the next
    /// UpdateGUI.
    /// </summary>
    public struct ResolutionMessage
    {
        public AgeScreen Screen;
        public int       Width;
        public int       Height;
    }

    [SerializeField]
    [FormerlySerializedAs("guiMode")]
    private GuiMode currentGuiMode;

    public GuiMode CurrentGuiMode
    {
        get { return currentGuiMode; }
        set
        {
            // Rebuilds the technique only on a real change, and the new instance starts with a
            // dirty matrix.
            if (currentGuiMode != value)
            {
                currentGuiMode = value;
                SetupGuiTechnique();
            }
        }
    }

    /// <summary>
    /// Written by every UpdateInteractivity call, even when Root is null.
    /// </summary>
    private Vector2     lastKnown3DCursorPosition;
    private AgeTransform rootTransform;

    [SerializeField]
    [AgeScreenContainer.ScreenContainer]
    private int screenContainerIndex = 0;

    public  event IAgeScreenResolutionCallback OnScreenResolutionChange;

    [FormerlySerializedAs("guiTechnique2D")]
    public AgeGuiTechnique2D.Settings GuiTechnique2DSettings = new AgeGuiTechnique2D.Settings();

    [FormerlySerializedAs("guiTechnique3DCamera")]
    public AgeGuiTechnique3DCamera.Settings GuiTechnique3DCameraSettings = new AgeGuiTechnique3DCamera.Settings();

    [FormerlySerializedAs("guiTechnique3DWorld")]
    public AgeGuiTechnique3DWorld.Settings GuiTechnique3DWorldSettings = new AgeGuiTechnique3DWorld.Settings();

    [HideInInspector]
    [SerializeField]
    private  float                            sortingOrder  = 0.0f;

    [HideInInspector]
    [SerializeField]
    private  bool                             clip          = true;

    [HideInInspector]
    [SerializeField]
    private  bool                             clear         = false;

    [HideInInspector]
    [SerializeField]
    private  bool                             useCustomInteractivityZone = false;

    [HideInInspector]
    [SerializeField]
    private  Rect                             interactivityRect   = new Rect(0.0f, 0.0f, 50.0f, 50.0f);
    
    private  IAgeGuiTechnique                 guiTechnique        = null;
    private  IAgeCamera                       ageCamera           = null;

    private  IAgeScreenContainer              container           = null;

    /// <summary>
    /// Paired with pendingResolutionMessage. Several resolution changes before one UpdateGUI
    /// produce a single notification carrying the last size.
    /// </summary>
    private bool                              resolutionHasChanged   = false;
    private ResolutionMessage                 pendingResolutionMessage = new ResolutionMessage();

    [HideInInspector]
    [SerializeField]
    private Camera                            customCamera           = null;

    public  UnityEngine.GameObject            UnityGameObject        { get { return this.gameObject; } }
    public  IAgeScreenCallback                OnSortingOrderChanged  { get; set; }

    // Accessor
    public AgeTransform Root
    {
        get
        {
            if (rootTransform == null)
            {
                // The result is cached, but a null result is looked up again on the next read.
                rootTransform = GetComponent<AgeTransform>();
            }
            return rootTransform;
        }
    }

    public virtual IAgeCamera Camera
    {
        get
        {
            // Chosen once: a wrapper around customCamera if one is set, else the render manager's
            // default camera. Later reads return the cached choice.
            if (ageCamera == null)
            {
                if (customCamera != null)
                {
                    ageCamera = new AgeUnityCameraWrapper(customCamera);
                }
                else
                {
                    ageCamera = AgeRenderManager.Instance.DefaultAgeCamera;
                }
            }
            return ageCamera;
        }
        set
        {
            if (ageCamera != value)
            {
                ageCamera = value;
                // The GUI matrix is recomputed against the new camera on its next read.
                GuiTechnique.DirtyMatrix = true;
            }
        }
    }

    public Matrix4x4 GuiMatrix
    {
        get { return GuiTechnique.GuiMatrix; }
    }

    public Matrix4x4 PixelToUniformMatrix
    {
        get { return GuiTechnique.PixelToUniformMatrix; }
    }

    public Camera CustomCamera
    {
        get { return customCamera; }
        set
        {
            if (customCamera != value)
            {
                customCamera = value;
                // Null when no camera is cached yet or the cached camera is not a Unity wrapper.
                AgeUnityCameraWrapper unpackedAgeCamera = ageCamera as AgeUnityCameraWrapper;

                // Assigning null only stores it; the cached ageCamera stays in use.
                if (customCamera != null)
                {
                    if (unpackedAgeCamera != null)
                    {
                        unpackedAgeCamera.Camera = customCamera;
                    }
                    else
                    {
                        // Goes through the Camera setter, which also dirties the matrix.
                        Camera = new AgeUnityCameraWrapper(customCamera);
                    }
                    GuiTechnique.DirtyMatrix = true;
                }
            }
        }
    }

    public virtual IAgeGuiTechnique GuiTechnique
    {
        get
        {
            if (guiTechnique == null)
            {
                // Also runs after a mode change through CurrentGuiMode's setter.
                SetupGuiTechnique();
            }
            return guiTechnique;
        }
    }

    public float SortingOrder
    {
        get { return sortingOrder; }
        set
        {
            if (sortingOrder != value)
            {
                sortingOrder = value;
                // The callback runs only when the value actually changes, after the new value is
                // stored.
                if (OnSortingOrderChanged != null)
                {
                    OnSortingOrderChanged(this);
                }
            }
        }
    }

    public bool Clip
    {
        get { return clip; }
        set
        {
            clip = value;
        }
    }

    public bool Clear
    {
        get { return clear; }
        set
        {
            if (clear != value)
            {
                clear = value;
            }
        }
    }

    public bool UseCustomInteractivityZone
    {
        get { return useCustomInteractivityZone; }
        set
        {
            if (useCustomInteractivityZone != value)
            {
                useCustomInteractivityZone = value;
            }
        }
    }

    public Rect InteractivityRect
    {
        get { return interactivityRect; }
        set
        {
            interactivityRect = value;
        }
    }

    public Vector2 Cursor
    {
        get
        {
            // Falls back to the zero point when no AgeManager exists.
            if (AgeManager.Instance != null)
            {
                return AgeManager.Instance.AgeCursor.AgeScreenLocalPosition(this);
            }
            else
            {
                return Vector2.zero;
            }
        }
    }

    // Shortcuts
    public bool IsVisible
    {
        get
        {
            return Root.IsVisibleInHierarchy();
        }
    }

    public bool HasDirtyPosition
    {
        get { return Root.DirtyPosition; }
    }

    public virtual void Init()
    {
        if (AgeManager.Instance != null)
        {
            container = AgeManager.Instance.GetScreenContainerAt(screenContainerIndex);
        }

        // Asserts the container was found. This also fails when AgeManager.Instance was null and
        // the lookup was skipped.
        Age.AssertNotNull(container);
        container.RegisterScreen(this);
    }

    public virtual void Clean()
    {
        // Does nothing if Init never found a container.
        if (container != null)
        {
            container.UnregisterScreen(this);
        }
    }

    public void Reset()
    {
        Root.Reset();
    }

    public void UpdateHierarchy(Rect renderArea, bool forceUpdate = false)
    {
        Root.UpdateHierarchy(renderArea, forceUpdate);
    }

    public void ApplyHighDefinitionHierarchical(float scale)
    {
        Root.ApplyHighDefinitionHierarchical(scale);
    }

    public void OnResolutionChanged(int newWidth, int newHeight)
    {
        // Fixed-size roots keep their size, but the notification is still queued.
        if (!Root.FixedSize)
        {
            Root.Width        = newWidth;
            Root.Height       = newHeight;
            Root.DirtyPosition = true;
        }

        // Listeners are told on the next UpdateGUI, not here.
        resolutionHasChanged = true;

        pendingResolutionMessage.Width  = newWidth;
        pendingResolutionMessage.Height = newHeight;
        pendingResolutionMessage.Screen = this;
    }

    public void SwitchToHighDefinition(bool highDefinition, float scale, AgeAtlas atlasToRebuild)
    {
        if (!Root.FixedSize)
        {
            // The scaling and structure rebuild apply only to resizable roots, but fonts are
            // rebuilt in every case.
            Root.ApplyHighDefinitionHierarchical(scale);

            Root.DirtyPosition = true;
            Root.ApplyDirtyStructure();
        }
        BuildAtlasFonts(atlasToRebuild);
    }

    public void BuildAtlasFonts(AgeAtlas atlas)
    {
        Root.BuildAtlasFonts(atlas);
    }

    public void RegisterUnatlasedTextures(AgeAtlas atlas)
    {
        Root.RegisterUnatlasedTextures(atlas);
    }

    public void SetDirtyPosition()
    {
        Root.DirtyPosition = true;
    }

    public virtual void InitGUI()
    {
        if (Root == null)
        {
            return;
        }

        // In editor all root nodes of all hierarchies may notified to be intialized so prevent it here when in editor mode
        if (!AgeRenderManager.IsInEditorMode)
        {
            Root.Init();
        }

        // Set before the hierarchy runs so its primitives record into the command buffer under
        // this screen.
        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.RenderInfo.Screen = this;
        Root.PrimitiveInitGUI();
    }

    public virtual void UpdateGUI()
    {
        if ( Root == null )
        {
            return;
        }

        if (resolutionHasChanged)
        {
            if (OnScreenResolutionChange != null)
                OnScreenResolutionChange(this, (int)Root.Width, (int)Root.Height);

            BroadcastMessage("OnScreenResolutionChange", pendingResolutionMessage, SendMessageOptions.DontRequireReceiver);

            resolutionHasChanged = false;
        }

        AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
        commandBuffer.RenderInfo.Screen = this;

        AgeMaskContextData rootWindowData = new AgeMaskContextData();
        rootWindowData.Position        = Vector2.zero;
        rootWindowData.Size            = -1.0f * Vector2.one;
        rootWindowData.MaskCoordinates = Vector4.zero;

        // Expects no matrix context from earlier screens to be left open, so this screen's
        // technique matrix is pushed onto a base of index 0.
        Age.Assert(commandBuffer.LastMatrixContextId.Index == 0);
        // Projection comes first, so the technique matrix and mask are pushed under it. The three
        // contexts are popped after the root has drawn.
        AgeRenderDataId projectionContextId = commandBuffer.PushProjectionContext(Camera.ProjectionMatrix);
        GuiTechnique.Push(commandBuffer);

        AgeRenderDataId maskContextId       = commandBuffer.PushMaskContext(rootWindowData, AgeAssetDataId.Invalid);
        if (clear)
        {
            // Clears depth only, so earlier colour output stays while this screen draws over it.
            commandBuffer.ClearRenderTarget(AgeClearCommand.ClearType.DepthOnly, Color.clear );
        }

        Root.PrimitiveUpdateGUI();

        GuiTechnique.Pop(commandBuffer);
        commandBuffer.PopMaskContext(maskContextId);
        commandBuffer.PopProjectionContext(projectionContextId);
    }

    public virtual void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        if ( Root == null )
        {
            return;
        }

        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.RenderInfo.Screen = this;
        Root.PrimitiveCleanGUI(cleanFlags);
    }

    public void UpdateInteractivity(IAgeCursor cursor, AgeRenderInfo renderInfo, ref float activeZ, ref AgeControl activeControl, ref AgeTransform overrolledTransform, ref bool mouseCovered, ref bool wheelGrabbed, bool continueActive, bool stopSearchingForTooltips)
    {
        // Each screen passes its own local cursor position, so screens with different techniques
        // can hit-test the same cursor.
        lastKnown3DCursorPosition = cursor.AgeScreenLocalPosition(this);

        if ( Root == null )
        {
            return;
        }

        Rect interactivityZone = Root.Position;
        if (UseCustomInteractivityZone)
        {
            interactivityZone = InteractivityRect;
        }

        // The ref arguments are shared across all screens updated in one pass and carry the active
        // control, depth and cover flags between them.
        Root.UpdateInteractivity(lastKnown3DCursorPosition, Root.Position.position, interactivityZone, renderInfo, 0, ref activeZ, ref activeControl, ref overrolledTransform, ref mouseCovered, ref wheelGrabbed, continueActive, stopSearchingForTooltips);
    }

    public void OnRootPositionChanged()
    {
        // The GUI matrix is recomputed on the next read, after the root has moved.
        GuiTechnique.DirtyMatrix = true;
    }

    public virtual Vector2 CameraToLocalPoint(Vector2 cameraPoint)
    {
        return GuiTechnique.CameraToLocalPoint(cameraPoint);
    }

    public virtual Vector2 LocalToCameraPoint(Vector2 position)
    {
        return GuiTechnique.LocalToCameraPoint(position);
    }

    // Private API for setting up the GuiTechnique
    protected virtual void SetupGuiTechnique()
    {
        // Builds a new technique on every call. The previous instance, and its cached matrix and
        // context id, are discarded.
        switch (CurrentGuiMode)
        {
            case GuiMode.Mode2D:
                guiTechnique = new AgeGuiTechnique2D(this, GuiTechnique2DSettings);
            break;
            case GuiMode.Mode3DCamera:
                guiTechnique = new AgeGuiTechnique3DCamera(this, GuiTechnique3DCameraSettings);
            break;
            case GuiMode.Mode3DWorld:
                guiTechnique = new AgeGuiTechnique3DWorld(this, GuiTechnique3DWorldSettings);
            break;
            default:
                // An unknown mode logs an error and leaves the previous technique, or null, in
                // place.
                Age.LogError("Unsupported GuiMode ", CurrentGuiMode);
            break;
        }
    }

    protected virtual void OnDrawGizmos()
    {
        // Reads the field and not the property, so drawing gizmos never creates a technique.
        if (guiTechnique != null)
            guiTechnique.DrawGizmos();
    }

    protected virtual void OnDestroy()
    {
        // Unregisters from the container when the component is destroyed.
        Clean();
    }
}
