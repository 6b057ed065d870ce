/*
 * Event on a colonized star system that adds nothing to EventOnColonizedStarSystem.
 */
using Cyrotor.Unity.Game;

public class EventSystemExchange : EventOnColonizedStarSystem
{
	public EventSystemExchange(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem)
	{
	}
}
