using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// One reward: its loot comes from a droplist (Picks items, 0 letting the droplist decide) or from
/// the quest variable named by DropVar. A Static reward is evaluated for the preview when the quest
/// starts and only changes to Owned when it is won; the dynamic ones are evaluated when won.
/// </summary>
public class QuestRewardItemDefinition : QuestRewardDefinition
{
	public enum RewardEvaluationMethod
	{
		Static,
		Dynamic,
		DynamicWithWinner,
		None
	}

	public QuestRewardItemDefinition()
	{
		this.MinimumRank = -1;
	}

	[XmlAttribute("Droplist")]
	public string XmlSerializableDroplist
	{
		get { return (string)this.Droplist; }
		set { this.Droplist = (StaticString)value; }
	}

	[XmlIgnore]
	public StaticString Droplist { get; set; }

	[XmlAttribute("DropVar")]
	[DefaultValue(null)]
	public string DropVar { get; set; }

	[XmlAttribute("Picks")]
	[DefaultValue(0)]
	public int Picks { get; set; }

	[XmlAttribute("EvaluationMethod")]
	[DefaultValue(RewardEvaluationMethod.Static)]
	public RewardEvaluationMethod EvaluationMethod { get; set; }

	[XmlAttribute("Hidden")]
	[DefaultValue(false)]
	public bool Hidden { get; set; }

	[XmlAttribute("MinimumRank")]
	[DefaultValue(-1)]
	public int MinimumRank { get; set; }

	[XmlAttribute("MinimumParticipation")]
	[DefaultValue(-1f)]
	public float XmlSerializableMinimumParticipation
	{
		get { return base.MinimumParticipation; }
		set { base.MinimumParticipation = value; }
	}

	[XmlAttribute("LocalizationKey")]
	[DefaultValue(null)]
	public string LocalizationKey { get; set; }

	[XmlAttribute("DescriptionLocalizationKey")]
	[DefaultValue(null)]
	public string DescriptionLocalizationKey { get; set; }

	/// <summary>
	/// The keys shown for a dynamic reward before it is evaluated.
	/// </summary>
	[XmlAttribute("PreviewLocalizationKey")]
	[DefaultValue(null)]
	public string PreviewLocalizationKey { get; set; }

	[XmlAttribute("PreviewDescriptionLocalizationKey")]
	[DefaultValue(null)]
	public string PreviewDescriptionLocalizationKey { get; set; }
}
