/*
 * Wraps the Steam UGC interface so that each of three asynchronous requests (create item, submit
 * update, query details) runs one at a time and reports back through C# events. Each request keeps
 * its Steam API call handle in a field. A non-zero value means the request is in flight, so a
 * second request of that kind is refused with a warning and returns 0. A coroutine registers a
 * one-shot callback for the handle and yields every frame until the matching handler clears the
 * field, which also disposes the registration. Download, install and subscription notifications
 * are instead bound once at startup and kept in SteamCallbacks.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;

namespace Cyrotor.Unity.Steam
{
    [Diagnostics.Tag("Steam")]
    public class SteamUGCManager : Manager, ISteamUGCService
    {
        /// <summary>
        /// Non-zero while a CreateItem call is pending. OnItemCreated sets it back to 0, which ends
        /// CreateItemAsync.
        /// </summary>
        private ulong steamAPICall_CreateItem;

        /// <summary>
        /// Non-zero while a SubmitItemUpdate call is pending; OnItemUpdateSubmited sets it back to
        /// 0.
        /// </summary>
        private ulong steamAPICall_SubmitItemUpdate;

        /// <summary>
        /// Non-zero while a details query is pending; OnSteamUGCQueryCompleted sets it back to 0.
        /// </summary>
        private ulong steamAPICall_RequestUGCDetails;

        public event EventHandler<SteamUGCDownloadItemResultEventArgs> SteamUGCDownloadItemResult;
        public event EventHandler<SteamUGCCreateItemEventArgs> SteamUGCItemCreated;
        public event EventHandler<SteamUGCSubmitItemUpdateEventArgs> SteamUGCItemUpdateSubmited;
        public event EventHandler<SteamUGCQueryCompletedEventArgs> SteamUGCQueryCompleted;
        public event EventHandler<SteamUGCRemoteStoragePublishedFileSubscribedEventArgs> SteamUGCRemoteStoragePublishedFileSubscribed;
        public event EventHandler<SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs> SteamUGCRemoteStoragePublishedFileUnsubscribed;

        public bool IsSteamUGCRunning { get; private set; }

        /// <summary>
        /// Taken from the last CreateItem result and reported again with SubmitItemUpdate results.
        /// A later CreateItem overwrites it.
        /// </summary>
        public ulong PublishedFileId { get; private set; }

        public SteamUGC SteamUGC { get; private set; }

        /// <summary>
        /// Holds the notification registrations bound in InitializeSteamCallbacks.
        /// </summary>
        private Callbacks SteamCallbacks { get; set; }

        /// <summary>
        /// Registers as ISteamUGCService only when binding ISteamService left LastError at 0. It
        /// still registers when SteamUGC is null, but then IsSteamUGCRunning is false and no
        /// callbacks are set up, so requests need that flag checked first.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            this.SetLastError(0, "Waiting for service dependencies...");
            yield return this.BindService<ISteamService>();

            if (this.LastError == 0)
            {
                this.SteamUGC = SteamAPI.SteamUGC;
                this.IsSteamUGCRunning = this.SteamUGC != null;
                if (this.IsSteamUGCRunning)
                {
                    yield return this.InitializeSteamCallbacks();
                }

                Services.AddService<ISteamUGCService>(this);
            }
        }

        /// <summary>
        /// Returns the Steam API call handle, or 0 if a create is already pending or Steam returned
        /// 0. When Steam returns 0, the field stays 0, so the next call may try again.
        /// </summary>
        public ulong CreateItem(uint consumerApplicationId, SteamRemoteStorage.EWorkshopFileType workshopFileType)
        {
            if (this.steamAPICall_CreateItem == 0)
            {
                this.steamAPICall_CreateItem = this.SteamUGC.CreateItem(consumerApplicationId, workshopFileType);
                if (this.steamAPICall_CreateItem != 0)
                {
                    StartCoroutine(this.CreateItemAsync());
                    return this.steamAPICall_CreateItem;
                }
            }
            else
            {
                Diagnostics.LogWarning("Another call to 'CreateItem' is in progress (with handle: {0}), wait for its completion before attempting another one.", this.steamAPICall_CreateItem);
            }

            return 0;
        }

        /// <summary>
        /// Builds a details query from publishedFileIDs and the given count, then sends it. Returns
        /// the send's call handle, or 0 if a query is already pending or if either step returned 0.
        /// On success, the query handle is released by the completion handler, not here.
        /// </summary>
        public ulong RequestUGCDetails(ulong[] publishedFileIDs, uint numberOfPublishedFileIDs)
        {
            if (this.steamAPICall_RequestUGCDetails == 0)
            {
                ulong queryHandle = this.SteamUGC.CreateQueryUGCDetailsRequest(ref publishedFileIDs, numberOfPublishedFileIDs);
                if (queryHandle != 0)
                {
                    this.steamAPICall_RequestUGCDetails = this.SteamUGC.SendQueryUGCRequest(queryHandle);
                    if (this.steamAPICall_RequestUGCDetails != 0)
                    {
                        StartCoroutine(this.RequestUGCDetailsAsync());
                        return this.steamAPICall_RequestUGCDetails;
                    }
                }
                else
                {
                    Diagnostics.LogWarning("Steam API call to CreateQueryUGCDetailsRequest() has failed, aborting the request.");
                }
            }
            else
            {
                Diagnostics.LogWarning("Another call to 'RequestUGCDetails' is in progress (with handle: {0}), wait for its completion before attempting another one.", this.steamAPICall_RequestUGCDetails);
            }

            return 0;
        }

        /// <summary>
        /// Follows the same one-at-a-time pattern as CreateItem: returns the call handle, or 0 when
        /// an update is already pending or Steam returned 0.
        /// </summary>
        public ulong SubmitItemUpdate(ulong updateHandle, string changeNote)
        {
            if (this.steamAPICall_SubmitItemUpdate == 0)
            {
                this.steamAPICall_SubmitItemUpdate = this.SteamUGC.SubmitItemUpdate(updateHandle, changeNote);
                if (this.steamAPICall_SubmitItemUpdate != 0)
                {
                    StartCoroutine(this.SubmitItemUpdateAsync());
                    return this.steamAPICall_SubmitItemUpdate;
                }
            }
            else
            {
                Diagnostics.LogWarning("Another call to 'SubmitItemUpdate' is in progress (with handle: {0}), wait for its completion before attempting another one.", this.steamAPICall_SubmitItemUpdate);
            }

            return 0;
        }

        protected virtual void OnDownloadItemResult(SteamUGCDownloadItemResultEventArgs e)
        {
            if (this.SteamUGCDownloadItemResult != null)
            {
                this.SteamUGCDownloadItemResult(this, e);
            }
        }

        /// <summary>
        /// Clears the pending handle before raising the event, so a subscriber may start another
        /// CreateItem from inside its handler. Clearing it also lets CreateItemAsync leave its loop
        /// on the next frame.
        /// </summary>
        protected virtual void OnItemCreated(SteamUGCCreateItemEventArgs e)
        {
            Diagnostics.Log("CreateItem() query has returned with result: {0}, publishedFileId: {1}{2}.", e.Message.m_eResult, e.Message.m_nPublishedFileId, (e.Message.m_bUserNeedsToAcceptWorkshopLegalAgreement ? ", and user needs to accept workshop legal agreement" : string.Empty));
            // Stored even when m_eResult reports a failure.
            this.PublishedFileId = e.Message.m_nPublishedFileId;

            this.steamAPICall_CreateItem = 0;
            if (this.SteamUGCItemCreated != null)
            {
                this.SteamUGCItemCreated(this, e);
            }
        }

        /// <summary>
        /// Clears the pending query handle before subscribers run, in the same way as
        /// OnItemCreated.
        /// </summary>
        protected virtual void OnSteamUGCQueryCompleted(SteamUGCQueryCompletedEventArgs e)
        {
            Diagnostics.Log("SendQueryUGCRequest() has returned with result: {0}", e.Message.m_eResult);
            this.steamAPICall_RequestUGCDetails = 0;

            if (this.SteamUGCQueryCompleted != null)
            {
                this.SteamUGCQueryCompleted(this, e);
            }
        }

        /// <summary>
        /// Reports PublishedFileId, the ID from the most recent CreateItem, rather than one taken
        /// from the submit result.
        /// </summary>
        protected virtual void OnItemUpdateSubmited(SteamUGCSubmitItemUpdateEventArgs e)
        {
            Diagnostics.Log("SubmitItemUpdate() query has returned with result: {0}, (last) publishedFileId: {1}{2}.", e.Message.m_eResult, this.PublishedFileId, (e.Message.m_bUserNeedsToAcceptWorkshopLegalAgreement ? ", and user needs to accept workshop legal agreement" : string.Empty));
            this.steamAPICall_SubmitItemUpdate = 0;
            if (this.SteamUGCItemUpdateSubmited != null)
            {
                this.SteamUGCItemUpdateSubmited(this, e);
            }
        }

        protected virtual void OnRemoteStoragePublishedFileSubscribed(SteamUGCRemoteStoragePublishedFileSubscribedEventArgs e)
        {
            if (this.SteamUGCRemoteStoragePublishedFileSubscribed != null)
            {
                this.SteamUGCRemoteStoragePublishedFileSubscribed(this, e);
            }
        }

        protected virtual void OnRemoteStoragePublishedFileUnsubscribed(SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs e)
        {
            if (this.SteamUGCRemoteStoragePublishedFileUnsubscribed != null)
            {
                this.SteamUGCRemoteStoragePublishedFileUnsubscribed(this, e);
            }
        }

        /// <summary>
        /// Keeps the one-shot callback registered exactly as long as the call is pending: the using
        /// block disposes it once OnItemCreated sets the field to zero. If the field is already 0
        /// when the coroutine starts, nothing is registered.
        /// </summary>
        private IEnumerator CreateItemAsync()
        {
            if (this.steamAPICall_CreateItem != 0)
            {
                Diagnostics.Log("CreateItemAsync(handle: {0}) in progress...", this.steamAPICall_CreateItem);
                using (var callback = new Callback(SteamAPI.SteamAPI_RegisterCreateItemDelegate(this.steamAPICall_CreateItem, SteamClientCallbacks.ItemCreated)))
                {
                    while (this.steamAPICall_CreateItem != 0)
                    {
                        yield return null;
                    }
                }

                Diagnostics.Log("CreateItemAsync() has exited.");
            }
        }

        /// <summary>
        /// Uses the same wait pattern as CreateItemAsync and ends when OnSteamUGCQueryCompleted
        /// clears the handle.
        /// </summary>
        private IEnumerator RequestUGCDetailsAsync()
        {
            if (this.steamAPICall_RequestUGCDetails != 0)
            {
                Diagnostics.Log("RequestUGCDetailsAsync(handle: {0}) in progress...", this.steamAPICall_RequestUGCDetails);
                using (var callback = new Callback(SteamAPI.SteamAPI_RegisterSteamUGCQueryCompletedDelegate(this.steamAPICall_RequestUGCDetails, SteamClientCallbacks.SteamUGCQueryCompleted)))
                {
                    while (this.steamAPICall_RequestUGCDetails != 0)
                    {
                        yield return null;
                    }
                }

                Diagnostics.Log("RequestUGCDetailsAsync() has exited.");
            }
        }

        /// <summary>
        /// Must run before any request, because the per-call coroutines pass the delegates stored
        /// here to Steam, and those delegates would otherwise be null. Only the four notification
        /// callbacks are bound now; the other three are bound per call handle. Any exception sets
        /// LastError to -1 and is rethrown. All the work happens before the single yield break, so
        /// one step of enumeration runs everything.
        /// </summary>
        private IEnumerator InitializeSteamCallbacks()
        {
            this.SetLastError(0, "Initializing the steam client callbacks...");
            this.SteamCallbacks = new Callbacks();
            // The delegates are stored in static fields so they stay referenced after this method
            // returns, for as long as the registrations may call them.
            SteamClientCallbacks.ItemCreated = new CreateItemCallback(this.SteamClientCallbacks_ItemCreated);
            SteamClientCallbacks.ItemUpdateSubmited = new SubmitItemUpdateCallback(this.SteamClientCallbacks_ItemUpdateSubmited);
            SteamClientCallbacks.SteamUGCQueryCompleted = new SteamUGCQueryCompletedCallback(this.SteamClientCallbacks_SteamUGCQueryCompleted);
            SteamClientCallbacks.ItemDownloaded = new DownloadItemResultCallback(this.SteamClientCallbacks_ItemDownloaded);
            SteamClientCallbacks.ItemInstalled = new ItemInstalledCallback(this.SteamClientCallbacks_ItemInstalled);
            SteamClientCallbacks.RemoteStoragePublishedFileSubscribed = new RemoteStoragePublishedFileSubscribedCallback(this.SteamClientCallbacks_RemoteStoragePublishedFileSubscribed);
            SteamClientCallbacks.RemoteStoragePublishedFileUnsubscribed = new RemoteStoragePublishedFileUnsubscribedCallback(this.SteamClientCallbacks_RemoteStoragePublishedFileUnsubscribed);

            try
            {
                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterDownloadItemResultDelegate(SteamClientCallbacks.ItemDownloaded, false));
                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterItemInstalledDelegate(SteamClientCallbacks.ItemInstalled, false));
                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterRemoteStoragePublishedFileSubscribedDelegate(SteamClientCallbacks.RemoteStoragePublishedFileSubscribed, false));
                this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterRemoteStoragePublishedFileUnsubscribedDelegate(SteamClientCallbacks.RemoteStoragePublishedFileUnsubscribed, false));
            }
            catch (DllNotFoundException e)
            {
                this.SetLastError(-1, "Exception caught! check with the console log for details.");
                throw e;
            }
            catch
            {
                this.SetLastError(-1);
                throw;
            }

            yield break;
        }

        /// <summary>
        /// ioFailure is not passed on; subscribers see only the CreateItem structure.
        /// </summary>
        private void SteamClientCallbacks_ItemCreated(ref CreateItem message, bool ioFailure)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemCreated");
            this.OnItemCreated(new SteamUGCCreateItemEventArgs(message));
        }

        private void SteamClientCallbacks_ItemDownloaded(ref DownloadItemResult message)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemDownloaded");
            this.OnDownloadItemResult(new SteamUGCDownloadItemResultEventArgs(message));
        }

        /// <summary>
        /// Only logs; no event is raised for installs.
        /// </summary>
        private void SteamClientCallbacks_ItemInstalled(ref ItemInstalled message)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemInstalled");
        }

        /// <summary>
        /// Releases the query handle after subscribers have run, so they must read any query
        /// results during the event and not later.
        /// </summary>
        private void SteamClientCallbacks_SteamUGCQueryCompleted(ref SteamUGCQueryCompleted message, bool ioFailure)
        {
            Diagnostics.Log("SteamClientCallbacks_SteamUGCQueryCompleted");
            this.OnSteamUGCQueryCompleted(new SteamUGCQueryCompletedEventArgs(message));
            this.SteamUGC.ReleaseQueryUGCRequest(message.m_handle);
        }

        private void SteamClientCallbacks_ItemUpdateSubmited(ref SubmitItemUpdate message, bool ioFailure)
        {
            Diagnostics.Log("SteamClientCallbacks_ItemUpdateSubmited");
            this.OnItemUpdateSubmited(new SteamUGCSubmitItemUpdateEventArgs(message, this.PublishedFileId));
        }

        private void SteamClientCallbacks_RemoteStoragePublishedFileSubscribed(ref RemoteStoragePublishedFileSubscribed message)
        {
            Diagnostics.Log("SteamClientCallbacks_RemoteStoragePublishedFileSubscribed");
            this.OnRemoteStoragePublishedFileSubscribed(new SteamUGCRemoteStoragePublishedFileSubscribedEventArgs(message));
        }

        private void SteamClientCallbacks_RemoteStoragePublishedFileUnsubscribed(ref RemoteStoragePublishedFileUnsubscribed message)
        {
            Diagnostics.Log("SteamClientCallbacks_RemoteStoragePublishedFileUnsubscribed");
            this.OnRemoteStoragePublishedFileUnsubscribed(new SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs(message));
        }

        /// <summary>
        /// Uses the same wait pattern as CreateItemAsync and ends when OnItemUpdateSubmited sets
        /// the handle to zero.
        /// </summary>
        private IEnumerator SubmitItemUpdateAsync()
        {
            if (this.steamAPICall_SubmitItemUpdate != 0)
            {
                Diagnostics.Log("SubmitItemUpdateAsync(handle: {0}) in progress...", this.steamAPICall_SubmitItemUpdate);
                using (var callback = new Callback(SteamAPI.SteamAPI_RegisterSubmitItemUpdateDelegate(this.steamAPICall_SubmitItemUpdate, SteamClientCallbacks.ItemUpdateSubmited)))
                {
                    while (this.steamAPICall_SubmitItemUpdate != 0)
                    {
                        yield return null;
                    }
                }

                Diagnostics.Log("SubmitItemUpdateAsync() has exited.");
            }
        }

        /// <summary>
        /// Static, so these delegate fields are shared by every SteamUGCManager instance;
        /// initializing a second manager replaces the delegates stored by the first.
        /// </summary>
        private static class SteamClientCallbacks
        {
            public static CreateItemCallback ItemCreated;

            public static ItemInstalledCallback ItemInstalled;

            public static SubmitItemUpdateCallback ItemUpdateSubmited;

            public static DownloadItemResultCallback ItemDownloaded;

            public static SteamUGCQueryCompletedCallback SteamUGCQueryCompleted;

            public static RemoteStoragePublishedFileSubscribedCallback RemoteStoragePublishedFileSubscribed;

            public static RemoteStoragePublishedFileUnsubscribedCallback RemoteStoragePublishedFileUnsubscribed;
        }
    }
}
