/*
 * Population star system event for a population lost, carrying only what its base holds.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationLost : EventOnPopulationStarSystem
{
    public EventPopulationLost(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population) 
        : base(empire, colonizedStarSystem, population)
    { }
}
