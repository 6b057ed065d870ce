/*
 * A resource exchange used as a demand. It is a separate type so that equality can tell it apart
 * from a plain exchange.
 */
using System;
using Cyrotor;

public class DiplomaticTermResourceExchangeDemand : DiplomaticTermResourceExchange
{
	public DiplomaticTermResourceExchangeDemand(DiplomaticTermResourceExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float amount = 0f) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, resourceName, amount)
	{
	}

	protected DiplomaticTermResourceExchangeDemand()
	{
	}

	public override bool Equals(DiplomaticTerm other)
	{
		// The exact runtime types must match before the base comparison runs, so a demand never
		// equals a plain exchange of the same resource.
		return other != null && !(base.GetType() != other.GetType()) && base.Equals(other);
	}
}
