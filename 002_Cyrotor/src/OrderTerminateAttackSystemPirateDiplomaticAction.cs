/*
 * Ends an entity action as its base does and also carries a list of mission GUIDs, written after
 * the base fields when packed.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTerminateAttackSystemPirateDiplomaticAction : OrderTerminateEntityAction
{
	public static new StaticString AuthenticationPath = "DepartmentOfLabour/OrderTerminateAttackSystemPirateDiplomaticAction";

	/// <summary>
	/// This has a public setter and the constructor does not set it, so it stays null until it is
	/// assigned.
	/// </summary>
	[Flow(Control.Client | Control.Server)]
	public GameEntityGUID[] MissionGUIDs { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderTerminateAttackSystemPirateDiplomaticAction(int empireIndex, ulong entityActionId)
		: base(empireIndex, entityActionId)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null array is sent as count 0, and Unpack turns that into an empty array, not null.
		if (MissionGUIDs != null)
		{
			writer.Write(MissionGUIDs.Length);
			for (int i = 0; i < MissionGUIDs.Length; i++)
			{
				writer.Write(MissionGUIDs[i]);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Each GUID is read as 8 bytes, so on a seekable stream with 24 bytes left, any count
		// above 3 throws InvalidDataException.
		int missionCount = ReadCount(reader, sizeof(ulong));
		MissionGUIDs = new GameEntityGUID[missionCount];
		for (int i = 0; i < MissionGUIDs.Length; i++)
		{
			MissionGUIDs[i] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// This is the same count check as in the other orders: a negative count is rejected, and so is
	/// an oversized count when the stream is seekable.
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
