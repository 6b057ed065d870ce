using System;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// A timed effect on a camera shot. It runs from StartTimeRatio to EndTimeRatio of the shot's
/// duration (its theoretical duration when TimeRatiosBasedOnTheoreticalDuration is set); running
/// alterations apply in ascending Priority.
/// </summary>
public abstract class CameraAlterationDefinition : ICloneable
{
	protected CameraAlterationDefinition()
	{
		this.StartTimeRatio = 0f;
		this.EndTimeRatio = 1f;
	}

	[XmlAttribute("Priority")]
	[DefaultValue(0)]
	public int Priority { get; set; }

	[XmlAttribute("StartTimeRatio")]
	[DefaultValue(0f)]
	public float StartTimeRatio { get; set; }

	[XmlAttribute("EndTimeRatio")]
	[DefaultValue(1f)]
	public float EndTimeRatio { get; set; }

	[XmlAttribute("TimeRatiosBasedOnTheoreticalDuration")]
	[DefaultValue(false)]
	public bool TimeRatiosBasedOnTheoreticalDuration { get; set; }

	public virtual object Clone()
	{
		return this.MemberwiseClone();
	}

	public abstract CameraAlteration BuildAlteration();
}
