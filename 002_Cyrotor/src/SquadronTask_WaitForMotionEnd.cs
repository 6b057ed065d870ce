/*
 * Task that stops when the motion the squadron was running at construction raises MotionFinished.
 */
using System;

public class SquadronTask_WaitForMotionEnd : SquadronTask
{
	private SquadronMotionIntention associatedMotionIntention;

	public SquadronTask_WaitForMotionEnd(SquadronTaskDefinition taskDefinition, BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation) : base(taskDefinition, squadron, parentMission, simulation)
	{
		// Only the motion current at construction is watched: a later motion does not stop this
		// task, and with no motion there is no signal to wait for.
		this.associatedMotionIntention = squadron.CurrentMotionIntention;
		if (this.associatedMotionIntention != null)
		{
			this.associatedMotionIntention.MotionFinished += this.AssociatedMotionIntention_MotionFinished;
		}
	}

	/// <summary>
	/// Unsubscribes before finishing, so a later end of that motion cannot stop a task that has
	/// already finished.
	/// </summary>
	protected override void Finish(BattleSimulationModule_Squadron squadron)
	{
		if (this.associatedMotionIntention != null)
		{
			this.associatedMotionIntention.MotionFinished -= this.AssociatedMotionIntention_MotionFinished;
		}
		base.Finish(squadron);
	}

	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.associatedMotionIntention = null;
		}
		base.Dispose(disposing);
	}

	private void AssociatedMotionIntention_MotionFinished(object sender, EventArgs args)
	{
		this.Stop();
	}
}
