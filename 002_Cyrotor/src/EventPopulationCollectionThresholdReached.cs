/*
 * Empire event for a population collection threshold being reached, naming the population affinity
 * it concerns.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationCollectionThresholdReached : EmpireEvent
{
    public EventPopulationCollectionThresholdReached(Cyrotor.Unity.Game.Empire empire, StaticString populationAffinity)
        : base(empire)
    {
        this.PopulationAffinity = populationAffinity;
    }

    public StaticString PopulationAffinity { get; private set; }
}
