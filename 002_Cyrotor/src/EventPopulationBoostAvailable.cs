/*
 * Population affinity event for an available boost, passing the population name as affinity.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationBoostAvailable : EventOnPopulation
{
    public EventPopulationBoostAvailable(Cyrotor.Unity.Game.Empire empire, StaticString populationName)
        : base(empire, populationName)
    {
    }
}
