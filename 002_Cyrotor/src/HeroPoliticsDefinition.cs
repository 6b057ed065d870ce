/*
 * Holds a hero politics definition whose Politics value is read from and written to the XML
 * "Politics" attribute as a string.
 */
using Cyrotor;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class HeroPoliticsDefinition : HeroSkillProviderDefinition
{
    [XmlIgnore]
    public StaticString Politics
    {
        get; private set;
    }

    [XmlAttribute(AttributeName = "Politics")]
    public string XmlSerializablePolitics
    {
        get { return Politics; }
        set { Politics = value; }
    }
}
