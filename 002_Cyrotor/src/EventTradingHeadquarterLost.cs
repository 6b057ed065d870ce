/// <summary>
/// Trading-structure update that adds no data; listeners tell it apart by type.
/// </summary>
public class EventTradingHeadquarterLost : EventTradingStructureUpdate
{
	public EventTradingHeadquarterLost(TradingCompanyStructure structure) : base(structure)
	{
	}
}
