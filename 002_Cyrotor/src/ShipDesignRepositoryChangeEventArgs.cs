/*
 * Carries the change action and the affected design, plus the design's GUID captured as a ulong
 * value when the event is built.
 */
using System;

public class ShipDesignRepositoryChangeEventArgs : EventArgs
{
	public ShipDesignRepositoryChangeEventArgs(ShipDesignRepositoryChangeAction action, ShipDesign shipDesign)
	{
		this.Action = action;
		this.ShipDesignGUID = (ulong)shipDesign.GUID;
		this.ShipDesign = shipDesign;
	}

	public ShipDesignRepositoryChangeAction Action { get; private set; }

	public ulong ShipDesignGUID { get; private set; }

	public ShipDesign ShipDesign { get; private set; }
}
