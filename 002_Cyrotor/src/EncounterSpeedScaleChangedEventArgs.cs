/*
 * Event data recording an encounter's speed scale factor before and after a change.
 */
using System;

public class EncounterSpeedScaleChangedEventArgs : EventArgs
{
	public EncounterSpeedScaleChangedEventArgs(Encounter encounter, float previousSpeedScaleFactor, float newSpeedScaleFactor)
	{
		this.Encounter = encounter;
		this.PreviousSpeedScaleFactor = previousSpeedScaleFactor;
		this.NewSpeedScaleFactor = newSpeedScaleFactor;
	}

	public Encounter Encounter { get; private set; }

	public float PreviousSpeedScaleFactor { get; private set; }

	public float NewSpeedScaleFactor { get; private set; }
}
