/*
 * Shows one lore text for a quest in a scroll view: the quest description, an objective set's
 * lore, or that set's outcome. Both Bind overloads store their arguments and call Show.
 * OnBeginShow fills the text through RefreshNow. When the show is animated, the view stays hidden
 * until OnEndShow sets up the typewriter on that text and starts it from the top.
 */
using UnityEngine;

using Cyrotor;

public class QuestLorePanel : GuiPanel
{
	public AgeControlScrollView QuestLoreSW;
	public AgePrimitiveLabel QuestLoreLabel;
	public AgeModifierTypewriter QuestLoreModifier;

	private bool showOutcomeIfCompleted;

	public GuiQuest GuiQuest { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public bool FirstShow { get; set; }

	/// <summary>
	/// Animation needs both a first show and an assigned typewriter modifier.
	/// </summary>
	private bool Animated
	{
		get
		{
			return this.FirstShow && this.QuestLoreModifier != null;
		}
	}

	public void Bind(GuiQuest quest, bool firstShow = false)
	{
		this.ObjectiveSet = null;
		this.InternalBind(quest, false, firstShow);
	}
	
	public void Bind(GuiQuest quest, QuestObjectiveSet objectiveSet, bool showOutcomeIfCompleted, bool firstShow = false)
	{
		// Only this overload sets ObjectiveSet to a value. The other overload clears it.
		this.ObjectiveSet = objectiveSet;
		this.InternalBind(quest, showOutcomeIfCompleted, firstShow);
	}

	public void Unbind()
	{
		this.Hide(true);

		this.QuestLoreLabel.Text = string.Empty;
		this.GuiQuest = null;
		this.ObjectiveSet = null;
	}
	
	protected override void OnBeginShow(bool instant)
	{
		this.QuestLoreLabel.Text = string.Empty;

		// The view is hidden only in animated mode, so the text does not appear before the
		// typewriter starts.
		this.QuestLoreSW.AgeTransform.Visible = !(Animated);

		if (Animated)
		{
			this.QuestLoreModifier.ResetToEndAndUpdate();
		}

		this.RefreshNow();

		base.OnBeginShow(instant);
	}
	
	protected override void OnEndShow()
	{
		if (Animated)
		{
            this.QuestLoreModifier.SetupModifier(this.QuestLoreLabel.Text, 0, 50f);
            this.QuestLoreSW.AgeTransform.Visible = true;
			QuestLoreSW.ResetUp();
			this.QuestLoreLabel.AgeTransform.StartAllModifiers(true, false);
		}

		base.OnEndShow();
	}

	protected override void Refresh()
	{
		base.Refresh();

		if (this.ObjectiveSet != null)
		{
			QuestState state = this.GuiQuest.Quest.State;
			// The outcome replaces the objective lore only when requested and the quest is
			// completed or failed.
			bool showOutcome = this.showOutcomeIfCompleted && (state == QuestState.Completed || state == QuestState.Failed);
			if (showOutcome)
			{
				this.QuestLoreLabel.Text = this.GuiQuest.GetOutcomeDescription(this.ObjectiveSet);
			}
			else
			{
				this.QuestLoreLabel.Text = this.GuiQuest.GetObjectiveLore(this.ObjectiveSet);
			}
		}
		else
		{
			this.QuestLoreLabel.Text = this.GuiQuest.Description;
		}
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();

		// Once the typewriter reports completion, the label is reset to its end state on each
		// update.
		if (this.Animated && this.QuestLoreModifier.IsComplete)
		{
			this.OnQuickShowTextCb();
		}
	}

	private void InternalBind(GuiQuest quest, bool showOutcomeIfCompleted, bool firstShow)
	{
		this.FirstShow = firstShow;

		this.GuiQuest = quest;
		this.showOutcomeIfCompleted = showOutcomeIfCompleted;
		
		this.Show(true);
	}
	
	private void OnQuickShowTextCb()
	{
		if (Animated)
		{
            this.QuestLoreModifier.ResetToEnd();
            this.QuestLoreLabel.CurrentLine = -1;
            this.QuestLoreLabel.CurrentCharInLine = -1;
            this.QuestLoreLabel.ComputeText();
		}
	}
}
