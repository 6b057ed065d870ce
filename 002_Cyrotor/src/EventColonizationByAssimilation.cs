/*
 * Subtype of the colonized-star-system event with no members of its own; handlers tell it apart
 * only by type.
 */
using Cyrotor.Unity.Game;

public class EventColonizationByAssimilation : EventOnColonizedStarSystem
{
	public EventColonizationByAssimilation(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem)
		: base(empire, colonizedStarSystem)
	{
	}
}
