/*
 * A constructible element that carries diplomatic prerequisites read from XML. Each of the six
 * element names maps to one prerequisite type. The serializer fills an object array, and the
 * setter casts every entry to IDiplomaticPrerequisite and copies it into the typed array that code
 * reads.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

public class ForeignAffairsConstructibleElement : ConstructibleElement
{
    public ForeignAffairsConstructibleElement()
    {
    }


    [XmlIgnore]
    public IDiplomaticPrerequisite[] DiplomaticPrerequisites { get; set; }

    /// <summary>
    /// A null value leaves DiplomaticPrerequisites null, and an entry that does not implement the
    /// interface makes Cast throw. The getter hands back the typed array as object[] through array
    /// covariance.
    /// </summary>
    [XmlElement(ElementName = "DiplomaticRelationStateEmpirePrerequisite", Type = typeof(DiplomaticRelationStateEmpirePrerequisite))]
    [XmlElement(ElementName = "DiplomaticRelationStatePrerequisite", Type = typeof(DiplomaticRelationStatePrerequisite))]
    [XmlElement(ElementName = "DiplomaticAbilityPrerequisite", Type = typeof(DiplomaticAbilityPrerequisite))]
    [XmlElement(ElementName = "DiplomaticContractContainsTermPrerequisite", Type = typeof(DiplomaticContractContainsTermPrerequisite))]
    [XmlElement(ElementName = "DiplomaticPressurePrerequisite", Type = typeof(DiplomaticPressurePrerequisite))]
    [XmlElement(ElementName = "DiplomaticMetaPrerequisite", Type = typeof(DiplomaticMetaPrerequisite))]
    public object[] XmlSerializableDiplomaticPrerequisiteElements { get { return this.DiplomaticPrerequisites; } set { this.DiplomaticPrerequisites = value?.Cast<IDiplomaticPrerequisite>().ToArray(); } }
}
