/*
 * Task definition for escorting the mission's target, pairing a SquadronTask_EscortTarget with a
 * follow motion in the Escort role.
 */
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A squadron task the squadron should escort a given target.
/// </summary>
public class SquadronTaskDefinition_EscortTarget : SquadronTaskDefinition
{
	public SquadronTaskDefinition_EscortTarget()
	{ }

	public override SquadronTask BuildSquadronTask(BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation)
	{
		return new SquadronTask_EscortTarget(this, squadron, parentMission, simulation);
	}

	public override SquadronMotionIntention BuildSquadronMotionIntention(BattleSimulationModule_Squadron squadron, SquadronMission currentMission, BattleSimulation simulation)
	{
		// Requires a mission with a non-null Target. The end time is computed from the target's
		// position at build time, even though the motion then follows the target.
		double motionIntentionEndTime = this.GetMotionIntentionEndTime(squadron, currentMission.Target.Position, simulation);
		return new SquadronMotionIntention_FollowTarget(simulation.CurrentTime, motionIntentionEndTime, squadron, currentMission.Target, SquadronMetaFormationRole.Escort, simulation);
	}
}
