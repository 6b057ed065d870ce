/*
 * Carries a galaxy encounter together with its phase-skipping status before and after a change.
 * All three values are set once in the constructor and are read-only afterwards, for handlers of
 * that change.
 */
using System;

public class GalaxyEncounterPhaseSkippingStatusChangedEventArgs : EventArgs
{
    public GalaxyEncounterPhaseSkippingStatusChangedEventArgs(GalaxyEncounter galaxyEncounter, GalaxyEncounter.PhaseSkippingStatus previousStatus, GalaxyEncounter.PhaseSkippingStatus newStatus)
    {
        this.GalaxyEncounter = galaxyEncounter;
        this.PreviousStatus = previousStatus;
        this.NewStatus = newStatus;
    }

    public GalaxyEncounter GalaxyEncounter
    {
        get;
        private set;
    }

    public GalaxyEncounter.PhaseSkippingStatus PreviousStatus
    {
        get;
        private set;
    }

    public GalaxyEncounter.PhaseSkippingStatus NewStatus
    {
        get;
        private set;
    }
}
