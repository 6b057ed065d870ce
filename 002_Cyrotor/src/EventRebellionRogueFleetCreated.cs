/*
 * Star system node event for a rogue fleet created by a rebellion, exposing that fleet through the
 * fleet interface.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventRebellionRogueFleetCreated : EventOnStarSystemNode, IEventOnFleet
{
    public EventRebellionRogueFleetCreated(Cyrotor.Unity.Game.Empire empire, StarSystemNode node, Fleet fleet)
        : base(empire, node)
    {
        this.Fleet = fleet;
    }

    public Fleet Fleet
    {
        get; private set;
    }
}
