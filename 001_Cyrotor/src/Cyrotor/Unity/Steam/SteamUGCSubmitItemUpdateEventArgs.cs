/*
 * Carries a Steamworks SubmitItemUpdate result together with a published file id through a
 * standard EventHandler; the id travels beside the message, and both are fixed at construction.
 */
using System;

using Cyrotor.Interop.Steamworks;


namespace Cyrotor.Unity.Steam
{
    public class SteamUGCSubmitItemUpdateEventArgs : EventArgs
    {
        #region Constructors

        public SteamUGCSubmitItemUpdateEventArgs(SubmitItemUpdate message, ulong publishedFileId)
        {
            this.Message = message;
            this.PublishedFileId = publishedFileId;
        }

        #endregion

        #region Public properties

        public SubmitItemUpdate Message { get; private set; }
        public ulong PublishedFileId { get; private set; }

        #endregion
    }
}
