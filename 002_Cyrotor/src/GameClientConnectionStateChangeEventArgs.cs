/*
 * Carries the new connection state to event handlers; the private setter fixes the value once the
 * constructor has run.
 */
using System;

public class GameClientConnectionStateChangeEventArgs : EventArgs
{
	public GameClientConnectionStateChangeEventArgs(GameClientConnectionState gameClientConnectionState)
	{
		this.GameClientConnectionState = gameClientConnectionState;
	}

	public GameClientConnectionState GameClientConnectionState { get; private set; }
}
