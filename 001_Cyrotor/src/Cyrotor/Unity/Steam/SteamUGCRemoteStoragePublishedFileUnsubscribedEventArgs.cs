/*
 * Wraps a Steamworks remote-storage "published file unsubscribed" message in EventArgs, so a
 * standard EventHandler can deliver it; the constructor sets the message, and it cannot change
 * afterwards.
 */
using System;

using Cyrotor.Interop.Steamworks;


namespace Cyrotor.Unity.Steam
{
    public class SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs : EventArgs
    {
        #region Constructors

        public SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs(RemoteStoragePublishedFileUnsubscribed message)
        {
            this.Message = message;
        }

        #endregion

        #region Public properties

        public RemoteStoragePublishedFileUnsubscribed Message { get; private set; }

        #endregion
    }
}
