// Stand-in for the Steamworks interop's SteamAPI: the Steam client as on a machine where it is not running.
// Init fails, IsSteamRunning stays false and every Steam interface is null. RestartAppIfNecessary answers
// true, as Steam does for a copy that was not started through it: that launch check stays in force.
// Callbacks can be registered and unregistered, but Steam never runs them.
using System;
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
    public static class SteamAPI
    {
        private static readonly HashSet<IntPtr> registeredCallbacks = new HashSet<IntPtr>();

        private static long lastCallbackHandle;

        public static bool IsSteamRunning
        {
            get { return false; }
        }

        public static SteamUser SteamUser
        {
            get { return null; }
        }

        public static SteamFriends SteamFriends
        {
            get { return null; }
        }

        public static SteamUtils SteamUtils
        {
            get { return null; }
        }

        public static SteamApps SteamApps
        {
            get { return null; }
        }

        public static SteamMatchMaking SteamMatchMaking
        {
            get { return null; }
        }

        public static SteamNetworking SteamNetworking
        {
            get { return null; }
        }

        public static SteamUGC SteamUGC
        {
            get { return null; }
        }

        public static SteamUserStats SteamUserStats
        {
            get { return null; }
        }

        public static SteamGameServer SteamGameServer
        {
            get { return null; }
        }

        public static SteamNetworking SteamGameServerNetworking
        {
            get { return null; }
        }

        /// <summary>No Steam client answers: the API does not start.</summary>
        public static bool Init()
        {
            return false;
        }

        /// <summary>True: this copy was not started through Steam, so it must quit and be started again by Steam.</summary>
        public static bool RestartAppIfNecessary(uint appID)
        {
            return true;
        }

        public static IntPtr SteamAPI_RegisterCreateItemDelegate(ulong apiCall, CreateItemCallback callback)
        {
            return RegisterCallback(callback);
        }

        public static IntPtr SteamAPI_RegisterSubmitItemUpdateDelegate(ulong apiCall, SubmitItemUpdateCallback callback)
        {
            return RegisterCallback(callback);
        }

        public static IntPtr SteamAPI_RegisterSteamUGCQueryCompletedDelegate(ulong apiCall, SteamUGCQueryCompletedCallback callback)
        {
            return RegisterCallback(callback);
        }

        public static IntPtr SteamAPI_RegisterDownloadItemResultDelegate(DownloadItemResultCallback callback, bool gameServer)
        {
            return RegisterCallback(callback);
        }

        public static IntPtr SteamAPI_RegisterItemInstalledDelegate(ItemInstalledCallback callback, bool gameServer)
        {
            return RegisterCallback(callback);
        }

        public static IntPtr SteamAPI_RegisterRemoteStoragePublishedFileSubscribedDelegate(RemoteStoragePublishedFileSubscribedCallback callback, bool gameServer)
        {
            return RegisterCallback(callback);
        }

        public static IntPtr SteamAPI_RegisterRemoteStoragePublishedFileUnsubscribedDelegate(RemoteStoragePublishedFileUnsubscribedCallback callback, bool gameServer)
        {
            return RegisterCallback(callback);
        }

        public static IntPtr SteamAPI_RegisterUserStatsReceivedDelegate(UserStatsReceivedCallback callback, bool gameServer)
        {
            return RegisterCallback(callback);
        }

        internal static void UnregisterCallback(IntPtr handle)
        {
            lock (registeredCallbacks)
            {
                registeredCallbacks.Remove(handle);
            }
        }

        private static IntPtr RegisterCallback(Delegate callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            lock (registeredCallbacks)
            {
                IntPtr handle = new IntPtr(++lastCallbackHandle);
                registeredCallbacks.Add(handle);
                return handle;
            }
        }
    }
}
