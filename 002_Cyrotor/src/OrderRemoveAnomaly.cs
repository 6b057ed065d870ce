/*
 * Carries an anomaly definition name and an array of target GUIDs to remove it from. The order is
 * serialized as the name, then a count, then one ulong per target. Unpack validates the count
 * through ReadCount before it allocates the array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveAnomaly : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRemoveAnomaly";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.OnlyDistributed)]
	public StaticString AnomalyDefinitionName { get; private set; }

	[Flow(Control.OnlyDistributed)]
	public GameEntityGUID[] Targets { get; private set; }

	public OrderRemoveAnomaly(StaticString anomalyDefinitionName, GameEntityGUID[] targets)
	{
		Targets = targets;
		AnomalyDefinitionName = anomalyDefinitionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)AnomalyDefinitionName);
		// The count prefix lets Unpack size the array before it reads the GUIDs.
		writer.Write(Targets.Length);
		for (int i = 0; i < Targets.Length; i++)
		{
			writer.Write((ulong)Targets[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		AnomalyDefinitionName = (StaticString)reader.ReadString();
		int targetCount = ReadCount(reader, sizeof(ulong));
		Targets = new GameEntityGUID[targetCount];
		for (int i = 0; i < Targets.Length; i++)
		{
			Targets[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Rejects a negative count, and on a seekable stream any count larger than the remaining bytes
	/// divided by elementSize; for example, 20 bytes left with 8-byte elements allows at most 2.
	/// Non-seekable streams get only the negative check.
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
