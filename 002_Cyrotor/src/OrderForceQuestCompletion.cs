/*
 * Carries the quest instance to complete, an optional winning empire and whether markers are
 * removed, and writes them after the base order data in a fixed order that Unpack reads back.
 */
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderForceQuestCompletion : Cyrotor.Unity.Game.Orders.Order
{
    public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderForceQuestCompletion";

    /// <summary>
    /// A winnerEmpireIndex of -1 is the default when no winner is given; removeMarkers defaults to
    /// true.
    /// </summary>
    public OrderForceQuestCompletion(ulong questInstanceID, int winnerEmpireIndex = -1, bool removeMarkers = true)
    {
        this.QuestInstanceID = questInstanceID;
        this.WinnerEmpireIndex = winnerEmpireIndex;
        this.RemoveMarkers = removeMarkers;
    }

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory)]
    public ulong QuestInstanceID { get; set; }

    public int WinnerEmpireIndex { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public bool RemoveMarkers { get; set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.QuestInstanceID);
        writer.Write(this.WinnerEmpireIndex);
        writer.Write(this.RemoveMarkers);
    }

    /// <summary>
    /// Must read in the same order Pack writes: an 8-byte id, a 4-byte index, then a 1-byte flag.
    /// </summary>
    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.QuestInstanceID = reader.ReadUInt64();
        this.WinnerEmpireIndex = reader.ReadInt32();
        this.RemoveMarkers = reader.ReadBoolean();
    }
}
