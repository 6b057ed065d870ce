/*
 * Technology exchange term used for demands, which counts as equal only to terms of exactly the
 * same runtime type.
 */
using System;

public class DiplomaticTermTechnologyExchangeDemand : DiplomaticTermTechnologyExchange
{
	// Methods
	public DiplomaticTermTechnologyExchangeDemand(DiplomaticTermTechnologyExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, TechnologyDefinition technologyDefinition) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, technologyDefinition)
	{
	}

	protected DiplomaticTermTechnologyExchangeDemand()
	{
	}

	public override bool Equals(DiplomaticTerm other)
	{
		if (other == null)
		{
			return false;
		}
		// GetType is not virtual, so base.GetType() returns this object's runtime type, and a
		// plain DiplomaticTermTechnologyExchange holding the same technology is therefore unequal.
		if (base.GetType() != other.GetType())
		{
			return false;
		}
		return base.Equals(other);
	}
}
