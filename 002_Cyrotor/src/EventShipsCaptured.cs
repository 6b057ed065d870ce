/*
 * Empire event with an instigator and a null third base argument, adding no data of its own.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventShipsCaptured : EmpireEvent
{
	public EventShipsCaptured(Empire empire, Empire instigator) : base(empire, instigator, null)
	{
	}
}
