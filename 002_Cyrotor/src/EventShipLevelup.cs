/*
 * Ship event that carries only the empire and ship handled by EventOnShip.
 */
using Cyrotor.Unity.Game;

public class EventShipLevelup : EventOnShip
{
	public EventShipLevelup(Empire empire, Ship ship) : base(empire, ship)
	{
	}
}
