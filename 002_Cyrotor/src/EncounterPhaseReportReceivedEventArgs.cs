/*
 * Passes to event handlers the encounter and the phase report received for it; both are fixed at
 * construction.
 */
using System;
using Cyrotor;

public class EncounterPhaseReportReceivedEventArgs : EventArgs
{
	public EncounterPhaseReportReceivedEventArgs(Encounter encounter, EncounterPhaseReport phaseReport)
	{
		this.Encounter = encounter;
		this.PhaseReport = phaseReport;
	}

	public Encounter Encounter { get; private set; }
	public EncounterPhaseReport PhaseReport { get; private set; }
}
