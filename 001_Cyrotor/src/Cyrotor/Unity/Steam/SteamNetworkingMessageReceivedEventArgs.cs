/*
 * Immutable event data that pairs a received Message with the SteamID of its sender, raised by
 * SteamNetworkingManager for both client and game-server packets.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;
using System;

namespace Cyrotor.Unity.Steam
{
    public class SteamNetworkingMessageReceivedEventArgs : EventArgs
    {
        public SteamNetworkingMessageReceivedEventArgs(Message message, SteamID steamIDRemote)
        {
            this.Message = message;
            this.SteamIDRemote = steamIDRemote;
        }

        public Message Message { get; private set; }

        public SteamID SteamIDRemote { get; private set; }
    }
}
