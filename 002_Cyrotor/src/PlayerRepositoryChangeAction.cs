/// <summary>
/// Kind of change to a player repository: add, remove or change, with Add at zero.
/// </summary>
public enum PlayerRepositoryChangeAction : int
{
	Add,
	Remove,
	Change
}
