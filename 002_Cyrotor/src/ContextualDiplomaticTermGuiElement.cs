/*
 * Holds a diplomatic term's title and description. XmlSerializer reads and writes them as strings
 * through the XmlSerializable properties, which convert to and from the StaticString properties
 * the game code uses.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class ContextualDiplomaticTermGuiElement : ExtendedGuiElement
{
    [XmlElement("TermTitle")]
    [DefaultValue(null)]
    public string XmlSerializableTermTitle
    {
        get { return TermTitle; }
        set { TermTitle = value; }
    }

    [XmlElement("TermDescription")]
    [DefaultValue(null)]
    public string XmlSerializableTermDescription
    {
        get { return TermDescription; }
        set { TermDescription = value; }
    }

    [XmlIgnore]
    public StaticString TermTitle { get; private set; }

    [XmlIgnore]
    public StaticString TermDescription { get; private set; }
}
