/*
 * Population star system event for a population gained, adding nothing to its base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationGained : EventOnPopulationStarSystem
{
    public EventPopulationGained(Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population) : 
        base(empire, colonizedStarSystem, population)
    { }
}
