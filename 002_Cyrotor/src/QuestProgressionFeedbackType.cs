/// <summary>
/// Kind of quest progression feedback: Default at zero, team contribution or rank.
/// </summary>
public enum QuestProgressionFeedbackType : int
{
	Default,
	TeamContribution,
	CompetitiveRank
}
