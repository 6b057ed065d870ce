/*
 * Fills one competitor row with the empire's leader name, as seen by the player, and the localized
 * title for its rank number.
 */
using Cyrotor.Unity.Framework;

public class PanelFeatureQuestRankItem : GuiBehaviour
{
    public AgePrimitiveLabel EmpireLabel;

    public AgePrimitiveLabel RankLabel;

    public PanelFeatureQuestRankItem()
    {
    }

    public void Bind(GuiEmpire empire, int rank)
    {
        this.EmpireLabel.Text = empire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
        this.RankLabel.Text = Gui.Localize(string.Format("%EmpireVictoryRank{0}Title", rank));
    }
}
