/*
 * Quest tree node that succeeds on the first recipe-created event it is given, with no filters,
 * arguments or saved state.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_RecipeCreated : QuestExecutionTreeDecorator_EmpireEvent<EventRecipeCreated>
{
	public QuestExecutionTreeDecorator_RecipeCreated()
		: base()
	{
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventRecipeCreated e)
	{
		return QuestExecutionState.Success;
	}
}
