using System;

/// <summary>
/// Give informations about a repository changement
/// </summary>
public class GroundBattleRepositoryChangeEventArgs : EventArgs
{
    /// <summary>
    /// Only the GUID is carried. On Remove the battle has already left the repository when this is
    /// raised.
    /// </summary>
    public GroundBattleRepositoryChangeEventArgs(GroundBattleRepositoryChangeAction action, ulong groundBattleGUID)
    {
        this.Action = action;
        this.GroundBattleGUID = groundBattleGUID;
    }

    /// <summary>
    /// Get Action by enum
    /// </summary>
    public GroundBattleRepositoryChangeAction Action { get; private set; }

    /// <summary>
    /// Get the ground battle GUID
    /// </summary>
    public ulong GroundBattleGUID { get; private set; }
}
