/*
 * Defines war terms. The XML string property supplies the relation state written between every
 * attacker and defender pair. PropertyToReset elements list simulation properties that
 * DiplomaticTermDeclareWar zeroes between the two sides. InstantiateTerm always returns
 * DiplomaticTermDeclareWar and ignores the strict flag.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;

public class DiplomaticTermDeclareWarDefinition : DiplomaticTermDefinition
{
    public DiplomaticTermDeclareWarDefinition()
    {
    }

    [XmlIgnore]
    public StaticString DiplomaticRelationStateReference { get; protected set; }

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

    [XmlIgnore]
    public StaticString[] PropertiesToReset
    {
        get
        {
            // Built once, on the first read after the XML array is set; later changes to
            // XmlSerializablePropertiesToReset are not picked up, and a null array stays null.
            if (this.propertiesToReset == null && this.XmlSerializablePropertiesToReset != null)
            {
                this.propertiesToReset = new StaticString[this.XmlSerializablePropertiesToReset.Length];
                for (int index = 0; index < this.propertiesToReset.Length; index++)
                {
                    this.propertiesToReset[index] = this.XmlSerializablePropertiesToReset[index];
                }
            }
            return this.propertiesToReset;
        }
    }

    /// <summary>
    /// Each PropertyToReset element adds one name to the array.
    /// </summary>
    [XmlElement("PropertyToReset")]
    public string[] XmlSerializablePropertiesToReset { get; set; }

    public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
    {
        return new DiplomaticTermDeclareWar(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
    }

    /// <summary>
    /// Cache for PropertiesToReset, filled from the string array by the implicit StaticString
    /// conversion.
    /// </summary>
    private StaticString[] propertiesToReset;
}
