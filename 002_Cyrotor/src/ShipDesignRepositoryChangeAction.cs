/// <summary>
/// Kind of ship design repository change; Undefined is 3, after Add, Remove and Clear.
/// </summary>
public enum ShipDesignRepositoryChangeAction : int
{
	Add,
	Remove,
	Clear,
	Undefined
}
