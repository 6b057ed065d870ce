/*
 * Quest context that adds a settable current objective and a choice of outcome by name.
 */
using Cyrotor;

public interface IQuestExecutionContext : IQuestContext
{
	QuestObjectiveExecutable CurrentObjective { get; set; }

	void ChooseOutcome(StaticString outcome);
}
