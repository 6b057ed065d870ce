/*
 * Describes a quest's display data read from XML: a Steps list of named steps, each with
 * ObjectiveSet elements that hold objectives and the texts shown for completed or failed outcomes.
 * The lookup methods walk this tree by step name, set index or objective name. GetOutcomeText
 * picks the text to show for a chosen outcome.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class QuestGuiElement : GuiElement
{
	/// <summary>
	/// Unlike most arrays here, steps sit inside a Steps wrapper element, each as a Step child.
	/// </summary>
	[XmlArray("Steps")]
	[XmlArrayItem(ElementName = "Step", Type = typeof(QuestGuiElement.StepGuiElement))]
	public QuestGuiElement.StepGuiElement[] Steps { get; set; }

	/// <summary>
	/// Searches in file order; the first step whose name equals stepName wins. Returns null when
	/// Steps is null or nothing matches.
	/// </summary>
	public QuestGuiElement.StepGuiElement GetStepGuiElementByName(StaticString stepName)
	{
		if (this.Steps != null)
		{
			for (int i = 0; i < this.Steps.Length; i++)
			{
				QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[i];
				if (stepName.Equals(stepGuiElement.Name))
				{
					return stepGuiElement;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Checks every step with the given name, not just the first. A same-named step without a set
	/// at objectiveSetIndex is skipped and the search goes on. For index 2, a matching step with
	/// only two sets is passed over. If no match has a set at that index, or the index is negative,
	/// the result is null.
	/// </summary>
	public QuestGuiElement.ObjectiveSetGuiElement GetObjectiveSetGuiElement(StaticString stepName, int objectiveSetIndex)
	{
		if (this.Steps != null)
		{
			for (int i = 0; i < this.Steps.Length; i++)
			{
				QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[i];
				if (stepName.Equals(stepGuiElement.Name) && stepGuiElement.ObjectivesSets != null && objectiveSetIndex >= 0 && objectiveSetIndex < stepGuiElement.ObjectivesSets.Length)
				{
					return stepGuiElement.ObjectivesSets[objectiveSetIndex];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Searches every objective of every set of every step, depth first in file order, so a name
	/// used twice resolves to the earlier objective. Steps or sets with null arrays are skipped.
	/// </summary>
	public QuestGuiElement.ObjectiveGuiElement GetObjectiveGuiElementByName(StaticString objectiveName)
	{
		if (this.Steps != null)
		{
			for (int i = 0; i < this.Steps.Length; i++)
			{
				QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[i];
				if (stepGuiElement.ObjectivesSets != null)
				{
					for (int j = 0; j < stepGuiElement.ObjectivesSets.Length; j++)
					{
						QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = stepGuiElement.ObjectivesSets[j];
						if (objectiveSetGuiElement.Objectives == null)
						{
							continue;
						}
						for (int k = 0; k < objectiveSetGuiElement.Objectives.Length; k++)
						{
							QuestGuiElement.ObjectiveGuiElement objectiveGuiElement = objectiveSetGuiElement.Objectives[k];
							if (objectiveGuiElement.Name.Equals(objectiveName))
							{
								return objectiveGuiElement;
							}
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Goes straight to the first step, then the set at objectiveSetIndex, then that set's first
	/// objective. It returns null only when one of those arrays is null; it checks no lengths, so
	/// the first step, the set at that index and a first objective must exist.
	/// </summary>
	public QuestGuiElement.ObjectiveGuiElement GetFirstObjectiveGuiElement(int objectiveSetIndex = 0)
	{
		if (this.Steps != null)
		{
			QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[0];
			if (stepGuiElement.ObjectivesSets != null)
			{
				QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = stepGuiElement.ObjectivesSets[objectiveSetIndex];
				if (objectiveSetGuiElement.Objectives != null)
				{
					QuestGuiElement.ObjectiveGuiElement result = objectiveSetGuiElement.Objectives[0];
					return result;
				}
			}
		}
		return null;
	}

	public class StepGuiElement
	{
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlElement(ElementName = "ObjectiveSet", Type = typeof(QuestGuiElement.ObjectiveSetGuiElement))]
		public QuestGuiElement.ObjectiveSetGuiElement[] ObjectivesSets { get; set; }
	}

	public class ObjectiveSetGuiElement : GuiElement
	{
		[XmlAttribute(AttributeName = "Politics")]
		[System.ComponentModel.DefaultValue(null)]
		public string PoliticsName { get; set; }

		[XmlAttribute(AttributeName = "OnlyChoiceTooltipKey")]
		[System.ComponentModel.DefaultValue(null)]
		public string OnlyChoiceTooltipKey { get; set; }

		[XmlAttribute(AttributeName = "Team")]
		[System.ComponentModel.DefaultValue(null)]
		public string TeamName { get; set; }

		[XmlElement("TooltipDescription")]
		public string TooltipDescription { get; set; }

		[XmlElement("OutcomeCompleted", Type = typeof(QuestGuiElement.OutcomeGuiElement))]
		public QuestGuiElement.OutcomeGuiElement[] OutcomeCompleted { get; set; }

		[XmlElement("OutcomeFailed", Type = typeof(QuestGuiElement.OutcomeGuiElement))]
		[System.ComponentModel.DefaultValue(null)]
		public QuestGuiElement.OutcomeGuiElement[] OutcomeFailed { get; set; }

		[XmlElement(ElementName = "Objective", Type = typeof(QuestGuiElement.ObjectiveGuiElement))]
		public QuestGuiElement.ObjectiveGuiElement[] Objectives { get; set; }

		/// <summary>
		/// Picks OutcomeFailed or OutcomeCompleted by the failed flag and returns the text of the
		/// first outcome whose name equals chosenOutcome, or of the first unnamed outcome when
		/// chosenOutcome is null or empty. With no match it falls back to the first outcome's text.
		/// It returns an empty string when the array is null or empty. For outcomes named X and Y
		/// and a chosen outcome Z, the text of X comes back.
		/// </summary>
		public string GetOutcomeText(StaticString chosenOutcome, bool failed = false)
		{
			string result = string.Empty;
			QuestGuiElement.OutcomeGuiElement[] outcomes = failed ? this.OutcomeFailed : this.OutcomeCompleted;
			if (outcomes != null)
			{
				for (int i = 0; i < outcomes.Length; i++)
				{
					string outcomeName = outcomes[i].Name;
					if ((StaticString.IsNullOrEmpty(chosenOutcome) && string.IsNullOrEmpty(outcomeName)) || chosenOutcome == (StaticString)outcomeName)
					{
						return outcomes[i].Text;
					}
				}
				if (outcomes.Length > 0)
				{
					return outcomes[0].Text;
				}
			}
			return string.Empty;
		}
	}

	public class OutcomeGuiElement
	{
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		[System.ComponentModel.DefaultValue("")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		/// <summary>
		/// The element's inner text becomes the outcome text, while its Name attribute picks the
		/// outcome out.
		/// </summary>
		[XmlText]
		public string Text { get; set; }
	}

	public class ObjectiveGuiElement
	{
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		/// <summary>
		/// Read-only and derived, so XmlSerializer neither reads nor writes it. It is true when the
		/// attribute asks to hide feedback or when the feedback type is CompetitiveRank.
		/// </summary>
		public bool HideProgressionFeedback
		{
			get
			{
				return this.XmlSerializableHideProgressionFeedback || this.ProgressionFeedbackType == QuestProgressionFeedbackType.CompetitiveRank;
			}
		}

		[XmlAttribute("HideProgressionFeedback")]
		[System.ComponentModel.DefaultValue(false)]
		public bool XmlSerializableHideProgressionFeedback { get; set; }

		[XmlText]
		public string Text { get; set; }

		[XmlAttribute("ProgressionFeedback")]
		[System.ComponentModel.DefaultValue(QuestProgressionFeedbackType.Default)]
		public QuestProgressionFeedbackType ProgressionFeedbackType { get; set; }
	}
}
