namespace Cyrotor.Unity.Steam
{
    using System;
    using Cyrotor.Interop.Steamworks;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The Steam client as the game sees it; its interfaces are null while Steam is not running.
    /// </summary>
    public interface ISteamService : IService
    {
        event EventHandler<SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;

        event EventHandler<SteamShutdownEventArgs> SteamShutdown;

        bool IsSteamRunning { get; }

        SteamApps SteamApps { get; }

        SteamFriends SteamFriends { get; }

        SteamUser SteamUser { get; }
    }
}
