/*
 * Updates a pirate phantom garrison: ship counts by name, a fleet GUID, ship GUIDs and descriptor
 * names, all of them server-set. Pack starts with a presence flag. Only when the dictionary is
 * non-null does it write the dictionary, the fleet GUID and both arrays. Unpack mirrors this,
 * returning early on false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdatePiratePhantomGarrison : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderUpdatePiratePhantomGarrison");

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerReadWrite)]
	public Dictionary<StaticString, int> ShipAmountsByName { get; set; }

	[Order.Flow(Order.Control.ServerReadWrite)]
	public GameEntityGUID FleetGUID { get; set; }

	[Order.Flow(Order.Control.ServerReadWrite)]
	public GameEntityGUID[] ShipGUIDs { get; set; }

	[Order.Flow(Order.Control.ServerReadWrite)]
	public StaticString[] DescriptorNames { get; set; }

	public OrderUpdatePiratePhantomGarrison()
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// When the dictionary is null, only false is written, and the fleet and both arrays are
		// not sent. When the dictionary is set, ShipGUIDs and DescriptorNames must also be
		// non-null.
		if (ShipAmountsByName == null)
		{
			writer.Write(false);
		}
		else
		{
			writer.Write(true);
			writer.Write(ShipAmountsByName.Count);
			foreach (KeyValuePair<StaticString, int> item in ShipAmountsByName)
			{
				writer.Write(item.Key);
				writer.Write(item.Value);
			}
			
			// The fleet GUID is written only inside the present branch, between the dictionary and
			// the ship GUIDs.
			writer.Write((UInt64)FleetGUID);

			writer.Write(ShipGUIDs.Length);
			for (int i = 0; i < ShipGUIDs.Length; i++)
			{
				writer.Write((UInt64)ShipGUIDs[i]);
			}

			writer.Write(DescriptorNames.Length);
			for (int i = 0; i < DescriptorNames.Length; i++)
			{
				writer.Write(DescriptorNames[i]);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// On false, the method returns and leaves the properties as they were before Unpack.
		if (!reader.ReadBoolean())
		{
			return;
		}
		int count = ReadCount(reader);
		ShipAmountsByName = new Dictionary<StaticString, int>(count);
		for (int i = 0; i < count; i++)
		{
			StaticString item = reader.ReadString();
			int value = reader.ReadInt32();
			// Indexer assignment means a duplicate name keeps the last value read instead of
			// throwing, as Add would.
			ShipAmountsByName[item] = value;
		}

		FleetGUID = (GameEntityGUID)reader.ReadUInt64();

		ShipGUIDs = new GameEntityGUID[ReadCount(reader)];
		for (int i = 0; i < ShipGUIDs.Length; i++)
		{
			ShipGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}

		DescriptorNames = new StaticString[ReadCount(reader)];
		for (int i = 0; i < DescriptorNames.Length; i++)
		{
			DescriptorNames[i] = reader.ReadString();
		}
	}

	/// <summary>
	/// On a seekable stream, rejects a count larger than the remaining bytes. For example, 10 bytes
	/// left with a count of 12 throws EndOfStreamException.
	/// </summary>
	private static int ReadCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && count > stream.Length - stream.Position)
		{
			throw new EndOfStreamException();
		}
		return count;
	}
}
