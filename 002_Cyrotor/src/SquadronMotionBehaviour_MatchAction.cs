/*
 * Makes the squadron fly a match trajectory for the span of the action, and tells the squadron
 * when the match starts and ends.
 */
using UnityEngine;

public class SquadronMotionBehaviour_MatchAction : SquadronMotionBehaviour
{
	private GalaxySquadronMatch match;

	private bool formationUpdateHasBeenRequested;

	private GalaxySquadronMatchTrajectory trajectory;

	public SquadronMotionBehaviour_MatchAction(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime, GalaxySquadronMatch match) : base(squadron, startTime, endTime)
	{
		this.match = match;
	}

	public override void Start()
	{
		base.Start();
		IGalaxySquadronTrajectoryHolder trajectoryHolder = null;
		// The preferred trajectory is used as returned; only the closest-trajectory fallback is
		// registered as a follower here.
		this.trajectory = this.match.GetPreferredTrajectoryForContender(this.squadron, out trajectoryHolder);
		if (this.trajectory == null)
		{
			this.trajectory = this.match.GetBestTrajectory(this.squadron, GalaxySquadronMatchTrajectory.ResearchOption.Closest, out trajectoryHolder);
			if (this.trajectory != null)
			{
				this.trajectory.RegisterFollower(this.squadron);
			}
		}
		if (this.squadron != null)
		{
			this.squadron.OnMatchStarted(this.match.Leader);
		}
		this.ResetMotion();
	}

	/// <summary>
	/// Unregisters from whichever trajectory was held before reporting the match end.
	/// </summary>
	protected override void End()
	{
		if (this.trajectory != null)
		{
			this.trajectory.UnregisterFollower(this.squadron);
			this.trajectory = null;
		}
		if (this.squadron != null)
		{
			this.squadron.OnMatchEnded(this.match.Leader);
		}
		base.End();
	}

	/// <summary>
	/// Follows the held trajectory from the current time to endTime, interrupting if refused; with
	/// no trajectory, null motion data is registered for the remaining span.
	/// </summary>
	private void ResetMotion()
	{
		if (this.trajectory != null)
		{
			if (!this.squadron.FollowTrajectory(this.trajectory, this.startTime + this.elapsedTime, this.endTime))
			{
				this.Interrupt();
			}
		}
		else
		{
			this.squadron.MotionController.RegisterMotionData(null, this.startTime + this.elapsedTime, this.endTime);
		}
	}
}
