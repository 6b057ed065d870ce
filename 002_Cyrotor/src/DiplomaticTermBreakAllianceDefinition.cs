/*
 * Defines alliance-breaking terms. The XML string property fills DiplomaticRelationStateReference,
 * which is the state written between the leaving empire and each remaining member. InstantiateTerm
 * always returns DiplomaticTermBreakAlliance_Generic, whatever the strict flag or the current
 * alliances.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;

public class DiplomaticTermBreakAllianceDefinition : DiplomaticTermDefinition
{
    public DiplomaticTermBreakAllianceDefinition()
    {
    }

    [XmlIgnore]
    public StaticString DiplomaticRelationStateReference { get; protected set; }

    /// <summary>
    /// The setter relies on the implicit conversion from string to StaticString.
    /// </summary>
    [XmlElement("DiplomaticRelationStateReference")]
    public string XmlSerializableDiplomaticRelationStateReference
    {
        get
        {
            return this.DiplomaticRelationStateReference;
        }
        set
        {
            this.DiplomaticRelationStateReference = value;
        }
    }

    public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
    {
        return new DiplomaticTermBreakAlliance_Generic(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
    }
}
