/*
 * Population affinity event for an ended boost, passing the population name as affinity.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationBoostEnded : EventOnPopulation
{
    public EventPopulationBoostEnded(Cyrotor.Unity.Game.Empire empire, StaticString populationName)
        : base(empire, populationName)
    {
    }
}
