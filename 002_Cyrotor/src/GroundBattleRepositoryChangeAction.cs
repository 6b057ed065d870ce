/// <summary>
/// Kind of change made to a ground battle repository, with Undefined last at value 3.
/// </summary>
public enum GroundBattleRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
