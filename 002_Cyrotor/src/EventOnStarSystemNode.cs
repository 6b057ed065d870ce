/*
 * Game node event narrowed to star system nodes, with or without an instigating empire;
 * StarSystemNode casts the stored node back with as, so it is null for any other node type.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnStarSystemNode : EventOnGameNode, IEventOnStarSystemNode
{
    public EventOnStarSystemNode(Cyrotor.Unity.Game.Empire empire, StarSystemNode starSystemNode)
        : base(empire, starSystemNode)
    { }

    public EventOnStarSystemNode(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, StarSystemNode starSystemNode)
        : base(empire, instigator, starSystemNode)
    {
    }

    public StarSystemNode StarSystemNode
    {
        get { return this.GameNode as StarSystemNode; }
    }
}
