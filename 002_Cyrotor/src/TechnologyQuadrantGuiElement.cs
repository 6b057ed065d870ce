/*
 * A technology quadrant GUI element with a CenterAngle float attribute.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class TechnologyQuadrantGuiElement : ExtendedGuiElement
{
	[XmlAttribute]
	public float CenterAngle { get; set; }
}
