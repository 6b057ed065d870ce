/*
 * Subtype of the colonized-star-system event that adds no members.
 */
using Cyrotor.Unity.Game;

public class EventColonyEstablished : EventOnColonizedStarSystem
{
	public EventColonyEstablished(Empire empire, ColonizedStarSystem colonizedStarSystem)
		: base(empire, colonizedStarSystem)
	{
	}
}
