/*
 * Adds an XML-read rewards description text to a curiosity type's GUI data.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class CuriosityTypeGuiElement : ExtendedGuiElement
{
    [XmlElement]
    public string RewardsDescription { get; set; }
}
