/*
 * Removes every senator, walking from the last index down, so removals do not shift entries not
 * yet visited.
 */
using System;

public class GovernmentAction_ClearSenators : GovernmentAction
{
	public override void Execute(Senate senate, ActiveGovernment activeGovernment)
	{
		if (senate == null)
		{
			throw new ArgumentNullException("senate");
		}
		for (int index = senate.Senators.Count - 1; index >= 0; --index)
		{
			senate.RemoveSenator(senate.Senators[index], true);
		}
	}
}
