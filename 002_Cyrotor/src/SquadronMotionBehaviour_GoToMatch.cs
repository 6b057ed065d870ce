/*
 * Moves the squadron to its match pose and recomputes the move whenever the match raises
 * MotionReseted; End joins the leader's meta formation and unsubscribes.
 */
using System;
using UnityEngine;

public class SquadronMotionBehaviour_GoToMatch : SquadronMotionBehaviour
{
	private GalaxySquadronMatch match;

	private bool formationUpdateHasBeenRequested;

	public SquadronMotionBehaviour_GoToMatch(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime, GalaxySquadronMatch match) : base(squadron, startTime, endTime)
	{
		this.match = match;
	}

	public override void Start()
	{
		base.Start();
		if (this.match != null)
		{
			this.match.MotionReseted += this.Match_MotionReseted;
		}
		this.ResetMotion();
	}

	protected override void End()
	{
		this.squadron.JoinTargetMetaFormation(this.match.Leader);
		if (this.match != null)
		{
			this.match.MotionReseted -= this.Match_MotionReseted;
		}
		base.End();
	}

	/// <summary>
	/// Asks for the pose at endTime and moves from the current time, startTime plus elapsed, to
	/// endTime; the rotation is passed only if the match says the pose is oriented. A refused move
	/// interrupts.
	/// </summary>
	private void ResetMotion()
	{
		Vector3 position;
		Quaternion rotation;
		bool isOriented;
		this.match.GetPositionAndRotationAtTimeForEntity(this.endTime, this.squadron, out position, out isOriented, out rotation);
		if (isOriented)
		{
			if (!this.squadron.GoToPosition(position, rotation, this.startTime + this.elapsedTime, this.endTime))
			{
				this.Interrupt();
			}
		}
		else if (!this.squadron.GoToPosition(position, this.startTime + this.elapsedTime, this.endTime))
		{
			this.Interrupt();
		}
	}

	private void Match_MotionReseted(object sender, EventArgs args)
	{
		this.ResetMotion();
	}
}
