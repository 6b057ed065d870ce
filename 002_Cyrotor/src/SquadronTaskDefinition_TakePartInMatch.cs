/*
 * Task definition for joining the mission's match. The task waits for the match to end, and only
 * chase matches get a motion intention.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A task for taking part in a squadron's match. Include chases, brawls, melees, etc.
/// </summary>
public class SquadronTaskDefinition_TakePartInMatch : SquadronTaskDefinition
{
	public SquadronTaskDefinition_TakePartInMatch()
	{ }

	public override SquadronTask BuildSquadronTask(BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation)
	{
		return new SquadronTask_WaitForMatchEnd(this, squadron, parentMission, simulation);
	}

	public override SquadronMotionIntention BuildSquadronMotionIntention(BattleSimulationModule_Squadron squadron, SquadronMission currentMission, BattleSimulation simulation)
	{
		// Target.Position is read before the match type is checked, so a non-null Target is needed
		// even when no intention is built.
		double motionIntentionEndTime = this.GetMotionIntentionEndTime(squadron, currentMission.Target.Position, simulation);
		if (currentMission.AssociatedMatch.Type == SquadronMatch.MatchType.Chase)
		{
			return new SquadronMotionIntention_FollowTarget(simulation.CurrentTime, motionIntentionEndTime, squadron, currentMission.Target, SquadronMetaFormationRole.Chaser, simulation);
		}
		// Other match types give no intention, so the task constructor sets the squadron's current
		// intention to null.
		return null;
	}
}
