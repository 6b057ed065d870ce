using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A squadron task that put the squadron on a 'roaming' state, i.e. it just move along its current forward without any accuracy.
/// </summary>
public class SquadronTaskDefinition_Roaming : SquadronTaskDefinition
{
	public SquadronTaskDefinition_Roaming()
	{ }

	public override SquadronTask BuildSquadronTask(BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation)
	{
		return new SquadronTask_WaitForMotionEnd(this, squadron, parentMission, simulation);
	}

	public override SquadronMotionIntention BuildSquadronMotionIntention(BattleSimulationModule_Squadron squadron, SquadronMission currentMission, BattleSimulation simulation)
	{
		// Measured against the squadron's own position, so the distance is zero. A speed-based
		// duration therefore always comes out as MotionMinDuration, 2, while fixed or unlimited
		// durations apply as given.
		double motionIntentionEndTime = this.GetMotionIntentionEndTime(squadron, squadron.Position, simulation);
		return new SquadronMotionIntention_Roaming(simulation.CurrentTime, motionIntentionEndTime, squadron);
	}
}
