/*
 * Ship event that carries only the empire and ship handled by EventOnShip.
 */
using Cyrotor.Unity.Game;

public class EventShipLayoutChanged : EventOnShip
{
	public EventShipLayoutChanged(Empire empire, Ship ship) : base(empire, ship)
	{
	}
}
