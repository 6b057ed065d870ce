/*
 * Event data naming the encounter and the phase index it is asked to jump to.
 */
using System;
public class EncounterJumpToPhaseRequestedEventArgs : EventArgs
{
	public EncounterJumpToPhaseRequestedEventArgs(Encounter encounter, int targetPhaseIndex)
	{
		this.Encounter = encounter;
		this.TargetPhaseIndex = targetPhaseIndex;
	}

	public Encounter Encounter { get; private set; }
	public int TargetPhaseIndex { get; private set; }
}
