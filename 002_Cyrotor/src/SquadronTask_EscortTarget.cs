/*
 * Escort task that keeps the target's EscortsCount property in step with its own lifetime and
 * stops itself when the target is no longer alive. The count is raised in Start and lowered in
 * Finish, which also removes the status handler subscribed in the constructor.
 */
using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A squadron task the squadron should escort a given target.
/// </summary>
public class SquadronTask_EscortTarget : SquadronTask
{
	private IBattleSimulationTarget target;


	public SquadronTask_EscortTarget(SquadronTaskDefinition taskDefinition, BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation)
			: base(taskDefinition, squadron, parentMission, simulation)
	{
		this.target = parentMission.Target;
		if (this.target != null)
		{
			this.target.StatusChanged += this.Target_StatusChanged;
		}
	}


	public override bool Start(BattleSimulation simulation)
	{
		bool result = base.Start(simulation);

		// The count goes up even when base.Start returns false. The float property is rounded
		// first, so 2 becomes 3, and a null target throws here.
		int escortsCount = Mathf.RoundToInt(this.target.SimulationObject.GetPropertyValue(SimulationProperties.EncounterTarget.EscortsCount));
		this.target.SimulationObject.SetPropertyBaseValue(SimulationProperties.EncounterTarget.EscortsCount, (escortsCount + 1));

		return result;
	}

	protected override void Finish(BattleSimulationModule_Squadron squadron)
	{
		if (this.target != null)
		{
			int escortsCount = Mathf.RoundToInt(this.target.SimulationObject.GetPropertyValue(SimulationProperties.EncounterTarget.EscortsCount));
			this.target.SimulationObject.SetPropertyBaseValue(SimulationProperties.EncounterTarget.EscortsCount, (escortsCount - 1));

			this.target.StatusChanged -= this.Target_StatusChanged;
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
			this.target = null;
		}

		base.Dispose(disposing);
	}

	private void Target_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
	{
		if(args.NewStatus != EncounterEntityStatus.Alive)
		{
			// Stop only marks the task BeingFinished; the decrement and the unsubscription happen
			// in Finish on the next Update.
			this.Stop();
		}
	}
}
