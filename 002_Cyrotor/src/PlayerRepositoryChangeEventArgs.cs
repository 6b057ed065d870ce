/*
 * Event data carrying a player added to or removed from the player repository, together with the
 * action taken.
 */
using System;

public class PlayerRepositoryChangeEventArgs : EventArgs
{
	public PlayerRepositoryChangeEventArgs(PlayerRepositoryChangeAction action, Player player)
	{
		this.Action = action;
		this.Player = player;
	}

	public PlayerRepositoryChangeAction Action { get; private set; }

	public Player Player { get; private set; }
}
