/*
 * Event data carrying the player controller that has just become active, set once at construction.
 */
using System;

public class ActivePlayerControllerChangeEventArgs : EventArgs
{
	public ActivePlayerControllerChangeEventArgs(PlayerController activePlayerController)
	{
		this.ActivePlayerController = activePlayerController;
	}

	public PlayerController ActivePlayerController { get; private set; }
}
