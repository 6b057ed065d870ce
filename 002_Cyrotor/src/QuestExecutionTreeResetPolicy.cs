/// <summary>
/// When a quest execution tree resets: never, on fail or on completion.
/// </summary>
public enum QuestExecutionTreeResetPolicy : int
{
	None,
	OnFail,
	OnCompletion
}
