/*
 * Tracks an order that has been posted. Creating a ticket stamps the order with the next number
 * from a shared static counter, and Raise records the response and notifies an optional handler.
 * The response reads Success until Raise overwrites it.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class Ticket
{
	private static ulong counter = 0uL;

	private static object token = new object();

	public bool Raised { get; private set; }

	public PostOrderResponse PostOrderResponse { get; set; }

	private EventHandler<TicketRaisedEventArgs> EventHandler { get; set; }

	public Cyrotor.Unity.Game.Orders.Order Order { get; set; }

	public Ticket(Cyrotor.Unity.Game.Orders.Order order)
	{
		this.Order = order;
		lock (Ticket.token)
		{
			// The lock makes the increment and the assignment a single step across threads; the
			// first ticket after a reset to 0 gets number 1.
			this.Order.TicketNumber = Ticket.counter += 1uL;
		}
		this.PostOrderResponse = PostOrderResponse.Success;
	}

	public Ticket(Cyrotor.Unity.Game.Orders.Order order, EventHandler<TicketRaisedEventArgs> eventHandler) : this(order)
	{
		this.EventHandler = eventHandler;
	}

	/// <summary>
	/// Sets the counter so that the next ticket is numbered value plus one.
	/// </summary>
	public static void ResetCounter(ulong value = 0uL)
	{
		lock (Ticket.token)
		{
			Ticket.counter = value;
		}
	}

	public void Raise(PostOrderResponse response)
	{
		this.Raised = true;
		this.PostOrderResponse = response;
		if (this.EventHandler != null)
		{
			try
			{
				this.EventHandler(this, new TicketRaisedEventArgs(this.Order, response));
			}
			catch (Exception exception)
			{
				Diagnostics.LogException(exception);
			}
		}
	}
}
