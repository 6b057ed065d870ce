/*
 * Moves the squadron into position around a target by endTime and recomputes the move whenever the
 * target raises MotionReseted; End joins the target's meta formation and unsubscribes.
 */
using System;
using UnityEngine;

public class SquadronMotionBehaviour_GoToTarget : SquadronMotionBehaviour
{
	private IGalaxyEncounterEntity target;

	private bool formationUpdateHasBeenRequested;

	public SquadronMotionBehaviour_GoToTarget(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime, IGalaxyEncounterEntity target) : base(squadron, startTime, endTime)
	{
		this.target = target;
	}

	public override void Start()
	{
		base.Start();
		if (this.target != null)
		{
			this.target.MotionReseted += this.Target_MotionReseted;
		}
		this.ResetMotion();
	}

	protected override void End()
	{
		this.squadron.JoinTargetMetaFormation(this.target);
		if (this.target != null)
		{
			this.target.MotionReseted -= this.Target_MotionReseted;
		}
		base.End();
	}

	/// <summary>
	/// Uses the target-relative pose at endTime and starts the move from the current time, so a
	/// reset partway through keeps the same arrival time; a refused move interrupts.
	/// </summary>
	private void ResetMotion()
	{
		Vector3 position;
		Quaternion rotation;
		this.squadron.GetPositionAndRotationAtTimeAroundTarget(this.target, this.endTime, out position, out rotation, false, 0u);
		if (!this.squadron.GoToPosition(position, rotation, this.startTime + this.elapsedTime, this.endTime))
		{
			this.Interrupt();
		}
	}

	private void Target_MotionReseted(object sender, EventArgs args)
	{
		this.ResetMotion();
	}
}
