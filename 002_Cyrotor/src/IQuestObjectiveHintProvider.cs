/// <summary>
/// Exposes two read-only strings: the lore and gameplay text of an objective.
/// </summary>
public interface IQuestObjectiveHintProvider
{
	string ObjectiveLore { get; }

	string ObjectiveGameplay { get; }
}
