/*
 * Event data for a lobby chat message: the text and the sender's SteamID. The sender can be given
 * as a SteamID or as a raw 64-bit value, which is wrapped in a SteamID. The parameterless
 * constructor leaves both unset.
 */
namespace Cyrotor.Unity.Session
{
    using System;
    using Cyrotor.Interop.Steamworks;

    public class LobbyChatMessageEventArgs : EventArgs
    {
        public LobbyChatMessageEventArgs() { }

        public LobbyChatMessageEventArgs(string message, SteamID steamIDUser)
        {
            this.Message = message;
            this.SteamIDUser = steamIDUser;
        }

        public LobbyChatMessageEventArgs(string message, ulong steamIDUser)
        {
            this.Message = message;
            this.SteamIDUser = new SteamID(steamIDUser);
        }

        public string Message { get; private set; }

        public SteamID SteamIDUser { get; private set; }
    }
}
