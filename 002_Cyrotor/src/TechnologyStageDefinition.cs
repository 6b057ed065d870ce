using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

/// <summary>
/// A stage of a technology quadrant. It unlocks once the empire has researched UnlockTechnologyCount
/// technologies (the value of CountPropertyName on its research object) or has already reached
/// StageNumber in the quadrant; researching it raises the quadrant's actual stage number to
/// StageNumber.
/// </summary>
public class TechnologyStageDefinition : ScienceConstructibleElement
{
	public static readonly string ReadOnlyCategory = "CategoryTechnologyStage";

	private TechnologyQuadrantDefinition technologyQuadrant;

	public TechnologyStageDefinition()
	{
		this.DefaultClass = TechnologyDefinition.ReadOnlyDefaultClass;
	}

	[XmlAttribute("TechnologyQuadrant")]
	public string TechnologyQuadrantReference { get; set; }

	/// <summary>
	/// Null when no quadrant is referenced; looked up once in the quadrant database.
	/// </summary>
	[XmlIgnore]
	public TechnologyQuadrantDefinition TechnologyQuadrant
	{
		get
		{
			if (string.IsNullOrEmpty(this.TechnologyQuadrantReference))
			{
				return null;
			}
			return XmlNamedReference.GetInstanceFromXmlReference<TechnologyQuadrantDefinition>(new XmlNamedReference(this.TechnologyQuadrantReference), ref this.technologyQuadrant);
		}
	}

	[XmlAttribute("StageNumber")]
	public int StageNumber { get; set; }

	[XmlAttribute("UnlockTechnologyCount")]
	public int UnlockTechnologyCount { get; set; }

	/// <summary>
	/// The research property that counts the technologies toward this stage; empty when the stage
	/// is unlocked by the quadrant's stage number alone.
	/// </summary>
	[XmlIgnore]
	public StaticString CountPropertyName { get; private set; }

	[DefaultValue(null)]
	[XmlAttribute("CountPropertyName")]
	public string XmlSerializableCountPropertyName
	{
		get { return this.CountPropertyName; }
		set { this.CountPropertyName = value; }
	}
}
