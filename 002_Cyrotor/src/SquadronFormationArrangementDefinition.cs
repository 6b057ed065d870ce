/*
 * Describes one sub-formation inside a meta formation pattern: the role it serves, an offset, and
 * an XML reference to a squadron formation. The referenced formation is resolved on first read of
 * FormationDefinition and then cached.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Xml;




public class SquadronFormationArrangementDefinition
{
	private SquadronFormationDefinition formationDefinition;

	[XmlAttribute("Role")]
	public SquadronMetaFormationRole Role { get; set; }

	[XmlIgnore]
	public SquadronFormationDefinition FormationDefinition
	{
		get
		{
			// While the cache is empty, each read retries the resolution.
			if (this.formationDefinition == null)
			{
				this.formationDefinition = XmlNamedReference.GetInstanceFromXmlReference<SquadronFormationDefinition>(this.FormationReference, ref this.formationDefinition);
			}
			return this.formationDefinition;
		}
	}

	[XmlElement("Offset")]
	public SerializableVector3 Offset { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "FormationReference")]
	public XmlNamedReference FormationReference { get; set; }
}
