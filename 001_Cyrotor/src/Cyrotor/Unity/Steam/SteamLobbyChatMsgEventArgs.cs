/*
 * Event data carrying one Steam LobbyChatMsg callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamLobbyChatMsgEventArgs : EventArgs
	{
		public SteamLobbyChatMsgEventArgs(LobbyChatMsg message)
		{
			this.Message = message;
		}

		public LobbyChatMsg Message { get; private set; }
	}
}
