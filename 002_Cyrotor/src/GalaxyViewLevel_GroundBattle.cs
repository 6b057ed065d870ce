/*
 * Runs the ground battle level, tying a GroundBattleCameraController to a discovery renderer
 * sequence. Activation decodes the GalaxyGroundBattle, resolves the defender node's view object,
 * binds its star system to the camera and picks a sequence definition. A transition into the level
 * prepares and warms the sequence; focusing starts it and subscribes to its events. Event 1 shows
 * the viewer, event 2 turns on scan view, and the sequence end or a right-click/exit unsubscribes
 * and resets the renderer. Deactivation undoes all of this, and flags keep preparing, starting and
 * subscribing to once per activation.
 */
#region Using Directives

using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

/// <summary>
/// Represents a galaxy view level dedicated to GroundBattle orbital view.
/// </summary>
public class GalaxyViewLevel_GroundBattle : GalaxyViewLevel
{
    #region Fields

    #region Internals

    /// <summary>
    /// Fetched in Awake, which uses it right away, so the component must be present.
    /// </summary>
    private GroundBattleCameraController cameraController;

    /// <summary>
    /// First ground-battle definition with exactly one planet transformation, or null; it supplies
    /// the camera offset and drives the discovery sequence.
    /// </summary>
    private SystemDiscoverySequenceDefinition sequenceDefinition;

    /// <summary>
    /// Taken from the defender node's view object; GetCameraInitialTransformation reads its
    /// transform.
    /// </summary>
    private GalaxyNode galaxyNode;

    private GalaxyStarSystem starSystem;

    /// <summary>
    /// True while OnSequenceEnd and OnDiscoveryEvent are subscribed. It prevents double
    /// subscription and tells HandleInput that a sequence is running.
    /// </summary>
    private bool discoveryRendererOnSequenceEndRegistered = false;

    /// <summary>
    /// Makes sure the viewer is shown or hidden at most once per activation, whether by event 1 or
    /// by the sequence end.
    /// </summary>
    private bool viewerHasBeenLaunched = false;

    /// <summary>
    /// Set on first prepare and reset on deactivation, so setup runs once per activation.
    /// </summary>
    private bool discoveryAnimationPrepared = false;

    /// <summary>
    /// Set on first start and reset on deactivation, so the sequence is played once per activation.
    /// </summary>
    private bool discoveryAnimationLaunched = false;

    /// <summary>
    /// Teardown on deactivation runs only if an activation happened first.
    /// </summary>
    private bool hasBeenActivated = false;

    #endregion

    #endregion

    #region Properties

    /// <summary>
    /// Decoded from the activation parameters and cleared on deactivation.
    /// </summary>
    public GalaxyGroundBattle GalaxyGroundBattle { get; private set; }

    public GalaxyStarSystem StarSystem
    {
        get
        {
            return this.starSystem;
        }
    }

    #endregion

    #region Methods

    public override IEnumerator ActivateAsync(bool active, params object[] parameters)
    {
        yield return base.ActivateAsync(active, parameters);

        if (active)
        {
            // Unpack some shitty parameters that came from the galaxy view.
            if (parameters[0] is object[])
            {
                // Parameters may arrive wrapped in a single object[]; unwrapping gives
                // DecodeParameters the inner array.
                parameters = (object[])parameters[0];
            }

            // Decode parameters
            this.DecodeParameters(parameters);
            // Reset per activation so the sequence can show the viewer again.
            this.viewerHasBeenLaunched = false;

            // Relies on DecodeParameters having set GalaxyGroundBattle with a GroundBattle game
            // entity.
            GroundBattle groundBattle = this.GalaxyGroundBattle.GameEntity as GroundBattle;

            StarSystemNode systemNode = groundBattle.DefenderNode;
            if (systemNode != null)
            {
                // Get galaxy entity associated with system node
                IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
                View.AssertNotNull(galaxyEntityFactoryService);

                GameObject gameObject = null;
                if (galaxyEntityFactoryService.TryGetValue(groundBattle.DefenderNode.GUID, out gameObject))
                {
                    this.galaxyNode = gameObject.GetComponent<GalaxyNode>();
                    this.starSystem = gameObject.GetComponent<GalaxyStarSystem>();
                }

                // Sets galaxy view camera controller starSystem
                if (this.cameraController != null)
                {
                    if (active)
                    {
                        // Gives the camera controller both the star system and this level for the
                        // battle.
                        this.cameraController.BindStarSystem(this.starSystem);
                        this.cameraController.SetGalaxyViewLevel_GroundBattle(this);
                    }
                    else
                    {
                        this.cameraController.BindStarSystem(null);
                        this.cameraController.SetGalaxyViewLevel_GroundBattle(null);
                    }
                }

                // Search for SystemDiscoverySequenceDefinition
                this.sequenceDefinition = ExtractSequenceDefinition(systemNode);
            }

            // Enables the teardown branch for the next deactivation.
            this.hasBeenActivated = true;
        }
        else if (this.hasBeenActivated)
        {
            // We are gonna stop the animation.
            this.hasBeenActivated = false;

            // The renderer is reset only if this level set up or started a sequence.
            if (this.discoveryAnimationLaunched || this.discoveryAnimationPrepared)
            {
                // Reset the discovery renderer pool
                IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
                if (discoveryRendererService != null)
                {
                    discoveryRendererService.Reset();
                }
            }

            // Still subscribed means the sequence never ended or was never interrupted, so the
            // handlers are removed here.
            if (this.discoveryRendererOnSequenceEndRegistered)
            {
                IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
                if (discoveryRendererService != null)
                {
                    discoveryRendererService.OnSequenceEnd -= this.OnSequenceEnd;
                    discoveryRendererService.OnEvent -= this.OnDiscoveryEvent;
                }

                this.discoveryRendererOnSequenceEndRegistered = false;
            }

            // Per-battle state is cleared so the next activation starts fresh.
            this.galaxyNode = null;
            this.GalaxyGroundBattle = null;
            this.starSystem = null;
            this.sequenceDefinition = null;
            this.discoveryAnimationLaunched = false;
            this.discoveryAnimationPrepared = false;

            if (cameraController != null)
            {
                this.cameraController.BindStarSystem(null);
                this.cameraController.SetGalaxyViewLevel_GroundBattle(null);
            }

            // Restore default state for galaxy mesh
            Gui.ShowGalaxyForOptimization();
        }
    }

