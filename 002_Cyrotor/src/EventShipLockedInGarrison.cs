/*
 * Ship event that also records a garrison and an integer lock duration, both stored as given with
 * no range check.
 */
using Cyrotor.Unity.Game;

public class EventShipLockedInGarrison : EventOnShip
{
	public EventShipLockedInGarrison(Empire empire, Ship ship, Garrison garrison, int lockDuration) : base(empire, ship)
	{
		this.Garrison = garrison;
		this.LockDuration = lockDuration;
	}

	public Garrison Garrison
	{
		get;
		private set;
	}

	public int LockDuration
	{
		get;
		private set;
	}
}
