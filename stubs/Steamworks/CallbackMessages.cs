// Stand-in for the Steamworks interop's callback messages and the delegates that receive them. Steam fills
// these when it answers; with Steam not running none is ever sent.
namespace Cyrotor.Interop.Steamworks
{
    public delegate void CreateItemCallback(ref CreateItem message, bool ioFailure);

    public delegate void SubmitItemUpdateCallback(ref SubmitItemUpdate message, bool ioFailure);

    public delegate void SteamUGCQueryCompletedCallback(ref SteamUGCQueryCompleted message, bool ioFailure);

    public delegate void DownloadItemResultCallback(ref DownloadItemResult message);

    public delegate void ItemInstalledCallback(ref ItemInstalled message);

    public delegate void RemoteStoragePublishedFileSubscribedCallback(ref RemoteStoragePublishedFileSubscribed message);

    public delegate void RemoteStoragePublishedFileUnsubscribedCallback(ref RemoteStoragePublishedFileUnsubscribed message);

    public delegate void UserStatsReceivedCallback(ref UserStatsReceived message);

    public struct CreateItem
    {
        public EResult m_eResult;
        public ulong m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdate
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SteamUGCQueryCompleted
    {
        public ulong m_handle;
        public EResult m_eResult;
    }

    public struct DownloadItemResult
    {
        public EResult m_eResult;
        public ulong m_nPublishedFileId;
    }

    /// <summary>
    /// Carries no fields here, while the Steamworks SDK's ItemInstalled_t names both the app and
    /// the published file that was installed.
    /// </summary>
    public struct ItemInstalled
    {
    }

    public struct RemoteStoragePublishedFileSubscribed
    {
        public uint m_nAppID;
        public ulong m_nPublishedFileId;
    }

    public struct RemoteStoragePublishedFileUnsubscribed
    {
    }

    public struct UserStatsReceived
    {
    }

    public struct P2PSessionRequest
    {
        public ulong m_steamIDRemote;
    }

    public struct P2PSessionConnectFail
    {
        public ulong m_steamIDRemote;
        public byte m_eP2PSessionError;
    }

    public struct ValidateAuthTicketResponse
    {
        public ulong m_SteamID;
        public EAuthSessionResponse m_eAuthSessionResponse;
    }

    public struct LobbyCreated
    {
    }

    public struct LobbyEnter
    {
    }

    public struct LobbyChatMsg
    {
    }

    public struct LobbyChatUpdate
    {
    }

    public struct LobbyDataUpdate
    {
    }

    public struct LobbyInvite
    {
    }

    public struct LobbyKicked
    {
    }

    public struct LobbyGameCreated
    {
    }

    public struct RequestLobbyList
    {
        public uint m_nLobbiesMatching;
    }

    public struct GameLobbyJoinRequested
    {
        public ulong m_steamIDLobby;
        public ulong m_steamIDFriend;
    }

    public struct GameRichPresenceJoinRequested
    {
    }

    public struct GameOverlayActivated
    {
    }

    public struct PersonaStateChange
    {
    }

    public struct SteamServersConnected
    {
    }

    public struct SteamServerConnectFailure
    {
        public EResult m_eResult;
    }

    public struct SteamServersDisconnected
    {
        public EResult m_eResult;
    }

    public struct SteamShutdown
    {
    }
}
