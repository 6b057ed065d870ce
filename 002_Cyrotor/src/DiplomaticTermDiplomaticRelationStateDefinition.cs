/*
 * A definition that reads the target relation state from the DiplomaticRelationStateReference
 * element, stores it as a StaticString, and builds relation-state terms.
 */
using Cyrotor;

using System.Xml.Serialization;

public class DiplomaticTermDiplomaticRelationStateDefinition : DiplomaticTermDefinition
{
	public DiplomaticTermDiplomaticRelationStateDefinition()
	{ }

	[XmlIgnore]
	public StaticString DiplomaticRelationStateReference { get; protected set; }

	[XmlElement("DiplomaticRelationStateReference")]
	public string XmlSerializableDiplomaticRelationStateReference
	{
		get
		{
			return DiplomaticRelationStateReference;
		}
		set
		{
			DiplomaticRelationStateReference = value;
		}
	}

	/// <summary>
	/// Returns a term that holds this definition, and the term reads its target state from that
	/// definition.
	/// </summary>
	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		return new DiplomaticTermDiplomaticRelationState(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
	}
}
