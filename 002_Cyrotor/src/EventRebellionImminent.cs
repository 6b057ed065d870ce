/*
 * Star system node event warning of an imminent rebellion, without an instigator.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventRebellionImminent : EventOnStarSystemNode
{
    public EventRebellionImminent(Cyrotor.Unity.Game.Empire empire, StarSystemNode node) 
        : base (empire, node)
    { }
}
