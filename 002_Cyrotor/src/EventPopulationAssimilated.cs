/*
 * Empire event naming the affinity of an assimilated population; it does not derive from the
 * population affinity base.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationAssimilated : EmpireEvent
{
    public EventPopulationAssimilated(Cyrotor.Unity.Game.Empire empire, StaticString populationAffinity)
        : base(empire)
    {
        this.PopulationAffinity = populationAffinity;
    }

    public StaticString PopulationAffinity { get; private set; }
}
