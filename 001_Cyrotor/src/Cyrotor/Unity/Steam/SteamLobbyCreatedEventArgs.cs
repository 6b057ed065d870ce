/*
 * Event data carrying one Steam LobbyCreated callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyCreatedEventArgs : EventArgs
	{
		public SteamLobbyCreatedEventArgs(LobbyCreated message)
		{
			this.Message = message;
		}

		public LobbyCreated Message { get; private set; }
	}
}
