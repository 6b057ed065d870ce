/*
 * Carries an election action's outcome for display in one of two forms. Either it holds an outcome
 * value with a success flag and is named after that value, or it holds an override string, is
 * marked successful and has an empty name.
 */
using Cyrotor;

public class GuiElectionActionOutcome : GuiWrapper
{
	public ElectionActionDefinition Action { get; private set; }

	public ElectionActionOutcome ElectionActionOutcome { get; private set; }

	public bool Succeed { get; private set; }

	public string OverrideString { get; private set; }

	public GuiElectionActionOutcome(ElectionActionDefinition action, ElectionActionOutcome electionActionOutcome, bool succeed)
		: base(electionActionOutcome.ToString())
	{
		Action = action;
		ElectionActionOutcome = electionActionOutcome;
		Succeed = succeed;
	}

	public GuiElectionActionOutcome(ElectionActionDefinition action, string overrideString)
		: base(string.Empty)
	{
		Action = action;
		OverrideString = overrideString;
		Succeed = true;
	}
}
