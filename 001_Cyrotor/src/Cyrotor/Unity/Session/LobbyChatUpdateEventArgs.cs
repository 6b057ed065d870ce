/*
 * Event data for a lobby chat membership update. It holds the lobby, the member whose state
 * changed, the member who made the change and the kind of change. All four are set once in the
 * constructor and cannot be changed afterwards.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;

    public class LobbyChatUpdateEventArgs : EventArgs
    {
        public LobbyChatUpdateEventArgs(SteamID steamIDLobby, SteamID steamIDUserChanged, SteamID steamIDMakingChanges, LobbyChatUpdateStateChange chatMemberStateChange)
        {
            this.SteamIDLobby = steamIDLobby;
            this.SteamIDUserChanged = steamIDUserChanged;
            this.SteamIDMakingChanges = steamIDMakingChanges;
            this.ChatMemberStateChange = chatMemberStateChange;
        }

        public LobbyChatUpdateStateChange ChatMemberStateChange { get; private set; }

        public SteamID SteamIDLobby { get; private set; }
        public SteamID SteamIDMakingChanges { get; private set; }
        public SteamID SteamIDUserChanged { get; private set; }
    }
}
