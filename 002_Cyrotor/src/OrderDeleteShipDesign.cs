/*
 * Builds an order that deletes a ship design. It carries only the design's GUID, which Pack writes
 * and Unpack reads as one 64-bit value after the base order data.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class OrderDeleteShipDesign : Order
{
	public OrderDeleteShipDesign(int empireIndex, ShipDesign shipDesign) : base(empireIndex)
	{
		// Only a null design is rejected here; the design's IsValid is not checked.
		if (shipDesign == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The ship design is not valid");
		}
		this.ShipDesignGUID = shipDesign.GUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDeleteShipDesign.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public GameEntityGUID ShipDesignGUID { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ShipDesignGUID);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipDesignGUID = reader.ReadUInt64();
	}

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderDeleteShipDesign");
}
