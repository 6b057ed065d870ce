/*
 * Filter that accepts a constellation whose distance from an origin constellation lies strictly
 * between optional minimum and maximum bounds. A negative bound, such as the default -1, disables
 * that side.
 */
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestFilterConstellationByDistance
{
	public QuestFilterConstellationByDistance()
	{
		OriginVarName = string.Empty;
		MinDistance = -1f;
		MaxDistance = -1f;
	}

	[XmlAttribute("OriginVarName")]
	public string OriginVarName { get; set; }

	[DefaultValue(-1f)]
	[XmlAttribute("MinDistance")]
	public float MinDistance { get; set; }

	[DefaultValue(-1f)]
	[XmlAttribute("MaxDistance")]
	public float MaxDistance { get; set; }

	[XmlIgnore]
	public float SqrMaxDistance
	{
		get
		{
			return this.MaxDistance * this.MaxDistance;
		}
	}

	[XmlIgnore]
	public float SqrMinDistance
	{
		get
		{
			return this.MinDistance * this.MinDistance;
		}
	}

	public bool Check(Constellation constellationToCheck, Constellation origin)
	{
		bool inRange = true;
		// Squared distance is compared with squared bounds to avoid a square root. For example,
		// MinDistance 2 and MaxDistance 5 accept squared distances between 4 and 25, exclusive.
		float sqrMagnitude = (constellationToCheck.GalaxyPosition - origin.GalaxyPosition).SquareMagnitude;
		if (MinDistance >= 0f)
		{
			inRange = (inRange && sqrMagnitude > SqrMinDistance);
		}
		if (MaxDistance >= 0f)
		{
			inRange = (inRange && sqrMagnitude < SqrMaxDistance);
		}
		return inRange;
	}
}
