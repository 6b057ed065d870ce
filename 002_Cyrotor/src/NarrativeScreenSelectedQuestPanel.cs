/*
 * Fills a narrative screen panel with the selected quest's title, image, lore, objective, and
 * either a rewards table or a podium. Bind clears the old binding and wraps the quest in a new
 * GuiQuest. It picks what to show from the current step's state and the quest type, then resizes
 * the reward group and arranges the content groups. Unbind runs again when the panel finishes
 * hiding.
 */
using UnityEngine;
using Cyrotor;

public class NarrativeScreenSelectedQuestPanel : GuiPanel
{
	public AgePrimitiveLabel Title;
	public AgePrimitiveImage Image;
	public QuestLoreGroup Lore;
	public QuestObjectiveTitle Objective;
	public AgeTransform PendingObjectiveChoiceGroup;
	public QuestRewardsTable Rewards;
	public QuestPodiumTable Podium;

	public AgeTransform ContentGroup;

	public AgeTransform GameplayContentGroup;
	public AgeTransform RewardGroup;

	private GuiQuest guiQuest;

	public void Bind(Quest selectedQuest)
	{
		this.Unbind();

		this.guiQuest = new GuiQuest(selectedQuest);

		QuestStep currentStep = this.guiQuest.Quest.GetCurrentStep();

		// While the step waits for a choice, the objective set is null and no objective, rewards
		// or podium are bound here.
		bool alreadyChosen = (currentStep.StepState == QuestStepState.WaitingForChoice);
		QuestObjectiveSet objectiveSet = alreadyChosen ? null : currentStep.GetOwnObjectiveSet();
		this.Title.Text = this.guiQuest.Title;
		this.Image.Image = this.guiQuest.GetImage(Gui.ImageSize.Quest);
		this.Lore.SetLore(this.guiQuest, objectiveSet, false);

		if (!alreadyChosen)
		{
			this.Objective.Bind(this.guiQuest, objectiveSet, true);

			// Completed or failed steps show rewards as owned; all others show them as a preview.
			QuestReward.State rewardState = (currentStep.State == QuestState.Completed || currentStep.State == QuestState.Failed) ? QuestReward.State.Owned : QuestReward.State.Preview;
			bool byPlayerOnly = (currentStep.State != QuestState.Completed && currentStep.State != QuestState.Failed);

			switch (this.guiQuest.Quest.GetQuestType())
			{
				case QuestType.Solo:
					this.Rewards.Bind(this.guiQuest, objectiveSet, rewardState, false, false);
					break;
				case QuestType.Competitive:
					this.Rewards.Bind(this.guiQuest, objectiveSet, rewardState, false, false);
					break;
				case QuestType.Cooperative:
				case QuestType.Coopetitive:
					// Cooperative kinds show the podium while the step is still running and the
					// rewards table once it is completed or failed.
					if (byPlayerOnly)
						this.Podium.Bind(this.guiQuest, objectiveSet, byPlayerOnly, false);
					else
						this.Rewards.Bind(this.guiQuest, objectiveSet, rewardState, true, false);
					break;
			}
		}

		this.PendingObjectiveChoiceGroup.Visible = !this.Objective.Shown;

		// Resize first so the arrange and fit below use the new reward height.
		this.AdjustRewardSize();

		this.GameplayContentGroup.ArrangeChildren(false);
		this.GameplayContentGroup.FitToLastVisibleChildVertically();

		this.ContentGroup.ArrangeChildren(false);
	}

	public void Unbind()
	{
		this.Title.Text = string.Empty;
		this.Image.Image = null;
		this.Objective.Unbind();
		this.Rewards.Unbind();
		this.Podium.Unbind();
		this.guiQuest = null;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.Unbind();
	}

	private void AdjustRewardSize()
	{
		this.RewardGroup.Visible = this.Rewards.AgeTransform.Visible || this.Podium.AgeTransform.Visible;

		if (this.RewardGroup.Visible)
		{
			// The height is at least 40 before margins; for example, a rewards table 25 high with
			// group margins of 5 and 5 gives 50.
			float newHeight = 40f;
			if (this.Rewards.AgeTransform.Visible)
			{
				newHeight = Mathf.Max(newHeight, this.Rewards.RewardsTable.Height);
			}
			else if (this.Podium.AgeTransform.Visible)
			{
				newHeight = Mathf.Max(newHeight, this.Podium.PodiumLineTable.Height) + this.Podium.AgeTransform.PixelMarginTop + this.Podium.AgeTransform.PixelMarginBottom;
			}

			newHeight += this.RewardGroup.PixelMarginTop;
			newHeight += this.RewardGroup.PixelMarginBottom;

			this.RewardGroup.Height = newHeight;
		}
	}
}
