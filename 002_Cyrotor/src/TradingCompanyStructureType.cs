/// <summary>
/// Trading company structure kinds: Headquarters at zero, Subsidiary at one.
/// </summary>
public enum TradingCompanyStructureType : int
{
	Headquarters,
	Subsidiary
}
