/*
 * Serializable editor record for a flotilla: an optional named reference to a formation, plus ship
 * design names read from repeated ShipDesignName elements. GetFormationDefinition resolves the
 * reference when called and returns null when none is set.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class EditorEncounterFlotillaDefinition : DatatableElement
{
	[XmlElement(typeof(XmlNamedReference), ElementName = "FormationReference")]
	public XmlNamedReference FormationReference { get; set; }

	[XmlElement("ShipDesignName")]
	public string[] ShipDesignNames { get; set; }

	public EncounterFormationDefinition GetFormationDefinition()
	{
		if (this.FormationReference != null)
		{
			EncounterFormationDefinition result = null;
			XmlNamedReference.GetInstanceFromXmlReference<EncounterFormationDefinition>(this.FormationReference, ref result);
			return result;
		}
		return null;
	}
}
