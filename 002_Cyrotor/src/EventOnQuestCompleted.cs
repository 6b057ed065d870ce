/*
 * Completion quest event that adds no data to its base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnQuestCompleted : EventOnQuest
{
    public EventOnQuestCompleted(Cyrotor.Unity.Game.Empire empire, Quest quest)
        : base(empire, quest)
    {
    }
}
