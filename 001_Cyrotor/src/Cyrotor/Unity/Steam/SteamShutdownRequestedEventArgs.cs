/*
 * Event data holding a SteamShutdown structure, assigned once in the constructor and read-only
 * afterwards.
 */
using Cyrotor.Interop.Steamworks;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamShutdownRequestedEventArgs : EventArgs
    {
        public SteamShutdownRequestedEventArgs(SteamShutdown message)
        {
            this.Message = message;
        }

        public SteamShutdown Message { get; private set; }
    }
}
