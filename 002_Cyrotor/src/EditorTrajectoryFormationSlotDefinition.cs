/*
 * XML record pairing a ship prefab name, read from an attribute, with its formation offset vector.
 */
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class EditorTrajectoryFormationSlotDefinition
{
	[XmlAttribute("ShipPrefabName")]
	public string ShipPrefabName { get; set; }

	[XmlElement(typeof(SerializableVector3), ElementName = "FormationOffset")]
	public SerializableVector3 FormationOffset { get; set; }
}
