/*
 * Event on a colonized star system that adds nothing to its EventOnColonizedStarSystem base.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventSystemDecolonized : EventOnColonizedStarSystem
{
	public EventSystemDecolonized(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem)
	{
	}
}
