/*
 * Represents the fleet overview level, which shows one GalaxyFleet through a
 * FleetOverviewCameraController on the same GameObject. Activation takes the fleet from the
 * parameters. Focus enables the controller, sets the galaxy cursor and binds the fleet; losing
 * focus reverses these steps. The base class sends the controller to the camera service through
 * the CameraController override. The controller also gives the fleet's anchor pose for transitions
 * into this level.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System.Collections;
using UnityEngine;

/// <summary>
/// Represents the UI for the fleet overview inside the galaxy.
/// </summary>
public class GalaxyViewLevel_FleetOverview : GalaxyViewLevel
{
    #region Private Members

    /// <summary>
    /// Set in Awake; stays null if the GameObject has no FleetOverviewCameraController, and the
    /// focus steps then skip it.
    /// </summary>
    private FleetOverviewCameraController cameraController;

    #endregion

    #region Public Properties

    public GalaxyFleet Fleet
    {
        get;
        private set;
    }

    #endregion

    #region Public Methods

    public override ICameraController CameraController
    {
        get
        {
            return this.cameraController;
        }
    }

    public override IEnumerator ActivateAsync(bool active, params object[] parameters)
    {
        yield return base.ActivateAsync(active, parameters);

        if (active)
        {
            // Activation needs at least one parameter. A single wrapped object array is unpacked
            // before decoding.
            if ((parameters[0] is object[]))
            {
                parameters = (object[])parameters[0];
            }

            this.DecodeParameters(parameters);
        }
    }

    public override void Focus(bool focused)
    {
        // The base call runs first and hands the camera service this controller, or null when
        // losing focus. Only then is the controller enabled or disabled.
        base.Focus(focused);

        // Stop the camera controller
        if (this.cameraController != null)
        {
            this.cameraController.enabled = focused;
        }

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

        // Bind the camera controller to the fleet
        if (this.cameraController != null)
        {
            if (focused)
            {
                // Binds the fleet kept from the last activation.
                this.cameraController.BindGalaxyFleet(this.Fleet);
            }
            else
            {
                this.cameraController.BindGalaxyFleet(null);
            }
        }
    }

    public override bool CanBeActivated(params object[] parameters)
    {
        // Checks the raw first parameter without unwrapping, so a fleet passed inside a nested
        // object array is rejected here.
        if (parameters[0] is GalaxyFleet)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the controller's anchor for the fleet and this level's serialized field of view. It
    /// needs the controller to be present.
    /// </summary>
    public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
    {
        this.cameraController.GetAnchorPosition(this.Fleet, out position, out rotation);
        fieldOfView = this.VerticalFieldOfView;
    }

    #endregion

    #region Private Methods

    protected override void Awake()
    {
        base.Awake();

        this.cameraController = this.GetComponent<FleetOverviewCameraController>();
    }

    private void DecodeParameters(object[] parameters)
    {
        // A first element that is not a fleet leaves the previous Fleet in place.
        if (parameters[0] is GalaxyFleet)
        {
            this.Fleet = parameters[0] as GalaxyFleet;
        }
    }

    #endregion
}
