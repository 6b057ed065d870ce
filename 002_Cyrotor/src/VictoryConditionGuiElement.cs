/*
 * XML-deserialized GUI element that adds ProgressString and AllianceProgressString to
 * ExtendedGuiElement.
 */
using Cyrotor.Unity.Gui;

public class VictoryConditionGuiElement : ExtendedGuiElement
{
	[System.Xml.Serialization.XmlElement("ProgressString")]
	public string ProgressString { get; set; }

	[System.Xml.Serialization.XmlElement("AllianceProgressString")]
	public string AllianceProgressString { get; set; }
}
