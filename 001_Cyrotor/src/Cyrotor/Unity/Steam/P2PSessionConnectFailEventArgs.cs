/*
 * Event data carrying one Steam P2PSessionConnectFail callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class P2PSessionConnectFailEventArgs : EventArgs
	{
		public P2PSessionConnectFailEventArgs(P2PSessionConnectFail message)
		{
			this.Message = message;
		}

		public P2PSessionConnectFail Message { get; private set; }
	}
}
