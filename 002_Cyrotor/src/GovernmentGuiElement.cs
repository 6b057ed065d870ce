/*
 * Holds three XML text elements describing a government: a leader format, its election process and
 * how its laws are managed.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class GovernmentGuiElement : GuiElement
{
    [XmlElement("LeaderFormat")]
    public string LeaderFormat { get; set; }

    [XmlElement("ElectionProcessDescription")]
    public string ElectionProcessDescription { get; set; }

    [XmlElement("LawManagementDescription")]
    public string LawManagementDescription { get; set; }
}
