/*
 * Carries an order that spawns pirate fleets: ship amounts keyed by GUID, arrays of lair, fleet,
 * mission and ship GUIDs, descriptor names, a mission name, and the power level and index for the
 * next fleet spawn. Pack writes a presence flag after the base fields. The whole payload follows
 * only when ShipAmountsByGUID is non-null. Unpack mirrors this exactly, and every element count
 * passes through ReadCount before an array or dictionary is sized. When the flag is false, every
 * payload property keeps its current value.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnPirateFleets : Cyrotor.Unity.Game.Orders.Order
{
	public override StaticString Path
	{
		get
		{
			return OrderSpawnPirateFleets.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.AllPlayers)]
	public Dictionary<GameEntityGUID, int> ShipAmountsByGUID { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID[] LairGUIDs { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID[] FleetGUIDs { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID[] ShipGUIDs { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID[] MissionGUIDs { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public StaticString[] DescriptorNames { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public StaticString MissionName { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public StaticString NextFleetSpawnPowerLevelName { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public int NextFleetSpawnIndex { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The flag depends only on ShipAmountsByGUID. When it is set, all four GUID arrays,
		// DescriptorNames and both names are written too, so they must be non-null.
		if (this.ShipAmountsByGUID != null)
		{
			writer.Write(true);
			writer.Write(this.ShipAmountsByGUID.Count);
			foreach (KeyValuePair<GameEntityGUID, int> shipAmountEntry in this.ShipAmountsByGUID)
			{
				writer.Write((ulong)shipAmountEntry.Key);
				writer.Write(shipAmountEntry.Value);
			}
			// Unpack reads these arrays in exactly this order: lairs, fleets, missions, ships.
			// Reordering either side would shift every later field.
			this.PackGUIDs(writer, this.LairGUIDs);
			this.PackGUIDs(writer, this.FleetGUIDs);
			this.PackGUIDs(writer, this.MissionGUIDs);
			this.PackGUIDs(writer, this.ShipGUIDs);
			writer.Write(this.DescriptorNames.Length);
			for (int i = 0; i < this.DescriptorNames.Length; i++)
			{
				writer.Write(this.DescriptorNames[i]);
			}
			writer.Write(this.MissionName);
			writer.Write(this.NextFleetSpawnPowerLevelName);
			writer.Write(this.NextFleetSpawnIndex);
		}
		else
		{
			writer.Write(false);
		}
	}

	/// <summary>
	/// Writes a 32-bit length and then each GUID as an 8-byte ulong. The guids argument must not be
	/// null, because its Length is read first.
	/// </summary>
	private void PackGUIDs(BinaryWriter writer, GameEntityGUID[] guids)
	{
		writer.Write(guids.Length);
		for (int i = 0; i < guids.Length; i++)
		{
			writer.Write((ulong)guids[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader.ReadBoolean())
		{
			// Twelve bytes is one entry: an 8-byte GUID key plus a 4-byte int amount. For example,
			// 4 entries need at least 48 bytes remaining.
			int entryCount = OrderSpawnPirateFleets.ReadCount(reader, 12);
			this.ShipAmountsByGUID = new Dictionary<GameEntityGUID, int>(entryCount);
			for (int i = 0; i < entryCount; i++)
			{
				GameEntityGUID key = reader.ReadUInt64();
				int value = reader.ReadInt32();
				// Assigning through the indexer means a duplicate GUID keeps the last amount read.
				this.ShipAmountsByGUID[key] = value;
			}
			this.LairGUIDs = this.UnpackGUIDs(reader);
			this.FleetGUIDs = this.UnpackGUIDs(reader);
			this.MissionGUIDs = this.UnpackGUIDs(reader);
			this.ShipGUIDs = this.UnpackGUIDs(reader);
			// One byte per name is the smallest size, because an empty string still takes a
			// one-byte length prefix.
			this.DescriptorNames = new StaticString[OrderSpawnPirateFleets.ReadCount(reader, 1)];
			for (int j = 0; j < this.DescriptorNames.Length; j++)
			{
				this.DescriptorNames[j] = reader.ReadString();
			}
			this.MissionName = reader.ReadString();
			this.NextFleetSpawnPowerLevelName = reader.ReadString();
			this.NextFleetSpawnIndex = reader.ReadInt32();
		}
	}

	/// <summary>
	/// The reverse of PackGUIDs. It checks the count at 8 bytes per GUID, then fills a fresh array.
	/// A count of zero gives an empty array, not null.
	/// </summary>
	private GameEntityGUID[] UnpackGUIDs(BinaryReader reader)
	{
		GameEntityGUID[] unpackedGuids = new GameEntityGUID[OrderSpawnPirateFleets.ReadCount(reader, 8)];
		for (int i = 0; i < unpackedGuids.Length; i++)
		{
			unpackedGuids[i] = reader.ReadUInt64();
		}
		return unpackedGuids;
	}

	/// <summary>
	/// Rejects a negative count. On a seekable stream, it also rejects a count times minElementSize
	/// that is larger than the remaining bytes. The product is computed as long, so a large count
	/// cannot wrap to a small value.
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

	public static StaticString AuthenticationPath = "GameServer/OrderSpawnPirateFleets";
}
