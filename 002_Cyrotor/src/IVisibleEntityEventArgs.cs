/*
 * Base event data naming the visible entity, with a CanSendOrders flag that stays false unless the
 * two-argument constructor sets it.
 */
using System;

public class IVisibleEntityEventArgs : EventArgs
{
	public IVisibleEntity GameEntity { get; private set; }

	public bool CanSendOrders { get; private set; }

	public IVisibleEntityEventArgs(IVisibleEntity gameEntity)
	{
		this.GameEntity = gameEntity;
	}

	public IVisibleEntityEventArgs(IVisibleEntity gameEntity, bool canSendOrders) : this(gameEntity)
	{
		this.CanSendOrders = canSendOrders;
	}
}
