/*
 * Builds an order that creates a ship from a design inside a garrison, and carries only three
 * entity GUIDs. Pack writes the new ship's GUID, then the design's, then the garrison's, each as a
 * 64-bit value after the base order data. Unpack reads them in that same fixed sequence.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class OrderCreateShip : Order
{
	public OrderCreateShip(int empireIndex, ShipDesign shipDesign, Garrison garrison) : base(empireIndex)
	{
		// The new ship's GUID starts as Zero and is filled in later through its public setter or
		// by Unpack.
		this.ShipGUID = GameEntityGUID.Zero;
		this.ShipDesignGUID = shipDesign.GUID;
		this.GarrisonGUID = garrison.GUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateShip.AuthenticationPath;
		}
	}

	[Flow(Order.Control.CatastrophicSession)]
	public GameEntityGUID ShipGUID { get; set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public GameEntityGUID ShipDesignGUID { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public GameEntityGUID GarrisonGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ShipGUID);
		writer.Write((ulong)this.ShipDesignGUID);
		writer.Write((ulong)this.GarrisonGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipGUID = reader.ReadUInt64();
		this.ShipDesignGUID = reader.ReadUInt64();
		this.GarrisonGUID = reader.ReadUInt64();
	}

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderCreateShip");
}
