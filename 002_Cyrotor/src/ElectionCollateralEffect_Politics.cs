/*
 * Collateral effect whose SupportModifier comes from XML; TargetedPolitics is excluded from XML.
 */
using System.Xml.Serialization;

public class ElectionCollateralEffect_Politics : ElectionCollateralEffect
{
	[XmlIgnore]
	public PoliticsDefinition TargetedPolitics { get; set; }

	[XmlAttribute("SupportModifier")]
	public float SupportModifier { get; set; }
}
