/*
 * Curiosity event subtype that adds no members.
 */
using Cyrotor.Unity.Game;

public class EventCuriosityFailed : EventOnCuriosity
{
	public EventCuriosityFailed(Empire empire, Curiosity curiosity)
		: base(empire, curiosity)
	{
	}
}
