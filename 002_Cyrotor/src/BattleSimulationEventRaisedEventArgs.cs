/*
 * Wraps one BattleSimulationEvent in EventArgs, so handlers get the raised event through the Event
 * property, which is set once at construction.
 */
using System;

public class BattleSimulationEventRaisedEventArgs : EventArgs
{
    #region Constructors

    public BattleSimulationEventRaisedEventArgs(BattleSimulationEvent raisedEvent)
    {
        this.Event = raisedEvent;
    }
    #endregion

    #region Properties

    /// <summary>Gets the event that has been raised.</summary>
    public BattleSimulationEvent Event { get; private set; }

    #endregion
}
