/*
 * Extends IGameInterface and IDisposable with state-change requests, messages to clients, and a
 * disconnect call.
 */
using System;
using Cyrotor.Unity.Messaging;

public interface IGameServer : IGameInterface, IDisposable
{
    void RequestStateChange(Type type, params object[] parameters);
    void SendMessageToClients(ref Message message);

    void Disconnect();
}
