/// <summary>
/// Trading-structure update that adds no data; listeners tell it apart by type.
/// </summary>
public class EventTradingSubsidiaryDestroyed : EventTradingStructureUpdate
{
	public EventTradingSubsidiaryDestroyed(TradingCompanyStructure structure) : base(structure)
	{
	}
}
