/*
 * A quest tree action that queues a QuestInstruction_SetVisibility carrying the Visible flag and
 * every participant's empire index on the execution context, instead of posting a game order.
 */
using Cyrotor.Serialization;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Event;

public class QuestExecutionTreeAction_SetQuestVisibility : QuestExecutionTreeAction
{
	[XmlAttribute("Visible")]
	public bool Visible { get; set; }

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		// The index array is built when the action runs, so it reflects the participants at that
		// moment.
		var ids = context.Participants.Select((empire) => { return empire.Index; }).ToArray();
		context.PushInstruction(new QuestInstruction_SetVisibility(ids, Visible));
		return QuestExecutionState.Success;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		Visible = serializer.SerializeAttribute("Visible", Visible);
	}
}
