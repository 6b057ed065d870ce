/// <summary>
/// Exposes team and empire quest progress, the starting empire progress, a feedback type, and rank
/// queries within and across teams.
/// </summary>
public interface IQuestProgressionProvider
{
  QuestProgressionFeedbackType FeedbackType { get; }

  int TeamProgress { get; }

  int EmpireProgress { get; }

  int EmpireProgressStart { get; }

  int GetRankWithinTeam();

  int GetTeamRank();
}
