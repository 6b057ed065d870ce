/*
 * Game node event for special nodes; SpecialNode casts the stored node back with as, so it is null
 * if the node is not a special node.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnSpecialNode : EventOnGameNode, IEventOnSpecialNode
{
    public EventOnSpecialNode(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire otherEmpire, SpecialNode specialNode)
        : base(empire, otherEmpire, specialNode)
    {
    }

    public SpecialNode SpecialNode
    {
        get { return this.GameNode as SpecialNode; }
    }
}
