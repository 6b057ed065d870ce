/*
 * Ship event that also records the garrison passed in, stored as given.
 */
using Cyrotor.Unity.Game;

public class EventShipLockedInGarrisonRecovered : EventOnShip
{
	public EventShipLockedInGarrisonRecovered(Empire empire, Ship ship, Garrison garrison) : base(empire, ship)
	{
		this.Garrison = garrison;
	}

	public Garrison Garrison
	{
		get;
		private set;
	}
}
