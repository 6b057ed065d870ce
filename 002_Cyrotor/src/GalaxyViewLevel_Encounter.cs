/*
 * Represents the encounter level. Activation takes a GalaxyEncounter from the parameters, and
 * focus switches to the encounter cursor. Input calls go to the held encounter. For the camera it
 * reports the camera's current pose, so a camera update instruction that targets this level leaves
 * the camera where it is.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using System.Collections;
using UnityEngine;

/// <summary>
/// Represents the UI for the combat.
/// </summary>
public class GalaxyViewLevel_Encounter : GalaxyViewLevel, IInputHandler
{
    #region Public Members

    public GalaxyEncounter GalaxyEncounter { get; private set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the live camera pose, so the initial and wanted values in a camera update match and
    /// the blend does not move anything.
    /// </summary>
    public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
    {
        ICameraService cameraService = Services.GetService<ICameraService>();
        Camera camera = cameraService.Camera;
        position = camera.transform.position;
        rotation = camera.transform.rotation;
        fieldOfView = camera.fieldOfView;
    }

    public override IEnumerator ActivateAsync(bool active, params object[] parameters)
    {
        yield return base.ActivateAsync(active, parameters);

        if (active)
        {
            // Activation needs at least one parameter. When the parameters arrive wrapped inside a
            // single object array, that inner array is decoded instead.
            if ((parameters[0] is object[]))
            {
                parameters = (object[])parameters[0];
            }

            this.DecodeParameters(parameters);
        }
    }

    public override void Focus(bool focused)
    {
        base.Focus(focused);

        ICursorService cursorService = Services.GetService<ICursorService>();
        if (cursorService != null)
        {
            if (focused)
            {
                cursorService.ChangeCursor(typeof(EncounterCursor));
            }
            else
            {
                cursorService.ResetCursorToNull();
            }
        }
    }

    #endregion

    #region Private Methods

    private void DecodeParameters(object[] parameters)
    {
        // If the first element is not an encounter, the encounter from an earlier activation is
        // kept.
        if (parameters[0] is GalaxyEncounter)
        {
            this.GalaxyEncounter = parameters[0] as GalaxyEncounter;
        }
    }

    #endregion

    #region IInputHandler Members

    /// <summary>
    /// With no encounter, input is refused here.
    /// </summary>
    public bool CanHandleInput()
    {
        if (this.GalaxyEncounter != null)
        {
            return this.GalaxyEncounter.CanHandleInput();
        }
        return false;
    }

    public bool HandleInput(StaticString inputAction)
    {
        if (this.GalaxyEncounter != null)
        {
            return this.GalaxyEncounter.HandleInput(inputAction);
        }
        // With no encounter, HandleInput still reports the input as handled.
        return true;
    }

    #endregion

}
