/*
 * Registers a name for a set of entity GUIDs. Pack writes the name string, then the array length,
 * then each GUID as a ulong. Unpack reads the name, the count and the GUIDs, and gathers them into
 * a new array.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRegisterLesserName : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRegisterLesserName";

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

	[Order.Flow(Control.Player)]
	public GameEntityGUID[] GUIDs { get; private set; }

	[Order.Flow(Control.Player)]
	public StaticString Name { get; private set; }

    public OrderRegisterLesserName(GameEntityGUID[] guids, StaticString name)
    {
        this.GUIDs = guids;
        this.Name = name;
    }

	
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The name goes first in the stream, before the count.
		writer.Write((string)this.Name);
		writer.Write(this.GUIDs.Length);
		for (int i = 0; i < this.GUIDs.Length; i++)
		{
			writer.Write((ulong)this.GUIDs[i]);
		}
	}

	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Name = reader.ReadString();
		// This count is the number of GUIDs that follow, not a number of names.
		int nameCount = reader.ReadInt32();
		List<GameEntityGUID> guids = new List<GameEntityGUID>();
		for (int i = 0; i < nameCount; i++)
		{
			guids.Add(reader.ReadUInt64());
		}
		// Replaces the whole array, so nothing from an earlier state is kept.
		this.GUIDs = guids.ToArray();
	}
}
