using System.Xml.Serialization;

/// <summary>
/// Lets the camera lag behind its shot: the lag grows until AmplificationEndTimeRatio of the
/// alteration's window, holds, and shrinks from ReductionStartTimeRatio to its end.
/// </summary>
public class CameraAlterationDefinition_Damping : CameraAlterationDefinition
{
	[XmlAttribute("DampingDuration")]
	public float DampingDuration { get; set; }

	[XmlAttribute("AmplificationEndTimeRatio")]
	public float AmplificationEndTimeRatio { get; set; }

	[XmlAttribute("ReductionStartTimeRatio")]
	public float ReductionStartTimeRatio { get; set; }

	public override object Clone()
	{
		return base.Clone() as CameraAlterationDefinition_Damping;
	}

	public override CameraAlteration BuildAlteration()
	{
		return new CameraAlteration_Damping(this);
	}
}
