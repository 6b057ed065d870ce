/*
 * Colonized planet event for a planet being colonized, adding nothing to the system and planet its
 * base keeps.
 */
using Cyrotor.Unity.Game;
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventPlanetColonized : EventOnColonizedPlanet
{
    public EventPlanetColonized(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet) :
        base(empire, colonizedStarSystem, colonizedPlanet)
    { }
}
