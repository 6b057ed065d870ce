/*
 * Carries an order to move garrison ships into new fleets, across the network and back. The poster
 * supplies the garrison, the ship GUIDs and the node position. Fleets stays empty until it is
 * filled later. Pack writes the base fields, then the garrison, the ship list, the position, and
 * finally the fleet list. Unpack reads them back in exactly that order. Each FleetDescription
 * reads and writes its own part of the stream.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Moves ships out of a garrison into as many new fleets as their command points need. The
/// preprocessor splits them into fleet descriptions, which the processor creates.
/// </summary>
public class OrderCreateFleetsFromGarrison : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleetsFromGarrison";

	public OrderCreateFleetsFromGarrison(int empireIndex, GameEntityGUID garrisonGUID, GameEntityGUID[] shipGUIDs, NodePosition position) : base(empireIndex)
	{
		this.GarrisonGUID = garrisonGUID;
		// A null ship list becomes an empty array, so Pack and ToString can always read its
		// Length.
		this.ShipGUIDs = shipGUIDs ?? new GameEntityGUID[0];
		this.Position = position;
	}

	public override StaticString Path
	{
		get { return OrderCreateFleetsFromGarrison.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID GarrisonGUID { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID[] ShipGUIDs { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public NodePosition Position { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public OrderCreateFleetsFromGarrison.FleetDescription[] Fleets { get; set; }

	/// <summary>
	/// A null Fleets goes out as -1 and comes back null, which tells the processor that the
	/// preprocessor did not succeed.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GarrisonGUID);
		// Each GUID list is written as an Int32 count followed by that many GUIDs. For example,
		// two ships write 2 and then both GUIDs.
		writer.Write(this.ShipGUIDs.Length);
		for (int i = 0; i < this.ShipGUIDs.Length; i++)
		{
			writer.Write(this.ShipGUIDs[i]);
		}
		NodePosition.Serialize(writer, this.Position);
		// An empty Fleets array writes 0 and comes back as an empty array, not null. Only null
		// maps to -1.
		writer.Write((this.Fleets != null) ? this.Fleets.Length : -1);
		if (this.Fleets != null)
		{
			for (int i = 0; i < this.Fleets.Length; i++)
			{
				this.Fleets[i].Serialize(writer);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GarrisonGUID = reader.ReadUInt64();
		this.ShipGUIDs = new GameEntityGUID[reader.ReadInt32()];
		for (int i = 0; i < this.ShipGUIDs.Length; i++)
		{
			this.ShipGUIDs[i] = reader.ReadUInt64();
		}
		this.Position = NodePosition.Deserialize(reader);
		int count = reader.ReadInt32();
		this.Fleets = null;
		// Any negative count, not just -1, leaves Fleets null. A count of zero gives an empty
		// array.
		if (count >= 0)
		{
			this.Fleets = new OrderCreateFleetsFromGarrison.FleetDescription[count];
			for (int i = 0; i < count; i++)
			{
				// This reads from the shared stream, so its field order must match
				// FleetDescription.Serialize.
				this.Fleets[i] = new OrderCreateFleetsFromGarrison.FleetDescription(reader);
			}
		}
	}

	public override string ToString()
	{
		return string.Format("{0}: garrison {1}, {2} ships at {3}", base.ToString(), this.GarrisonGUID, this.ShipGUIDs.Length, this.Position);
	}

	/// <summary>
	/// A fleet to create and the ships that move into it.
	/// </summary>
	public class FleetDescription
	{
		public FleetDescription(GameEntityGUID fleetGUID, GameEntityGUID[] shipGUIDs)
		{
			this.FleetGUID = fleetGUID;
			this.ShipGUIDs = shipGUIDs;
		}

		public FleetDescription(BinaryReader reader)
		{
			this.FleetGUID = reader.ReadUInt64();
			this.ShipGUIDs = new GameEntityGUID[reader.ReadInt32()];
			for (int i = 0; i < this.ShipGUIDs.Length; i++)
			{
				this.ShipGUIDs[i] = reader.ReadUInt64();
			}
		}

		public GameEntityGUID FleetGUID { get; private set; }

		public GameEntityGUID[] ShipGUIDs { get; private set; }

		/// <summary>
		/// Writes the fleet GUID, the ship count, then the ship GUIDs, which is the order the
		/// reader constructor expects.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write(this.FleetGUID);
			writer.Write(this.ShipGUIDs.Length);
			for (int i = 0; i < this.ShipGUIDs.Length; i++)
			{
				writer.Write(this.ShipGUIDs[i]);
			}
		}
	}
}
