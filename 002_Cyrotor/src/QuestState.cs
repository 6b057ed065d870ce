public enum QuestState : int
{
	NotStarted,
	InProgress,
	Completed,
	/// <summary>
	/// No quest runs in this state; the GUI skips a quest in it.
	/// </summary>
	Invalid = 3,
	Failed = 4
}
