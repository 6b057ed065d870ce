/*
 * Serializable editor record for a squadron: a unit count, a formation pattern index, a unit
 * prefab path and an optional formation reference, with the count and index read from XML
 * attributes. GetFormationPatternDefinition calls GetFormationDefinition and then picks one
 * pattern out of the resolved formation.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class EditorEncounterSquadronDefinition : DatatableElement
{
	[XmlAttribute("UnitsCount")]
	public int UnitsCount { get; set; }

	[XmlAttribute("FormationPatternIndex")]
	public int FormationPatternIndex { get; set; }

	[XmlElement(typeof(XmlNamedReference), ElementName = "FormationReference")]
	public XmlNamedReference FormationReference { get; set; }

	[XmlElement("UnitPrefabPath")]
	public string UnitPrefabPath { get; set; }

	public SquadronFormationDefinition GetFormationDefinition()
	{
		if (this.FormationReference != null)
		{
			SquadronFormationDefinition result = null;
			XmlNamedReference.GetInstanceFromXmlReference<SquadronFormationDefinition>(this.FormationReference, ref result);
			return result;
		}
		return null;
	}

	public SquadronFormationPatternDefinition GetFormationPatternDefinition()
	{
		SquadronFormationDefinition formationDefinition = this.GetFormationDefinition();
		if (formationDefinition != null)
		{
			// An index outside the pattern array falls back to the first pattern. For example,
			// index 5 with three patterns, or index -1, both return Patterns[0].
			if (0 <= this.FormationPatternIndex && this.FormationPatternIndex < formationDefinition.Patterns.Length)
			{
				return formationDefinition.Patterns[this.FormationPatternIndex];
			}
			return formationDefinition.Patterns[0];
		}
		return null;
	}
}
