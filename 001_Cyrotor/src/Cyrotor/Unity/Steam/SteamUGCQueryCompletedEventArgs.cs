/*
 * Event data holding a SteamUGCQueryCompleted result, raised by SteamUGCManager before it releases
 * the query handle.
 */
using Cyrotor.Interop.Steamworks;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCQueryCompletedEventArgs : EventArgs
    {
        public SteamUGCQueryCompletedEventArgs(SteamUGCQueryCompleted message)
        {
            this.Message = message;
        }

        public SteamUGCQueryCompleted Message { get; private set; }
    }
}
