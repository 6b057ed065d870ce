/*
 * Moves the squadron to where its match trajectory's start point will be at endTime, or to its
 * match slot pose when there is no trajectory; the move is computed once, in Start.
 */
using UnityEngine;

public class SquadronMotionBehaviour_MatchRepositioning : SquadronMotionBehaviour
{
	private GalaxySquadronMatch match;

	private bool formationUpdateHasBeenRequested;

	private IGalaxySquadronTrajectoryHolder trajectoryHolder;

	private GalaxySquadronMatchTrajectory trajectory;

	public SquadronMotionBehaviour_MatchRepositioning(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime, GalaxySquadronMatch match) : base(squadron, startTime, endTime)
	{
		this.match = match;
	}

	public override void Start()
	{
		base.Start();
		// Uses ResearchOption.None rather than the Closest option that the action behaviour uses,
		// and registers as a follower when a trajectory is found.
		this.trajectory = this.match.GetBestTrajectory(this.squadron, GalaxySquadronMatchTrajectory.ResearchOption.None, out this.trajectoryHolder);
		if (this.trajectory != null)
		{
			this.trajectory.RegisterFollower(this.squadron);
		}
		this.ResetMotion();
	}

	protected override void End()
	{
		this.trajectory = null;
		this.trajectoryHolder = null;
		base.End();
	}

	/// <summary>
	/// A trajectory without a holder gets null motion data. With a holder, the start point becomes
	/// an offset in the holder's local frame, and the holder's pose at endTime with that offset,
	/// plus the local start rotation, is the destination. With no trajectory, the match's pose at
	/// endTime is used, oriented only if the match says so. Any refused move interrupts.
	/// </summary>
	private void ResetMotion()
	{
		if (this.trajectory != null)
		{
			if (this.trajectoryHolder == null)
			{
				this.squadron.MotionController.RegisterMotionData(null, this.startTime + this.elapsedTime, this.endTime);
			}
			else
			{
				Vector3 startingPosition = this.trajectory.GetStartingPosition();
				Vector3 position = this.trajectoryHolder.Position;
				Quaternion inverseHolderRotation = Quaternion.Inverse(this.trajectoryHolder.Rotation);
				Vector3 offset = inverseHolderRotation * (startingPosition - position);
				Quaternion localStartRotation = inverseHolderRotation * this.trajectory.GetStartingRotation();
				Vector3 trajectoryEndPosition;
				Quaternion rotation;
				this.trajectoryHolder.GetPositionAndRotationAtTimeWithOffset(this.endTime, offset, out trajectoryEndPosition, out rotation);
				rotation *= localStartRotation;
				if (!this.squadron.GoToPosition(trajectoryEndPosition, rotation, this.startTime + this.elapsedTime, this.endTime))
				{
					this.Interrupt();
				}
			}
		}
		else
		{
			Vector3 slotPosition;
			bool isOriented;
			Quaternion rotation;
			this.match.GetPositionAndRotationAtTimeForEntity(this.endTime, this.squadron, out slotPosition, out isOriented, out rotation);
			if (isOriented)
			{
				if (!this.squadron.GoToPosition(slotPosition, rotation, this.startTime + this.elapsedTime, this.endTime))
				{
					this.Interrupt();
				}
			}
			else if (!this.squadron.GoToPosition(slotPosition, this.startTime + this.elapsedTime, this.endTime))
			{
				this.Interrupt();
			}
		}
	}
}
