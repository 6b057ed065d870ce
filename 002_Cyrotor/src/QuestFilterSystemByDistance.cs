/*
 * Tests whether a star system lies inside a distance band around an origin system, measured
 * between 3D positions from the positioning service. Each bound is switched off while it is
 * negative, which is its default of -1. Both bounds are exclusive.
 */
using System.ComponentModel;
using UnityEngine;

public class QuestFilterSystemByDistance
{
	public QuestFilterSystemByDistance()
	{
		this.OriginVarName = string.Empty;
		this.MinDistance = -1.0f;
		this.MaxDistance = -1.0f;
	}

	[System.Xml.Serialization.XmlAttribute("OriginVarName", DataType = "string", Namespace = "")]
	public string OriginVarName
	{
		get;
		set;
	}

	[DefaultValue(-1.0f)]
	[System.Xml.Serialization.XmlAttribute("MinDistance", DataType = "float", Namespace = "")]
	public float MinDistance
	{
		get;
		set;
	}
	
	[DefaultValue(-1.0f)]
	[System.Xml.Serialization.XmlAttribute("MaxDistance", DataType = "float", Namespace = "")]
	public float MaxDistance
	{
		get;
		set;
	}

	[System.Xml.Serialization.XmlIgnore]
	public float SqrMaxDistance
	{
		get
		{
			return this.MaxDistance * this.MaxDistance;
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public float SqrMinDistance
	{
		get
		{
			return this.MinDistance * this.MinDistance;
		}
	}

	public bool Check(StarSystemNode systemToCheck, StarSystemNode origin, IPositioningService positioningService)
	{
		bool result = true;
		// Comparing squared distances avoids a square root. With MinDistance 2 and MaxDistance 5
		// the limits become 4 and 25, so a system 3 away (9) passes and one exactly 5 away (25)
		// fails.
		float sqrMagnitude = Vector3.SqrMagnitude(positioningService.Get3DPosition(systemToCheck.NodePosition) - positioningService.Get3DPosition(origin.NodePosition));

		// The sign test must use the raw bound, because squaring -1 would give a working limit of
		// 1.
		if(this.MinDistance >= 0.0f)
		{
			result &= (sqrMagnitude > this.SqrMinDistance);
		}

		if (this.MaxDistance >= 0.0f)
		{
			result &= (sqrMagnitude < this.SqrMaxDistance);
		}

		return result;
	}
}
