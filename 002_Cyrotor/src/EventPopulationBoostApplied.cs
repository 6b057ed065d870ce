/*
 * Population affinity event for an applied boost; the population name fills the base's affinity.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationBoostApplied : EventOnPopulation
{
    public EventPopulationBoostApplied(Cyrotor.Unity.Game.Empire empire, StaticString populationName)
        : base(empire, populationName)
    {
    }
}
