/*
 * Empire event tied to a population affinity, which the boost events pass in as a population name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnPopulation : EmpireEvent
{
    public EventOnPopulation(Cyrotor.Unity.Game.Empire empire, StaticString affinity)
        : base(empire)
    {
        Affinity = affinity;
    }

    public StaticString Affinity { get; private set; }
}
