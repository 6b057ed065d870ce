/*
 * Event data carrying one Steam GameLobbyJoinRequested callback message, fixed when the object is
 * constructed.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamGameLobbyJoinRequestedEventArgs : EventArgs
	{
		public SteamGameLobbyJoinRequestedEventArgs(GameLobbyJoinRequested message)
		{
			this.Message = message;
		}

		public GameLobbyJoinRequested Message { get; private set; }
	}
}
