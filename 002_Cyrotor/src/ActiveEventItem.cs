/*
 * Fills one side-panel entry for a quest step. The title and picture come from the quest's GUI
 * element, the effect text is built from the step's ongoing actions, and the type icon, tooltip
 * and duration come from the matching objective set. A quest waiting on a choice shows only a
 * prompt tooltip and blanks the other fields. Unbind clears the bound references.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ActiveEventItem : GuiBehaviour
{
	public Quest Quest { get; private set; }

	public QuestStep Step { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public void Bind(Quest quest, QuestStep step, QuestObjectiveSet objectiveSet)
	{
		this.Quest = quest;
		this.Step = step;
		this.Title.Text = Gui.GetTitle(this.Quest.GuiElementName);
		this.EventImage.Image = Gui.GetTexture(this.Quest.GuiElementName, Gui.ImageSize.Quest, null);
		string text = string.Empty;
		// Holds the longest remaining duration among ongoing actions. It stays -1 when none are
		// ongoing, and that later blanks the duration label.
		int longestDuration = -1;
		for (int i = 0; i < step.ActionLog.Count; i++)
		{
			QuestActionDescription questActionDescription = step.ActionLog[i];
			if (questActionDescription.IsOnGoing() && questActionDescription.Duration > longestDuration)
			{
				longestDuration = questActionDescription.Duration;
			}
		}
		// Ongoing actions are joined with newlines, with none before the first. Each line is told
		// whether it ends before the longest one; for example, with durations 2 and 5 only the
		// 2-turn line is flagged.
		bool isFirstLine = true;
		for (int j = 0; j < step.ActionLog.Count; j++)
		{
			QuestActionDescription ongoingAction = step.ActionLog[j];
			if (ongoingAction.IsOnGoing())
			{
				if (isFirstLine)
				{
					isFirstLine = false;
				}
				else
				{
					text += "\n";
				}
				text += ongoingAction.ToGuiString(ongoingAction.Duration < longestDuration);
			}
		}
		if (this.Quest.IsInChoice())
		{
			this.Tooltip.Content = "%NarrativeScreenSideMustChoseEventDescription";
			this.TypeIcon.Visible = false;
			this.EffectText.Text = string.Empty;
			this.DurationValue.Text = string.Empty;
			this.DurationValue.AgeTransform.AgeTooltip.Content = string.Empty;
			// In the choice branch the effect tooltip is released, not copied from the type icon
			// as the other branch does.
			this.EffectText.AgeTransform.AgeTooltip.ReleaseData();
		}
		else
		{
			this.TypeIcon.Visible = true;
			this.EffectText.Text = quest.Localize(text);
			QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = null;
			QuestGuiElement questGuiElement = Gui.GetGuiElement(quest.GuiElementName) as QuestGuiElement;
			if (questGuiElement != null)
			{
				this.Tooltip.Content = quest.Localize(questGuiElement.Description);
				// The objective set lookup happens only when the quest has a QuestGuiElement;
				// otherwise the icon falls back to a transparent texture and an empty tooltip.
				objectiveSetGuiElement = questGuiElement.GetObjectiveSetGuiElement(step.Name, objectiveSet.Index);
			}
			else
			{
				this.Tooltip.Content = null;
			}
			Texture2D image = null;
			Color color = Color.white;
			string tooltipText = string.Empty;
			if (objectiveSetGuiElement != null)
			{
				ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(objectiveSetGuiElement.PoliticsName);
				if (extendedGuiElement != null)
				{
					image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Medium, null);
					color = extendedGuiElement.Color;
				}
				else
				{
					image = Gui.GetTransparentTexture();
				}
				tooltipText = quest.Localize(objectiveSetGuiElement.Description);
			}
			else
			{
				image = Gui.GetTransparentTexture();
				tooltipText = string.Empty;
			}
			this.TypeIcon.Image = image;
			this.TypeIcon.TintColor = color;
			this.TypeIcon.AgeTransform.AgeTooltip.Content = tooltipText;
			// A duration of zero or -1 leaves the label blank. Values at or above
			// GuiQuest.InfiniteDurationThreshold show the infinite symbol instead of a turn count.
			if (longestDuration > 0)
			{
				AgePrimitiveLabel durationValue = this.DurationValue;
				string durationText;
				if (longestDuration >= GuiQuest.InfiniteDurationThreshold)
				{
					durationText = "[infinite]";
				}
				else
				{
					durationText = longestDuration.ToString() + "[turnColored]";
				}
				durationValue.Text = durationText;
				this.DurationValue.AgeTransform.AgeTooltip.Content = "%NarrativeScreenSideDurationDescription";
			}
			else
			{
				this.DurationValue.Text = string.Empty;
				this.DurationValue.AgeTransform.AgeTooltip.Content = string.Empty;
			}
			// The effect text reuses the type icon's tooltip, so both show the objective set
			// description.
			this.EffectText.AgeTransform.AgeTooltip.Copy(this.TypeIcon.AgeTransform.AgeTooltip);
		}
	}

	public void Unbind()
	{
		this.Quest = null;
		this.Step = null;
		this.ObjectiveSet = null;
	}

	public AgePrimitiveImage EventImage;

	public AgePrimitiveImage TypeIcon;

	public AgePrimitiveLabel DurationValue;

	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel EffectText;

	public AgeTooltip Tooltip;
}
