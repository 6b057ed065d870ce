/*
 * Adds a CloseWindowOnActionStart attribute, false unless set, to empire action data for
 * diplomatic actions.
 */
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class EmpireDiplomaticActionGuiElement : EmpireActionGuiElement
{
	[XmlAttribute(AttributeName = "CloseWindowOnActionStart")]
	[DefaultValue(false)]
	public bool CloseWindowOnActionStart { get; set; }
}
