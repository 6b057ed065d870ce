/*
 * Holds a hero affinity definition whose Affinity value is read from and written to the XML
 * "Affinity" attribute as a string.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class HeroAffinityDefinition : HeroSkillProviderDefinition
{
    [XmlIgnore]
    public StaticString Affinity
    {
        get; private set;
    }

    [XmlAttribute(AttributeName = "Affinity")]
    public string XmlSerializableAffinity
    {
        get { return Affinity; }
        set { Affinity = value; }
    }
}
