/// <summary>
/// Flag saying whether an event notifies quests.
/// </summary>
public interface IConditionalQuestEvent
{
	bool NotifyQuests { get; }
}
