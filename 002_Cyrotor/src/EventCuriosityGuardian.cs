/*
 * Subtype of the failed-curiosity event that adds no members, so it also passes any type check for
 * EventCuriosityFailed.
 */
using Cyrotor.Unity.Game;

public class EventCuriosityGuardian : EventCuriosityFailed
{
	public EventCuriosityGuardian(Empire empire, Curiosity curiosity)
		: base(empire, curiosity)
	{
	}
}
