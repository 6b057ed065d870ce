/*
 * Event data that carries a SteamServersDisconnected structure, set once by the constructor and
 * read-only afterwards.
 */
using Cyrotor.Interop.Steamworks;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamServersDisconnectedEventArgs : EventArgs
    {
        public SteamServersDisconnectedEventArgs(SteamServersDisconnected message)
        {
            this.Message = message;
        }

        public SteamServersDisconnected Message { get; private set; }
    }
}
