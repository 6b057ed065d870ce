/*
 * Population star system event for a population that is almost lost, adding no data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationAlmostLost : EventOnPopulationStarSystem
{
    public EventPopulationAlmostLost(Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population)
        : base(empire, colonizedStarSystem, population)
    { }
}
