/*
 * Reads a population-symbol flag attribute and a ResourcesDescription child element for a star
 * system resource improvement.
 */
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class StarSystemResourceImprovementGuiElement : ExtendedGuiElement
{
	[XmlAttribute]
	[DefaultValue(false)]
	public bool HasVariablePopulationSymbol { get; set; }

	[XmlElement]
	public string ResourcesDescription { get; set; }
}
