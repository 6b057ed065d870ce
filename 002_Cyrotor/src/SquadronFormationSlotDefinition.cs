/*
 * Gives one slot of a formation pattern its offset.
 */
using System.Xml.Serialization;
using Cyrotor.Serialization;




public class SquadronFormationSlotDefinition
{


	[XmlElement("Offset")]
	public SerializableVector3 Offset { get; set; }
}
