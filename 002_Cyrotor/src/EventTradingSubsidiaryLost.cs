/// <summary>
/// Trading-structure update that adds no data; listeners tell it apart by type.
/// </summary>
public class EventTradingSubsidiaryLost : EventTradingStructureUpdate
{
	public EventTradingSubsidiaryLost(TradingCompanyStructure structure) : base(structure)
	{
	}
}
