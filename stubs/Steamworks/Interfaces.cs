// Stand-in for the Steamworks interop's interface classes. Each wraps a Steam interface that exists only
// while the Steam client runs; with Steam not running SteamAPI hands out none of them, so no instance is
// ever made. Their members answer as Steam does when it is not connected: no call is made (handle 0),
// no user, friend, lobby, packet, statistic or achievement is found, and every request fails.
using System;
using System.Runtime.InteropServices;

namespace Cyrotor.Interop.Steamworks
{
    public class SteamUser
    {
        internal SteamUser()
        {
        }

        public SteamID SteamID
        {
            get { return SteamID.Nil; }
        }

        public uint GetAuthSessionTicket(ref byte[] ticket, uint maxTicketLength, ref uint ticketLength)
        {
            ticketLength = 0;
            return 0;
        }

        public void CancelAuthTicket(uint authTicketHandle)
        {
        }
    }

    public class SteamFriends
    {
        internal SteamFriends()
        {
        }

        public string GetFriendPersonaName(SteamID steamIDFriend)
        {
            return string.Empty;
        }

        public EPersonaState GetFriendPersonaState(SteamID steamIDFriend)
        {
            return EPersonaState.k_EPersonaStateOffline;
        }

        public EFriendRelationship GetFriendRelationship(SteamID steamIDFriend)
        {
            return EFriendRelationship.k_EFriendRelationshipNone;
        }

        public int GetFriendCount(EFriendFlags friendFlags)
        {
            return 0;
        }

        public SteamID GetFriendByIndex(int friendIndex, EFriendFlags friendFlags)
        {
            return SteamID.Nil;
        }

        public bool SetRichPresence(string key, string value)
        {
            return false;
        }

        public void ActivateGameOverlayToWebPage(string url)
        {
        }

        public void ActivateGameOverlayToStore(uint appID, EOverlayToStoreFlag flag)
        {
        }

        public void ActivateGameOverlayInviteDialog(SteamID steamIDLobby)
        {
        }
    }

    public class SteamUtils
    {
        internal SteamUtils()
        {
        }

        public uint AppID
        {
            get { return 0; }
        }
    }

    public class SteamApps
    {
        internal SteamApps()
        {
        }

        public string GetCurrentGameLanguage()
        {
            return string.Empty;
        }

        // Steam's purchase checks of an app or a downloadable content: nothing is owned.
        public bool BIsSubscribedApp(uint appId)
        {
            return false;
        }

        public bool BIsDlcInstalled(uint appId)
        {
            return false;
        }
    }

    public class SteamMatchMaking
    {
        internal SteamMatchMaking()
        {
        }

        /// <summary>
        /// Private is 0 and Public is 1 here. In the Steamworks SDK, Public is 2, with FriendsOnly
        /// between the two.
        /// </summary>
        public enum ELobbyType
        {
            k_ELobbyTypePrivate,
            k_ELobbyTypePublic,
        }

        /// <summary>
        /// In the Steamworks SDK, Worldwide is 3, after Close, Default and Far. Here it is 0.
        /// </summary>
        public enum ELobbyDistanceFilter
        {
            k_ELobbyDistanceFilterWorldwide,

            // The game names this filter two ways.
            Worldwide = k_ELobbyDistanceFilterWorldwide,
        }

        public void AddRequestLobbyListResultCountFilter(int maxResults)
        {
        }

        public void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter distanceFilter)
        {
        }

        public ulong RequestLobbyList()
        {
            return 0;
        }

        public SteamID GetLobbyByIndex(int lobbyIndex)
        {
            return SteamID.Nil;
        }

        public int GetNumLobbyMembers(SteamID steamIDLobby)
        {
            return 0;
        }

        public SteamID GetLobbyOwner(SteamID steamIDLobby)
        {
            return SteamID.Nil;
        }

        public string GetLobbyData(SteamID steamIDLobby, string key)
        {
            return string.Empty;
        }

        public bool SetLobbyData(SteamID steamIDLobby, string key, string value)
        {
            return false;
        }

        public bool DeleteLobbyData(SteamID steamIDLobby, string key)
        {
            return false;
        }

        public int GetLobbyDataCount(SteamID steamIDLobby)
        {
            return 0;
        }

        public bool GetLobbyDataByIndex(SteamID steamIDLobby, int lobbyDataIndex, out string key, out string value)
        {
            key = string.Empty;
            value = string.Empty;
            return false;
        }

        public void SetLobbyGameServer(SteamID steamIDLobby, uint gameServerIP, ushort gameServerPort, SteamID steamIDGameServer)
        {
        }

