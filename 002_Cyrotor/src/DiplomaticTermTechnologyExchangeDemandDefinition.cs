/// <summary>
/// Technology exchange definition whose InstantiateTerm yields
/// DiplomaticTermTechnologyExchangeDemand terms, so the inherited GetTerms filtering produces
/// demand terms instead.
/// </summary>
public class DiplomaticTermTechnologyExchangeDemandDefinition : DiplomaticTermTechnologyExchangeDefinition
{
	// Methods
	public DiplomaticTermTechnologyExchangeDemandDefinition()
	{
	}

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, TechnologyDefinition technologyDefinition)
	{
		return new DiplomaticTermTechnologyExchangeDemand(this, empireWhichProposes, empireWhichProvides, empireWhichReceives, technologyDefinition);
	}
}
