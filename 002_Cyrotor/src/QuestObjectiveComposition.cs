/// <summary>
/// Whether any or all objectives are needed; Any is zero, the default.
/// </summary>
public enum QuestObjectiveComposition : int
{
	Any,
	All
}
