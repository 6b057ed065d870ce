/// <summary>
/// Star system improvement whose fast forwarding is always disallowed.
/// </summary>
public class TradeCompanyHeadquartersStarSystemImprovementDefinition : StarSystemImprovementDefinition
{
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
}
