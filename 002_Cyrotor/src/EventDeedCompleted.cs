/*
 * Subtype of the quest-completed event that adds no members.
 */
using Cyrotor.Unity.Game;

public class EventDeedCompleted : EventOnQuestCompleted
{
	public EventDeedCompleted(Cyrotor.Unity.Game.Empire empire, Quest quest)
		: base(empire, quest)
	{
	}
}
