/*
 * Event data carrying one Steam GameRichPresenceJoinRequested callback message, fixed when the
 * object is constructed and never changed.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamGameRichPresenceJoinRequestedEventArgs : EventArgs
	{
		public SteamGameRichPresenceJoinRequestedEventArgs(GameRichPresenceJoinRequested message)
		{
			this.Message = message;
		}

		public GameRichPresenceJoinRequested Message { get; private set; }
	}
}
