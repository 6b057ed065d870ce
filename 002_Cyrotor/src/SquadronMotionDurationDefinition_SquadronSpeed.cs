using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A squadron motion duration definition based on the simulation squadron's speed.
/// </summary>
public class SquadronMotionDurationDefinition_SquadronSpeed : SquadronMotionDurationDefinition
{
	[XmlAttribute("SpeedFactor")]
	[DefaultValue(1f)]
	public float SpeedFactor { get; set; }


	public SquadronMotionDurationDefinition_SquadronSpeed()
	{
		this.SpeedFactor = 1f;
	}
	public override float ComputeDuration(BattleSimulationModule_Squadron squadron, Vector3 targetPosition)
	{
		// Computing the duration of a javelin motion based on its speed.
		float javelinDefinitionSpeed = squadron.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed);
		// Guards the division below; a zero or negative speed logs and falls back to the minimum.
		if(javelinDefinitionSpeed <= float.Epsilon)
		{
			Data.LogError("Squadron's speed must be higher than 0");
			return SquadronMotionDurationDefinition.MotionMinDuration;
		}
		javelinDefinitionSpeed *= this.SpeedFactor;
		float distance = Vector3.Distance(squadron.Position, targetPosition);
		// With speed 50 and factor 2, a distance of 300 gives 3, while a distance of 100 gives 1,
		// raised to 2.
		return Mathf.Max(SquadronMotionDurationDefinition.MotionMinDuration, distance / javelinDefinitionSpeed);
	}
}
