/*
 * Describes an order that starts a minigame, given its GUID, definition name and the node
 * positions it covers. Pack writes the GUID, the name, a count and each position. Unpack reads
 * them back and checks the count before allocating the array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderStartMinigame : Cyrotor.Unity.Game.Orders.Order
{
	public override StaticString Path
	{
		get
		{
			return OrderStartMinigame.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public GameEntityGUID MinigameGUID { get; private set; }

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public StaticString DefinitionName { get; private set; }

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public NodePosition[] NodePositions { get; private set; }

	public OrderStartMinigame(GameEntityGUID minigameGUID, StaticString definition, NodePosition[] nodePositions)
	{
		this.MinigameGUID = minigameGUID;
		this.DefinitionName = definition;
		// The array is stored as given, not copied. Pack needs it to be non-null, because it reads
		// Length.
		this.NodePositions = nodePositions;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.MinigameGUID);
		writer.Write(this.DefinitionName);
		// The length is written before the elements, so Unpack can size the array before it
		// deserializes each position.
		writer.Write(this.NodePositions.Length);
		for (int i = 0; i < this.NodePositions.Length; i++)
		{
			NodePosition.Serialize(writer, this.NodePositions[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MinigameGUID = reader.ReadUInt64();
		this.DefinitionName = reader.ReadString();
		// One byte per position is used as the lower bound in the remaining-bytes check.
		int nodeCount = OrderStartMinigame.ReadCount(reader, 1);
		this.NodePositions = new NodePosition[nodeCount];
		for (int i = 0; i < nodeCount; i++)
		{
			this.NodePositions[i] = NodePosition.Deserialize(reader);
		}
	}

	/// <summary>
	/// Throws EndOfStreamException for a negative count. On a seekable stream it also throws when
	/// count × minElementSize, computed in long to avoid overflow, exceeds the bytes left. For
	/// example, count 50 with 1 byte each and 30 bytes left throws.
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

	public static StaticString AuthenticationPath = "GameServer/OrderStartKingOfTheHillMinigame";
}
