/*
 * Empire event that carries the name of content newly unlocked for the empire.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventNewUnlockedContent : EmpireEvent
{
    public EventNewUnlockedContent(Empire empire, StaticString unlockedContentName) : base(empire)
    {
        this.UnlockedContentName = unlockedContentName;
    }

    public StaticString UnlockedContentName { get; private set; }
}
