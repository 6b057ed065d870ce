/*
 * Event data carrying one Steam LobbyKicked callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyKickedEventArgs : EventArgs
	{
		public SteamLobbyKickedEventArgs(LobbyKicked message)
		{
			this.Message = message;
		}

		public LobbyKicked Message { get; private set; }
	}
}
