/*
 * Records which objective set index an empire chose on a named step of a quest, identified by the
 * quest's GUID. It serializes the GUID, the step name and the index in that order after the base
 * order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPrepareQuestChoice : Order
{
	public OrderPrepareQuestChoice(int empireIndex, Quest quest, StaticString stepName, int objectiveSetIndex) : base(empireIndex)
	{
		// Both asserts run before quest.GUID is read. The private constructor below takes raw
		// values and does no such checks.
		Game.AssertNotNull(quest);
		Game.AssertNotNull(stepName);
		this.QuestGUID = quest.GUID;
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
	}

	private OrderPrepareQuestChoice(int empireIndex, ulong questGuid, string stepName, int objectiveSetIndex) : base(empireIndex)
	{
		this.QuestGUID = questGuid;
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfInternalAffairs/OrderPrepareQuestChoice";

	public override StaticString Path
	{
		get
		{
			return OrderPrepareQuestChoice.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID QuestGUID { get; set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString StepName { get; set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public int ObjectiveSetIndex { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.QuestGUID);
		writer.Write(this.StepName);
		writer.Write(this.ObjectiveSetIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// QuestGUID is read as a ulong and assigned to the GameEntityGUID property. The read order
		// must follow Pack: GUID, step name, then index.
		this.QuestGUID = reader.ReadUInt64();
		this.StepName = reader.ReadString();
		this.ObjectiveSetIndex = reader.ReadInt32();
	}
}
