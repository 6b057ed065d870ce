/*
 * Carries the client connection whose state changed to state-change handlers; it is fixed at
 * construction.
 */
using System;


public class ServerGameClientStateChangeEventArgs : EventArgs
{
	public ServerGameClientStateChangeEventArgs(GameClientConnection gameClientConnection)
	{
		this.GameClientConnection = gameClientConnection;
	}

	public GameClientConnection GameClientConnection { get; private set; }
}
