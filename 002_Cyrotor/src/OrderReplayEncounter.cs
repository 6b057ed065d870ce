/*
 * Asks for an encounter to be replayed, identified by its GUID. The GUID is written as a ulong
 * after the base order data and read back in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReplayEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderReplayEncounter";

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

	[Order.Flow(Order.Control.Serialization)]
	public GameEntityGUID EncounterGUID { get; private set; }

    public OrderReplayEncounter(GameEntityGUID encounterGUID)
    {
        this.EncounterGUID = encounterGUID;
    }

	
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
	}

	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
	}
}
