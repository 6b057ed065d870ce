/*
 * Quest event for a quest update, adding no data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestUpdated : EventOnQuest
{
    public EventQuestUpdated(Cyrotor.Unity.Game.Empire empire, Quest quest)
        : base(empire, quest)
    {
    }
}
