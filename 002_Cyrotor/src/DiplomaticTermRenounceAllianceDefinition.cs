/*
 * XML definition for renounce-alliance terms. It holds the name of the relation state to renounce
 * and creates DiplomaticTermRenounceAlliance instances.
 */
using System.Xml.Serialization;
using Cyrotor;

public class DiplomaticTermRenounceAllianceDefinition : DiplomaticTermDefinition
{
	public DiplomaticTermRenounceAllianceDefinition()
	{
	}

	/// <summary>
	/// XML reads and writes only the string property below, which converts to and from this
	/// StaticString.
	/// </summary>
	[XmlIgnore]
	public StaticString DiplomaticRelationStateReference { get; protected set; }

	[XmlElement("DiplomaticRelationStateReference")]
	public string XmlSerializableDiplomaticRelationStateReference
	{
		get
		{
			return (string)this.DiplomaticRelationStateReference;
		}
		set
		{
			this.DiplomaticRelationStateReference = (StaticString)value;
		}
	}

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		return new DiplomaticTermRenounceAlliance(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
	}
}
