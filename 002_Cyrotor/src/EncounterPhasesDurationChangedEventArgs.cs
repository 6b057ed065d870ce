/*
 * Event data carrying the duration of each phase, plus the start time and total duration of the
 * battle phases. The array is stored as given, not copied.
 */
using System;

public class EncounterPhasesDurationChangedEventArgs : EventArgs
{
	public EncounterPhasesDurationChangedEventArgs(double[] phasesDuration, double battlePhasesStartTime, double battlePhasesTotalDuration)
	{
		this.PhasesDuration = phasesDuration;
		this.BattlePhasesStartTime = battlePhasesStartTime;
		this.BattlePhasesTotalDuration = battlePhasesTotalDuration;
	}

	public double[] PhasesDuration { get; private set; }

	public double BattlePhasesStartTime { get; private set; }

	public double BattlePhasesTotalDuration { get; private set; }
}
