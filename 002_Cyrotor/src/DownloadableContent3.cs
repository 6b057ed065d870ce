/*
 * Describes one piece of downloadable content by subclassing DownloadableContent and doing all of
 * its setup in the constructor. The base call fixes its identity, type and sharing mode. The body
 * then fills the inherited Restrictions list with hero entries, prefab mapping entries and hull
 * GUI entries. The only other members are a fixed description, three public string constants and
 * two identifiers that feed the base call. No instance state exists beyond what the base class
 * holds, so each new instance rebuilds the same restriction list from scratch.
 */
using System;
using Cyrotor;
using UnityEngine;


/// <summary>
/// Each instance is self-contained: creating one registers the same identifier, name and
/// restriction set, so any lookup that keys on the first base argument will see identical data from
/// every instance.
/// </summary>
public class DownloadableContent3 : DownloadableContent
{
	/// <summary>
	/// The base call receives the numeric identifier 3U, the static ReadOnlyName and the SteamAppId
	/// constant. It also receives a Personal content type, a boolean flag and SharedByServer
	/// sharing. ReadOnlyName is a static readonly field, so the runtime initialises it before this
	/// constructor first runs and the base class never sees it as null.
	/// </summary>
	public DownloadableContent3() : base(3U, DownloadableContent3.ReadOnlyName, DownloadableContent3.SteamAppId, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByServer)
	{
		// Runs after the base constructor, so it overrides whatever release date the base set; the
		// DateTime is built without a DateTimeKind, so its Kind is Unspecified and any comparison
		// with UTC or local times depends on how the caller interprets it.
		base.ReleaseDate = new DateTime(2017, 5, 19, 18, 0, 0);
		// The two hero entries use the single-name overload and carry only the Shared flag, unlike
		// every mapping and hull entry below, which combines Activated with Shared; adding a new
		// hero here means choosing between those two patterns deliberately.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroTerrans05", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroVenetians05", DownloadableContentAccessibility.Shared, false));
		// Mapping entries pair a Pathfinder-variant prefab path with its base Heroes prefab path;
		// the two paths differ only by the Pathfinder infix, so the pair for SS_Heroes_Small_01 is
		// SS_HeroesPathfinder_Small_01. These four ship entries cover variants 01 to 04.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_HeroesPathfinder_Small_01", "Prefabs/Game/SpaceShips/SS_Heroes_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_HeroesPathfinder_Small_02", "Prefabs/Game/SpaceShips/SS_Heroes_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_HeroesPathfinder_Small_03", "Prefabs/Game/SpaceShips/SS_Heroes_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_HeroesPathfinder_Small_04", "Prefabs/Game/SpaceShips/SS_Heroes_Small_04", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Weapon mappings follow the same pairing rule, grouped by weapon family (Beam, Kinetic,
		// Laser, Missile) and mount (Small, SmallSide), with variants 01 to 03 each; Beam here
		// covers six entries, two mounts times three variants.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Beam_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Beam_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Beam_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Beam_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Beam_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Beam_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Beam_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Beam_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Beam_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Beam_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Beam_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Beam_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Kinetic weapons repeat the Beam layout: three Small variants followed by three SmallSide
		// variants, each paired Pathfinder path to base path.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Kinetic_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Kinetic_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Kinetic_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Kinetic_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Kinetic_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Kinetic_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Kinetic_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Kinetic_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Kinetic_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Kinetic_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Kinetic_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Kinetic_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Laser weapons add another six entries in the same order, keeping the list aligned family
		// by family so a missing variant is easy to spot.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Laser_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Laser_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Laser_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Laser_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Laser_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Laser_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Laser_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Laser_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Laser_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Laser_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Laser_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Laser_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Missile weapons close the mapping block; in total there are 28 mapping entries, 4 ships
		// plus 4 weapon families times 2 mounts times 3 variants.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Missile_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Missile_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Missile_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Missile_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Missile_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Missile_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Missile_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Missile_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Missile_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Missile_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_HeroesPathfinder_Missile_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Heroes_Missile_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Hull GUI entries pair a Pathfinder-suffixed hull element name with the unsuffixed one,
		// using the same Activated and Shared flags as the prefab mappings. There are five of
		// them: two Adventurer hulls and one each for Admiral, Administrator and Corporate.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "Hull01SmallAdventurerPathfinder", "Hull01SmallAdventurer", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "Hull02SmallAdventurerPathfinder", "Hull02SmallAdventurer", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "Hull01SmallAdmiralPathfinder", "Hull01SmallAdmiral", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "Hull01SmallAdministratorPathfinder", "Hull01SmallAdministrator", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "Hull01SmallCorporatePathfinder", "Hull01SmallCorporate", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
	}

	/// <summary>
	/// Overrides the base Description with a fixed string that is separate from ReadOnlyName, so
	/// changing one does not change the other.
	/// </summary>
	public override string Description
	{
		get
		{
			// Returns the same literal on every call; nothing is localised or computed here.
			return "The Pathfinders";
		}
	}

	/// <summary>
	/// The value matches the Pathfinder marker embedded in the prefab paths and hull names above.
	/// Because it is a public const, its value is compiled into any assembly that references it, so
	/// changing it requires rebuilding those callers too.
	/// </summary>
	public const string HeroesShipCustomSkinName = "Pathfinder";

	/// <summary>
	/// A public const like the one above, so referencing assemblies keep their compiled copy until
	/// they are rebuilt.
	/// </summary>
	public const string HeroesShipFactionDescriptorName = "ShipFactionHeroes";

	/// <summary>
	/// Differs from the previous constant only by the Pirate suffix; both are public consts with
	/// the same rebuild requirement.
	/// </summary>
	public const string HeroesPirateShipFactionDescriptorName = "ShipFactionHeroesPirate";

	// Placeholder: set the store's app id here.
	internal const uint SteamAppId = 0U;

	/// <summary>
	/// Static readonly rather than const because StaticString is a class instance, created once per
	/// type load and shared by every instance's base call.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("DigitalDeluxeUpgrade");
}
