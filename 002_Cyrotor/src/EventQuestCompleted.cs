/*
 * Concrete quest completion event, adding nothing to the completion base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestCompleted : EventOnQuestCompleted
{
    public EventQuestCompleted(Cyrotor.Unity.Game.Empire empire, Quest quest)
        : base(empire, quest)
    {
    }
}
