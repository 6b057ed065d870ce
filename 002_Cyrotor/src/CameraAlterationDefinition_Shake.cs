using System.Xml.Serialization;

/// <summary>
/// Shakes the camera's aim: at random intervals between FrequencyMin and FrequencyMax seconds it
/// picks a new offset of length between CyrotorMin and CyrotorMin + CyrotorMax, reached smoothly
/// in about Smoothness seconds.
/// </summary>
public class CameraAlterationDefinition_Shake : CameraAlterationDefinition
{
	[XmlAttribute("CyrotorMin")]
	public float CyrotorMin { get; set; }

	[XmlAttribute("CyrotorMax")]
	public float CyrotorMax { get; set; }

	[XmlAttribute("FrequencyMin")]
	public float FrequencyMin { get; set; }

	[XmlAttribute("FrequencyMax")]
	public float FrequencyMax { get; set; }

	[XmlAttribute("Smoothness")]
	public float Smoothness { get; set; }

	public override object Clone()
	{
		return base.Clone() as CameraAlterationDefinition_Shake;
	}

	public override CameraAlteration BuildAlteration()
	{
		return new CameraAlteration_Shake(this);
	}
}
