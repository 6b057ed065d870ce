/// <summary>
/// Quest-completion event for a narrative event; it adds no members.
/// </summary>
public class EventNarrativeEventCompleted : EventOnQuestCompleted
{
	public EventNarrativeEventCompleted(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire, quest)
	{
	}
}
