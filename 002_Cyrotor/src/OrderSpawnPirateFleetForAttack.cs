/*
 * Carries an order that spawns a pirate fleet at a node position, tagged with an empire index and
 * an action id, plus an optional block that describes the fleet. Pack writes the fixed fields and
 * then a boolean flag. When ShipAmountsByName is set, the ship amounts, the fleet and mission
 * GUIDs, the ship GUIDs and the descriptor names follow the flag; otherwise nothing follows.
 * Unpack reads the same layout and passes every element count through ReadCount before it
 * allocates. A negative or oversized count therefore raises EndOfStreamException instead of sizing
 * an array from it.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnPirateFleetForAttack : Cyrotor.Unity.Game.Orders.Order
{
	public override StaticString Path
	{
		get
		{
			return OrderSpawnPirateFleetForAttack.AuthenticationPath;
		}
	}

	/// <summary>
	/// This constructor does not pass the index to a base constructor. The value is kept here and
	/// written right after the base fields.
	/// </summary>
	public int EmpireIndex { get; set; }

	public ulong ActionId { get; set; }

	public NodePosition NodePosition { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID FleetGUID { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID MissionGUID { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public Dictionary<StaticString, int> ShipAmountsByName { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID[] ShipGUIDs { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public StaticString[] DescriptorNames { get; set; }

	public OrderSpawnPirateFleetForAttack(int empireIndex, ulong actionId, NodePosition nodePosition)
	{
		this.EmpireIndex = empireIndex;
		this.ActionId = actionId;
		this.NodePosition = nodePosition;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.ActionId);
		global::NodePosition.Serialize(writer, this.NodePosition);
		// Only ShipAmountsByName decides the flag. Once it is non-null, ShipGUIDs and
		// DescriptorNames are read for their lengths as well, so they must also be set.
		if (this.ShipAmountsByName != null)
		{
			writer.Write(true);
			writer.Write(this.ShipAmountsByName.Count);
			foreach (KeyValuePair<StaticString, int> shipAmount in this.ShipAmountsByName)
			{
				writer.Write(shipAmount.Key);
				writer.Write(shipAmount.Value);
			}
			writer.Write((ulong)this.FleetGUID);
			writer.Write((ulong)this.MissionGUID);
			writer.Write(this.ShipGUIDs.Length);
			for (int i = 0; i < this.ShipGUIDs.Length; i++)
			{
				writer.Write((ulong)this.ShipGUIDs[i]);
			}
			writer.Write(this.DescriptorNames.Length);
			for (int j = 0; j < this.DescriptorNames.Length; j++)
			{
				writer.Write(this.DescriptorNames[j]);
			}
		}
		else
		{
			writer.Write(false);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ActionId = reader.ReadUInt64();
		this.NodePosition = global::NodePosition.Deserialize(reader);
		if (reader.ReadBoolean())
		{
			// Five bytes is the smallest possible entry: a one-byte length prefix for an empty
			// name plus a 4-byte int. For example, a count of 10 needs at least 50 bytes left in
			// the stream.
			int shipTypeCount = OrderSpawnPirateFleetForAttack.ReadCount(reader, 5);
			this.ShipAmountsByName = new Dictionary<StaticString, int>(shipTypeCount);
			for (int i = 0; i < shipTypeCount; i++)
			{
				StaticString key = reader.ReadString();
				int value = reader.ReadInt32();
				// Assigning through the indexer means a repeated name overwrites the earlier
				// amount rather than throwing.
				this.ShipAmountsByName[key] = value;
			}
			this.FleetGUID = reader.ReadUInt64();
			this.MissionGUID = reader.ReadUInt64();
			this.ShipGUIDs = new GameEntityGUID[OrderSpawnPirateFleetForAttack.ReadCount(reader, 8)];
			for (int j = 0; j < this.ShipGUIDs.Length; j++)
			{
				this.ShipGUIDs[j] = reader.ReadUInt64();
			}
			this.DescriptorNames = new StaticString[OrderSpawnPirateFleetForAttack.ReadCount(reader, 1)];
			for (int k = 0; k < this.DescriptorNames.Length; k++)
			{
				this.DescriptorNames[k] = reader.ReadString();
			}
		}
	}

	/// <summary>
	/// Reads a 32-bit count and rejects it if it is negative. On a seekable stream, it also rejects
	/// a count whose minimum byte size exceeds the bytes left. The multiply is done in long so it
	/// cannot wrap: 1,000,000,000 × 8 would overflow an int. For example, count 3 with size 8 and
	/// 20 bytes left gives 24 &gt; 20, so it throws. Non-seekable streams get only the negative
	/// check.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && (long)count * minElementSize > stream.Length - stream.Position))
		{
			throw new EndOfStreamException("Element count exceeds the remaining data.");
		}
		return count;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderSpawnPirateFleetForAttack";
}
