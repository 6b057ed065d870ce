/*
 * An order that moves an encounter to a new EncounterState, carrying the encounter GUID and the
 * state.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderSetEncounterState";

	public OrderSetEncounterState(GameEntityGUID encounterGUID, EncounterState state)
	{
		this.EncounterGUID = encounterGUID;
		this.State = state;
	}

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterState.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public EncounterState State { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		// The state goes out as a four-byte int and is cast back from ReadInt32, after the GUID is
		// read as UInt64.
		writer.Write((int)this.State);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.State = (EncounterState)reader.ReadInt32();
	}
}
