/// <summary>
/// Star system improvement whose fast forwarding is always disallowed.
/// </summary>
public class TradeCompanySubsidiaryStarSystemImprovementDefinition : StarSystemImprovementDefinition
{
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
}
