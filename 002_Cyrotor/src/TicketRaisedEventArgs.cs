/*
 * Event data that Ticket.Raise passes to its handler, carrying the ticket's order and the response
 * it was raised with.
 */
using System;
using Cyrotor.Unity.Game.Orders;

public class TicketRaisedEventArgs : EventArgs
{
	public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

	public PostOrderResponse Result { get; private set; }

	public TicketRaisedEventArgs(Cyrotor.Unity.Game.Orders.Order order, PostOrderResponse result)
	{
		this.Order = order;
		this.Result = result;
	}
}