        public bool GetLobbyGameServer(SteamID steamIDLobby, out uint gameServerIP, out ushort gameServerPort, out SteamID steamIDGameServer)
        {
            gameServerIP = 0;
            gameServerPort = 0;
            steamIDGameServer = SteamID.Nil;
            return false;
        }
    }

    public class SteamNetworking
    {
        internal SteamNetworking()
        {
        }

        /// <summary>
        /// These are numbered from 0 here. In the Steamworks SDK, an Unreliable mode takes 0, so
        /// UnreliableNoDelay is 1, Reliable is 2 and ReliableWithBuffering is 3.
        /// </summary>
        public enum EP2PSend
        {
            k_EP2PSendUnreliableNoDelay,
            k_EP2PSendReliable,
            k_EP2PSendReliableWithBuffering,
        }

        public bool AcceptP2PSessionWithUser(SteamID steamIDRemote)
        {
            return false;
        }

        public bool AcceptP2PSessionWithUser(ulong steamIDRemote)
        {
            return false;
        }

        public bool CloseP2PSessionWithUser(SteamID steamIDRemote)
        {
            return false;
        }

        public bool SendP2PPacket(SteamID steamIDRemote, IntPtr data, uint length, EP2PSend sendType)
        {
            return false;
        }

        public bool IsP2PPacketAvailable(ref uint messageSize, int channel)
        {
            messageSize = 0;
            return false;
        }

        public bool ReadP2PPacket(ref GCHandle destination, uint destinationSize, out uint messageSize, out SteamID steamIDRemote, int channel)
        {
            messageSize = 0;
            steamIDRemote = SteamID.Nil;
            return false;
        }
    }

    public class SteamUGC
    {
        internal SteamUGC()
        {
        }

        public enum EItemUpdateStatus
        {
        }

        public ulong CreateItem(uint consumerAppID, SteamRemoteStorage.EWorkshopFileType fileType)
        {
            return 0;
        }

        public ulong SubmitItemUpdate(ulong updateHandle, string changeNote)
        {
            return 0;
        }

        /// <summary>
        /// Gives 0, while the Steamworks SDK marks an invalid query with the all-ones handle. Code
        /// that tests for that value would therefore take this 0 for a query that was made, and
        /// pass it on to SendQueryUGCRequest and ReleaseQueryUGCRequest.
        /// </summary>
        public ulong CreateQueryUGCDetailsRequest(ref ulong[] publishedFileIDs, uint numberOfPublishedFileIDs)
        {
            return 0;
        }

        public ulong SendQueryUGCRequest(ulong queryHandle)
        {
            return 0;
        }

        public bool ReleaseQueryUGCRequest(ulong queryHandle)
        {
            return false;
        }

        public ulong SubscribeItem(ulong publishedFileID)
        {
            return 0;
        }

        public ulong UnsubscribeItem(ulong publishedFileID)
        {
            return 0;
        }
    }

    public static class SteamRemoteStorage
    {
        public enum EWorkshopFileType
        {
            k_EWorkshopFileTypeFirst,
        }
    }

    public class SteamUserStats
    {
        internal SteamUserStats()
        {
        }

        public bool RequestCurrentStats()
        {
            return false;
        }

        public bool StoreStats()
        {
            return false;
        }

        public bool GetAchievement(string name, ref bool achieved)
        {
            return false;
        }

        public bool SetAchievement(string name)
        {
            return false;
        }

        public bool ClearAchievement(string name)
        {
            return false;
        }

        public bool GetStat(string name, ref int value)
        {
            return false;
        }

        public bool GetStatF(string name, ref float value)
        {
            return false;
        }

        public bool SetStat(string name, int value)
        {
            return false;
        }

        public bool SetStatF(string name, float value)
        {
            return false;
        }

        public bool GetGlobalStat(string name, ref long value)
        {
            return false;
        }

        public bool GetGlobalStatF(string name, ref double value)
        {
            return false;
        }

        public bool ResetAllStatistics(bool achievementsToo)
        {
            return false;
        }
    }

    public class SteamGameServer
    {
        internal SteamGameServer()
        {
        }

        public SteamID SteamID
        {
            get { return SteamID.Nil; }
        }

        /// <summary>No Steam client answers: the game server does not start.</summary>
        public static bool Init(uint ip, ushort steamPort, ushort gamePort, ushort queryPort, EServerMode serverMode, string version)
        {
            return false;
        }

        /// <summary>No game server was started, so there is none to stop.</summary>
        public static void Shutdown()
        {
        }

        public void SetProduct(string product)
        {
        }

        public void SetModDir(string modDir)
        {
        }

        public void EnableHeartbeats(bool active)
        {
        }

        public void LogOnAnonymous()
        {
        }

        public void LogOff()
        {
        }

        public EBeginAuthSessionResult BeginAuthSession(ref byte[] authTicket, int authTicketLength, ulong steamID)
        {
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
        }

        public void EndAuthSession(ulong steamID)
        {
        }
    }
}
