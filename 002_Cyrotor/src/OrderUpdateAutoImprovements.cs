/*
 * Carries automatic improvement changes for one colonized star system: GUIDs of improvements to
 * remove, GUIDs of improvements to add, and the names of improvements to add. The client supplies
 * only the star system GUID, and the three arrays are marked server read-write. Pack writes each
 * array as a count and its elements, writing a null array as 0. Unpack therefore always produces
 * non-null arrays, sized through ReadCount.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateAutoImprovements : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderUpdateAutoImprovements");

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	/// <summary>
	/// The only value the constructor sets, and the only one marked client read-write.
	/// </summary>
	[Order.Flow(Order.Control.ClientReadWrite)]
	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }
	[Order.Flow(Order.Control.ServerReadWrite)]
	public GameEntityGUID[] StarSystemImprovementsGuidToRemove { get; set; }
	[Order.Flow(Order.Control.ServerReadWrite)]
	public GameEntityGUID[] StarSystemImprovementsGuidToAdd { get; set; }
	[Order.Flow(Order.Control.ServerReadWrite)]
	public StaticString[] StarSystemImprovementsToAdd { get; set; }

	/// <summary>
	/// The three improvement arrays stay null until they are assigned. Pack tolerates that by
	/// writing a zero count for each.
	/// </summary>
	public OrderUpdateAutoImprovements(GameEntityGUID colonizedStarSystemGuid)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystemGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)ColonizedStarSystemGUID);
		// Each of the three arrays follows the same pattern: a zero count for null, otherwise the
		// length followed by each element.
		if (StarSystemImprovementsGuidToRemove == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(StarSystemImprovementsGuidToRemove.Length);
			for (int i = 0; i < StarSystemImprovementsGuidToRemove.Length; i++)
			{
				writer.Write((UInt64)StarSystemImprovementsGuidToRemove[i]);
			}
		}

		if (StarSystemImprovementsGuidToAdd == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(StarSystemImprovementsGuidToAdd.Length);
			for (int i = 0; i < StarSystemImprovementsGuidToAdd.Length; i++)
			{
				writer.Write((UInt64)StarSystemImprovementsGuidToAdd[i]);
			}
		}

		if (StarSystemImprovementsToAdd == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(StarSystemImprovementsToAdd.Length);
			for (int i = 0; i < StarSystemImprovementsToAdd.Length; i++)
			{
				writer.Write(StarSystemImprovementsToAdd[i]);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
		// Each array is sized from its count prefix, so a null array that was packed as 0 comes
		// back as an empty array.
		StarSystemImprovementsGuidToRemove = new GameEntityGUID[ReadCount(reader)];
		for (int i = 0; i < StarSystemImprovementsGuidToRemove.Length; i++)
		{
			StarSystemImprovementsGuidToRemove[i] = (GameEntityGUID)reader.ReadUInt64();
		}

		StarSystemImprovementsGuidToAdd = new GameEntityGUID[ReadCount(reader)];
		for (int i = 0; i < StarSystemImprovementsGuidToAdd.Length; i++)
		{
			StarSystemImprovementsGuidToAdd[i] = (GameEntityGUID)reader.ReadUInt64();
		}

		StarSystemImprovementsToAdd = new StaticString[ReadCount(reader)];
		for (int i = 0; i < StarSystemImprovementsToAdd.Length; i++)
		{
			StarSystemImprovementsToAdd[i] = reader.ReadString();
		}
	}

	/// <summary>
	/// On a seekable stream, rejects a count larger than the remaining bytes. For example, 16 bytes
	/// left with a count of 3 passes the check, even though three UInt64s would need 24 bytes.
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

	public override string ToString()
	{
		return string.Format("{0}, ColonizedStarSystemGUID: {1}, StarSystemImprovementsGuidToRemove: {2}, StarSystemImprovementsGuidToAdd: {3}, StarSystemImprovementsToAdd: {4}", base.ToString(), this.ColonizedStarSystemGUID, this.StarSystemImprovementsGuidToRemove, this.StarSystemImprovementsGuidToAdd, this.StarSystemImprovementsToAdd);
	}
}
