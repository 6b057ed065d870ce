/// <summary>
/// Kind of quest repository change; Undefined is 3, after Add, Remove and Clear.
/// </summary>
public enum QuestRepositoryChangeAction : int
{
	Add,
	Remove,
	Clear,
	Undefined
}
