/*
 * Event data holding a new synchronization state, the previous state, a cooling-off period and an
 * optional player-in-transition flag, all set only at construction. The shorter constructor fills
 * the previous state with SynchronizationState.Unset, and the flag is null when omitted.
 */
using System;

public class SynchronizationStateChangedArgs : EventArgs
{
    public SynchronizationStateChangedArgs(SynchronizationState syncState, SynchronizationState lastSyncState, int coolingOffPeriod, bool? playerInTransition = null)
    {
        SyncState = syncState;
        LastSyncState = lastSyncState;
        CoolingOffPeriod = coolingOffPeriod;
        PlayerInTransition = playerInTransition;
    }

    public SynchronizationStateChangedArgs(SynchronizationState syncState, int coolingOffPeriod, bool? playerInTransition = null)
        : this(syncState, SynchronizationState.Unset, coolingOffPeriod, playerInTransition)
    { }

    public SynchronizationState SyncState { get; private set; }

    public SynchronizationState LastSyncState { get; private set; }

    public int CoolingOffPeriod { get; private set; }

    public bool? PlayerInTransition { get; private set; }
}
