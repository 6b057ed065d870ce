/*
 * Reports an encounter by GUID. Pack writes the GUID as one ulong after the base order data, and
 * Unpack restores it from that position.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReportEncounter : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderReportEncounter";

    public override StaticString Path
    {
        get
        {
            return OrderReportEncounter.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Serialization)]
    public GameEntityGUID EncounterGUID { get; set; }

    public OrderReportEncounter(GameEntityGUID encounterGUID)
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
