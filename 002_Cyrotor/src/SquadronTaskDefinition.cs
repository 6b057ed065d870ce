/*
 * Abstract base for squadron task definitions; each subclass builds the runtime task and the
 * motion intention that task installs. It also turns the first configured motion duration, if any,
 * into an absolute end time on the simulation clock.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A task definition for a squadron.
/// </summary>
public abstract class SquadronTaskDefinition
{
	[XmlElement(ElementName="MotionDuration_Unlimited", Type=typeof(SquadronMotionDurationDefinition_Unlimited))]
	[XmlElement(ElementName="MotionDuration_FixedDuration", Type=typeof(SquadronMotionDurationDefinition_FixedDuration))]
	[XmlElement(ElementName="MotionDuration_SquadronSpeed", Type=typeof(SquadronMotionDurationDefinition_SquadronSpeed))]
	public SquadronMotionDurationDefinition[] XmlSerializableMotionDurationDefinitions { get; set; }

	public SquadronMotionDurationDefinition MotionDurationDefinition
	{
		get
		{
			// Only the first duration element counts; this is null when none is configured.
			if (this.XmlSerializableMotionDurationDefinitions == null || this.XmlSerializableMotionDurationDefinitions.Length == 0)
			{
				return null;
			}
			return this.XmlSerializableMotionDurationDefinitions[0];
		}
	}


	protected SquadronTaskDefinition()
	{ }


	public abstract SquadronTask BuildSquadronTask(BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation);

	public abstract SquadronMotionIntention BuildSquadronMotionIntention(BattleSimulationModule_Squadron squadron, SquadronMission currentMission, BattleSimulation simulation);

	public override string ToString()
	{
		return this.GetType().ToString();
	}


	protected virtual double GetMotionIntentionEndTime(BattleSimulationModule_Squadron squadron, Vector3 position, BattleSimulation simulation)
	{
		// -1 means the motion has no end time. For example, at CurrentTime 100, a SquadronSpeed
		// duration of distance 30 over speed 10 gives 3, which is above the minimum of 2, so the
		// end time is 103. An Unlimited duration or an unset FixedDuration gives -1, and the end
		// time stays -1.
		double motionIntentionEndTime = -1.0;
		SquadronMotionDurationDefinition durationDefinition = this.MotionDurationDefinition;
		float duration = durationDefinition != null ? durationDefinition.ComputeDuration(squadron, position) : -1f;
		if (duration >= 0f)
		{
			motionIntentionEndTime = simulation.CurrentTime + duration;
		}
		return motionIntentionEndTime;
	}
}
