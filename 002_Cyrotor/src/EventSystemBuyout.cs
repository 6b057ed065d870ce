/*
 * Event on a colonized star system that adds nothing to EventOnColonizedStarSystem.
 */
using Cyrotor.Unity.Game;

public class EventSystemBuyout : EventOnColonizedStarSystem
{
	public EventSystemBuyout(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem)
	{
	}
}
