/*
 * Shows one row of a quest podium: a rank label, optionally followed by the empire's leader name,
 * and a table of reward miniatures. Bind resolves the quest's empire and current step and fills
 * the label. It then collects the droppables of each qualifying reward and has the rewards table
 * reserve one item per droppable. Each item is bound through QuestRewardItemMiniature.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.UI;

using Cyrotor.Unity.Audio;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class QuestPodiumLine : GuiBehaviour
{
   public static readonly string RankLocalization = @"%EmpireVictoryRank{0}Title";

   public AgePrimitiveLabel RankEmpireLabel;
   public AgeTransform RewardsTable;
   public Transform RewardPrefab;
   private List<IDroppable> droppables = new List<IDroppable>();

   public Quest Quest { get; private set; }
   public QuestStep Step { get; private set; }
   public GuiEmpire Empire { get; private set; }
   public int Rank { get; private set; }

   public void Bind(Quest quest, List<QuestReward> allRewards, int rank = -1)
   {
      Empire = Gui.GuiWrapperProviderService.GetGuiEmpire(quest.EmpireIndex);
      Quest = quest;
      Step = quest.GetCurrentStep();

      this.droppables.Clear();
      // A rank of zero or more from the caller shows only the rank. The default of -1 takes the
      // quest's own rank and appends the leader name.
      if (rank >= 0)
      {
         Rank = rank;
         FillRank();
      }
      else
      {
         Rank = quest.GetRank();
         FillEmpire();
      }

      this.FillRewards(allRewards);

      AgeTransform.ArrangeChildren(true);
   }

   protected override IEnumerator Start()
   {
      yield return base.Start();

      Rank = -1;
   }

   private void FillEmpire()
   {
      FillRank();
      RankEmpireLabel.Text += " " + Empire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
   }

   private void FillRank()
   {
      RankEmpireLabel.Text = Gui.Localize(string.Format(RankLocalization, Rank));
   }

   private void FillRewards(List<QuestReward> allRewards)
   {
      this.droppables.Clear();
      for (int index = 0; index < allRewards.Count; index++)
      {
         QuestReward questReward = allRewards[index];
         // A reward counts for this line when its MinimumRank is at least the line's rank. With
         // Rank 2, rewards with MinimumRank 2 or 3 are kept and MinimumRank 1 is skipped.
         if (questReward.MinimumRank >= this.Rank)
         {
            this.droppables.AddRange(GuiQuest.BuildDroppables(Step, questReward));
         }
      }

      this.RewardsTable.ReserveChildren(this.droppables.Count, this.RewardPrefab, "Reward");
      this.RewardsTable.RefreshChildrenIList<IDroppable>(this.droppables, this.RefreshRewardItem);
   }

   private void RefreshRewardItem(AgeTransform tableItem, IDroppable droppable, int index)
   {
      QuestRewardItemMiniature questRewardItemMiniature = tableItem.GetComponent<QuestRewardItemMiniature>();
      questRewardItemMiniature.Bind(Quest, Step, droppable);
   }
}
