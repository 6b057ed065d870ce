/*
 * Event data carrying one Steam LobbyInvite callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyInviteEventArgs : EventArgs
	{
		public SteamLobbyInviteEventArgs(LobbyInvite message)
		{
			this.Message = message;
		}

		public LobbyInvite Message { get; private set; }
	}
}
