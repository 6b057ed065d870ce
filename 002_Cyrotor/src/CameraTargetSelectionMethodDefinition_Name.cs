/*
 * Picks a candidate by StaticString name. XmlSerializableName converts between that name and the
 * XML attribute string in both directions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

public class CameraTargetSelectionMethodDefinition_Name : CameraTargetSelectionMethodDefinition
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}

	public override ICameraTarget GetCameraTarget(List<ICameraTarget> availabletargets, params object[] additionalParameters)
	{
		if (availabletargets == null)
		{
			return null;
		}
		// This is a linear scan, so with duplicate names the first match wins. A miss logs a
		// warning and returns null.
		for (int i = 0; i < availabletargets.Count; i++)
		{
			if (availabletargets[i].Name == this.Name)
			{
				return availabletargets[i];
			}
		}
		Diagnostics.LogWarning("CameraTarget {0} not found.", new object[]
		{
			this.Name
		});
		return null;
	}
}
