/*
 * Carries the add or remove action and the raw ulong GUID of the affected entity for
 * GameEntityRepository's change event; both are fixed at construction.
 */
using System;

/// <summary>
/// Discribes a repository change event
/// </summary>
public class GameEntityRepositoryChangeEventArgs : EventArgs
{
	public GameEntityRepositoryChangeEventArgs(GameEntityRepositoryChangeAction action, ulong gameEntityGuid)
	{
		this.Action = action;
		this.GameEntityGuid = gameEntityGuid;
	}

	public GameEntityRepositoryChangeAction Action { get; private set; }

	public ulong GameEntityGuid { get; private set; }
}
