/*
 * Asks for a named resource to be put on the market. The constructor sets only the name; Quantity
 * and UID are assigned afterwards through public setters and serialized in name, quantity, UID
 * order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPutResourceOnMarket : Cyrotor.Unity.Game.Orders.Order
{
	public OrderPutResourceOnMarket(StaticString resourceName)
	{
		this.ResourceName = resourceName;
	}

	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderPutResourceOnMarket";

	public override StaticString Path
	{
		get
		{
			return OrderPutResourceOnMarket.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString ResourceName { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public int Quantity { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public ulong UID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ResourceName);
		writer.Write(this.Quantity);
		writer.Write(this.UID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Reads in the order Pack writes. The ulong UID comes last and is read with ReadUInt64 to
		// match its eight bytes.
		this.ResourceName = reader.ReadString();
		this.Quantity = reader.ReadInt32();
		this.UID = reader.ReadUInt64();
	}
}
