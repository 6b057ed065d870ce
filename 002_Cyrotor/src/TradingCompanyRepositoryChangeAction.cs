/// <summary>
/// Repository change kinds starting at Add = 1, so the default value zero names no member.
/// </summary>
public enum TradingCompanyRepositoryChangeAction : int
{
	Add = 1,
	Remove,
	Refresh
}
