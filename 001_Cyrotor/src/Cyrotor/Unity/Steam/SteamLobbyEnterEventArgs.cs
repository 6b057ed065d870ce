/*
 * Event data carrying one Steam LobbyEnter callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyEnterEventArgs : EventArgs
	{
		public SteamLobbyEnterEventArgs(LobbyEnter message)
		{
			this.Message = message;
		}

		public LobbyEnter Message { get; private set; }
	}
}
