/*
 * Quest tree action that always returns Failure. It logs the quest and objective names first, but
 * only when the QuestVerboseMode preference is on.
 */
using Cyrotor.Unity.Event;

public class QuestExecutionTreeAction_Fail : QuestExecutionTreeAction
{
	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		if (GameManager.Preferences.QuestVerboseMode)
		{
			global::Quest.Log("[Quests] in quest {0} objective {1}, a {2} node caused failure.", new object[]
			{
				context.QuestDefinition.Name,
				context.CurrentObjective.Name,
				base.GetType().ToString()
			});
		}
		return QuestExecutionState.Failure;
	}
}
