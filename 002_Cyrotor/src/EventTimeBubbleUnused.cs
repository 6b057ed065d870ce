/*
 * Empire-scoped event with no payload beyond the empire it concerns.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTimeBubbleUnused : EmpireEvent
{
	public EventTimeBubbleUnused(Cyrotor.Unity.Game.Empire empire) : base(empire)
	{
	}
}
