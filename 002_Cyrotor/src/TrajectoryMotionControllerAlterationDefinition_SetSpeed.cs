/*
 * Alteration definition that reads a maximum speed and separate acceleration and deceleration
 * damping durations from XML attributes. It builds a
 * TrajectoryMotionControllerAlteration_SetSpeed, which receives these values through this
 * definition.
 */
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

public class TrajectoryMotionControllerAlterationDefinition_SetSpeed : TrajectoryMotionControllerAlterationDefinition
{
	public override string Name
	{
		get
		{
			return "Set Speed";
		}
	}

	[XmlAttribute("SpeedMax")]
	public float SpeedMax
	{
		get;
		set;
	}

	[XmlAttribute("AccelerationDampingDuration")]
	public float AccelerationDampingDuration
	{
		get;
		set;
	}

	[XmlAttribute("DecelerationDampingDuration")]
	public float DecelerationDampingDuration
	{
		get;
		set;
	}

	public override TrajectoryMotionControllerAlteration BuildAlteration()
	{
		return new TrajectoryMotionControllerAlteration_SetSpeed(this);
	}
}
