/*
 * Tells internal affairs which step an empire chose for a quest, identified by quest GUID and step
 * name. Pack writes the GUID and then the step name as a string, and Unpack reads them in that
 * order.
 */
using System.IO;
using Cyrotor.Unity.Game.Orders;
using Cyrotor;

public class OrderValidateQuestChoice : Order
{
    public static new StaticString AuthenticationPath = "DepartmentOfInternalAffairs/OrderValidateQuestChoice";

    public OrderValidateQuestChoice(int empireIndex, Quest quest, StaticString stepName) : base(empireIndex)
    {
        Game.AssertNotNull(quest);
        Game.AssertNotNull(stepName);

        this.QuestGUID = quest.GUID;
        this.StepName = stepName;
    }

    /// <summary>
    /// Builds the order straight from the raw GUID value and a plain string, without the null
    /// assertions.
    /// </summary>
    private OrderValidateQuestChoice(int empireIndex, ulong questGuid, string stepName)
        : base(empireIndex)
    {
        this.QuestGUID = (GameEntityGUID)questGuid;
        this.StepName = stepName;
    }

    public override StaticString Path
    {
        get { return OrderValidateQuestChoice.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory)]
    public GameEntityGUID QuestGUID { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public StaticString StepName { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.QuestGUID);
        // The step name is converted to a string, so BinaryWriter writes it length-prefixed to
        // match ReadString in Unpack.
        writer.Write((string)this.StepName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.QuestGUID = (GameEntityGUID)reader.ReadUInt64();
        this.StepName = reader.ReadString();
    }
}
