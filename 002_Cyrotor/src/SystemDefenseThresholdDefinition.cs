/*
 * A defense threshold entry read from XML, with integer ValueMin and ValueMax attributes;
 * DefaultClass always returns null.
 */
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

[XmlRoot("SystemDefenseThreshold")]
[XmlType("SystemDefenseThreshold")]
public class SystemDefenseThresholdDefinition : DatatableElement
{
    public SystemDefenseThresholdDefinition()
        : base()
    {
    }

    [XmlAttribute("ValueMin")]
    public int ValueMin
    {
        get;
        set;
    }

    [XmlAttribute("ValueMax")]
    public int ValueMax
    {
        get;
        set;
    }

    public StaticString DefaultClass
    {
        get { return null; }
    }
}
