/*
 * A service contract made only of events, which implementers raise and listeners subscribe to. The
 * events cover peer-to-peer session requests and connection failures on the server, connecting to,
 * failing to connect to and disconnecting from Steam's servers, and auth ticket validation
 * responses.
 */
namespace Cyrotor.Unity.Steam
{
    using System;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The callbacks of the Steam game server.
    /// </summary>
    public interface ISteamServerService : IService
    {
        event EventHandler<P2PSessionConnectFailEventArgs> ServerP2PSessionConnectFail;

        event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;

        event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

        event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

        event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;

        event EventHandler<ValidateAuthTicketResponseEventArgs> ValidateAuthTicketResponse;
    }
}
