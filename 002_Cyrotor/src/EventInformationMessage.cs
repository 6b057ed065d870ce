/*
 * Empire event that only stores the message reference it is given.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventInformationMessage : EmpireEvent
{
    public EventInformationMessage(Cyrotor.Unity.Game.Empire empire, StaticString messageReference) : base(empire)
    {
        this.MessageReference = messageReference;
    }

    public StaticString MessageReference { get; private set; }
}
