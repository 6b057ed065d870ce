/*
 * Event data that carries a SteamServerConnectFailure structure, set once by the constructor and
 * read-only afterwards.
 */
using Cyrotor.Interop.Steamworks;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamServerConnectFailureEventArgs : EventArgs
    {
        public SteamServerConnectFailureEventArgs(SteamServerConnectFailure message)
        {
            this.Message = message;
        }

        public SteamServerConnectFailure Message { get; private set; }
    }
}
