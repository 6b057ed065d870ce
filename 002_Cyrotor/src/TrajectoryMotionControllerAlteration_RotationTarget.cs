/*
 * Turns a trajectory-following object toward a fixed point on each update. It aims at the
 * definition's target shifted by the trajectory offset and stops once within a small angle.
 * Otherwise it rotates by a smoothly damped share of the remaining angle and writes the result to
 * the controller.
 */
using System;
using UnityEngine;

public class TrajectoryMotionControllerAlteration_RotationTarget : TrajectoryMotionControllerAlteration
{
	private TrajectoryMotionControllerAlterationDefinition_RotationTarget definitionReal;

	private Quaternion rotationCurrent;

	private float rotationDampingVelocity;

	public TrajectoryMotionControllerAlteration_RotationTarget(TrajectoryMotionControllerAlterationDefinition definition) : base(definition)
	{
		this.definitionReal = (definition as TrajectoryMotionControllerAlterationDefinition_RotationTarget);
		if (this.definitionReal == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The definition must be of type TrajectoryMotionControllerAlterationDefinition_RotationTarget");
		}
	}

	public override void Start(TrajectoryMotionController trajectoryMotionController)
	{
		base.Start(trajectoryMotionController);
		// Seeds from the controller and zeroes the damping velocity, so each activation starts
		// without leftover angular speed.
		this.rotationCurrent = trajectoryMotionController.RotationCurrent;
		this.rotationDampingVelocity = 0f;
	}

	public override void Update(TrajectoryMotionController trajectoryMotionController)
	{
		base.Update(trajectoryMotionController);
		if (!base.IsActive)
		{
			return;
		}
		Vector3 positionTarget = this.definitionReal.PositionToTarget + trajectoryMotionController.TrajectoryOffset;
		Vector3 directionWanted = Vector3.Normalize(positionTarget - trajectoryMotionController.PositionCurrent);
		Quaternion rotationWanted = Quaternion.LookRotation(directionWanted);
		Vector3 directionCurrent = this.rotationCurrent * Vector3.forward;
		// A dot product of 0.9999 is about 0.81 degrees, so smaller errors leave the rotation
		// untouched.
		if (Vector3.Dot(directionCurrent, directionWanted) >= 0.9999f)
		{
			return;
		}
		float angle = 0f;
		Vector3 axis = Vector3.up;
		(Quaternion.Inverse(trajectoryMotionController.RotationCurrent) * rotationWanted).ToAngleAxis(out angle, out axis);
		// ToAngleAxis gives an angle from 0 to 360; folding it, so 270 becomes -90, makes the turn
		// take the short way.
		if (angle > 180f)
		{
			angle -= 360f;
		}
		// Damps from 0 toward the remaining angle, so the result is this update's step, not an
		// absolute angle.
		float angleDamped = Mathf.SmoothDampAngle(0f, angle, ref this.rotationDampingVelocity, this.definitionReal.DampingDuration, float.PositiveInfinity, trajectoryMotionController.DeltaTime);
		Quaternion rotationDelta = Quaternion.AngleAxis(angleDamped, axis);
		// Right-multiplying applies the step in the local frame, matching the relative rotation
		// computed from RotationCurrent above.
		this.rotationCurrent *= rotationDelta;
		trajectoryMotionController.RotationCurrent = this.rotationCurrent;
	}
}
