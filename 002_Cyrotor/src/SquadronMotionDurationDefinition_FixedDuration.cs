using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A squadron motion duration based on a fixed duration.
/// </summary>
public class SquadronMotionDurationDefinition_FixedDuration : SquadronMotionDurationDefinition
{
	[XmlAttribute("Duration")]
	[DefaultValue(-1f)]
	public float Duration { get; set; }


	public SquadronMotionDurationDefinition_FixedDuration()
	{
		// The default -1 means an open-ended motion when the attribute is omitted. The value is
		// never clamped to MotionMinDuration.
		this.Duration = -1f;
	}

	public override float ComputeDuration(BattleSimulationModule_Squadron squadron, Vector3 targetPosition)
	{
		return this.Duration;
	}
}
