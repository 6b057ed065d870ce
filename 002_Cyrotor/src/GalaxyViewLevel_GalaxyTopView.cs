#region Using Directives

using Cyrotor.Unity.View;
using UnityEngine;

#endregion

/// <summary>
/// Represents a GalaxyViewLevel for a zoom level where the camera shows a full view on the galaxy.
/// </summary>
public class GalaxyViewLevel_GalaxyTopView : GalaxyViewLevel
{
    #region Fields

    #region Internals

    [SerializeField]
    private Vector3 cameraTargetDefaultPosition = Vector3.zero;

    [SerializeField]
    private Vector3 cameraDefaultPosition = Vector3.zero;
    
    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Gets the camera's initial conditions for its bind with the level.
    /// </summary>
    /// <param name="position">Initial position of the camera in this level.</param>
    /// <param name="rotation">Initial rotation of the camera in this level.</param>
    /// <param name="fieldOfView"></param>
    public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
    {
        position = this.cameraDefaultPosition;
        // The camera looks from the default position toward the target. The two serialized
        // positions must differ so that the direction is defined.
        rotation = Quaternion.LookRotation(Vector3.Normalize(this.cameraTargetDefaultPosition - this.cameraDefaultPosition), Vector3.up);
        fieldOfView = this.VerticalFieldOfView;
    }

    protected override void GalaxyView_GalaxyViewTechniqueChange(object sender, GalaxyViewTechniqueChangeEventArgs e)
    {
        // Reapplies the layer for the new technique only while this level has focus.
        if (this.IsFocused)
        {
            this.ApplyLayer();
        }
    }
    #endregion
}
