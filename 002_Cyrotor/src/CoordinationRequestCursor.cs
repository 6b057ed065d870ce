/*
 * Lets the player place a coordination request of a chosen type on the galaxy map. On activation
 * it keeps the request type passed as the first cursor parameter and looks up the camera, request,
 * layer and alliance services. A left click turns the mouse position into a galaxy position and
 * posts an order for the player's empire. The cursor goes back to the plain galaxy cursor through
 * SwitchToGalaxyCursor after a click or a right click, or when the request toggle is turned off,
 * the layer can't show requests, or the player's empire loses its alliance.
 */
using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;


public class CoordinationRequestCursor : GalaxyCursor
{
    /// <summary>
    /// Held as a weak reference; it is set on activation and set to null on deactivation.
    /// </summary>
    private Cyrotor.WeakReference<ICameraService> cameraService;
    private ICoordinationRequestRepositoryService privateRequestService;
    private ILayerService privateLayerService;
    private IAllianceRepositoryService privateAllianceRepositeryService;
    private Vector3 originPosition;
    private int originStatusColorIndex;
    private GalaxyViewCameraController cameraController;

    /// <summary>
    /// The setter removes the handler from the old service before storing the new one, then adds it
    /// to the new one. Reassigning moves the subscription, assigning null detaches it, and
    /// assigning the same instance again still leaves a single subscription.
    /// </summary>
    public ICoordinationRequestRepositoryService RequestService
    {
        get { return privateRequestService; }
        set
        {
            if (privateRequestService != null)
            {
                privateRequestService.OnShowRequestToggleChange -= PrivateRequestService_OnShowRequestToggleChange;
            }
            
            privateRequestService = value;

            if (privateRequestService != null)
            {
                privateRequestService.OnShowRequestToggleChange += PrivateRequestService_OnShowRequestToggleChange;
            }
        }
    }

    /// <summary>
    /// Same swap pattern as RequestService: the layer-changed handler follows whichever service is
    /// currently assigned.
    /// </summary>
    public ILayerService LayerService
    {
        get { return privateLayerService; }
        set
        {
            if (privateLayerService != null)
            {
                privateLayerService.LayerDescriptorChanged -= PrivateLayerService_LayerDescriptorChanged;
            }

            privateLayerService = value;

            if (privateLayerService != null)
            {
                privateLayerService.LayerDescriptorChanged += PrivateLayerService_LayerDescriptorChanged;
            }
        }
    }

    /// <summary>
    /// Same swap pattern, for the alliance-collection handler.
    /// </summary>
    public IAllianceRepositoryService AllianceRepositeryService
    {
        get { return privateAllianceRepositeryService; }
        set
        {
            if (privateAllianceRepositeryService != null)
            {
                privateAllianceRepositeryService.OnAllianceCollectionChange -= PrivateAllianceRepositeryService_OnAllianceCollectionChange;
            }

            privateAllianceRepositeryService = value;

            if (privateAllianceRepositeryService != null)
            {
                privateAllianceRepositeryService.OnAllianceCollectionChange += PrivateAllianceRepositeryService_OnAllianceCollectionChange;
            }
        }
    }

