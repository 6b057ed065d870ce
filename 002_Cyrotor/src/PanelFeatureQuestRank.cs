/*
 * Shows where the player's empire stands among a quest's competitors. Bind refills the reused
 * participants list from an IQuestRankProvider, finds the player's entry by empire index, and
 * writes its position out of the competitor count.
 */
using Cyrotor.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureQuestRank : GuiPanelFeature
{
    public AgePrimitiveLabel RankLabel;

    public AgeTransform RankLinesTable;

    public Transform RankLinePrefab;

    /// <summary>
    /// Pairs of empire index (First) and rank (Second), filled by the provider and reused across
    /// binds.
    /// </summary>
    private List<Pair<int, int>> participants = new List<Pair<int, int>>();

    public PanelFeatureQuestRank()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        IQuestRankProvider questRankProvider = target as IQuestRankProvider;
        if (questRankProvider == null)
        {
            this.FailAndHide("{0} was expecting {1}. Got {2} instead.", new object[] { base.GetType(), typeof(IQuestRankProvider), target.GetType() });
            return;
        }
        // Cleared before the provider fills it, so entries from an earlier bind don't remain.
        this.participants.Clear();
        questRankProvider.GetCompetitorsRankedList(this.participants);
        int first = -1;
        for (int i = 0; i < this.participants.Count; i++)
        {
            Pair<int, int> item = this.participants[i];
            if (item.First == Gui.PlayerEmpire.Index)
            {
                first = item.Second;
            }
        }
        // Second is passed plus one: a Second of 0 among 4 participants passes 1 and 4. If the
        // player is absent, first stays -1 and 0 is passed.
        this.RankLabel.Text = Gui.Localize("%PanelFeatureQuestRankTitle", new object[] { (first + 1).ToString(), this.participants.Count.ToString() });
    }

    public override void Unbind()
    {
        this.participants.Clear();
        base.Unbind();
    }

    private void RefreshRankLine(AgeTransform child, Pair<int, int> empireRanked, int index)
    {
        child.GetComponent<PanelFeatureQuestRankItem>().Bind(Gui.GuiWrapperProviderService.GetGuiEmpire(empireRanked.First), empireRanked.Second);
    }
}
