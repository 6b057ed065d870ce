/// <summary>
/// Kind of trading company collection change; Undefined is 3, after Add, Remove and Clear.
/// </summary>
public enum TradingCompanyCollectionChangeAction : int
{
	Add,
	Remove,
	Clear,
	Undefined
}
