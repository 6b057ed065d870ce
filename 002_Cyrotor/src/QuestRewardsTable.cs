/*
 * Fills a table of reward items for a quest from a list of droppables. The list is either looked
 * up through the GuiQuest for an objective set, a reward state and the quest's rank, or supplied
 * directly by the caller. Both Bind overloads store the quest and its current step, then share
 * BuildRewards to lay out, align and center the items and show the panel. Unbind hides the panel
 * and unbinds each reward item.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Gui;


public class QuestRewardsTable : GuiBehaviour
{
    public AgeTransform RewardsTable;
    public Transform RewardPrefab;

    private QuestStep currentStep;
    private List<IDroppable> droppables = new List<IDroppable>();


    public GuiQuest GuiQuest { get; private set; }


    public bool Bind(GuiQuest guiQuest, QuestObjectiveSet objectiveSet, QuestReward.State state, bool animate, bool showIfEmpty = false)
    {
        this.GuiQuest = guiQuest;
        // Captured here because BindRewardItem hands this step to every item during the table
        // refresh.
        this.currentStep = guiQuest.Quest.GetCurrentStep();
        this.droppables.Clear();
        guiQuest.FindDroppables(this.droppables, objectiveSet, state, guiQuest.Quest.GetRank());

        return this.BuildRewards(animate, showIfEmpty);
    }

    public bool Bind(GuiQuest guiQuest, List<IDroppable> droppables, bool animate, bool showIfEmpty = false)
    {
        this.GuiQuest = guiQuest;
        this.currentStep = guiQuest.Quest.GetCurrentStep();
        this.droppables.Clear();
        // The items are copied into the owned list, so later Clear calls here never empty the
        // caller's list.
        this.droppables.AddRange(droppables);

        return this.BuildRewards(animate, showIfEmpty);
    }

    public void Unbind()
    {
        this.AgeTransform.Visible = false;
        QuestRewardItem[] itemsArray = this.RewardsTable.GetComponentsInChildren<QuestRewardItem>();
        for (int i = 0; i < itemsArray.Length; i++)
        {
            itemsArray[i].Unbind();
        }

        this.GuiQuest = null;
        this.currentStep = null;
        this.droppables.Clear();
    }

    private bool BuildRewards(bool animate, bool showIfEmpty)
    {
        // Returns true only when there is at least one droppable. With none, the panel is shown
        // only if showIfEmpty is set, and the result is still false; otherwise visibility is left
        // unchanged.
        if (this.droppables.Count > 0)
        {
            this.RewardsTable.ReserveChildren(this.droppables.Count, this.RewardPrefab, "RewardItem");
            this.RewardsTable.RefreshChildrenIList(this.droppables, this.BindRewardItem);
            this.RewardsTable.ArrangeChildren(true);
            // Alignment runs after ArrangeChildren has placed the items, and only on items that
            // are visible.
            foreach (QuestRewardItem questRewardItem in this.RewardsTable.GetComponentsInChildren<QuestRewardItem>())
            {
                if (questRewardItem.AgeTransform.Visible)
                {
                    questRewardItem.Align();
                }
            }
            this.RewardsTable.CenterOnParentVertically();
            this.AgeTransform.Visible = true;
            if (animate)
            {
                this.AgeTransform.StartAllModifiers(true, true);
            }
            return true;
        }
        else if (showIfEmpty)
        {
            this.AgeTransform.Visible = true;
        }

        return false;
    }

    /// <summary>
    /// Called by RefreshChildrenIList once per droppable, with the table child reserved for it.
    /// </summary>
    private void BindRewardItem(AgeTransform child, IDroppable droppable, int index)
    {
        QuestRewardItem questRewardItem = child.GetComponent<QuestRewardItem>();
        questRewardItem.Bind(this.GuiQuest.Quest, this.currentStep, droppable);
    }
}
