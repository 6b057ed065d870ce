/*
 * A definition that builds faction pact terms.
 */
using Cyrotor;

public class DiplomaticTermFactionPactDefinition : DiplomaticTermDefinition
{
	public DiplomaticTermFactionPactDefinition()
	{ }

	/// <summary>
	/// This override gives strict no default, so calls made through this type must pass it.
	/// </summary>
	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict)
	{
		return new DiplomaticTermFactionPact(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
	}
}
