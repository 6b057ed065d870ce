/*
 * Binary-serializable diplomatic cost with a resource name, cloning, and values computed either
 * for a relation or for an empire and a term.
 */
using Cyrotor;
using Cyrotor.IO;

public interface IDiplomaticCost : IBinarySerializable
{
	StaticString ResourceName { get; }
	IDiplomaticCost Clone();
	float GetValue(DiplomaticRelation diplomaticRelation);
	float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm);
}
