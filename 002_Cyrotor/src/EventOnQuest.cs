/*
 * Empire event carrying the quest it concerns, shared by the begun, updated and choice events.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnQuest : EmpireEvent
{
    public EventOnQuest(Cyrotor.Unity.Game.Empire empire, Quest quest)
        : base(empire)
    {
        this.Quest = quest;
    }

    public Quest Quest { get; private set; }
}
