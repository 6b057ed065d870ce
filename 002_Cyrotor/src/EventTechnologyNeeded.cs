/*
 * Empire event with an empty parameter array and no data of its own.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTechnologyNeeded : EmpireEvent
{
	public EventTechnologyNeeded(Cyrotor.Unity.Game.Empire empire) : base(empire, new object[0])
	{
	}
}
