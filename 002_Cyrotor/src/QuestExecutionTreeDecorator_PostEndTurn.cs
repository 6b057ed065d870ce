/*
 * Quest tree node that succeeds on the first post-end-turn event it is given. It has no arguments,
 * filters or saved state.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_PostEndTurn : QuestExecutionTreeDecorator<EventPostEndTurn>
{
	public QuestExecutionTreeDecorator_PostEndTurn()
		: base()
	{
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventPostEndTurn e)
	{
		return QuestExecutionState.Success;
	}
}
