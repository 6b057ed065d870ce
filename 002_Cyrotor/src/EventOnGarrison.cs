/// <summary>
/// Node event for a garrison. Both constructors take the node from garrison.GetGameNode() before
/// storing the garrison; only the initiator argument differs.
/// </summary>
public class EventOnGarrison : EventOnGameNode
{
    public EventOnGarrison(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire initiator, Garrison garrison) : base(empire, initiator, garrison.GetGameNode())
    {
        this.Garrison = garrison;
    }

    public EventOnGarrison(Cyrotor.Unity.Game.Empire empire, Garrison garrison) : base(empire, garrison.GetGameNode())
    {
        this.Garrison = garrison;
    }

    public Garrison Garrison { get; private set; }
}
