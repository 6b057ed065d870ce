/*
 * A definition that builds map sharing terms from this definition and the three given empires.
 */
using Cyrotor;

public class DiplomaticTermMapSharingDefinition : DiplomaticTermDefinition
{
	public DiplomaticTermMapSharingDefinition()
	{ }

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		return new DiplomaticTermMapSharing(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
	}
}
