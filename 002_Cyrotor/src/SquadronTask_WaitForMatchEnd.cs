/*
 * Task that keeps a squadron in its parent mission's match until the squadron leaves it.
 * Construction subscribes to the match's ContenderLeft event, and Start turns a registered
 * contender into an active one and records that in the simulation. The handler finishes the task
 * when the departing contender is this squadron. The handler, Finish and Dispose each remove the
 * subscription, and removing a handler that is absent does nothing.
 */
using Cyrotor;
using System;

public class SquadronTask_WaitForMatchEnd : SquadronTask
{
	private SquadronMatch associatedMatch;

	private BattleSimulationModule_Squadron squadron;

	public SquadronTask_WaitForMatchEnd(SquadronTaskDefinition taskDefinition, BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation) : base(taskDefinition, squadron, parentMission, simulation)
	{
		this.associatedMatch = parentMission.AssociatedMatch;
		if (this.associatedMatch != null)
		{
			this.associatedMatch.ContenderLeft += this.AssociatedMatch_ContenderLeft;
		}
		this.squadron = squadron;
	}

	public override bool Start(BattleSimulation simulation)
	{
		if (base.Start(simulation))
		{
			// Only a Registered contender is promoted, so starting again does not record a second
			// activation.
			if (this.associatedMatch.GetContenderStatus(this.squadron) == SquadronMatchGroup.ContenderStatus.Registered)
			{
				this.associatedMatch.SetContenderStatus(this.squadron, SquadronMatchGroup.ContenderStatus.Active);
				simulation.AddInstruction(new EncounterReportInstruction_ActivateSquadronMatchContender(simulation.CurrentTime, this.associatedMatch.MatchGUID, this.squadron));
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Time needed to cancel: the rest of an attack in progress, otherwise the time to the next
	/// solving phase capped at 0.5. With currentTime 10, a phase at 10.3 gives 0.3 and a phase at
	/// 12 gives 0.5.
	/// </summary>
	public override double GetEstimatedCancellationDuration(double currentTime)
	{
		if (this.associatedMatch != null)
		{
			if (this.associatedMatch.AttackInProgress)
			{
				return this.associatedMatch.CurrentAttackEndTime - currentTime;
			}
			return Math.Min(0.5, this.associatedMatch.NextSolvingPhaseStartTime - currentTime);
		}
		return base.GetEstimatedCancellationDuration(currentTime);
	}

	protected override void Finish(BattleSimulationModule_Squadron squadron)
	{
		if (this.associatedMatch != null)
		{
			this.associatedMatch.ContenderLeft -= this.AssociatedMatch_ContenderLeft;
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
			if (this.associatedMatch != null)
			{
				this.associatedMatch.ContenderLeft -= this.AssociatedMatch_ContenderLeft;
			}
			this.associatedMatch = null;
		}
		base.Dispose(disposing);
	}

	private void AssociatedMatch_ContenderLeft(object sender, SquadronMatchContenderLeftEventArgs args)
	{
		// Compares encounter GUIDs, so other squadrons leaving the same match are ignored.
		if (args.Contender.EncounterEntityGUID == this.squadron.EncounterEntityGUID)
		{
			this.associatedMatch.ContenderLeft -= this.AssociatedMatch_ContenderLeft;
			this.Finish(this.squadron);
		}
	}
}
