using System.Xml.Serialization;

/// <summary>
/// What the ground-battle viewer does for every unit of one troop type, whatever its affinity:
/// where it spawns relative to the viewer's spawn zone and how long it waits more before it attacks.
/// Keyed by the name of the GroundBattleTroopType member.
/// </summary>
public class GroundBattleTroopTypeConfig : DatatableElement
{
	[XmlAttribute("SpawnXPositionOffset")]
	public float SpawnXPositionOffset { get; set; }

	[XmlAttribute("SpawnMinZPositionOffset")]
	public float SpawnMinZPositionOffset { get; set; }

	[XmlAttribute("SpawnMaxZPositionOffset")]
	public float SpawnMaxZPositionOffset { get; set; }

	[XmlAttribute("AttackAdditionalDelay")]
	public float AttackAdditionalDelay { get; set; }
}
