/*
 * Subtype of the colonized-planet event that adds no members, so only its type distinguishes it.
 */
using Cyrotor.Unity.Game;

public class EventColonizationByQuest : EventOnColonizedPlanet
{
	public EventColonizationByQuest(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet)
		: base(empire, colonizedStarSystem, colonizedPlanet)
	{
	}
}
