/*
 * Quest event for a quest beginning, adding no data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestBegun : EventOnQuest
{
    public EventQuestBegun(Cyrotor.Unity.Game.Empire empire, Quest quest)
        : base(empire, quest)
    {
    }
}
