/*
 * Drives the galaxy overview level through the GalaxyViewCameraController found on the same
 * GameObject. ActivateAsync turns its parameters into activation state: keep the last camera
 * position, aim at a position, or aim at an entity. GetCameraInitialTransformation reads that
 * state to place the camera, so it must run after activation, and then hands over any requested
 * entity as the focus. While the level is focused, Update asks the controller which of the
 * candidate entities (rebuilt in OnGalaxyViewFocus) should be focused. SetFocusedGalaxyEntity
 * pairs OnFocusStart/OnFocusEnd calls and clears the forced-zoom state set by ZoomInOnNode.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

/// <summary>
/// Representation of a GalaxyViewLevel specific to the galaxy view.
/// </summary>
public class GalaxyViewLevel_GalaxyOverview : GalaxyViewLevel
{
    #region Fields

    #region Internals

    /// <summary>
    /// Fetched in Awake from the same GameObject and may be null, so most members check it before
    /// use.
    /// </summary>
    private GalaxyViewCameraController cameraController;

    /// <summary>
    /// Reset to true at every activation; while true, the camera takes the controller's own initial
    /// transformation and ActivateAsync leaves the zoom step alone.
    /// </summary>
    private bool activationFocusOnLastPosition = true;

    /// <summary>
    /// True when activation supplied a Vector3 or an entity that could be resolved;
    /// GetCameraInitialTransformation then aims at activationPositionToFocus.
    /// </summary>
    private bool activationFocusOnPosition;

    private Vector3 activationPositionToFocus;

    /// <summary>
    /// Entity requested at activation; GetCameraInitialTransformation makes it the focus and then
    /// clears it, so it is applied once.
    /// </summary>
    private IGalaxyEntityWithFocus activationGalaxyEntityToFocus;

    /// <summary>
    /// Zoom step forced when aiming at a position: the current step for a Vector3, the last step
    /// for an entity.
    /// </summary>
    private int activationZoomStep;

    /// <summary>
    /// Candidates handed to the controller every Update; rebuilt from the galaxy's game nodes whose
    /// view object has an IGalaxyEntityWithFocus.
    /// </summary>
    private List<IGalaxyEntityWithFocus> galaxyEntitiesThatCanBeFocused = new List<IGalaxyEntityWithFocus>();

    /// <summary>
    /// Last entity accepted by SetFocusedGalaxyEntity, kept so focus start and end calls stay
    /// paired.
    /// </summary>
    private IGalaxyEntityWithFocus focusedGalaxyEntity;

    /// <summary>
    /// Set by ZoomInOnNode; cleared when focus leaves forcedZoomLinkedGalaxyEntity or on Unload.
    /// RestoreZoom acts only while it is true.
    /// </summary>
    private bool hasZoomBeenForced;
    
    private IGalaxyEntityWithFocus forcedZoomLinkedGalaxyEntity;

    #endregion

    #endregion

    #region ICameraControllerHolder

    public override ICameraController CameraController
    {
        get
        {
            return this.cameraController;
        }
    }

    #endregion

    #region ILayerCoordinated

    public bool HasZoomBeenForced { get { return this.hasZoomBeenForced; } }

    #endregion
  
    #region Properties

    /// <summary>
    /// Gets the name of the associated <see cref="LayerDescriptor"/>.
    /// </summary>
    public override string AssociatedLayerName
    {
        get
        {
            // The range check guards the array index. With three layer names and ZoomStepCurrent
            // 3, the base name is returned instead.
            if (cameraController != null && cameraController.ZoomStepCurrent >= 0 && cameraController.ZoomStepCurrent < cameraController.LayerDescriptorNamesByZoomIndex.Length)
            {
                return cameraController.LayerDescriptorNamesByZoomIndex[cameraController.ZoomStepCurrent];
            }

            return base.AssociatedLayerName;
        }
    }

    #endregion

    #region Methods

    public override IEnumerator ActivateAsync(bool active, params object[] parameters)
    {
        // The base activation completes before any parameter is parsed.
        yield return base.ActivateAsync(active, parameters);

        if (active)
        {
            // Defaults are restored first so state from a previous activation does not carry over.
            this.activationFocusOnLastPosition = true;
            this.activationFocusOnPosition = false;
            this.activationGalaxyEntityToFocus = null;

            // Expected layout: [0] an optional bool, [1] a Vector3, an IGalaxyEntityWithFocus or a
            // GameNode. A non-bool [0] keeps the default of true.
            if (parameters.Length >= 1)
            {
                // 1- Focus on last position ?
                if (parameters[0] is bool)
                {
                    this.activationFocusOnLastPosition = (bool)parameters[0];
                }

                // 2- Focus on Position or Object ?
                if (parameters.Length >= 2)
                {
                    if (parameters[1] is Vector3)
                    {
                        this.activationPositionToFocus = (Vector3)parameters[1];
                        this.activationFocusOnPosition = true;

                        if (this.cameraController != null)
                        {
                            // Keeps the current zoom. Without a controller, activationZoomStep
                            // keeps whatever value it had before.
                            this.activationZoomStep = this.cameraController.ZoomStepCurrent;
                        }
                    }
                    else if (parameters[1] is IGalaxyEntityWithFocus)
                    {
                        this.activationGalaxyEntityToFocus = (IGalaxyEntityWithFocus)parameters[1];
                    }
                    else if (parameters[1] is GameNode)
                    {
                        GameNode node = (GameNode)parameters[1];

                        IGalaxyEntityFactoryService gameNodeViewFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
                        View.AssertNotNull(gameNodeViewFactoryService);

                        GameObject gameObject = null;
                        // A GameNode is resolved to its view object by GUID; if no object is
                        // found, no entity is set and no target position is used.
                        if (gameNodeViewFactoryService.TryGetValue(node.GUID, out gameObject))
                        {
                            this.activationGalaxyEntityToFocus = gameObject.GetComponent<IGalaxyEntityWithFocus>();
                        }
                    }
                }
            }

            // An entity overrides any raw position. With a controller present, the controller's
            // target position for that entity replaces entity.Position, and the zoom goes to the
            // last step (4 steps gives step 3).
            if (this.activationGalaxyEntityToFocus != null)
            {
                this.activationPositionToFocus = this.activationGalaxyEntityToFocus.Position;

                if (this.cameraController != null)
                {
                    this.activationPositionToFocus = this.cameraController.GetTargetPositionFromGalaxyEntity(this.activationGalaxyEntityToFocus);
                    this.activationZoomStep = this.cameraController.ZoomStepsCount - 1;
                }

                this.activationFocusOnPosition = true;
            }

            // The zoom step is only forced when the last position is not kept. With a target, the
            // step chosen above is used; with no target, the last step is used.
            if (!this.activationFocusOnLastPosition && this.cameraController != null)
            {
                // We have to re-set the controller to the target step.
                if (this.activationFocusOnPosition)
                {
                    this.cameraController.SetZoomStep(this.activationZoomStep, true);
                }
                else
                {
                    this.cameraController.SetZoomStep(cameraController.ZoomStepsCount - 1, true);
                }
            }
        }
    }

    /// <summary>
    /// Sets the GalaxyView1Level_Overview offered identified by the message.
    /// </summary>
    /// <param name="focused">State of the GalaxyView1Level_Overview.</param>
    public override void Focus(bool focused)
    {
        base.Focus(focused);

        // The controller is enabled only while the level is focused; a disabled Unity component
        // gets no Update calls.
        if (this.cameraController != null)
        {
            this.cameraController.enabled = focused;
        }

        // Select the cursor in function of the focused state of this level.
        ICursorService cursorService = Services.GetService<ICursorService>();
        if (cursorService != null)
        {
            if (focused)
            {
                cursorService.ChangeCursor(typeof(GalaxyCursor));
            }
            else
            {
                cursorService.ResetCursorToNull();
            }
        }

        // Losing focus clears the focused entity, which triggers its OnFocusEnd.
        if (!focused)
        {
            this.SetFocusedGalaxyEntity(null);
        }
    }

    public override void Reset()
    {
        base.Reset();

        if (this.cameraController != null)
        {
            this.cameraController.ResetController();
        }
    }

    public void RestoreZoom()
    {
        // Does nothing after the forced-zoom flag has been cleared by moving focus off the linked
        // entity.
        if (this.hasZoomBeenForced && this.cameraController != null)
        {
            this.cameraController.RestoreLastCameraParameters();
        }
    }

    public void ZoomInOnNode(GalaxyNode galaxyNode)
    {
        // Zooms to the last step centred on the node, then records the node so that moving focus
        // off it clears the forced state.
        Vector3 targetPosition = this.cameraController.GetTargetPositionFromGalaxyEntity(galaxyNode);
        this.cameraController.ForceZoomingOnPosition(this.cameraController.ZoomStepsCount - 1, targetPosition);

        this.hasZoomBeenForced = true;
        this.forcedZoomLinkedGalaxyEntity = galaxyNode;
    }

    /// <summary>
    /// When the game wants to activate this level, gets the camera's initial conditions for its bind with the level.
    /// Overrides the method to setup a few extra stuffs.
    /// </summary>
    /// <param name="cameraReference"></param>
    /// <param name="position">Initial position of the camera in this level.</param>
    /// <param name="rotation">Initial rotation of the camera in this level.</param>
    /// <param name="fieldOfView"></param>
    public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
    {
        // These defaults are what callers get when there is no controller.
        position = Vector3.zero;
        rotation = Quaternion.identity;
        fieldOfView = this.VerticalFieldOfView;

        if (this.cameraController == null)
        {
            return;
        }

        // Priority order: the controller's stored transformation, then the activation target, then
        // the nearest valid transformation from the camera's current position.
        if (this.activationFocusOnLastPosition)
        {
            this.cameraController.GetCameraInitialTransformation(out position, out rotation, out fieldOfView);
        }
        else if (this.activationFocusOnPosition)
        {
            this.cameraController.GetCameraTransformationFromTarget(
                                                                    this.activationPositionToFocus,
                                                                    cameraReference,
                                                                    out position,
                                                                    out rotation,
                                                                    out fieldOfView);
        }
        else
        {
            this.cameraController.GetCameraNearestTransformationFromCurrentPosition(
                                                                                    cameraReference.transform.position,
                                                                                    cameraReference,
                                                                                    out position,
                                                                                    out rotation,
                                                                                    out fieldOfView);
        }

        // Focus is applied only after the camera placement is computed; clearing the field stops
        // later calls from refocusing it.
        if (this.activationGalaxyEntityToFocus != null)
        {
            this.SetFocusedGalaxyEntity(this.activationGalaxyEntityToFocus);
            this.activationGalaxyEntityToFocus = null;
        }
    }

    /// <summary>
    /// Centers the camera on the given object, using its position.
    /// </summary>
    /// <param name="target">Target object.</param>
    public void CenterOnObject(Transform target, float dampingDuration)
    {
        this.CenterOnPoint(target.position, dampingDuration);
    }

    /// <summary>
    /// Centers the camera on the given world position.
    /// </summary>
    /// <param name="point">Position to take into account.</param>
    public void CenterOnPoint(Vector3 point, float dampingDuration)
    {
        this.cameraController.CenterOnPoint(point, dampingDuration);
    }

    public override void OnGalaxyViewFocus(GalaxyView view)
    {
        base.OnGalaxyViewFocus(view);

        // Both the drag radius and the candidate list depend on the current galaxy, so they are
        // refreshed on every galaxy view focus.
        this.ResetCameraDragRadiusScaleFactor();
        this.ResetEntitiesThatCanBeFocused();
    }

    public override void Unload()
    {
        base.Unload();

        // Drops entity references so no stale focus or forced-zoom link survives into the next
        // load.
        this.galaxyEntitiesThatCanBeFocused.Clear();
        this.focusedGalaxyEntity = null;
        this.hasZoomBeenForced = false;
        this.forcedZoomLinkedGalaxyEntity = null;
    }

    /// <summary>
    /// Resets CameraDragRadiusScaleFactor vector on the Galaxy map.
    /// </summary>
    private void ResetCameraDragRadiusScaleFactor()
    {
        if (this.cameraController != null)
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService != null)
            {
                Galaxy galaxy = (gameService.Game as global::Game).Galaxy;
                if (galaxy != null)
                {
                    // Uses the larger horizontal extent; a Scale of (2, 1, 3) gives a factor of 3.
                    float maxScaleIndex = Mathf.Max(galaxy.Scale.x, galaxy.Scale.z);
                    this.cameraController.SetDragRadiusScaleFactor(maxScaleIndex);
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        this.cameraController = this.GetComponent<GalaxyViewCameraController>();
    }

    /**
     * Update
     **/
    protected override void Update()
    {
        base.Update();

        // Entity focus tracking only runs while this level is focused.
        if (!this.IsFocused)
        {
            return;
        }

        if (this.cameraController != null)
        {
            // Updates the focused GameObject on which is the mouseCursor
            IGalaxyEntityWithFocus newFocusedGalaxyEntity = this.cameraController.GetGalaxyEntityToFocus(galaxyEntitiesThatCanBeFocused);
            SetFocusedGalaxyEntity(newFocusedGalaxyEntity);
        }
    }

    protected override void GalaxyView_GalaxyViewTechniqueChange(object sender, GalaxyViewTechniqueChangeEventArgs e)
    {
        // Forwarded only when focused, since the controller is disabled otherwise.
        if (this.IsFocused && this.cameraController != null)
        {
            this.cameraController.OnGalaxyViewTechniqueChanged();
        }
    }

    private void ResetEntitiesThatCanBeFocused()
    {
        this.galaxyEntitiesThatCanBeFocused.Clear();
        this.focusedGalaxyEntity = null;

        IGalaxyEntityFactoryService gameNodeViewFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
        View.AssertNotNull(gameNodeViewFactoryService);

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null)
        {
            Galaxy galaxy = (gameService.Game as global::Game).Galaxy;

            // Nodes with no view object, or whose object lacks IGalaxyEntityWithFocus, are
            // skipped.
            for (int i = 0; i < galaxy.GameNodes.Length; ++i)
            {
                GameObject gameObject = null;
                if (!gameNodeViewFactoryService.TryGetValue(galaxy.GameNodes[i].GUID, out gameObject))
                {
                    continue;
                }

                IGalaxyEntityWithFocus galaxyEntityWithFocus = gameObject.GetComponent<IGalaxyEntityWithFocus>();
                if (galaxyEntityWithFocus != null)
                {
                    this.galaxyEntitiesThatCanBeFocused.Add(galaxyEntityWithFocus);
                }
            }
        }
    }

    private void SetFocusedGalaxyEntity(IGalaxyEntityWithFocus galaxyEntity)
    {
        // A non-null entity is ignored when there is no controller or the controller refuses
        // focus. A null entity always goes through, so unfocusing still works.
        if (galaxyEntity != null)
        {
            if (this.cameraController == null || !this.cameraController.CanFocusGalaxyEntity())
            {
                return;
            }
        }

        if (galaxyView != null)
        {
            // The galaxy view is told before the duplicate check, so it receives every call,
            // including repeats from each Update.
            galaxyView.SetFocusedGalaxyEntity(galaxyEntity);
        }

        // Returning early on an unchanged entity stops OnFocusStart from firing every frame.
        if (this.focusedGalaxyEntity == galaxyEntity)
        {
            return;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null)
        {
            return;
        }

        // CanBeFocused needs the active player's empire. Without it, focusedGalaxyEntity is not
        // updated at all.
        Empire mainEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (mainEmpire == null)
        {
            return;
        }

        if (this.focusedGalaxyEntity != null)
        {
            // OnFocusEnd is called only when the empire is allowed to focus the entity, mirroring
            // the OnFocusStart condition below.
            if (this.focusedGalaxyEntity.CanBeFocused(mainEmpire))
            {
                focusedGalaxyEntity.OnFocusEnd();
            }

            // Reset the hasZoomBeenForced flag. Because it means that we has moved the mouse, aka left the previous linked galaxy entity.
            if (this.hasZoomBeenForced && this.forcedZoomLinkedGalaxyEntity == this.focusedGalaxyEntity)
            {
                this.hasZoomBeenForced = false;
                this.forcedZoomLinkedGalaxyEntity = null;
            }
        }

        // Stored even if the empire may not focus it, so the duplicate check still applies on
        // later frames.
        this.focusedGalaxyEntity = galaxyEntity;

        if (this.focusedGalaxyEntity != null)
        {
            if (this.focusedGalaxyEntity.CanBeFocused(mainEmpire))
            {
                focusedGalaxyEntity.OnFocusStart();
            }
        }
    }

    #endregion
}
