/*
 * Empire event with no payload; the base receives null as its second argument.
 */
using Cyrotor.Unity.Event;

public class EventLowEmpireManpower : EmpireEvent
{
	public EventLowEmpireManpower(Cyrotor.Unity.Game.Empire empire) : base(empire, null)
	{
	}
}
