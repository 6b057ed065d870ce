/*
 * Asks for a number of ships of one design model and level to be put on the market for an empire.
 * The constructor keeps only the design's model number plus the level and count, and starts the
 * UID and ship GUID arrays empty; these are filled later through public setters. Pack writes the
 * four scalars, then each array as a length followed by its items. Unpack rebuilds them in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPutShipOnMarket : Cyrotor.Unity.Game.Orders.Order
{
	public OrderPutShipOnMarket(int empireIndex, ShipDesign shipDesign, int level, int count)
	{
		this.EmpireIndex = empireIndex;
		this.ShipDesignModel = shipDesign.Model;
		this.Level = level;
		this.Count = count;
		// Pack reads both arrays' Length without a null check, so these empty arrays keep a newly
		// built order packable. Whatever later replaces them must not be null.
		this.UIDs = new ulong[0];
		this.ShipGUIDs = new GameEntityGUID[0];
	}

	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderPutShipOnMarket";

	public override StaticString Path
	{
		get
		{
			return OrderPutShipOnMarket.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public int EmpireIndex { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public uint ShipDesignModel { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public int Level { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public int Count { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public ulong[] UIDs { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID[] ShipGUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.ShipDesignModel);
		writer.Write(this.Level);
		writer.Write(this.Count);
		writer.Write(this.UIDs.Length);
		for (int i = 0; i < this.UIDs.Length; i++)
		{
			writer.Write(this.UIDs[i]);
		}
		writer.Write(this.ShipGUIDs.Length);
		for (int i = 0; i < this.ShipGUIDs.Length; i++)
		{
			writer.Write(this.ShipGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ShipDesignModel = reader.ReadUInt32();
		this.Level = reader.ReadInt32();
		this.Count = reader.ReadInt32();
		// Each array is length-prefixed: two UIDs pack as 2, uid, uid. An empty array packs as a
		// lone 0 and unpacks to an empty array.
		int uidCount = reader.ReadInt32();
		List<ulong> uids = new List<ulong>();
		for (int i = 0; i < uidCount; i++)
		{
			uids.Add(reader.ReadUInt64());
		}
		this.UIDs = uids.ToArray();
		int shipCount = reader.ReadInt32();
		List<GameEntityGUID> shipGUIDs = new List<GameEntityGUID>();
		for (int i = 0; i < shipCount; i++)
		{
			shipGUIDs.Add(reader.ReadUInt64());
		}
		this.ShipGUIDs = shipGUIDs.ToArray();
	}
}
