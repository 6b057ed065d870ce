/*
 * Lists the plays a deck unlocks, read from UnlockedPlay elements as named references.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class PlayDeckGuiElement : ExtendedGuiElement
{
	[XmlElement("UnlockedPlay")]
	public XmlNamedReference[] UnlockedPlays { get; set; }
}
