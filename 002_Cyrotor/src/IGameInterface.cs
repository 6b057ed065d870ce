/*
 * Common contract for a game endpoint. It exposes a Game, a finite state with a change event, and
 * the user's SteamID, plus calls to post state changes, send a message to the server, and trace an
 * order.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

public interface IGameInterface
{
    event EventHandler<FiniteStateChangeEventArgs> StateChange;

    Game Game { get; }
    FiniteState CurrentState { get; }

    SteamID SteamIDUser { get; }

    void PostStateChange(Type type, params object[] parameters);
    void SendMessageToServer (ref Message message);
    /// <summary>
    /// The event handler defaults to null, and the ticket comes back as an out parameter.
    /// </summary>
    void Trace(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null);
}
