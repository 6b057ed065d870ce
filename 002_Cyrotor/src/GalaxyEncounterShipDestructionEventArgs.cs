/*
 * Event data that carries the GalaxyEncounterShip a destruction event concerns.
 */
using System;
public class GalaxyEncounterShipDestructionEventArgs : EventArgs
{
	public GalaxyEncounterShip Ship
	{
		get;
		private set;
	}

	public GalaxyEncounterShipDestructionEventArgs(GalaxyEncounterShip ship)
	{
		Ship = ship;
	}
}
