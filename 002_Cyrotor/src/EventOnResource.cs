/*
 * Empire event naming one resource by its StaticString name, with no amount or source.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnResource : EmpireEvent
{
    public EventOnResource(Empire empire, StaticString resourceName)
        : base(empire)
    {
        ResourceName = resourceName;
    }

    public StaticString ResourceName { get; private set; }
}
