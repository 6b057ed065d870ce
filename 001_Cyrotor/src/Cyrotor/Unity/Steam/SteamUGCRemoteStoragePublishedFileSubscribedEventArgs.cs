/*
 * Wraps a Steamworks remote-storage "published file subscribed" message in EventArgs, so it can
 * travel through a standard .NET EventHandler; the message is set once, in the constructor.
 */
using System;

using Cyrotor.Interop.Steamworks;


namespace Cyrotor.Unity.Steam
{
    public class SteamUGCRemoteStoragePublishedFileSubscribedEventArgs : EventArgs
    {
        #region Constructors

        public SteamUGCRemoteStoragePublishedFileSubscribedEventArgs(RemoteStoragePublishedFileSubscribed message)
        {
            this.Message = message;
        }

        #endregion

        #region Public properties

        public RemoteStoragePublishedFileSubscribed Message { get; private set; }

        #endregion
    }
}
