/*
 * Base for empire events on a game node, with or without an instigator. The node is stored as
 * given, and GameNode is virtual.
 */
using Cyrotor.Unity.Event;

public abstract class EventOnGameNode : EmpireEvent, IEventOnGameNode
{
    public EventOnGameNode(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode) : base(empire, instigator)
    {
        this.GameNode = gameNode;
    }

    public EventOnGameNode(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire)
    {
        // Only this constructor asserts a non-null empire.
        Game.AssertNotNull(empire);
        this.GameNode = gameNode;
    }

    public virtual GameNode GameNode { get; private set; }
}
