/*
 * Event data carrying an encounter and the state it moved to.
 */
using System;

public class EncounterStateChangedEventArgs : EventArgs
{
	public EncounterStateChangedEventArgs(Encounter encounter, EncounterState state)
	{
		this.Encounter = encounter;
		this.State = state;
	}

	public Encounter Encounter { get; private set; }

	public EncounterState State { get; private set; }
}
