/*
 * Shows one objective set of a quest as an icon, title and tooltip, filled by
 * GuiQuest.SetupObjectiveTitle, with an optional button that shows the quest's location. Bind
 * fills and shows the panel; Unbind hides it and clears each element it set.
 */
using UnityEngine;
using System;

using Cyrotor;

public class QuestObjectiveTitle : GuiPanel
{
	public AgePrimitiveImage ObjectiveIcon;
	public AgePrimitiveLabel ObjectiveTitle;
	public AgeTooltip ObjectiveTooltip;
	public AgeControlButton ShowLocationButton;
	public AgeTransform ShowLocationHighlight;
	public event Action ShowLocationClicked;

	public GuiQuest GuiQuest { get; private set; }
	public QuestObjectiveSet ObjectiveSet { get; private set; }
	
	public void Bind(GuiQuest quest, QuestObjectiveSet objectiveSet, bool showProgress)
	{
		this.GuiQuest = quest;
		this.ObjectiveSet = objectiveSet;

		this.GuiQuest.SetupObjectiveTitle(this.ObjectiveSet, this.ObjectiveIcon, this.ObjectiveTitle, this.ObjectiveTooltip, true, showProgress);

		if (this.ShowLocationButton != null)
		{
			// Clicks are routed by name to OnShowLocationCb on this object. The button shows only
			// when the quest has a marker, and its highlight only when the button shows and the
			// quest definition is a TutorialDefinition.
			this.ShowLocationButton.OnActivateObject = base.gameObject;
			this.ShowLocationButton.OnActivateMethod = "OnShowLocationCb";
			this.ShowLocationButton.AgeTransform.Visible = this.GuiQuest.HasMarker();

			if (this.ShowLocationHighlight != null)
			{
				this.ShowLocationHighlight.Visible = this.ShowLocationButton.AgeTransform.Visible
														&& this.GuiQuest.Quest.QuestDefinition is TutorialDefinition;
			}
		}

		this.Show(true);
	}

	public void Unbind()
	{
		this.Hide(true);

		this.GuiQuest = null;
		this.ObjectiveSet = null;
		
		if (this.ObjectiveIcon != null)
		{
			// Optional elements are null-checked, but the title label is not, so it must always be
			// assigned.
			this.ObjectiveIcon.Image = Gui.GetTransparentTexture();
		}
		
		this.ObjectiveTitle.Text = string.Empty;
		
		if (this.ObjectiveTooltip != null)
		{
			this.ObjectiveTooltip.ReleaseData();
		}
	}

	private void OnShowLocationCb(GameObject sender = null)
	{
		// Shows the location of the quest's current step, then raises ShowLocationClicked.
		Gui.GuiGameWindowService.ShowQuestLocation(this.GuiQuest.Quest, this.GuiQuest.Quest.GetCurrentStep());

		if (ShowLocationClicked != null)
		{
			ShowLocationClicked();
		}
	}
}
