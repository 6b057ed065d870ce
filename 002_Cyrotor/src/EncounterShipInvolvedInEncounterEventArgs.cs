/*
 * Event data naming a ship setup with its involvement and reinforcement flags, fixed at
 * construction because every setter is private.
 */
using System;

public class EncounterShipInvolvedInEncounterEventArgs : EventArgs
{
    public EncounterShipInvolvedInEncounterEventArgs(EncounterShipSetup ship, bool involvedInEncounter, bool reinforcement)
    {
        this.Ship = ship;
        this.InvolvedInEncounter = involvedInEncounter;
        this.Reinforcement = reinforcement;
    }

    public EncounterShipSetup Ship
    {
        get;
        private set;
    }

    public bool InvolvedInEncounter
    {
        get;
        private set;
    }

    public bool Reinforcement
    {
        get;
        private set;
    }
}
