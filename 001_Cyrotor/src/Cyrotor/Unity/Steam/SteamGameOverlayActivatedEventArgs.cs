/*
 * Event data carrying one Steam GameOverlayActivated callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamGameOverlayActivatedEventArgs : EventArgs
	{
		public SteamGameOverlayActivatedEventArgs(GameOverlayActivated message)
		{
			this.Message = message;
		}

		public GameOverlayActivated Message { get; private set; }
	}
}
