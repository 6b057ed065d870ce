/*
 * Event data holding a CreateItem result, built by SteamUGCManager when its create call completes.
 */
using Cyrotor.Interop.Steamworks;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCCreateItemEventArgs : EventArgs
    {
        public SteamUGCCreateItemEventArgs(CreateItem message)
        {
            this.Message = message;
        }

        public CreateItem Message { get; private set; }
    }
}
