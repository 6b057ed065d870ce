namespace Cyrotor.Unity.Steam
{
    using System;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The callbacks of the Steam client that concern the game's peers.
    /// </summary>
    public interface ISteamClientService : IService
    {
        event EventHandler<P2PSessionConnectFailEventArgs> ClientP2PSessionConnectFail;

        event EventHandler<P2PSessionRequestEventArgs> ClientP2PSessionRequest;
    }
}
