using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// One objective of an objective set: its execution tree, its outcomes, the progression shown to
/// the player and the hint given to the AI. QuestObjectiveExecutable clones Root for each run.
/// </summary>
public class QuestObjectiveDefinition
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return (string)this.Name; }
		set { this.Name = (StaticString)value; }
	}

	/// <summary>
	/// Names of the quest variables that give the start and the end of the progression.
	/// </summary>
	[XmlAttribute("ProgressStart")]
	[DefaultValue(null)]
	public string ProgressStart { get; set; }

	[XmlAttribute("ProgressEnd")]
	[DefaultValue(null)]
	public string ProgressEnd { get; set; }

	/// <summary>
	/// When true, the end variable is read again while the objective runs.
	/// </summary>
	[XmlAttribute("RefreshEndValue")]
	[DefaultValue(false)]
	public bool RefreshEndValue { get; set; }

	[XmlAttribute("ProgressionType")]
	[DefaultValue(QuestProgressionType.Ascending)]
	public QuestProgressionType ProgressionType { get; set; }

	[XmlElement(Type = typeof(QuestExecutionTreeController_Sequence), ElementName = "Sequence")]
	[XmlElement(Type = typeof(QuestExecutionTreeController_Parallel), ElementName = "Parallel")]
	[XmlElement(Type = typeof(QuestExecutionTreeController_Loop), ElementName = "Loop")]
	public QuestExecutionTreeController Root { get; set; }

	[XmlElement(Type = typeof(QuestOutcomeDefinition), ElementName = "Outcome")]
	[DefaultValue(null)]
	public QuestOutcomeDefinition[] Outcomes { get; set; }

	[XmlElement(Type = typeof(QuestAIHintDefinition), ElementName = "AIHint")]
	[DefaultValue(null)]
	public QuestAIHintDefinition AIHint { get; set; }

	/// <summary>
	/// Returns null when there are no outcomes or none has that name.
	/// </summary>
	public QuestOutcomeDefinition GetOutcomeByName(StaticString name)
	{
		if (this.Outcomes != null)
		{
			for (int i = 0; i < this.Outcomes.Length; i++)
			{
				if (this.Outcomes[i].Name == name)
				{
					return this.Outcomes[i];
				}
			}
		}
		return null;
	}
}
