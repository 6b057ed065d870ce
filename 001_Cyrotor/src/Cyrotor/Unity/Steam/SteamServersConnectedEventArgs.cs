/*
 * Event data that carries a SteamServersConnected structure, set once by the constructor and
 * read-only to subscribers.
 */
using Cyrotor.Interop.Steamworks;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamServersConnectedEventArgs : EventArgs
    {
        public SteamServersConnectedEventArgs(SteamServersConnected message)
        {
            this.Message = message;
        }

        public SteamServersConnected Message { get; private set; }
    }
}
