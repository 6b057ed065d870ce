namespace Cyrotor.Unity.Steam
{
    using System;
    using System.Collections;
    using Cyrotor.Interop.Steamworks;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The game's view of the Steam client, game server and lobbies. It answers through the Steam
    /// API that the bootloader started: while Steam is not running, IsSteamRunning is false, the
    /// interfaces are null and no callback ever comes.
    /// </summary>
    public class SteamManager : Manager, ISteamService, ISteamServerService, ISteamClientService, ISteamMatchMakingService
    {
        public event EventHandler<SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;

        public event EventHandler<SteamShutdownEventArgs> SteamShutdown;

        public event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

        public event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

        public event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;

        public event EventHandler<ValidateAuthTicketResponseEventArgs> ValidateAuthTicketResponse;

        public event EventHandler<P2PSessionConnectFailEventArgs> ServerP2PSessionConnectFail;

        public event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;

        public event EventHandler<P2PSessionConnectFailEventArgs> ClientP2PSessionConnectFail;

        public event EventHandler<P2PSessionRequestEventArgs> ClientP2PSessionRequest;

        public event EventHandler<SteamMatchMakingRequestLobbyListEventArgs> SteamMatchMakingRequestLobbyList;

        public bool IsSteamRunning
        {
            get { return SteamAPI.IsSteamRunning; }
        }

        public SteamApps SteamApps
        {
            get { return SteamAPI.SteamApps; }
        }

        public SteamFriends SteamFriends
        {
            get { return SteamAPI.SteamFriends; }
        }

        public SteamUser SteamUser
        {
            get { return SteamAPI.SteamUser; }
        }

        public SteamMatchMaking SteamMatchMaking
        {
            get { return SteamAPI.SteamMatchMaking; }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            if (!this.IsSteamRunning)
            {
                Diagnostics.LogWarning("[Steam] Steam is not running: its services answer without it.");
            }

            Services.AddService<ISteamService>(this);
            Services.AddService<ISteamServerService>(this);
            Services.AddService<ISteamClientService>(this);
            Services.AddService<ISteamMatchMakingService>(this);
        }

        /// <summary>
        /// The result of a lobby list request comes as a Steam callback; without Steam no request
        /// is made and none comes.
        /// </summary>
        public void RegisterRequestLobbyListCallback(ulong steamAPICall)
        {
            if (!this.IsSteamRunning || steamAPICall == 0UL)
            {
                Diagnostics.LogWarning("[Steam] Steam is not running: no lobby list.");
            }
        }

        protected override void Releasing()
        {
            base.Releasing();

            if (this.SteamShutdown != null)
            {
                this.SteamShutdown(this, new SteamShutdownEventArgs());
            }
        }
    }
}
