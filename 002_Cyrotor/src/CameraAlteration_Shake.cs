/*
 * Shakes the camera by tilting its view toward a random sideways offset and never moves its
 * position. A new target is picked at random intervals between FrequencyMin and FrequencyMax,
 * measured on Time.time rather than the currentTime argument. The applied offset eases toward the
 * target through SmoothDamp, with Smoothness as the smoothing time. In Ending the target becomes
 * zero, and the alteration finishes once the offset is within 0.001 of it.
 */
using System;

using UnityEngine;

using Cyrotor;

public class CameraAlteration_Shake : CameraAlteration
{
    private CameraAlterationDefinition_Shake shakeDefinition;
    private Vector3 shakeDampingVelocity;
    private float shakeNextTime;
    private Vector3 shakeOffsetWanted;
    private Vector3 shakeOffsetCurrent;

    public CameraAlteration_Shake(CameraAlterationDefinition_Shake definition)
        : base(definition)
    {
        if (definition == null)
            throw new System.ArgumentNullException("definition");

        this.shakeDefinition = definition;
    }

    public override void Start(double startTime, double endTime, CameraParameters cameraParameters)
    {
        base.Start(startTime, endTime, cameraParameters);

        // The first target is picked only after one random interval, so the shake starts from the
        // current offset.
        this.shakeNextTime = Time.time + UnityEngine.Random.Range(this.shakeDefinition.FrequencyMin, this.shakeDefinition.FrequencyMax);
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

        if (StateCurrent == State.Finished)
            return;

        Vector3 currentDirection = cameraParameters.Rotation * Vector3.forward;

        if (StateCurrent == State.Initializing)
        {
            float time = Time.time;
            if (shakeNextTime <= time)
            {
				this.shakeOffsetWanted = UnityEngine.Random.insideUnitSphere;
                // The double cross product keeps only the part of the random vector perpendicular
                // to the unit view direction, so the tilt is sideways and its length is at most 1.
                this.shakeOffsetWanted = Vector3.Cross(currentDirection, Vector3.Cross(this.shakeOffsetWanted, currentDirection));
                // Unity returns a zero vector when normalizing one that is nearly zero, so a
                // degenerate pick adds no minimum.
                Vector3 minimum = this.shakeOffsetWanted.normalized;
                minimum *= this.shakeDefinition.CyrotorMin;
                this.shakeOffsetWanted *= this.shakeDefinition.CyrotorMax;
                // The length is CyrotorMin + |v| * CyrotorMax, with |v| at most 1. Example:
                // 0.01 + 0.5 * 0.05 = 0.035.
                this.shakeOffsetWanted += minimum;
                this.shakeNextTime = time + UnityEngine.Random.Range(this.shakeDefinition.FrequencyMin, this.shakeDefinition.FrequencyMax);
            }
        }
        else if (StateCurrent == State.Ending)
        {
            this.shakeOffsetWanted = Vector3.zero;
        }

        if (Vector3.Distance(this.shakeOffsetWanted, this.shakeOffsetCurrent) < 0.001f)
        {
            this.shakeOffsetCurrent = this.shakeOffsetWanted;
            this.shakeDampingVelocity = Vector3.zero;
            // Only Ending turns convergence into Finished; while Initializing, reaching the target
            // just waits for the next pick.
            if (StateCurrent == State.Ending)
                this.SetStateCurrent(State.Finished);
        }
        else
        {
            this.shakeOffsetCurrent = Vector3.SmoothDamp(this.shakeOffsetCurrent, this.shakeOffsetWanted, ref this.shakeDampingVelocity, this.shakeDefinition.Smoothness, Mathf.Infinity, Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate);
        }
        // The offset is added to a unit direction, so an cyrotor of 0.035 tilts the view by
        // about 2 degrees.
        currentDirection += this.shakeOffsetCurrent;

        Quaternion rotationFinal = Quaternion.LookRotation(currentDirection, cameraParameters.Rotation * Vector3.up);

        // Relative to the incoming rotation, because the controller right-multiplies it onto that
        // rotation.
        this.CameraRotationTransformationWanted = Quaternion.Inverse(cameraParameters.Rotation) * rotationFinal;
        this.CameraPositionTransformationWanted = Vector3.zero;
    }
}
