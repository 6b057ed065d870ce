/*
 * Event data carrying one Steam LobbyChatUpdate callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyChatUpdateEventArgs : EventArgs
	{
		public SteamLobbyChatUpdateEventArgs(LobbyChatUpdate message)
		{
			this.Message = message;
		}

		public LobbyChatUpdate Message { get; private set; }
	}
}
