/*
 * Reuses the base GetTerms unchanged and only swaps the created term type to
 * DiplomaticTermResourceExchangeDemand, so demands cover the same resources and amounts as
 * exchanges.
 */
using Cyrotor;
using Cyrotor.Unity.Localization;

public class DiplomaticTermResourceExchangeDemandDefinition : DiplomaticTermResourceExchangeDefinition
{
	public DiplomaticTermResourceExchangeDemandDefinition()
	{
	}

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, string resourceName, float resourceAmount)
	{
		return new DiplomaticTermResourceExchangeDemand(this, empireWhichProposes, empireWhichProvides, empireWhichReceives, resourceName, resourceAmount);
	}
}
