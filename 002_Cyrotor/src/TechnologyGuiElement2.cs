/*
 * A technology GUI element placed by X and Y float attributes.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class TechnologyGuiElement2 : GuiElement
{
	[XmlAttribute]
	public float X { get; set; }

	[XmlAttribute]
	public float Y { get; set; }
}
