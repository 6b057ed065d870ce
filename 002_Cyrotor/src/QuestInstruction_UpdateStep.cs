/*
 * Applies a new state and step state to one named step of a quest. When the step becomes
 * Completed, it first ranks the quest's empire against its teammates on the step's own objective
 * set and then hands the step's owned rewards to that empire. When the step becomes InProgress,
 * its name is added once to the quest's history. Pack, Unpack and SerializeAttributes carry the
 * state, step state and name in that order after the base data.
 */
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class QuestInstruction_UpdateStep : QuestInstruction
{
    public QuestInstruction_UpdateStep(int[] empireIndexes, QuestState state, QuestStepState stepState, string stepName)
        : base(empireIndexes)
    {
        this.State = state;
        this.StepState = stepState;
        this.StepName = stepName;

        this.NotDelayed = false;
    }

    public QuestState State { get; set; }

    public QuestStepState StepState { get; set; }

    public string StepName { get; set; }

    public override void Execute(Quest quest)
    {
        Game.AssertNotNull(quest);

        QuestStep step = quest.GetStepByName(this.StepName);
        // An unknown step name changes nothing and logs nothing.
        if (step != null)
        {
            step.State = State;
            step.StepState = StepState;

            // Ranks are computed before rewards are given, and both run on every update that
            // carries Completed, including repeated ones.
            if (step.State == QuestState.Completed)
            {
                CalculateRanks(quest, step);
                AllocateRewards(quest, step);
            }

            // The history keeps each step name at most once, in the order steps first reached
            // InProgress.
            if (step.State == QuestState.InProgress && !quest.StepHistory.Contains(step.Name))
            {
                quest.StepHistory.Add(step.Name);
            }
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((int)this.State);
        writer.Write((int)this.StepState);
        writer.Write(this.StepName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.State = (QuestState)reader.ReadInt32();
        this.StepState = (QuestStepState)reader.ReadInt32();
        this.StepName = reader.ReadString();
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.State = serializer.SerializeAttribute("State", this.State);
        this.StepState = serializer.SerializeAttribute("StepState", this.StepState);
        this.StepName = serializer.SerializeAttribute("StepName", this.StepName);
    }

    /// <summary>
    /// Writes two levels of result. Each objective gets its own rank and participation from its
    /// progression for the quest's empire, left untouched when TryGetRank fails. The objective set
    /// gets a rank that compares this empire's average progress with every teammate's.
    /// </summary>
    private void CalculateRanks(Quest quest, QuestStep step)
    {
        var objectives = step.GetOwnObjectiveSet();
        Game.AssertNotNull(objectives);

        for (int i = 0; i < objectives.Objectives.Length; ++i)
        {
            var objective = objectives.Objectives[i];
            int rank = -1;
            float participation = -1f;

            if (objective.Progression.TryGetRank(quest.EmpireIndex, out rank, out participation))
            {
                objective.Rank = rank;
                objective.Participation = participation;
            }
        }

        var teammates = quest.GetTeamMatesQuests();
        int[] teammateIndexes = new int[teammates.Length];
        for (int i = 0; i < teammates.Length; ++i)
        {
            teammateIndexes[i] = teammates[i].EmpireIndex;
        }

        int[] ranks = new int[teammateIndexes.Length];
        float[] progressIndicators = new float[teammateIndexes.Length];

        for (int i = 0; i < teammateIndexes.Length; ++i)
        {
            progressIndicators[i] = CalculateStepProgressIndicator(quest, objectives, teammateIndexes[i]);
            ranks[i] = 0;
        }

        // Each pair is compared once and the rank of the lower indicator rises by one, so a rank
        // counts the teammates strictly ahead and equal indicators share a rank; indicators 0.8,
        // 0.5 and 0.8 give ranks 0, 2 and 0.
        for (int i = 0; i < teammateIndexes.Length; ++i)
        {
            for (int j = i + 1; j < teammateIndexes.Length; ++j)
            {
                if (progressIndicators[i] > progressIndicators[j])
                {
                    ranks[j]++;
                }
                else if (progressIndicators[i] < progressIndicators[j])
                {
                    ranks[i]++;
                }
            }
        }

        // Only the entry whose empire index equals the quest's own is written, so if the teammate
        // list lacks that empire the set keeps its previous Rank and Participation.
        for (int i = 0; i < teammateIndexes.Length; ++i)
        {
            if (teammateIndexes[i] == quest.EmpireIndex)
            {
                objectives.Rank = ranks[i];
                objectives.Participation = progressIndicators[i];
            }
        }
    }

    /// <summary>
    /// Returns the mean progress of the set's objectives. A started objective with valid
    /// progression adds its ratio, a Completed one with invalid progression adds 1, and the rest
    /// add 0. Ratios of 1 and 0.5 plus one objective not yet started give 0.5, and an empty set
    /// gives 0.
    /// </summary>
    private float CalculateStepProgressIndicator(Quest quest, QuestObjectiveSet objectiveSet, int empireIndex = -1)
    {
        float progress = 0f;

        for (int index = 0; index < objectiveSet.Objectives.Length; index++)
        {
            var objective = objectiveSet.Objectives[index];
            float objectiveProgress = 0f;

            // A negative empireIndex, the default, uses the progression's overall ratio. When the
            // lookup for a given empire fails, the error is logged and the value left in the out
            // parameter is still added.
            if (objective.State != QuestState.NotStarted && objective.Progression.IsValid)
            {
                // we take into account the objective's progress
                if (empireIndex >= 0)
                {
                    if (!objective.Progression.TryGetProgressRatio(empireIndex, out objectiveProgress))
                    {
                        Quest.LogError("[Quests] Failed to get progress ratio for empire#{0}, objective {1} of quest {2}", empireIndex, objective.Name, quest.Name);
                    }
                }
                else
                {
                    objectiveProgress = objective.Progression.GetCurrentProgressRatio();
                }
            }
            else if (objective.State == QuestState.Completed)
            {
                objectiveProgress = 1f;
            }

            progress += objectiveProgress;
        }

        // The length check keeps an empty set from dividing by zero.
        if (objectiveSet.Objectives.Length > 0)
        {
            progress /= objectiveSet.Objectives.Length;
        }

        return progress;
    }

    /// <summary>
    /// Gives rewards to the quest's empire, first from the step's own list and then from each
    /// objective set in order. Without the game service nothing is allocated and an error is
    /// logged.
    /// </summary>
    private void AllocateRewards(Quest quest, QuestStep step)
    {
        var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();

        if (gameService == null)
        {
            Quest.LogError("[Quests] game service not available");
            return;
        }

        var empire = (gameService.Game as Game).Empires[quest.EmpireIndex];

        ProcessRewardAllocation(step.Rewards, empire);

        for (int i = 0; i < step.ObjectiveSets.Length; ++i)
        {
            ProcessRewardAllocation(step.ObjectiveSets[i].Rewards, empire);
        }
    }

    /// <summary>
    /// A null list is ignored and only Owned rewards are allocated. Null droppables and those not
    /// implementing IDroppableWithRewardAllocation are skipped, and a failure in one allocation is
    /// logged without stopping the rest.
    /// </summary>
    private void ProcessRewardAllocation(List<QuestReward> rewards, Empire empire)
    {
        if (rewards != null)
        {
            for (int rewardIndex = 0; rewardIndex < rewards.Count; rewardIndex++)
            {
                var reward = rewards[rewardIndex];
                if (reward.RewardState == QuestReward.State.Owned && reward.Droppables != null)
                {
                    for (int droppableIndex = 0; droppableIndex < reward.Droppables.Length; droppableIndex++)
                    {
                        if (reward.Droppables[droppableIndex] == null)
                        {
                            continue;
                        }

                        var droppableWithRewardAllocation = reward.Droppables[droppableIndex] as IDroppableWithRewardAllocation;
                        if (droppableWithRewardAllocation != null)
                        {
                            try
                            {
                                droppableWithRewardAllocation.AllocateRewardTo(empire);
                            }
                            catch
                            {
                                Quest.LogError("[Quests] could not allocate reward {0} to empire {1}", droppableWithRewardAllocation.ToString(), empire.Index);
                            }
                        }
                    }
                }
            }
        }
    }
}
