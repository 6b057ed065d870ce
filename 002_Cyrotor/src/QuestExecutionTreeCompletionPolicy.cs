/// <summary>
/// How an execution tree completes: any, all or first, with Any at zero.
/// </summary>
public enum QuestExecutionTreeCompletionPolicy : int
{
	Any,
	All,
	First
}
