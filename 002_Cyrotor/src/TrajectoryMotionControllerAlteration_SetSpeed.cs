/*
 * Drives the controller's speed up to a maximum and back. Accelerating eases from the starting
 * speed to SpeedMax and Running holds it. Ending is entered whenever CanBeActivated fails; it
 * eases toward the controller's speed and then calls End. Each active update writes the resulting
 * speed to the controller.
 */
using System;
using UnityEngine;

public class TrajectoryMotionControllerAlteration_SetSpeed : TrajectoryMotionControllerAlteration
{
	public enum State
	{
		Accelerating,

		Running,

		Ending
	}

	private TrajectoryMotionControllerAlterationDefinition_SetSpeed definitionReal;

	private TrajectoryMotionControllerAlteration_SetSpeed.State stateCurrent;

	private float speedCurrent;

	private float speedWanted;

	private float speedDampingVelocity;

	public TrajectoryMotionControllerAlteration_SetSpeed(TrajectoryMotionControllerAlterationDefinition definition) : base(definition)
	{
		this.definitionReal = (definition as TrajectoryMotionControllerAlterationDefinition_SetSpeed);
		if (this.definitionReal == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The definition must be of type TrajectoryMotionControllerAlterationDefinition_SetSpeedMax");
		}
		// Overwritten by Start before any update uses it.
		this.speedCurrent = 0f;
	}

	public override void Start(TrajectoryMotionController trajectoryMotionController)
	{
		base.Start(trajectoryMotionController);
		this.speedCurrent = trajectoryMotionController.SpeedCurrent;
		// Start must run before Update, since it seeds the speed from the controller and resets
		// the state and damping velocity.
		this.stateCurrent = TrajectoryMotionControllerAlteration_SetSpeed.State.Accelerating;
		this.speedWanted = this.definitionReal.SpeedMax;
		this.speedDampingVelocity = 0f;
	}

	public override void Update(TrajectoryMotionController trajectoryMotionController)
	{
		if (!base.IsActive)
		{
			return;
		}
		// Once Ending is entered it is never left, even if activation becomes possible again.
		if (this.stateCurrent != TrajectoryMotionControllerAlteration_SetSpeed.State.Ending && !this.CanBeActivated(trajectoryMotionController))
		{
			this.stateCurrent = TrajectoryMotionControllerAlteration_SetSpeed.State.Ending;
		}
		if (this.stateCurrent == TrajectoryMotionControllerAlteration_SetSpeed.State.Running)
		{
			this.speedCurrent = this.definitionReal.SpeedMax;
		}
		else
		{
			float dampingDuration = 0f;
			if (this.stateCurrent == TrajectoryMotionControllerAlteration_SetSpeed.State.Ending)
			{
				// The target is the controller's speed as read before this update writes its own
				// value.
				this.speedWanted = trajectoryMotionController.SpeedCurrent;
				dampingDuration = this.definitionReal.DecelerationDampingDuration;
			}
			else
			{
				dampingDuration = this.definitionReal.AccelerationDampingDuration;
			}
			this.speedCurrent = Mathf.SmoothDamp(this.speedCurrent, this.speedWanted, ref this.speedDampingVelocity, dampingDuration, float.PositiveInfinity, trajectoryMotionController.DeltaTime);
			// Within 1e-5 the speed snaps to the target. Accelerating then becomes Running, and
			// Ending calls End.
			if (Mathf.Abs(this.speedWanted - this.speedCurrent) <= 1E-05f)
			{
				this.speedCurrent = this.speedWanted;
				if (this.stateCurrent == TrajectoryMotionControllerAlteration_SetSpeed.State.Accelerating)
				{
					this.stateCurrent = TrajectoryMotionControllerAlteration_SetSpeed.State.Running;
				}
				else
				{
					this.End(trajectoryMotionController);
				}
			}
		}
		trajectoryMotionController.SpeedCurrent = this.speedCurrent;
	}
}
