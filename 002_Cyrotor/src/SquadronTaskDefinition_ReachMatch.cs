/*
 * Task definition that sends the squadron to its mission's associated match and waits for the
 * motion to end.
 */
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A squadron task in order to reach a match location for a regroup.
/// </summary>
public class SquadronTaskDefinition_ReachMatch : SquadronTaskDefinition
{
	public SquadronTaskDefinition_ReachMatch()
	{ }

	public override SquadronTask BuildSquadronTask(BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation)
	{
		return new SquadronTask_WaitForMotionEnd(this, squadron, parentMission, simulation);
	}

	public override SquadronMotionIntention BuildSquadronMotionIntention(BattleSimulationModule_Squadron squadron, SquadronMission currentMission, BattleSimulation simulation)
	{
		double motionIntentionEndTime = this.GetMotionIntentionEndTime(squadron, currentMission.AssociatedMatch.Position, simulation);
		// The computed end time, which is -1 when no duration applies, is passed to the match, and
		// the synchronization time it returns becomes the intention's end. The mission must have
		// an AssociatedMatch.
		double time = currentMission.AssociatedMatch.GetNextContenderSynchronizationTime(motionIntentionEndTime);
		return new SquadronMotionIntention_ReachMatch(simulation.CurrentTime, time, squadron, currentMission.AssociatedMatch);
	}
}
