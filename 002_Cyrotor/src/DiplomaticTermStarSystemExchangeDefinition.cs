/*
 * Abstract base for star system exchange definitions; subclasses build a term from three empires
 * and a 64-bit system GUID.
 */
using Cyrotor;

public abstract class DiplomaticTermStarSystemExchangeDefinition : DiplomaticTermDefinition
{
	// Methods
	protected DiplomaticTermStarSystemExchangeDefinition()
	{
	}

	public abstract DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, ulong starSystemGuid);
}
