/*
 * Carries a local manpower value for one or more game entities. The GUIDs are written as a count
 * followed by each GUID, and the float value comes last.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferLocalManpower : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderTransferLocalManpower";

	[Flow(Control.Server)]
	public GameEntityGUID[] GUIDs { get; private set; }

	[Flow(Control.Server)]
	public float LocalManpower { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// The array is stored by reference, not copied. It must be non-null because Pack reads its
	/// Length.
	/// </summary>
	public OrderTransferLocalManpower(GameEntityGUID[] guids, float localManpower)
	{
		Game.AssertNotNull(guids);
		GUIDs = guids;
		LocalManpower = localManpower;
	}

	/// <summary>
	/// Wraps the single GUID in a one-element array, so both constructors share the same storage
	/// and wire format.
	/// </summary>
	public OrderTransferLocalManpower(GameEntityGUID guid, float localManpower)
		: this(new GameEntityGUID[1] { guid }, localManpower)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(GUIDs.Length);
		for (int i = 0; i < GUIDs.Length; i++)
		{
			writer.Write(GUIDs[i]);
		}
		writer.Write(LocalManpower);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The count is checked against 8 bytes per GUID; for example, 40 remaining bytes allow at
		// most 5.
		int guidCount = ReadCount(reader, sizeof(ulong));
		GUIDs = new GameEntityGUID[guidCount];
		for (int i = 0; i < GUIDs.Length; i++)
		{
			GUIDs[i] = reader.ReadUInt64();
		}
		LocalManpower = reader.ReadSingle();
	}

	/// <summary>
	/// Rejects a negative count, and on a seekable stream rejects a count that the remaining bytes
	/// could not hold.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
		return count;
	}
}
