/*
 * Warns a set of empires that a quest instance has a given number of turns left. Pack writes the
 * count of empire indices, each index, then the quest instance id and the remaining turns. Unpack
 * reads the same layout.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderWarnQuestCompetitors : Cyrotor.Unity.Game.Orders.Order
{
    public static new StaticString AuthenticationPath = "GameServer/OrderWarnQuestCompetitors";

    /// <summary>
    /// No empire index goes to the base order, and the array is stored as given, so Pack needs it
    /// to be non-null.
    /// </summary>
    public OrderWarnQuestCompetitors(int[] empireIndexes, ulong questInstanceId, int remainingTurns)
    {
        this.EmpireIndexes = empireIndexes;
        this.QuestInstanceId = questInstanceId;
        this.RemainingTurns = remainingTurns;
    }

    public override StaticString Path
    {
        get { return OrderWarnQuestCompetitors.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Required)]
    public int[] EmpireIndexes { get; private set; }

    [Order.Flow(Order.Control.Required)]
    public ulong QuestInstanceId { get; private set; }

    [Order.Flow(Order.Control.Required)]
    public int RemainingTurns { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.EmpireIndexes.Length);
        for (int Index = 0; Index < this.EmpireIndexes.Length; Index++)
        {
            writer.Write(this.EmpireIndexes[Index]);
        }

        writer.Write(this.QuestInstanceId);
        writer.Write(this.RemainingTurns);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        // The count sizes a new array that replaces any earlier one; a count of three reads back
        // as a three-element array.
        int count = reader.ReadInt32();
        this.EmpireIndexes = new int[count];
        for (int i = 0; i < this.EmpireIndexes.Length; i++)
        {
            this.EmpireIndexes[i] = reader.ReadInt32();
        }
        this.QuestInstanceId = reader.ReadUInt64();
        this.RemainingTurns = reader.ReadInt32();
    }
}
