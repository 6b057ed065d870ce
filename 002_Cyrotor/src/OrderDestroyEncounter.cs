/*
 * Asks for an encounter, identified by its GUID, to be destroyed. Pack writes the GUID as a ulong
 * after the base order data, and Unpack reads it back from the same position.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderDestroyEncounter : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderDestroyEncounter";

    public override StaticString Path
    {
        get
        {
            return OrderDestroyEncounter.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Serialization)]
    public GameEntityGUID EncounterGUID { get; set; }

    public OrderDestroyEncounter(GameEntityGUID encounterGUID)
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
