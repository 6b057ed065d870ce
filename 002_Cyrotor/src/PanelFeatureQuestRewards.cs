/*
 * Shows a quest's rewards. Bind collects the droppables from an IQuestRewardsProvider into a fresh
 * list and passes them with the quest to the rewards table; Unbind releases the table before the
 * base binding.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class PanelFeatureQuestRewards : GuiPanelFeature
{
    public QuestRewardsTable RewardsTable;

    public PanelFeatureQuestRewards()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        IQuestRewardsProvider questRewardProvider = target as IQuestRewardsProvider;
        if (questRewardProvider == null)
        {
            this.FailAndHide("{0} expected {1} as Target. Got {2}.", new object[] { base.GetType(), typeof(IQuestRewardsProvider), target.GetType() });
            return;
        }
        List<IDroppable> droppables = new List<IDroppable>();
        questRewardProvider.FindDroppable(droppables);
        // The panel stays visible only when the table's Bind returns true, and children are
        // arranged only in that case.
        base.AgeTransform.Visible = this.RewardsTable.Bind(questRewardProvider.GetQuest(), droppables, false, false);
        if (base.AgeTransform.Visible)
        {
            base.AgeTransform.ArrangeChildren(true);
        }
    }

    public override void Unbind()
    {
        this.RewardsTable.Unbind();
        base.Unbind();
    }
}
