namespace Cyrotor.Unity.Steam
{
    using System;
    using Cyrotor.Interop.Steamworks;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// Steam's lobbies; SteamMatchMaking is null while Steam is not running.
    /// </summary>
    public interface ISteamMatchMakingService : IService
    {
        event EventHandler<SteamMatchMakingRequestLobbyListEventArgs> SteamMatchMakingRequestLobbyList;

        SteamMatchMaking SteamMatchMaking { get; }

        void RegisterRequestLobbyListCallback(ulong steamAPICall);
    }
}
