/*
 * Describes an order that starts a marketplace event by name and carries its duration. Pack and
 * Unpack move the name and then the 32-bit duration after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderStartMarketplaceEvent : Cyrotor.Unity.Game.Orders.Order
{
	public override StaticString Path
	{
		get
		{
			return OrderStartMarketplaceEvent.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public StaticString EventName { get; private set; }

	/// <summary>
	/// The constructor does not set this, so it stays 0 until assigned. It is packed and unpacked
	/// with the name.
	/// </summary>
	[Order.Flow(Order.Control.AllPlayers)]
	public int Duration { get; set; }

	public OrderStartMarketplaceEvent(StaticString eventName)
	{
		this.EventName = eventName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EventName);
		writer.Write(this.Duration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EventName = reader.ReadString();
		this.Duration = reader.ReadInt32();
	}

	public static StaticString AuthenticationPath = "GameClient/OrderStartMarketplaceEvent";
}
