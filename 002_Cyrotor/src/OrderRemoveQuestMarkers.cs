/*
 * Carries an array of quest marker GUIDs for removal, serialized as a count followed by one ulong
 * each. Unpack checks the count with ReadCount before allocating, so a negative or oversized count
 * throws InvalidDataException instead of creating an array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveQuestMarkers : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRemoveQuestMarkers";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.OnlyDistributed)]
	public GameEntityGUID[] GUIDs { get; set; }

	public OrderRemoveQuestMarkers(GameEntityGUID[] guids)
	{
		GUIDs = guids;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(GUIDs.Length);
		for (int i = 0; i < GUIDs.Length; i++)
		{
			writer.Write((ulong)GUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int count = ReadCount(reader, sizeof(ulong));
		GUIDs = new GameEntityGUID[count];
		for (int i = 0; i < count; i++)
		{
			GUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	/// <summary>
	/// The same bound applies here: with 24 bytes left and 8-byte elements, the count can be at
	/// most 3.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize))
		{
			throw new InvalidDataException("Invalid element count.");
		}
		return count;
	}
}
