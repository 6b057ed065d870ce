/// <summary>
/// Kind of change made to a game entity repository, with Undefined last at value 3.
/// </summary>
public enum GameEntityRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
