/*
 * Quest tree node that succeeds on the first population-transferred-to-spaceport event it
 * receives, with no filters, inputs or saved state of its own.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_PopulationTransferredToSpaceport : QuestExecutionTreeDecorator_EmpireEvent<EventPopulationTransferredToSpaceport>
{
	public QuestExecutionTreeDecorator_PopulationTransferredToSpaceport()
		: base()
	{
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventPopulationTransferredToSpaceport e)
	{
		return QuestExecutionState.Success;
	}
}
