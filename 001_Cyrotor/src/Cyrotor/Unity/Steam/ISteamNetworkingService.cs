/*
 * A service contract whose implementers raise one event for messages received as a game server and
 * another for other received messages. They also let callers register or unregister message
 * classes by type, each with a parameterless constructor.
 */
namespace Cyrotor.Unity.Steam
{
    using System;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Messaging;

    /// <summary>
    /// The game's messages over Steam's peer-to-peer networking.
    /// </summary>
    public interface ISteamNetworkingService : IService
    {
        event EventHandler<SteamNetworkingMessageReceivedEventArgs> GameServerMessageReceived;

        event EventHandler<SteamNetworkingMessageReceivedEventArgs> MessageReceived;

        void RegisterMessageClass<T>() where T : Message, new();

        void UnregisterMessageClass<T>() where T : Message, new();
    }
}
