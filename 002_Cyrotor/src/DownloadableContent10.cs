/*
 * Declares one downloadable content entry. Its constructor passes fixed identity values to the
 * DownloadableContent base and then fills base.Restrictions with 56 entries: a ship skin, a hero,
 * a setting, an anomaly, 42 prefab path pairs and 10 hull GUI element pairs. Every entry that
 * takes two strings pairs a name containing TerransMezari with the same name containing Terrans.
 * Ignite forwards to the base implementation and then registers, on the given service, the same
 * skin name that the first restriction uses, keyed by one faction trait.
 */
using System;
using Cyrotor;

/// <summary>
/// Each entry class in these files carries this attribute and derives from DownloadableContent,
/// differing only in the values it hands the base and the restrictions it adds.
/// </summary>
[DownloadableContentData]
public class DownloadableContent10 : DownloadableContent
{
	/// <summary>
	/// The constructor passes the same number as a literal rather than reading this constant, so a
	/// change to one has to be copied to the other to keep them equal.
	/// </summary>
	internal const uint SteamAppId = 763330u;

	/// <summary>
	/// Built once per type as a static readonly value and handed to the base constructor as the
	/// entry name; its text has no space while Description has one, and neither is derived from the
	/// other.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("Update5");

	/// <summary>
	/// A fixed literal returned on every read, so renaming ReadOnlyName leaves this text unchanged
	/// and the other way round.
	/// </summary>
	public override string Description => "Update 5";

	/// <summary>
	/// Base arguments in order: identifier 10, the static name, the numeric id also held in
	/// SteamAppId, the Personal type, isUnique true and SharedByServer sharing;
	/// DownloadableContent11 instead passes Addon with isUnique false, while DownloadableContent2
	/// uses the same type, uniqueness and sharing as this class.
	/// </summary>
	public DownloadableContent10()
		: base(10u, ReadOnlyName, 763330u, DownloadableContentType.Personal, isUnique: true, DownloadableContentSharing.SharedByServer)
	{
		// The DateTime is built without a DateTimeKind, so its Kind is Unspecified and whether it
		// reads as local or UTC time is left to whatever compares it.
		base.ReleaseDate = new DateTime(2017, 12, 15, 18, 0, 0);
		// The skin name here is the same literal that Ignite registers, so renaming it means
		// changing both places; this entry, every Mapping entry and every hull entry combine
		// Activated with Shared through a bitwise OR, so both flags are set in one value.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.ShipCustomSkin, "Mezari", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// The hero, setting and anomaly entries each take a single name and set only the Shared
		// flag, unlike the skin entry above, which also sets Activated.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroBurraTechseeker01", DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Setting, "Spiral6", DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Anomaly, "PlanetAnomaly48", DownloadableContentAccessibility.Shared));
		// Mapping entries take two paths: the first names a TerransMezari prefab and the second
		// the Terrans prefab with the same folder, size and index. The six ship entries cover one
		// Large model, two Medium models and three Small models, in that order.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_TerransMezari_Large_01", "Prefabs/Game/SpaceShips/SS_Terrans_Large_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_TerransMezari_Medium_01", "Prefabs/Game/SpaceShips/SS_Terrans_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_TerransMezari_Medium_02", "Prefabs/Game/SpaceShips/SS_Terrans_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_TerransMezari_Small_01", "Prefabs/Game/SpaceShips/SS_Terrans_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_TerransMezari_Small_02", "Prefabs/Game/SpaceShips/SS_Terrans_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_TerransMezari_Small_03", "Prefabs/Game/SpaceShips/SS_Terrans_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// Weapon mappings follow a grid: four kinds (Beam, Kinetic, Laser, Missile) times three
		// mounts (Small, Medium, SmallSide) times three indices (01 to 03) gives 36 pairs, grouped
		// by kind and then by mount. Adding a new kind means adding all nine mount and index
		// combinations to keep the grid complete.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// Medium mounts keep the same three indices as Small, so each mount contributes exactly
		// three pairs per kind.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// SmallSide is a mount name of its own, not a suffix added to Small, so both halves of
		// each pair must spell it the same way for the paths to line up.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Beam_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Beam_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// The Kinetic block repeats the nine Beam combinations with only the kind segment changed
		// in both paths.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Kinetic_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Kinetic_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// The Laser block follows the same nine-entry pattern, again changing only the kind
		// segment.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Laser_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Laser_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// The Missile block completes the grid: 4 kinds times 9 entries gives the 36 weapon pairs,
		// which with the 6 ship pairs makes 42 Mapping entries.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// These last three weapon pairs close the mapping section; the entries after them switch
		// to the HullGuiElement category and use bare names instead of Prefabs paths.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_TerransMezari_Missile_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Terrans_Missile_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// Hull entries pair plain names: the first is the second with Terrans replaced by
		// TerransMezari. They cover Small 01 to 06, Medium 01 and 02, then Large 01 and Large 00,
		// ten in all.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall01TerransMezari", "HullSmall01Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall02TerransMezari", "HullSmall02Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall03TerransMezari", "HullSmall03Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall04TerransMezari", "HullSmall04Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall05TerransMezari", "HullSmall05Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall06TerransMezari", "HullSmall06Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// Unlike the ship prefab mappings, which have two Medium and three Small models, the hull
		// names run to six Small and two Medium, so the two lists do not match one to one.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullMedium01TerransMezari", "HullMedium01Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullMedium02TerransMezari", "HullMedium02Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullLarge01TerransMezari", "HullLarge01Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
		// Large00 is added after Large01, so it is the last of the 56 entries in Restrictions,
		// which keep the order of the Add calls.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullLarge00TerransMezari", "HullLarge00Terrans", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared));
	}

	/// <summary>
	/// Overrides the base hook so that this content also registers its ship skin on the service it
	/// is given.
	/// </summary>
	public override void Ignite(IDownloadableContentService downloadableContentService)
	{
		// The base call comes first, so the skin registration below happens after whatever the
		// base implementation does with the same service.
		base.Ignite(downloadableContentService);
		// Registers the skin name used by the ShipCustomSkin restriction that the constructor adds
		// first, keyed by FactionTrait.AffinityMappingUnitedEmpire; of the three classes here,
		// only this one overrides Ignite.
		downloadableContentService.RegisterShipCustomSkin(FactionTrait.AffinityMappingUnitedEmpire, "Mezari");
	}
}
