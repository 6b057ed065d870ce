/*
 * Moves the camera from its pose at the instruction's start to the pose the target level asks for.
 * Position, rotation and field of view each follow their own animation curve over the window from
 * startTimeRatio to endTimeRatio. The initial and wanted values are captured in BeginInstruction.
 * Each update blends between them, and EndInstruction snaps to the wanted values.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System.Linq;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

/// <summary>
/// Updates the camera position, rotation and field of view using animation curves.
/// </summary>
public class GalaxyViewLevelTransitionInstruction_UpdateCamera : GalaxyViewLevelTransitionInstruction
{
    #region Serialize Members

    /// <summary>
    /// Transition ratio at which the move is complete.
    /// </summary>
    [SerializeField]
    private float endTimeRatio;
    [SerializeField]
    private AnimationCurve cameraTranslationCurve;
    [SerializeField]
    private AnimationCurve cameraRotationCurve;
    [SerializeField]
    private AnimationCurve cameraFieldOfViewCurve;

    #endregion

    #region Private Members

    /// <summary>
    /// Camera pose captured when the instruction begins; each blend starts from these values.
    /// </summary>
    private Quaternion cameraRotationInitial;
    private Vector3 cameraPositionInitial;
    private float cameraFieldOfViewInitial;

    /// <summary>
    /// Pose returned by the target level's GetCameraInitialTransformation, used as the end of each
    /// blend and the final snap.
    /// </summary>
    private Quaternion cameraRotationWanted;
    private Vector3 cameraPositionWanted;
    private float cameraFieldOfViewWanted;

    private Transform cameraTransformCurrent;
    private Camera cameraCurrent;

    #endregion

    #region Protected Methods

    /// <summary>
    /// Needs a camera service that has a camera, because both are read without null checks.
    /// </summary>
    protected override void BeginInstruction()
    {
        base.BeginInstruction();

        ICameraService camServ = Services.GetService<ICameraService>();

        // Save the camera initial position and rotation
        this.cameraCurrent = camServ.Camera;
        this.cameraTransformCurrent = this.cameraCurrent.transform;
        this.cameraRotationInitial = this.cameraTransformCurrent.rotation;
        this.cameraPositionInitial = this.cameraTransformCurrent.position;
        this.cameraFieldOfViewInitial = this.cameraCurrent.fieldOfView;

        // Save the camera wanted position and rotation
        this.Transition.Target.GetCameraInitialTransformation(this.cameraCurrent, out this.cameraPositionWanted, out this.cameraRotationWanted, out this.cameraFieldOfViewWanted);
    }

    protected override void UpdateInstruction()
    {
        // Maps the transition ratio into the instruction's own window: start 0.2, end 0.6 and
        // elapsed 0.4 give (0.4 - 0.2) / 0.4 = 0.5.
        float cameraRepositioningRatio = (this.Transition.ElapsedTimeRatio - startTimeRatio) / (endTimeRatio - startTimeRatio);
        this.UpdateCameraRepositioning(cameraRepositioningRatio);

        // The final frame may overshoot endTimeRatio. The Lerp calls clamp their factor to 0..1,
        // and EndInstruction then sets the exact wanted pose.
        if (this.Transition.ElapsedTimeRatio >= endTimeRatio)
        {
            this.EndInstruction();
        }
    }

    /// <summary>
    /// Also reached through Interrupt while running, so an interrupted transition still leaves the
    /// camera at the wanted pose.
    /// </summary>
    protected override void EndInstruction()
    {
        this.cameraTransformCurrent.position = this.cameraPositionWanted;
        this.cameraTransformCurrent.rotation = this.cameraRotationWanted;
        this.cameraCurrent.fieldOfView = this.cameraFieldOfViewWanted;

        base.EndInstruction();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Updates the repositioning of the camera from initial position to wanted position using the provided ratio.
    /// </summary>
    protected void UpdateCameraRepositioning(float instructionDurationRatio)
    {
        // Each curve turns the linear window ratio into its own blend factor, so position,
        // rotation and field of view can ease differently.
        float lerpRatio;
        lerpRatio = this.cameraTranslationCurve.Evaluate(instructionDurationRatio);
        this.cameraTransformCurrent.position = Vector3.Lerp(this.cameraPositionInitial, this.cameraPositionWanted, lerpRatio);
        
        lerpRatio = this.cameraRotationCurve.Evaluate(instructionDurationRatio);
        this.cameraTransformCurrent.rotation = Quaternion.Lerp(this.cameraRotationInitial, this.cameraRotationWanted, lerpRatio);

        lerpRatio = this.cameraFieldOfViewCurve.Evaluate(instructionDurationRatio);
        this.cameraCurrent.fieldOfView = Mathf.Lerp(this.cameraFieldOfViewInitial, this.cameraFieldOfViewWanted, lerpRatio);
    }

    #endregion

}