    /// <summary>
    /// Set only from the first activation parameter and reset to Undefined on deactivation; a left
    /// click posts no order while it is Undefined.
    /// </summary>
    public CoordinationRequest.CoordinationRequestType RequestType { get; private set; }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (cameraService.Target.CameraController is GalaxyViewCameraController)
        {
            Vector3 worldPosition = (cameraService.Target.CameraController as GalaxyViewCameraController).InterpolateMousePositionOnWorldPlane(Input.mousePosition);
        }
    }

    /// <summary>
    /// Both checks reject every target, so nothing is highlighted or selected while this cursor is
    /// active.
    /// </summary>
    public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
    {
        return false;
    }

    public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
    {
        return false;
    }

    /// <summary>
    /// Clears the request list panel's toggles in the end-turn window when both exist, then hands
    /// control back to GalaxyCursor.
    /// </summary>
    public void SwitchToGalaxyCursor()
    {
        EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>(true);

        if (window != null && window.RequestsListPanel != null)
        {
            window.RequestsListPanel.ResetToggles();
        }

        CursorService.ChangeCursor(typeof(GalaxyCursor), this);
    }

    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);

        if (activate)
        {
            // The type is taken only when the first parameter's runtime type is exactly the
            // request type enum; otherwise RequestType keeps its previous value.
            if (parameters.Length >= 1 && parameters[0].GetType() == typeof(CoordinationRequest.CoordinationRequestType))
            {
                RequestType = (CoordinationRequest.CoordinationRequestType)parameters[0];
            }

            cameraService = Services.GetServiceWeakRef<ICameraService>();
            Gui.Assert(cameraService.Target != null && cameraService.IsAlive);

            // Assigning through the properties subscribes this cursor to each service's change
            // event.
            RequestService = Services.GetService<ICoordinationRequestRepositoryService>();
            Gui.AssertNotNull(privateRequestService);

            LayerService = Services.GetService<ILayerService>();
            
            AllianceRepositeryService = Services.GetService<IAllianceRepositoryService>();

            // The services are already subscribed at this point. If the current camera controller
            // is not the galaxy view one, the cursor switches straight back to GalaxyCursor and
            // the cached controller stays null.
            this.cameraController = this.cameraService.Target.CameraController as GalaxyViewCameraController;
            if (this.cameraController == null)
            {
                CursorService.ChangeCursor(typeof(GalaxyCursor), this);
                return;
            }
        }
        else
        {
            // Assigning null through the properties unsubscribes the toggle and layer handlers.
            cameraService = null;
            RequestService = null;
            LayerService = null;
            this.RequestType = CoordinationRequest.CoordinationRequestType.Undefined;
        }
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        bool resetToGalaxy = false;

        // A left click acts only while the galaxy view camera is active: with a defined request
        // type it posts an order, and in either case the cursor resets. With another camera
        // controller, a left click does nothing and the cursor stays.
        if (mouseButton == MouseButton.Left)
        {
            if (cameraService.Target.CameraController is GalaxyViewCameraController)
            {
                if (this.RequestType != CoordinationRequest.CoordinationRequestType.Undefined)
                {
                    // The mouse position is projected onto the world plane and wrapped in a
                    // GalaxyPosition. The order carries the player's empire index, the request
                    // type, that position and an empty string.
                    Vector3 worldPosition = this.cameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
                    GalaxyPosition galaxyPosition = new GalaxyPosition(worldPosition);

                    // Post Order.
                    OrderCreateCoordinationRequest order = new OrderCreateCoordinationRequest(Gui.PlayerEmpire.Index, this.RequestType, galaxyPosition, string.Empty);
                    Gui.GetActivePlayerController().PostOrder(order);
                }

                resetToGalaxy = true;
            }
        }
        else if (mouseButton == MouseButton.Right)
        {
            // A right click cancels without posting an order.
            resetToGalaxy = true;
        }

        if (resetToGalaxy)
        {
            this.SwitchToGalaxyCursor();
        }
    }

    /// <summary>
    /// Switches back when the labels window reports that requests can't be shown on the new layer
    /// descriptor; nothing happens if that window is not found.
    /// </summary>
    void PrivateLayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        CoordinationRequestLabelsWindow w = Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>(true);
        if (w != null)
        {
            if (!w.CanShowRequestsDependingOnLayer(e.TargetLayerDescriptor))
            {
                // The handlers stay subscribed while the services are assigned, so each one
                // switches only while a CoordinationRequestCursor is the current cursor.
                if (CursorService.CurrentCursor is CoordinationRequestCursor)
                {
                    this.SwitchToGalaxyCursor();
                }
            }
        }
    }

    void PrivateRequestService_OnShowRequestToggleChange(object sender, EventArgs e)
    {
        // Reacts only when the toggle is turned off.
        if(RequestService != null && !RequestService.ShowRequestToggle)
        {
            if(CursorService.CurrentCursor is CoordinationRequestCursor)
            {
                this.SwitchToGalaxyCursor();
            }
        }
    }

    void PrivateAllianceRepositeryService_OnAllianceCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // Switches back once a change to the alliance collection leaves the player's empire with
        // no alliance.
        if (AllianceRepositeryService != null && AllianceRepositeryService.FindAllianceOf(Gui.PlayerEmpire) == null)
        {
            if (CursorService.CurrentCursor is CoordinationRequestCursor)
            {
                this.SwitchToGalaxyCursor();
            }
        }
    }
}
