/*
 * Writes a quest progression line according to the provider's FeedbackType. The default type hides
 * the panel, the competitive type shows the team's rank and team progress, and the contribution
 * type shows the empire's rank inside its team with the progress it gained since the start.
 */
using Cyrotor.Unity.Framework;
using System;

public class PanelFeatureQuestProgression : GuiPanelFeature
{
    public AgePrimitiveLabel ProgressionLabel;

    public PanelFeatureQuestProgression()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        IQuestProgressionProvider questProgressionProvider = target as IQuestProgressionProvider;
        if (questProgressionProvider == null)
        {
            this.FailAndHide("{0} was expecting {1}. Got {2} instead.", new object[] { base.GetType(), typeof(IQuestProgressionProvider), target.GetType() });
            return;
        }
        switch (questProgressionProvider.FeedbackType)
        {
            case QuestProgressionFeedbackType.Default:
            {
                // Default feedback has nothing to show, so the panel is hidden rather than given a
                // label.
                base.AgeTransform.Visible = false;
                break;
            }
            case QuestProgressionFeedbackType.CompetitiveRank:
            {
                int teamRank = questProgressionProvider.GetTeamRank();
                // The rank number is inserted into a localization key, so rank 2 gives
                // "%EmpireVictoryRank2Title".
                string rankTitle = Gui.Localize(string.Format("%EmpireVictoryRank{0}Title", teamRank));
                this.ProgressionLabel.Text = Gui.Localize("%PanelFeatureQuestCompetitiveRankTitle", new object[] { rankTitle, questProgressionProvider.TeamProgress });
                break;
            }
            case QuestProgressionFeedbackType.TeamContribution:
            {
                int rankWithinTeam = questProgressionProvider.GetRankWithinTeam();
                string rankWithinTeamTitle = Gui.Localize(string.Format("%EmpireVictoryRank{0}Title", rankWithinTeam));
                // Only the progress made since the start value is shown: EmpireProgress 7 with
                // EmpireProgressStart 3 displays 4.
                this.ProgressionLabel.Text = Gui.Localize("%PanelFeatureQuestTeamContributionTitle", new object[] { rankWithinTeamTitle, questProgressionProvider.EmpireProgress - questProgressionProvider.EmpireProgressStart });
                break;
            }
            default:
            {
                // Any feedback type without a case here throws, so a new enum value needs its own
                // case.
                throw new NotImplementedException();
            }
        }
    }
}
