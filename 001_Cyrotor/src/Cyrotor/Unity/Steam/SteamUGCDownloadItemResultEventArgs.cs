/*
 * Event data holding a DownloadItemResult, built by the SteamUGCManager download callback and
 * read-only afterwards.
 */
using Cyrotor.Interop.Steamworks;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCDownloadItemResultEventArgs : EventArgs
    {
        public SteamUGCDownloadItemResultEventArgs(DownloadItemResult message)
        {
            this.Message = message;
        }

        public DownloadItemResult Message { get; private set; }
    }
}
