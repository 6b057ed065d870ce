/*
 * Colonized planet event raised when an outpost action starts, carrying the action definition
 * alongside the system and planet from its base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOutpostActionStarted : EventOnColonizedPlanet
{
    public EventOutpostActionStarted(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet, OutpostActionDefinition outpostActionDefinition)
        : base(empire, colonizedStarSystem, colonizedPlanet)
    {
        this.OutpostActionDefinition = outpostActionDefinition;
    }

    public OutpostActionDefinition OutpostActionDefinition { get; private set; }
}
