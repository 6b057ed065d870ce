/*
 * Carries the GUID of the encounter to finalize. Pack writes it as one ulong after the base order
 * data, and Unpack reads that ulong back in the same place.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderFinalizeEncounter : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderFinalizeEncounter";

    public override StaticString Path
    {
        get
        {
            return OrderFinalizeEncounter.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Serialization)]
	public GameEntityGUID EncounterGUID { get; set; }

    public OrderFinalizeEncounter(GameEntityGUID encounterGUID)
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
