/*
 * Carries the result of a lobby-list request together with the I/O failure flag given by the
 * caller, both fixed once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamMatchMakingRequestLobbyListEventArgs : EventArgs
    {
        public SteamMatchMakingRequestLobbyListEventArgs(RequestLobbyList message, bool ioFailure)
        {
            this.Message = message;
            this.IoFailure = ioFailure;
        }

        public bool IoFailure { get; private set; }

        public RequestLobbyList Message { get; private set; }
    }
}
