public enum QuestState : int
{
	NotStarted,
	InProgress,
	Completed,
	/// <summary>
	/// Failed is 4, not 3; value 3 has no name, so values are not consecutive.
	/// </summary>
	Failed = 4
}
