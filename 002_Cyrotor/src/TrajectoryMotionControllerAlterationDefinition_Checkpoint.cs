/*
 * Checkpoint alteration definition whose DeltaTimeFactor, 1 unless the XML gives another value, is
 * applied to the controller when the built checkpoint alteration starts.
 */
using System.Xml.Serialization;

public class TrajectoryMotionControllerAlterationDefinition_Checkpoint : TrajectoryMotionControllerAlterationDefinition
{
	[XmlAttribute("DeltaTimeFactor")]
	public float DeltaTimeFactor
	{
		get;
		set;
	}

	public override string Name
	{
		get
		{
			return "Checkpoint";
		}
	}

	public TrajectoryMotionControllerAlterationDefinition_Checkpoint()
	{
		this.DeltaTimeFactor = 1f;
	}

	public override TrajectoryMotionControllerAlteration BuildAlteration()
	{
		return new TrajectoryMotionControllerAlteration_Checkpoint(this);
	}
}
