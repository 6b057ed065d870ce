/// <summary>
/// Resource kinds a quest AI hint can name; Dust is zero.
/// </summary>
public enum QuestAIHintResources : int
{
	Dust,
	Science,
	Food,
	Industry,
	EmpirePoint,
	Approval
}
