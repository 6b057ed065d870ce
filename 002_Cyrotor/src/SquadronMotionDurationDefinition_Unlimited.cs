using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A squadron motion duration definition allowing an unlimited motion. An unlimited motion should be interrupted by a mission being automatically defined.
/// </summary>
public class SquadronMotionDurationDefinition_Unlimited : SquadronMotionDurationDefinition
{
	public SquadronMotionDurationDefinition_Unlimited()
	{ }

	public override float ComputeDuration(BattleSimulationModule_Squadron squadron, Vector3 targetPosition)
	{
		// A negative duration leaves the motion intention without an end time, so it runs until
		// interrupted.
		return -1f;
	}
}