    /// <summary>
    /// Gets the camera's initial conditions for its bind with the overview level.
    /// </summary>
    /// <param name="position">Initial position of the camera in the overview level.</param>
    /// <param name="rotation">Initial rotation of the camera in the overview level.</param>
    /// <param name="fieldOfView"></param>
    public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
    {
        // The definition's camera position is an offset from the node. For example, an offset of
        // (0, 10, -5) on a node at (100, 0, 50) places the camera at (100, 10, 45). Without a
        // definition, the camera sits on the node with zero rotation.
        if (this.sequenceDefinition != null)
        {
            position = (Vector3)this.sequenceDefinition.GalaxyCameraPosition + this.galaxyNode.transform.position;
            rotation = Quaternion.Euler((Vector3)this.sequenceDefinition.GalaxyCameraEulerAngles);
            fieldOfView = this.VerticalFieldOfView;
        }
        else
        {
            position = this.galaxyNode.transform.position;
            rotation = Quaternion.Euler(Vector3.zero);
            fieldOfView = this.VerticalFieldOfView;
        }
    }

    /// <summary>
    /// Focus the GalaxyView1Level offered in parameter. Handles the cursors.
    /// </summary>
    /// <param name="focused"></param>
    public override void Focus(bool focused)
    {
        base.Focus(focused);

        // Select the cursor in function of the focused state of this level.
        ICursorService cursorService = Services.GetService<ICursorService>();
        if (cursorService != null)
        {
            if (focused)
            {
                // Start, galaxy hiding and cursor change all happen only when a cursor service
                // exists.
                this.StartDiscoveryAnimationIFN();
                Gui.HideGalaxyForOptimization();
                cursorService.ChangeCursor(typeof(GroundBattleCursor));
            }
            else
            {
                cursorService.ResetCursorToNull();
            }
        }
    }

    /// <summary>
    /// This method will be called before the level is focused and in order to have a smooth transition.
    /// </summary>
    public override void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
    {
        base.BeginTransition(from, to, transitionDuration);

        // Preparing during the transition into this level lets the warm-up begin before focus
        // arrives.
        if (to == this)
        {
            this.PrepareDiscoveryAnimationIFN(true);
        }
    }

