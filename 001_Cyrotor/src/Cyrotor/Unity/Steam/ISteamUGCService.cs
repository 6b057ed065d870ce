/*
 * A service contract whose implementers raise events for item download results, submitted item
 * updates, and published files being subscribed or unsubscribed, and report through
 * IsSteamUGCRunning whether the service is running.
 */
namespace Cyrotor.Unity.Steam
{
    using System;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// Steam's workshop items (user generated content).
    /// </summary>
    public interface ISteamUGCService : IService
    {
        event EventHandler<SteamUGCDownloadItemResultEventArgs> SteamUGCDownloadItemResult;

        event EventHandler<SteamUGCSubmitItemUpdateEventArgs> SteamUGCItemUpdateSubmited;

        event EventHandler<SteamUGCRemoteStoragePublishedFileSubscribedEventArgs> SteamUGCRemoteStoragePublishedFileSubscribed;

        event EventHandler<SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs> SteamUGCRemoteStoragePublishedFileUnsubscribed;

        bool IsSteamUGCRunning { get; }
    }
}
