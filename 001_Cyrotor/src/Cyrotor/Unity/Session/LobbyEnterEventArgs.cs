/*
 * Event data for entering a lobby, carrying the lobby's SteamID, which is set once in the
 * constructor.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;

    public class LobbyEnterEventArgs : EventArgs
    {
        public LobbyEnterEventArgs(SteamID steamIDLobby)
        {
            this.SteamIDLobby = steamIDLobby;
        }

        public SteamID SteamIDLobby { get; private set; }
    }
}
