/*
 * Event data carrying one Steam P2PSessionRequest callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class P2PSessionRequestEventArgs : EventArgs
	{
		public P2PSessionRequestEventArgs(P2PSessionRequest message)
		{
			this.Message = message;
		}

		public P2PSessionRequest Message { get; private set; }
	}
}
