/// <summary>
/// Supplies costs, current stocks, cost reductions and a buyout cost modifier together.
/// </summary>
public interface ICostProvider
{
	ICost[] Costs { get; }
	IStock[] CurrentStocks { get; }
	CostReduction[] CostReductions { get; }
	float BuyoutCostModifier { get; }
}
