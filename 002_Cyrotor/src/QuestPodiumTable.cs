/*
 * Shows a podium of reward lines for a quest in one of two modes: a preview of what each rank can
 * earn, or a result listing the team mates who placed. Bind merges the current step's rewards with
 * the objective set's rewards into a shared cache. It derives the podium size from that cache,
 * then fills the line table through CreatePreview or CreateResult. The panel is made visible only
 * when at least one line was filled. Unbind hides the panel and drops the quest and objective set
 * references.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;


public class QuestPodiumTable : GuiBehaviour
{
    public AgeTransform PodiumLineTable;
    public Transform PodiumLinePrefab;


    private List<QuestReward> rewardsCache = new List<QuestReward>();


	public GuiQuest GuiQuest { get; private set; }
    public QuestObjectiveSet ObjectiveSet { get; private set; }
    public bool IsPreview { get; private set; }


    public bool Bind(GuiQuest quest, QuestObjectiveSet objectiveSet, bool isPreview = true, bool animate = false)
    {
        this.GuiQuest = quest;
        this.ObjectiveSet = objectiveSet;
        this.IsPreview = isPreview;

        // Emptied first so rewards from an earlier Bind do not affect the size and participation
        // computed from this cache.
        this.rewardsCache.Clear();
        this.rewardsCache.AddRange(this.GuiQuest.Quest.GetCurrentStep().Rewards);
        this.rewardsCache.AddRange(objectiveSet.Rewards);

        // The podium has one more rank than the largest MinimumRank. For example, minimum ranks 0,
        // 0 and 2 give a size of 3. An empty cache gives 0, so Bind returns false without touching
        // the table.
        int podiumSize = this.ComputePodiumSize();
        if (podiumSize > 0)
        {
            int refreshedTableItems;
            if (isPreview)
            {
                refreshedTableItems = this.CreatePreview(podiumSize);
            }
            else
            {
                refreshedTableItems = this.CreateResult(podiumSize);
            }

            if (refreshedTableItems > 0)
            {
                // Table children past the number just filled are hidden so they do not keep
                // showing lines from an earlier, larger bind.
                for (int i = refreshedTableItems; i < this.PodiumLineTable.Children.Count; i++)
                {
                    this.PodiumLineTable.Children[i].Visible = false;
                }

                this.rewardsCache.Clear();

                this.AgeTransform.Visible = true;
                this.AgeTransform.ArrangeChildren(true);
                if (animate)
                {
                    this.AgeTransform.StartAllModifiers(true, true);
                }
                // True only when at least one line was bound; every other path returns false and
                // leaves visibility as it was.
                return true;
            }
        }

        return false;
    }

    public void Unbind()
    {
        this.AgeTransform.Visible = false;
        this.GuiQuest = null;
        this.ObjectiveSet = null;
    }

    private int ComputePodiumSize()
    {
        // Starting at -1 makes an empty cache give a podium size of 0.
        int rank = -1;
        for (int i = 0; i < this.rewardsCache.Count; i++)
        {
            QuestReward reward = this.rewardsCache[i];
            int minimumRank = reward.MinimumRank;
            if (rank < minimumRank)
            {
                rank = minimumRank;
            }
        }

        return rank + 1;
    }

    private float ComputeMinimumParticipation()
    {
        // Keeps the highest MinimumParticipation, the strictest bar a team mate must reach. For
        // example, thresholds 0.1 and 0.3 give 0.3. With an empty cache it stays -1, so any
        // participation passes.
        float minimumParticipation = -1f;
        for (int i = 0; i < this.rewardsCache.Count; i++)
        {
            if (minimumParticipation < this.rewardsCache[i].MinimumParticipation)
            {
                minimumParticipation = this.rewardsCache[i].MinimumParticipation;
            }
        }

        return minimumParticipation;
    }

    private int CreatePreview(int podiumSize)
    {
        this.PodiumLineTable.ReserveChildren(podiumSize, this.PodiumLinePrefab, "PodiumLine");
        QuestPodiumLine[] podiums = this.PodiumLineTable.GetComponentsInChildren<QuestPodiumLine>();
        // Binds one line per rank index from 0 to podiumSize - 1, so each line shows the rewards
        // for its rank.
        for (int i = 0; i < podiumSize; i++)
        {
            podiums[i].Bind(this.GuiQuest.Quest, this.rewardsCache, i);
        }

        return podiumSize;
    }

    private int CreateResult(int podiumSize)
    {
        // A team mate qualifies when its rank lies in [0, podiumSize) and its current-step
        // participation is at least the threshold. The first pass only counts qualifying team
        // mates so the table can be sized before binding.
        Quest[] questTeamMates = this.GuiQuest.Quest.GetTeamMatesQuests();
        float minimumParticipation = this.ComputeMinimumParticipation();
        int validQuestTeamMatesCount = 0;
        for (int i = 0; i < questTeamMates.Length; i++)
        {
            Quest teamMateQuest = questTeamMates[i];
            int rank = teamMateQuest.GetRank();
            float participation = teamMateQuest.GetParticipation(teamMateQuest.GetCurrentStep());
            if (-1 < rank && rank < podiumSize && participation >= minimumParticipation)
            {
                validQuestTeamMatesCount++;
            }
        }

        if (validQuestTeamMatesCount > 0)
        {

            this.PodiumLineTable.ReserveChildren(validQuestTeamMatesCount, this.PodiumLinePrefab, "PodiumLine");
            QuestPodiumLine[] podiums = this.PodiumLineTable.GetComponentsInChildren<QuestPodiumLine>();
            int bindedPodium = 0;
            // The outer loop walks ranks in ascending order and the inner loop scans team mates,
            // so lines come out sorted by rank. Team mates sharing a rank keep their array order.
            // Each line gets -1 in place of the rank index used by the preview.
            for (int i1 = 0; i1 < podiumSize; i1++)
            {
                for (int i2 = 0; i2 < questTeamMates.Length; i2++)
                {
                    Quest teamMateQuest = questTeamMates[i2];
                    int rank = teamMateQuest.GetRank();
                    float participation = teamMateQuest.GetParticipation(teamMateQuest.GetCurrentStep());
                    if (rank == i1 && participation >= minimumParticipation)
                    {
                        QuestPodiumLine questPodiumLine = podiums[bindedPodium];
                        questPodiumLine.Bind(teamMateQuest, this.rewardsCache, -1);
                        bindedPodium++;

                        // Once more lines are bound than the table holds, this logs and leaves the
                        // team-mate loop for the current rank; the outer rank loop still
                        // continues.
                        if (this.PodiumLineTable.Children.Count < bindedPodium)
                        {
                            Gui.LogError("Not enough podium line");
                            break;
                        }
                    }
                }
            }
        }

        return validQuestTeamMatesCount;
    }
}
