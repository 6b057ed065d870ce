/*
 * An order that applies an experience amount to a set of fleets, optionally including the hero
 * ship. Pack writes the amount, the flag, then a count-prefixed list of fleet GUIDs. Unpack
 * mirrors that order and validates the count before allocating the array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderAddExperienceToFleets : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderAddExperienceToFleets";

	public OrderAddExperienceToFleets(GameEntityGUID[] fleetGUIDs, float amount, bool includeHeroShip)
	{
		this.FleetGUIDs = fleetGUIDs;
		this.Amount = amount;
		this.IncludeHeroShip = includeHeroShip;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddExperienceToFleets.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public float Amount { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID[] FleetGUIDs { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public bool IncludeHeroShip { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Amount);
		writer.Write(this.IncludeHeroShip);
		writer.Write(this.FleetGUIDs.Length);
		for (int i = 0; i < this.FleetGUIDs.Length; i++)
		{
			writer.Write(this.FleetGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Amount = reader.ReadSingle();
		this.IncludeHeroShip = reader.ReadBoolean();
		// Each GUID is read as a UInt64 of eight bytes, so a count of 5 needs 40 remaining bytes
		// in a seekable stream.
		int fleetCount = OrderAddExperienceToFleets.ReadCount(reader, 8);
		this.FleetGUIDs = new GameEntityGUID[fleetCount];
		for (int i = 0; i < this.FleetGUIDs.Length; i++)
		{
			this.FleetGUIDs[i] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Throws InvalidDataException for a negative count or, when the stream can seek, for a count
	/// whose byte size exceeds what is left. The long cast keeps the multiplication from
	/// overflowing.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		Stream baseStream = reader.BaseStream;
		if (count < 0 || (baseStream.CanSeek && (long)count * elementSize > baseStream.Length - baseStream.Position))
		{
			throw new InvalidDataException();
		}
		return count;
	}
}
