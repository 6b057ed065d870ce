/*
 * Colonized star system event that also carries the system's population entry; the gained, lost
 * and almost-lost events build on it.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnPopulationStarSystem : EventOnColonizedStarSystem
{
    public EventOnPopulationStarSystem(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population)
        : base(empire, colonizedStarSystem)
    {
        this.PopulationStarSystem = population;
    }

    public PopulationStarSystem PopulationStarSystem { get; private set; }
}
