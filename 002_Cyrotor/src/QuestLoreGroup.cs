/*
 * Fills a scrollable stack of up to three lore texts for a quest: its description, the lore of one
 * objective set and, for a finished quest, the outcome. SetLore decides which sections show,
 * arranges the table and scrolls it. It then plays a typewriter animation on the lowest visible
 * section while the sections above it are shown in full. Awake must run first, since it caches the
 * three typewriter modifiers that SetLore uses. OnQuickShowTextCb finishes any animation at once.
 */
using UnityEngine;

using Cyrotor;

public class QuestLoreGroup : GuiBehaviour
{
	public AgeControlScrollView QuestLoreSW;
	public AgeTransform LabelsTable;
	
	public AgePrimitiveLabel QuestLoreLabel;
	public AgeTransform ObjectiveLoreSeparator;
	public AgePrimitiveLabel ObjectiveLoreLabel;
	public AgeTransform OutcomeLoreSeparator;
	public AgePrimitiveLabel OutcomeLoreLabel;

	private AgeModifierTypewriter questLoreModifier;
	private AgeModifierTypewriter objectiveLoreModifier;
	private AgeModifierTypewriter outcomeLoreModifier;

	private AgeModifierTypewriter activeModifier;
	
	public void SetLore(GuiQuest guiQuest, QuestObjectiveSet objectiveSet, bool firstShow)
	{
		this.QuestLoreLabel.Text = guiQuest.Description;

		this.ObjectiveLoreLabel.Visible = false;
		this.ObjectiveLoreSeparator.Visible = false;
		
		this.OutcomeLoreLabel.Visible = false;
		this.OutcomeLoreSeparator.Visible = false;

		// Without an objective set only the description is shown, and the view starts at the top.
		if (objectiveSet == null)
		{
			this.LabelsTable.ArrangeChildren(false);
			QuestLoreSW.ResetUp();
		}
		else
		{
			QuestState state = guiQuest.Quest.State;
			
			// With no QuestGuiElement there is no objective section, leaving the description and
			// possibly the outcome.
			QuestGuiElement.ObjectiveSetGuiElement setGuiElement = guiQuest.QuestGuiElement == null ?
				null : guiQuest.QuestGuiElement.GetObjectiveSetGuiElement(guiQuest.Quest.GetCurrentStep().Name, objectiveSet.Index);
			
			if (setGuiElement != null)
			{
				string objectiveset = setGuiElement.Description;
				// The objective section appears only when the objective lore is non-empty.
				if (!string.IsNullOrEmpty(objectiveset))
				{
					this.ObjectiveLoreLabel.Visible = true;
					this.ObjectiveLoreSeparator.Visible = true;

					this.ObjectiveLoreLabel.Text = objectiveset;
					string objectiveDescription = setGuiElement.Description;
					if (state == QuestState.InProgress)
					{
						// While the quest is in progress the localized lore is wrapped in a markup
						// prefix and #REVERT#; otherwise it is shown plain.
						this.ObjectiveLoreLabel.Text = "#E0E0E0#" + guiQuest.Quest.Localize(objectiveDescription) + "#REVERT#";
					}
					else
					{
						this.ObjectiveLoreLabel.Text = guiQuest.Quest.Localize(objectiveDescription);
					}
				}
			}

			// The outcome section is considered only for completed or failed quests and shows only
			// when its text is non-empty; the opening tag differs between the two states.
			if (state == QuestState.Completed || state == QuestState.Failed)
			{
				string outcomeDescription = guiQuest.GetOutcomeDescription(objectiveSet);
				if (!string.IsNullOrEmpty(outcomeDescription))
				{
					this.OutcomeLoreLabel.Visible = true;
					this.OutcomeLoreSeparator.Visible = true;
					if (state == QuestState.Completed)
					{
						this.OutcomeLoreLabel.Text = "#C0E0C0#";
					}
					else
					{
						this.OutcomeLoreLabel.Text = "#E0C0C0#";
					}
					this.OutcomeLoreLabel.Text += outcomeDescription + "#REVERT#";
				}
			}

			this.LabelsTable.ArrangeChildren(false);

			// An in-progress quest scrolls to the top, a completed or failed one to the bottom.
			if (state == QuestState.InProgress)
			{
				this.QuestLoreSW.ResetUp();
			}
			else
			{
				this.QuestLoreSW.ResetDown();
			}
		}
		this.activeModifier = null;
		// The lowest visible section is animated. Sections above it are jumped to their end and
		// their labels recomputed with line and character -1, the same reset OnQuickShowTextCb
		// applies, so only one text types out.
		if (this.OutcomeLoreLabel.Visible)
		{
			this.outcomeLoreModifier.SetupModifier(this.OutcomeLoreLabel.Text, 0, 50f);
			this.objectiveLoreModifier.ResetToEnd();
			this.ObjectiveLoreLabel.CurrentLine = -1;
			this.ObjectiveLoreLabel.CurrentCharInLine = -1;
			this.ObjectiveLoreLabel.ComputeText();
			this.questLoreModifier.ResetToEnd();
			this.QuestLoreLabel.CurrentLine = -1;
			this.QuestLoreLabel.CurrentCharInLine = -1;
			this.QuestLoreLabel.ComputeText();
			this.activeModifier = this.outcomeLoreModifier;
		}
		else if (this.ObjectiveLoreLabel.Visible)
		{
			this.objectiveLoreModifier.SetupModifier(this.ObjectiveLoreLabel.Text, 0, 50f);
			this.questLoreModifier.ResetToEnd();
			this.QuestLoreLabel.CurrentLine = -1;
			this.QuestLoreLabel.CurrentCharInLine = -1;
			this.QuestLoreLabel.ComputeText();
			this.activeModifier = this.objectiveLoreModifier;
		}
		else
		{
			this.questLoreModifier.SetupModifier(this.QuestLoreLabel.Text, 0, 50f);
			this.activeModifier = this.questLoreModifier;
		}

		// When firstShow is false even the chosen section jumps to its end, so nothing animates.
		if (!firstShow)
		{
			this.activeModifier.ResetToEnd();
			this.activeModifier.ControlLabel.CurrentLine = -1;
			this.activeModifier.ControlLabel.CurrentCharInLine = -1;
			this.activeModifier.ControlLabel.ComputeText();
		}
		else
		{
			this.activeModifier.StartAnimation();
		}

	}

	protected override void Awake()
	{
		base.Awake();
		this.questLoreModifier = this.QuestLoreLabel.GetComponent<AgeModifierTypewriter>();
		this.objectiveLoreModifier = this.ObjectiveLoreLabel.GetComponent<AgeModifierTypewriter>();
		this.outcomeLoreModifier = this.OutcomeLoreLabel.GetComponent<AgeModifierTypewriter>();
	}

	/// <summary>
	/// Finishes the active animation with an update, then resets all three labels whether they are
	/// visible or not.
	/// </summary>
	private void OnQuickShowTextCb()
	{
		if (this.activeModifier != null)
		{
			this.activeModifier.ResetToEndAndUpdate();
		}
		this.QuestLoreLabel.CurrentLine = -1;
		this.QuestLoreLabel.CurrentCharInLine = -1;
		this.QuestLoreLabel.ComputeText();
		this.ObjectiveLoreLabel.CurrentLine = -1;
		this.ObjectiveLoreLabel.CurrentCharInLine = -1;
		this.ObjectiveLoreLabel.ComputeText();
		this.OutcomeLoreLabel.CurrentLine = -1;
		this.OutcomeLoreLabel.CurrentCharInLine = -1;
		this.OutcomeLoreLabel.ComputeText();
	}
}
