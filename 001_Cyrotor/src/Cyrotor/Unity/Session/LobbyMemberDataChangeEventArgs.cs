/*
 * Event data for a change to one lobby member's data, naming that member by SteamID, set once in
 * the constructor.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;
    
    public class LobbyMemberDataChangeEventArgs : EventArgs
    {
        public LobbyMemberDataChangeEventArgs(SteamID steamIDMember)
        {
            this.SteamIDMember = steamIDMember;
        }

        public SteamID SteamIDMember { get; private set; }
    }
}
