/*
 * Event data carrying one Steam LobbyGameCreated callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyGameCreatedEventArgs : EventArgs
	{
		public SteamLobbyGameCreatedEventArgs(LobbyGameCreated message)
		{
			this.Message = message;
		}

		public LobbyGameCreated Message { get; private set; }
	}
}
