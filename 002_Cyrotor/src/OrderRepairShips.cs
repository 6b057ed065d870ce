/*
 * Requests the repair of a set of ships by GUID and accepts either GameEntityGUIDs or raw ulongs,
 * which are converted one by one. Serialization writes a count and one ulong per ship, and Unpack
 * bounds the count before sizing the array.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRepairShips : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderRepairShips";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.Write)]
	public GameEntityGUID[] ShipsGUID { get; private set; }

	public OrderRepairShips(int empireIndex, GameEntityGUID[] shipsGuid)
		: base(empireIndex)
	{
		if (shipsGuid == null)
		{
			throw new NullReferenceException("shipsGuid");
		}
		ShipsGUID = shipsGuid;
	}

	public OrderRepairShips(int empireIndex, ulong[] shipsGuid)
		: base(empireIndex)
	{
		if (shipsGuid == null)
		{
			throw new NullReferenceException("shipsGuid");
		}
		// Converts into a new array, so the caller's ulong array is not kept.
		GameEntityGUID[] shipsGUID = new GameEntityGUID[shipsGuid.Length];
		for (int i = 0; i < shipsGuid.Length; i++)
		{
			shipsGUID[i] = (GameEntityGUID)shipsGuid[i];
		}
		ShipsGUID = shipsGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(ShipsGUID.Length);
		for (int i = 0; i < ShipsGUID.Length; i++)
		{
			writer.Write((ulong)ShipsGUID[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ShipsGUID = new GameEntityGUID[ReadCount(reader, sizeof(ulong))];
		for (int i = 0; i < ShipsGUID.Length; i++)
		{
			ShipsGUID[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Negative counts, and on seekable streams counts above the remaining bytes divided by 8,
	/// throw InvalidDataException; with 30 bytes left, at most 3 are allowed.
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

	/// <summary>
	/// Joins the GUIDs with commas and no spaces; an empty array produces an empty list.
	/// </summary>
	public override string ToString()
	{
		string text = string.Empty;
		for (int i = 0; i < ShipsGUID.Length; i++)
		{
			text = text + ((i == 0) ? string.Empty : ",") + ShipsGUID[i];
		}
		return $"{base.ToString()}, ShipsGUID: {text}";
	}
}
