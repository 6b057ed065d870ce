/*
 * Sends a player's orders to the server through a game interface, each wrapped in a post-order
 * message. Every overload does nothing unless the base PlayerID is set. The tracing overloads
 * register the order with the interface, with an optional handler, before the message is sent.
 */
using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

public class PlayerController : Cyrotor.Unity.Game.PlayerController
{
    public PlayerController(IGameInterface gameInterface)
    {
        if (gameInterface == null)
        {
            // A controller can't exist without an interface, because every PostOrder sends through
            // it.
            throw new ArgumentNullException("gameInterface", "The game interface argument must not be null.");
        }
        this.GameInterface = gameInterface;
    }

    public IGameInterface GameInterface { get; private set; }

    public void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        // A null or empty PlayerID turns the call into a silent no-op, and no message is sent.
        if (!string.IsNullOrEmpty(base.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }

    public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, EventHandler<TicketRaisedEventArgs> eventHandler)
    {
        if (!string.IsNullOrEmpty(base.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            Ticket ticket;
            // The ticket from Trace is discarded once this call returns.
            this.GameInterface.Trace(order, out ticket, eventHandler);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }

    public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null)
    {
        // The ticket stays null when no PlayerID is set.
        ticket = null;
        if (!string.IsNullOrEmpty(base.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            this.GameInterface.Trace(order, out ticket, eventHandler);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }
}
