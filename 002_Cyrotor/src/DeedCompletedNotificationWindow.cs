/*
 * Shows the outcome of a deed quest: the current step's objective title and lore, then a branch on
 * the quest state. A completed deed shows its owned rewards. A failed deed names the winner and
 * shows a wonder refund when the amount is positive. Any other state hides both the rewards and
 * the refund. OnEndHide unbinds the same widgets OnBeginShow bound and drops the notification
 * reference.
 */
using Cyrotor;
using System;
using UnityEngine;

public class DeedCompletedNotificationWindow : QuestNotificationWindow
{
    /// <summary>
    /// The same quest as GuiQuest viewed as a deed; it is null when the quest is not a deed.
    /// </summary>
    public GuiDeed GuiDeed
    {
        get
        {
            return this.GuiQuest as GuiDeed;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.notificationDeedCompleted = (this.GuiNotification as NotificationDeedCompleted);
        Gui.AssertNotNull(this.notificationDeedCompleted);
        // Title, tooltip, lore and rewards all come from the current step's own objective set; the
        // asserts report a quest without one.
        QuestStep currentStep = this.GuiQuest.Quest.GetCurrentStep();
        Gui.AssertNotNull(currentStep);
        QuestObjectiveSet ownObjectiveSet = currentStep.GetOwnObjectiveSet();
        Gui.AssertNotNull(ownObjectiveSet);
        this.ObjectiveTitle.Bind(this.GuiQuest, ownObjectiveSet, false);
        if (this.ObjectiveTitle.AgeTransform.AgeTooltip != null)
        {
            this.ObjectiveTitle.AgeTransform.AgeTooltip.Content = this.GuiDeed.GetObjectiveTooltip(ownObjectiveSet);
        }
        this.OutcomeLore.Bind(this.GuiQuest, ownObjectiveSet, true, false);
        switch (this.GuiQuest.Quest.State)
        {
            case QuestState.Completed:
                this.StatusTitle.Text = "%NotificationDeedCompletedObjectiveTitle";
                // The reward group is visible only when the rewards table reports that it bound
                // something.
                this.RewardGroup.Visible = this.RewardsTable.Bind(this.GuiDeed, currentStep.GetOwnObjectiveSet(), QuestReward.State.Owned, true, false);
                this.RefundGroup.Visible = false;
                break;
            case QuestState.Failed:
                this.StatusTitle.Text = Gui.Localize("%NotificationDeedFailedObjectiveTitle", new object[]
                {
                this.notificationDeedCompleted.Winner.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")
                });
                this.RewardGroup.Visible = false;
                // The refund line appears only for a positive amount. Math.Round rounds half to
                // even, so 12.5 shows as 12 and 13.5 as 14.
                if (this.notificationDeedCompleted.WonderRefundAmount > 0f)
                {
                    this.RefundGroup.Visible = true;
                    this.RefundLabel.Text = Gui.Localize("%NotificationDeedRefundAmountFormat", new object[]
                    {
                    Math.Round((double)this.notificationDeedCompleted.WonderRefundAmount).ToString()
                    });
                }
                else
                {
                    this.RefundGroup.Visible = false;
                }
                break;
            default:
                this.RefundGroup.Visible = false;
                this.RewardGroup.Visible = false;
                break;
        }
        // The children are arranged first so the table's height is final before the description
        // group copies it.
        this.DescriptionContentTable.ArrangeChildren(false);
        this.DescriptionGroup.Height = this.DescriptionContentTable.Height;
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.ObjectiveTitle.Unbind();
        this.OutcomeLore.Unbind();
        this.RewardsTable.Unbind();
        this.notificationDeedCompleted = null;
    }

    public AgePrimitiveLabel StatusTitle;

    public AgeTransform DescriptionGroup;

    public AgeTransform DescriptionContentTable;

    public QuestObjectiveTitle ObjectiveTitle;

    public QuestLorePanel OutcomeLore;

    public AgeTransform RewardGroup;

    public QuestRewardsTable RewardsTable;

    public AgeTransform RefundGroup;

    public AgePrimitiveLabel RefundLabel;

    private NotificationDeedCompleted notificationDeedCompleted;
}
