/*
 * Event data for a lobby owner change, carrying the lobby's SteamID and the owner's SteamID, both
 * set once in the constructor.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;
    
    public class LobbyOwnerChangeEventArgs : EventArgs
    {
        public LobbyOwnerChangeEventArgs(SteamID steamIDLobby, SteamID steamIDLobbyOwner)
        {
            this.SteamIDLobby = steamIDLobby;
            this.SteamIDLobbyOwner = steamIDLobbyOwner;
        }

        public SteamID SteamIDLobby { get; private set; }

        public SteamID SteamIDLobbyOwner { get; private set; }
    }
}
