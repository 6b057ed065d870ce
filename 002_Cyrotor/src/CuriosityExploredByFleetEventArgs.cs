/*
 * Event data carrying a fleet, a curiosity, and a start and end time as doubles; the constructor
 * sets each value once and they are read-only afterwards.
 */
using System;

public class CuriosityExploredByFleetEventArgs : EventArgs
{
    public Fleet Fleet { get; private set; }

    public Curiosity Curiosity { get; private set; }

    public double StartTime { get; private set; }

    public double EndTime { get; private set; }

    public CuriosityExploredByFleetEventArgs(Fleet fleet, Curiosity curiosity, double startTime, double endTime)
    {
        this.Fleet = fleet;
        this.Curiosity = curiosity;
        this.StartTime = startTime;
        this.EndTime = endTime;
    }
}
