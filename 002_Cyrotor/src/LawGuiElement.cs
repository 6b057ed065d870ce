/*
 * Holds a law's short title as a StaticString, read and written as a ShortTitle XML element
 * through a string property.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class LawGuiElement : GuiElement
{
    [XmlIgnore]
    public StaticString ShortTitle { get; private set; }

    [XmlElement("ShortTitle")]
    public string XmlSerializableShortTitle
    {
        get { return ShortTitle; }
        set { ShortTitle = value; }
    }
}
