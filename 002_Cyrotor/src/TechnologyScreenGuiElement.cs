using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

/// <summary>
/// The technology wheel's definition ("TechnologyScreenDefinition"): its quadrants, each a
/// TechnologyQuadrant child element with its centre angle, the number of technology stages a
/// quadrant holds, and the radii, as fractions of the wheel, between which the stages lie.
/// </summary>
public class TechnologyScreenGuiElement : WindowGuiElement
{
	[XmlElement(ElementName = "TechnologyQuadrant", Type = typeof(TechnologyQuadrantGuiElement))]
	public TechnologyQuadrantGuiElement[] QuadrantGuiElements { get; set; }

	[XmlAttribute]
	public int MaxTechnologyStages { get; set; }

	[XmlAttribute]
	public float MinQuadrantRadius { get; set; }

	[XmlAttribute]
	public float MaxQuadrantRadius { get; set; }
}
