/*
 * Carries the curiosity and empire of a discovery to event handlers.
 */
using System;

public class CuriosityDiscoveredEventArgs : EventArgs
{
	public CuriosityDiscoveredEventArgs(Curiosity curiosity, Empire empire)
	{
		this.Curiosity = curiosity;
		this.Empire = empire;
	}

	public Curiosity Curiosity { get; set; }

	public Empire Empire { get; set; }
}