    public bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick ||
            inputAction == InputAction.Exit)
        {
            // Right-click and exit are always consumed, but only a running sequence is cut short:
            // the renderer is reset, the viewer is called with false and scan view is turned off.
            if (this.discoveryRendererOnSequenceEndRegistered)
            {
                this.UnregisterOnSequenceEventIFN(true);
                this.GalaxyGroundBattle.DisplayViewer(false);

                this.DisableScanView();
            }

            return true;
        }

        return false;
    }

    protected override void Update()
    {
        base.Update();

        if (!this.IsFocused)
        {
            return;
        }
    }

    protected override void Awake()
    {
        base.Awake();
                
        this.cameraController = this.GetComponent<GroundBattleCameraController>();
        this.cameraController.FieldOfView = this.VerticalFieldOfView;
    }

    private void OnSequenceEnd()
    {
        // Resets the renderer and removes both handlers before the viewer update.
        this.UnregisterOnSequenceEventIFN(true);

        // Skipped if event 1 already launched the viewer.
        if (!this.viewerHasBeenLaunched)
        {
            this.GalaxyGroundBattle.DisplayViewer(false);
            this.viewerHasBeenLaunched = true;
        }

        this.DisableScanView();
    }

    /// <summary>
    /// Launches the discovery animation
    /// </summary>
    private void PrepareDiscoveryAnimationIFN(bool preWarmIFN = true)
    {
        if (!this.discoveryAnimationPrepared)
        {
            // The flag is set before setup, so a missing definition or service does not cause a
            // retry within the same activation.
            this.discoveryAnimationPrepared = true;

            if (this.sequenceDefinition != null)
            {
                IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
                if (discoveryRendererService != null)
                {
                    // Setup the discovery renderer service.
                    discoveryRendererService.SetupGroundBattleStatusForSystem(this.StarSystem, this.sequenceDefinition);

                    // Launch the discovery renderer service blocking
                    if (preWarmIFN)
                    {
                        discoveryRendererService.StartWarmingDiscoverySequence();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Launches the discovery animation
    /// </summary>
    private void StartDiscoveryAnimationIFN()
    {
        // Guarantees setup has run before play, whether or not a transition happened.
        this.PrepareDiscoveryAnimationIFN(false);

        if (!this.discoveryAnimationLaunched)
        {
            this.discoveryAnimationLaunched = true;

            IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
            if (discoveryRendererService != null)
            {
                // Subscribing before play means no sequence event is missed.
                this.RegisterOnSequenceEventIFN(discoveryRendererService);

                // Launch the discovery renderer service
                discoveryRendererService.StartPlayingDiscoverySequence(/* computeCameraIFN */ false);
            }
        }
        // else animation is already playing'

        this.DisableScanView();
    }

    private void OnDiscoveryEvent(int eventIndex, int paramIndex)
    {
        // Only event indexes 1 and 2 are acted on; other indexes and paramIndex are ignored.
        if (eventIndex == 1)
        {
            if (!this.viewerHasBeenLaunched)
            {
                this.GalaxyGroundBattle.DisplayViewer(true);
                this.viewerHasBeenLaunched = true;
            }
        }
        else if (eventIndex == 2)
        {
            this.EnableScanView();
        }
    }

    /// <summary>
    ///  Switches the viewservice mode showing pictures on blinking lights to scan-view to show "wait screen"
    /// </summary>
    private void EnableScanView()
    {
        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            viewService.ForceScanViewStatus(true);
        }
    }

    /// <summary>
    /// Ensures the scanview mode is back to it's original state
    /// </summary>
    private void DisableScanView()
    {
        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            viewService.ForceScanViewStatus(false);
        }
    }

    private SystemDiscoverySequenceDefinition ExtractSequenceDefinition(StarSystemNode starSystemNode)
    {
        // Definitions are scanned in database order and the first match wins; null is returned if
        // there is no database or no match.
        IDatabase<SystemDiscoverySequenceDefinition> organizationDefinitionDatabase = Databases.GetDatabase<SystemDiscoverySequenceDefinition>();
        if (organizationDefinitionDatabase != null)
        {
            SystemDiscoverySequenceDefinition[] values = organizationDefinitionDatabase.GetValues();
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Category == SystemDiscoverySequenceDefinition.CategoryGroundBattle && values[i].PlanetTransformations.Count == 1)
                {
                    return values[i];
                }
            }
        }

        return null;
    }

    private void RegisterOnSequenceEventIFN(IDiscoveryRendererService discoveryRendererService = null)
    {
        // The flag keeps the handlers from being added twice.
        if (!this.discoveryRendererOnSequenceEndRegistered)
        {
            if (discoveryRendererService == null)
            {
                discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
            }

            if (discoveryRendererService != null)
            {
                discoveryRendererService.OnSequenceEnd += this.OnSequenceEnd;
                discoveryRendererService.OnEvent += this.OnDiscoveryEvent;

                this.discoveryRendererOnSequenceEndRegistered = true;
            }
        }
    }

    private void UnregisterOnSequenceEventIFN(bool resetDiscoveryRendererService, IDiscoveryRendererService discoveryRendererService = null)
    {
        if (discoveryRendererService == null)
        {
            discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
        }

        if (resetDiscoveryRendererService)
        {
            // The reset happens even when no handlers are subscribed.
            discoveryRendererService.Reset();
        }

        if (this.discoveryRendererOnSequenceEndRegistered)
        {
            discoveryRendererService.OnSequenceEnd -= this.OnSequenceEnd;
            discoveryRendererService.OnEvent -= this.OnDiscoveryEvent;

            this.discoveryRendererOnSequenceEndRegistered = false;
        }
    }

    private void DecodeParameters(object[] parameters)
    {
        // Only the first entry is read; the as-cast yields null for any other type.
        if (parameters.Length >= 1)
        {
            this.GalaxyGroundBattle = parameters[0] as GalaxyGroundBattle;
        }
    }

    #endregion
}
