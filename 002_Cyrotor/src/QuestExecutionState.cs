/// <summary>
/// Quest execution outcome; Running is zero, so it is the default.
/// </summary>
public enum QuestExecutionState : int
{
	Running,
	Success,
	Failure
}
