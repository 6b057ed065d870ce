/// <summary>
/// Trading-structure update that adds no data; listeners tell it apart by type.
/// </summary>
public class EventTradingHeadquarterDestroyed : EventTradingStructureUpdate
{
	public EventTradingHeadquarterDestroyed(TradingCompanyStructure structure) : base(structure)
	{
	}
}
