/*
 * Event data that carries the planet which has just received focus; the planet is set only by the
 * constructor.
 */
using System;

public class FocusedPlanetChangedEventArgs : EventArgs
{
	public FocusedPlanetChangedEventArgs(AbstractGalaxyPlanet focusedPlanet)
	{
		this.FocusedPlanet = focusedPlanet;
	}

	public AbstractGalaxyPlanet FocusedPlanet
	{
		get;
		private set;
	}
}
