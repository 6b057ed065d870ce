using System;

using UnityEngine;

using Cyrotor;

/// <summary>
/// Makes the camera lag behind its target pose. It keeps its own position and forward direction,
/// pulls them toward the incoming pose with SmoothDamp, and reports the gap as offsets, so that
/// adding them to the target reproduces the lagged pose. The smoothing time is DampingDuration
/// times a squared ratio. That ratio ramps from 0 to 1 over the amplification window after
/// startTime, holds at 1, and falls back to 0 over the reduction window ending at endTime. In
/// Ending the ratio is 0, so the lag collapses. The alteration finishes once position and direction
/// are both within 0.001 of the target.
/// </summary>
public class CameraAlteration_Damping : CameraAlteration
{
    private CameraAlterationDefinition_Damping dampingDefinition;
    private Vector3 positionDampingVelocity;
    private Vector3 rotationDampingVelocity;
    private Quaternion rotationCurrent;
    private Vector3 positionCurrent;
    private float dampingDurationCurrent;

    public CameraAlteration_Damping(CameraAlterationDefinition_Damping definition)
        : base(definition)
    {
        if (definition == null)
            throw new System.ArgumentNullException("definition");

        this.dampingDefinition = definition;
    }

    public override void Start(double startTime, double endTime, CameraParameters cameraParameters)
    {
        base.Start(startTime, endTime, cameraParameters);

        this.positionDampingVelocity = Vector3.zero;
        this.rotationDampingVelocity = Vector3.zero;
        this.positionCurrent = cameraParameters.Position;
        this.rotationCurrent = cameraParameters.Rotation;
        // Overwritten on every Update; this only seeds the value before the first frame.
        this.dampingDurationCurrent = this.dampingDefinition.DampingDuration;
    }

    public override void Stop(bool instant)
    {
        if (instant)
        {
            this.SetStateCurrent(State.Finished);
        }
        else
        {
            this.SetStateCurrent(State.Ending);
        }
    }

    public override void Update(double currentTime, CameraParameters cameraParameters)
    {
        base.Update(currentTime, cameraParameters);

        // A finished alteration returns early and keeps whatever offsets it last reported.
        if (StateCurrent == State.Finished)
            return;

        float dampingRatio = 0f;
        Vector3 wantedPosition = cameraParameters.Position;
        Vector3 wantedDirection = cameraParameters.Rotation * Vector3.forward;
        Vector3 currentDirection = this.rotationCurrent * Vector3.forward;
        float duration = (float)(this.endTime - this.startTime);
        if (StateCurrent == State.Initializing)
        {
            float timeLeft = (float)(this.endTime - currentTime);
            // Example: start 0, end 10, ReductionStartTimeRatio 0.7 gives a reduction start of 7.
            // At t 8.5 the ratio is 1.5/3 = 0.5.
            double reductionStartTime = this.startTime + (duration * this.dampingDefinition.ReductionStartTimeRatio);
            float durationRatio = 1.0f;
            if (currentTime >= reductionStartTime)
            {
                float reductionDuration = (float)(this.endTime - reductionStartTime);
                durationRatio = timeLeft / reductionDuration;
            }

            float timeOver = (float)(currentTime - this.startTime);
            // Example: with AmplificationEndTimeRatio 0.2 the window ends at 2. At t 1 the ratio
            // is 1/2 = 0.5.
            double amplificationEndTime = this.startTime + (duration * this.dampingDefinition.AmplificationEndTimeRatio);
            float amplificationRatio = 1.0f;
            if (currentTime <= amplificationEndTime)
            {
                float reductionDuration = (float)(amplificationEndTime - this.startTime);
                amplificationRatio = timeOver / reductionDuration;
            }

            dampingRatio = Mathf.Min(amplificationRatio, durationRatio);
            // Squaring eases the ratio; 0.5 becomes 0.25, so the smoothing time is a quarter of
            // DampingDuration.
            dampingRatio *= dampingRatio;
        }
        else if (StateCurrent == State.Ending)
        {
            dampingRatio = 0f;
        }

        this.dampingDurationCurrent = this.dampingDefinition.DampingDuration * dampingRatio;

        bool positionCompleted = false;
        bool rotationCompleted = false;

        // Snapping within 0.001 and zeroing the velocity gives the Ending test an exact completion
        // point.
        if (Vector3.Distance(wantedPosition, this.positionCurrent) < 0.001f)
        {
            this.positionCurrent = wantedPosition;
            this.positionDampingVelocity = Vector3.zero;
            this.CameraPositionTransformationWanted = Vector3.zero;
            positionCompleted = true;
        }
        else
        {
            this.positionCurrent = Vector3.SmoothDamp(this.positionCurrent, wantedPosition, ref this.positionDampingVelocity, this.dampingDurationCurrent, Mathf.Infinity, Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate);
            // Current minus wanted, so the controller adding this to the wanted position yields
            // the lagged position.
            this.CameraPositionTransformationWanted = this.positionCurrent - wantedPosition;
        }

        if (Vector3.Distance(wantedDirection, currentDirection) < 0.001f)
        {
            this.rotationCurrent = cameraParameters.Rotation;
            this.rotationDampingVelocity = Vector3.zero;
            this.CameraRotationTransformationWanted = Quaternion.identity;
            rotationCompleted = true;
        }
        else
        {
            // Only the forward direction is smoothed, using SmoothDamp's default time step. The up
            // vector is taken from the target, so roll follows without lag.
            currentDirection = Vector3.Normalize(Vector3.SmoothDamp(currentDirection, wantedDirection, ref this.rotationDampingVelocity, this.dampingDurationCurrent));
            this.rotationCurrent = Quaternion.LookRotation(currentDirection, cameraParameters.Rotation * Vector3.up);
            // Expressed relative to the target rotation, because the controller right-multiplies
            // it onto that rotation.
            this.CameraRotationTransformationWanted = Quaternion.Inverse(cameraParameters.Rotation) * this.rotationCurrent;
        }

        // Finished is reached this way only from Ending; while Initializing the alteration keeps
        // tracking even when it has converged.
        if (this.StateCurrent == State.Ending && rotationCompleted && positionCompleted)
        {
            this.SetStateCurrent(State.Finished);
        }
    }
}
