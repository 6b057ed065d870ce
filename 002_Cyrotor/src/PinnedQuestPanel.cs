/*
 * Shows a pinned quest in a small panel: title, current objective with icon and tooltip, and a
 * (current/end) progress count. Assigning PinnedQuest swaps the GuiQuest wrapper and moves the
 * OnQuestUpdated subscription, and each quest update redraws the panel at once. Showing and hiding
 * start the content modifier sets and raise VisibilityChanged one frame later. Hiding also clears
 * the pinned quest.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Text;
using UnityEngine;


public class PinnedQuestPanel : GuiPanel
{
	public AgeTransform ContentGroup;
	public AgeControlButton UnpinButton;

	public AgeControlButton ShowLocationButton;
	public AgePrimitiveLabel QuestTitleLabel;
	public AgePrimitiveImage QuestObjectiveIcon;
	public AgePrimitiveLabel QuestObjectiveLabel;
	public AgeTooltip QuestObjectiveTooltip;
	public AgePrimitiveLabel QuestProgressLabel;
	public AgeTransform ShowLocationButtonHighlight;

	public AgeTransform TruncateMarker;

	public Color ObjectiveVariableColor = new Color(0.5f, 0.5f, 0.625f);

	private Quest privatePinnedQuest;
	/// <summary>
	/// Reused to build the progress text on each refresh.
	/// </summary>
	private StringBuilder progressString = new StringBuilder();

	/// <summary>
	/// Raised one frame after each show or hide begins.
	/// </summary>
	public event System.EventHandler VisibilityChanged;

	public Quest PinnedQuest
	{
		get
		{
			return this.privatePinnedQuest;
		}
		set
		{
			// The old quest is unsubscribed and its GuiQuest dropped before the new one is stored;
			// assigning null only clears both.
			if (this.privatePinnedQuest != null)
			{
				this.GuiQuest = null;
				this.privatePinnedQuest.OnQuestUpdated -= this.PinnedQuest_OnQuestUpdated;
			}

			this.privatePinnedQuest = value;

			if (this.privatePinnedQuest != null)
			{
				this.GuiQuest = new GuiQuest(this.privatePinnedQuest);
				this.privatePinnedQuest.OnQuestUpdated += this.PinnedQuest_OnQuestUpdated;
			}
		}
	}

	public GuiQuest GuiQuest { get; private set; }

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.RefreshNow();
		base.AgeTransform.OnResetInteraction();

		if (this.ContentGroup.AgeModifierSets != null)
		{
			for (int i = 0; i < this.ContentGroup.AgeModifierSets.Length; i++)
			{
				this.ContentGroup.AgeModifierSets[i].StartModifiers(true);
			}
		}

		// Runs the notification as a coroutine that waits one frame.
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.DeferredNotifyVisibilityChanged(), Gui.CoroutineExceptionCb);
	}

	protected override void OnBeginHide(bool instant)
	{
		// Clearing the quest first unsubscribes from its updates, so the hidden panel no longer
		// redraws on quest changes.
		this.PinnedQuest = null;
		base.OnBeginHide(instant);

		if (this.ContentGroup.AgeModifierSets != null)
		{
			for (int i = 0; i < this.ContentGroup.AgeModifierSets.Length; i++)
			{
				this.ContentGroup.AgeModifierSets[i].StartModifiers(false);
			}
		}

		Gui.PlaySound(2602858076u);
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.DeferredNotifyVisibilityChanged(), Gui.CoroutineExceptionCb);
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.PinnedQuest != null)
		{
			this.QuestTitleLabel.Text = this.GuiQuest.Title;

			QuestStep questStep = this.PinnedQuest.GetCurrentStep();
			// Progress is hidden by default and shown only for an in-progress step with at least
			// one objective.
			this.QuestProgressLabel.Visible = false;

			// While the step waits for a choice, a fixed localized title replaces the objective,
			// and the icon and tooltip are cleared.
			if (questStep.IsInChoice())
			{
				this.QuestObjectiveLabel.Text = Gui.Localize("%NarrativeScreenPendingObjectiveChoiceTitle");
				this.QuestObjectiveTooltip.Content = string.Empty;
				this.QuestObjectiveIcon.Visible = false;
			}
			else
			{
				QuestObjectiveSet objectiveSet = questStep.GetOwnObjectiveSet();
				this.QuestObjectiveIcon.Visible = true;

				this.GuiQuest.SetupObjectiveTitle(objectiveSet, this.QuestObjectiveIcon, this.QuestObjectiveLabel, this.QuestObjectiveTooltip, false, false);

				if (questStep.State == QuestState.InProgress && objectiveSet.Objectives != null && objectiveSet.Objectives.Length > 0)
				{
					// Only the first objective drives the progress count.
					QuestObjective questObjective = objectiveSet.Objectives[0];
					this.QuestProgressLabel.Visible = true;

					bool hideObjectiveProgressionFeedback = false;
					if (this.GuiQuest.QuestGuiElement != null)
					{
						QuestGuiElement.ObjectiveGuiElement objectiveGuiElement = this.GuiQuest.QuestGuiElement.GetObjectiveGuiElementByName(questObjective.Name);
						if (objectiveGuiElement != null)
						{
							hideObjectiveProgressionFeedback = objectiveGuiElement.HideProgressionFeedback;
						}
						else
						{
							Quest.LogWarning("[Quests] missing objective {0} in {1} quest gui element", questObjective.Name, this.GuiQuest.QuestGuiElement.Name);
						}
					}

					// A negative end value or the hide-progression flag shows a generic progress
					// title instead of numbers. Example: progress 3 with end value 10 gives
					// "(3/10) ".
					if (questObjective.Progression.ProgressEndValue >= 0 && !hideObjectiveProgressionFeedback)
					{
						this.progressString.Length = 0;
						this.progressString.Append("(");
						this.progressString.Append(questObjective.Progression.CurrentProgress);
						this.progressString.Append("/");
						this.progressString.Append(questObjective.Progression.ProgressEndValue);
						this.progressString.Append(") ");

						this.QuestProgressLabel.Text = this.progressString.ToString();
					}
					else
					{
						this.QuestProgressLabel.Text = "%GameOverlayProgressTitle";
					}

				}
			}

			// The marker appears only when the visible objective label has text that was cut.
			this.TruncateMarker.Visible = false;
			if (this.QuestObjectiveLabel.Visible && !string.IsNullOrEmpty(this.QuestObjectiveLabel.Text) && this.QuestObjectiveLabel.TruncatedLines)
			{
				this.TruncateMarker.Visible = true;
			}

			// Links the location button to OnShowLocationCb by name.
			this.GuiQuest.SetupMarker(this.ShowLocationButton, this.gameObject, "OnShowLocationCb");

			// The location highlight is shown only for tutorial quests.
			this.ShowLocationButtonHighlight.Visible = this.PinnedQuest.QuestDefinition is TutorialDefinition;
		}

	}

	private void OnShowLocationCb()
	{
		Gui.GuiGameWindowService.ShowQuestLocation(this.PinnedQuest, this.PinnedQuest.GetCurrentStep());
		Gui.PlaySound(3657678686u);
	}

	private void OnClickQuestCb()
	{
		// Opens the narrative screen with the pinned quest preselected.
		NarrativeScreen narrativeScreen = Gui.GuiService.GetWindow<NarrativeScreen>(true);
		narrativeScreen.PreselectQuest(this.PinnedQuest);
		Gui.GuiService.ShowWindow(narrativeScreen, false);
	}

	private void NotifyVisibilityChanged()
	{
		if (this.VisibilityChanged != null)
		{
			this.VisibilityChanged(this, new System.EventArgs());
		}	
	}

	private IEnumerator DeferredNotifyVisibilityChanged()
	{
		// Waits one frame before raising VisibilityChanged.
		yield return null;
		this.NotifyVisibilityChanged();
	}

	private void PinnedQuest_OnQuestUpdated(Quest quest)
	{
		this.RefreshNow();
	}
}
