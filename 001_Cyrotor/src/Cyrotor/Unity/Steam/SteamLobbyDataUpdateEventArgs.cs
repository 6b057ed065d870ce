/*
 * Event data carrying one Steam LobbyDataUpdate callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyDataUpdateEventArgs : EventArgs
	{
		public SteamLobbyDataUpdateEventArgs(LobbyDataUpdate message)
		{
			this.Message = message;
		}

		public LobbyDataUpdate Message { get; private set; }
	}
}
