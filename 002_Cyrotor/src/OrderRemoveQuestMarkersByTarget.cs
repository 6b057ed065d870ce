/*
 * Carries the GUIDs of targets whose quest markers are removed. It is serialized as a count plus
 * one ulong per target, and Unpack reads the count back through a bounds check.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveQuestMarkersByTarget : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRemoveQuestMarkersByTarget";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.OnlyDistributed)]
	public GameEntityGUID[] TargetGUIDs { get; set; }

	public OrderRemoveQuestMarkersByTarget(GameEntityGUID[] targetGUIDs)
	{
		TargetGUIDs = targetGUIDs;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(TargetGUIDs.Length);
		for (int i = 0; i < TargetGUIDs.Length; i++)
		{
			writer.Write((ulong)TargetGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int targetCount = ReadCount(reader, sizeof(ulong));
		TargetGUIDs = new GameEntityGUID[targetCount];
		for (int i = 0; i < targetCount; i++)
		{
			TargetGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Throws InvalidDataException for a negative count, or, when the stream can seek, for a count
	/// above the remaining bytes divided by elementSize. With 17 bytes left and 8-byte GUIDs,
	/// integer division caps the count at 2.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int elementCount = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (elementCount < 0 || (stream.CanSeek && elementCount > (stream.Length - stream.Position) / elementSize))
		{
			throw new InvalidDataException("Invalid element count.");
		}
		return elementCount;
	}
}
