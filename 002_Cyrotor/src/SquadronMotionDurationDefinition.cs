using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// Base class for describing a javelin motion duration.
/// </summary>
public abstract class SquadronMotionDurationDefinition
{
	/// <summary>
	/// Lower bound on speed-based durations, also returned when the speed is unusable.
	/// </summary>
	public static readonly float MotionMinDuration = 2f;


	protected SquadronMotionDurationDefinition()
	{ }

	public abstract float ComputeDuration(BattleSimulationModule_Squadron squadron, Vector3 targetPosition);
}
