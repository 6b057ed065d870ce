/*
 * Star system node event for a locked outpost; the empire is its own instigator, and the colonized
 * system is kept too.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOutpostLocked : EventOnStarSystemNode
{
    public EventOutpostLocked(Empire empire, ColonizedStarSystem colonizedStarSystem)
        : base(empire, empire, colonizedStarSystem.Node)
    {
        ColonizedStarSystem = colonizedStarSystem;
    }

    public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
