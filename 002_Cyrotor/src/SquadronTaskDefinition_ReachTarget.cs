/*
 * Task definition that moves the squadron to its mission's target and waits for the motion to end.
 */
using System.Xml.Serialization;

using UnityEngine;


/// <remarks>
/// A squadron task for reaching a position defined in a given event path.
/// </remarks>
public class SquadronTaskDefinition_ReachTarget : SquadronTaskDefinition
{
	public SquadronTaskDefinition_ReachTarget()
	{ }

	public override SquadronTask BuildSquadronTask(BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation)
	{
		return new SquadronTask_WaitForMotionEnd(this, squadron, parentMission, simulation);
	}

	public override SquadronMotionIntention BuildSquadronMotionIntention(BattleSimulationModule_Squadron squadron, SquadronMission currentMission, BattleSimulation simulation)
	{
		// Requires a non-null mission Target. The duration, and so the end time, is measured from
		// the squadron to the target's current position.
		double motionIntentionEndTime = this.GetMotionIntentionEndTime(squadron, currentMission.Target.Position, simulation);
		return new SquadronMotionIntention_ReachTarget(simulation.CurrentTime, motionIntentionEndTime, squadron, currentMission.Target);
	}
}
