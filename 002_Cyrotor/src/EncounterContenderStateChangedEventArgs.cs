/*
 * Event data for StateChanged, carrying the contender and the state it has just entered.
 */
using System;

public class EncounterContenderStateChangedEventArgs : EventArgs
{
	public EncounterContenderStateChangedEventArgs(EncounterContender contender, EncounterContenderState state)
	{
		this.Contender = contender;
		this.State = state;
	}

	public EncounterContender Contender { get; private set; }

	public EncounterContenderState State { get; private set; }
}
