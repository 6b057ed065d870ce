using System.Xml.Serialization;

/// <summary>
/// How the ground-battle viewer shows one troop type of one affinity: the animator and impact
/// prefabs it loads, the socle and height of the model, and the radii within which two units
/// avoid spawning on each other. Each value is read from the XML attribute of the same name.
/// </summary>
public class GroundBattleUnitConfig : DatatableElement
{
	[XmlAttribute("TroopType")]
	public GroundBattleTroopType TroopType { get; set; }

	[XmlAttribute("Affinity")]
	public string Affinity { get; set; }

	[XmlAttribute("AnimatorOverrideControllerPath")]
	public string AnimatorOverrideControllerPath { get; set; }

	[XmlAttribute("ImpactPrefabPath")]
	public string ImpactPrefabPath { get; set; }

	[XmlAttribute("HasAttackRecoveryAnim")]
	public bool HasAttackRecoveryAnim { get; set; }

	[XmlAttribute("SocleSize")]
	public float SocleSize { get; set; }

	[XmlAttribute("VisualYPositionOffset")]
	public float VisualYPositionOffset { get; set; }

	[XmlAttribute("CollisionXRadius")]
	public float CollisionXRadius { get; set; }

	[XmlAttribute("CollisionZRadius")]
	public float CollisionZRadius { get; set; }

	/// <summary>
	/// When set on either unit, only units of the same troop type keep apart at spawn.
	/// </summary>
	[XmlAttribute("OnlyAvoidSameTypeCollision")]
	public bool OnlyAvoidSameTypeCollision { get; set; }
}
