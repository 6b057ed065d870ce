using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

/// <summary>
/// Removes what a finished quest instance left behind on every client: its effects and its
/// markers.
/// </summary>
public class OrderCleanupQuest : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderCleanupQuest";

    public OrderCleanupQuest(ulong questInstanceID)
    {
        this.QuestInstanceID = questInstanceID;
    }

    public override StaticString Path
    {
        get { return OrderCleanupQuest.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory)]
    public ulong QuestInstanceID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.QuestInstanceID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.QuestInstanceID = reader.ReadUInt64();
    }
}
