/*
 * Declares five DownloadableContent subclasses, numbered 4 to 8, each of which passes a fixed
 * identity to the base constructor, sets a release time and returns a fixed Description.
 * DownloadableContent4 is a Personal entry that also fills base.Restrictions with one custom-skin
 * entry, ship and weapon prefab mappings and hull GUI name pairs. It overrides Ignite to register
 * the "Prime" skin for the Cravers affinity after the base step. DownloadableContent5 to 8 are
 * Addon entries that add no restrictions and keep the base Ignite.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;

/// <summary>
/// DownloadableContent4 is the only class here that adds restrictions or overrides Ignite, so all
/// its content-specific setup lives in the constructor and in Ignite.
/// </summary>
public class DownloadableContent4 : DownloadableContent
{
	/// <summary>
	/// The arguments go to the base in a fixed order: the numeric id 4, the StaticString name, a
	/// numeric value equal to SteamAppId below, the content type, a flag, and the sharing mode. The
	/// literal and the constant are separate, so changing one means changing the other by hand.
	/// </summary>
	public DownloadableContent4() : base(4u, DownloadableContent4.ReadOnlyName, 539420u, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByServer)
	{
		// ReleaseDate is assigned after the base constructor has run. A DateTime built this way
		// has DateTimeKind.Unspecified, so no time zone is attached to it.
		base.ReleaseDate = new DateTime(2017, 5, 19, 18, 0, 0);
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.ShipCustomSkin, "Prime", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Each Mapping entry pairs two prefab paths: first the path with "CraversPrime", then the
		// same path with "Cravers". For example, SS_CraversPrime_Medium_02 pairs with
		// SS_Cravers_Medium_02. Six ship prefabs follow: Large 01, Medium 01 and 02, Small 01 to
		// 03.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_CraversPrime_Large_01", "Prefabs/Game/SpaceShips/SS_Cravers_Large_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_CraversPrime_Medium_01", "Prefabs/Game/SpaceShips/SS_Cravers_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_CraversPrime_Medium_02", "Prefabs/Game/SpaceShips/SS_Cravers_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_CraversPrime_Small_01", "Prefabs/Game/SpaceShips/SS_Cravers_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_CraversPrime_Small_02", "Prefabs/Game/SpaceShips/SS_Cravers_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_CraversPrime_Small_03", "Prefabs/Game/SpaceShips/SS_Cravers_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The weapon mappings form 36 entries: four families (Beam, Kinetic, Laser, Missile) times
		// three mounts (Small, Medium, SmallSide) times variants 01 to 03. The order runs family
		// first, then mount, then variant. All use the same accessibility flags and false flag as
		// the ship entries.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Beam_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Beam_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The Kinetic block follows the Beam layout exactly: nine entries with Small, Medium and
		// SmallSide, each numbered 01 to 03.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Kinetic_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Kinetic_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The Laser block is the third family of nine, again pairing each CraversPrime model path
		// with its Cravers counterpart.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Laser_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Laser_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The Missile block is the last family of nine; after it the weapon mappings total 4 × 9 =
		// 36.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_Small_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_Small_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_Small_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_Medium_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_Medium_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_Medium_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_SmallSide_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_SmallSide_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_CraversPrime_Missile_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Cravers_Missile_SmallSide_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// HullGuiElement entries pair element names rather than asset paths, following
		// Hull{Size}{NN}CraversPrime to Hull{Size}{NN}Cravers. There are ten: Small 01 to 06,
		// Medium 01 and 02, then Large 01 and Large 00. With the skin entry, six ships and 36
		// weapons, the constructor adds 53 restrictions in total.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall01CraversPrime", "HullSmall01Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall02CraversPrime", "HullSmall02Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall03CraversPrime", "HullSmall03Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall04CraversPrime", "HullSmall04Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall05CraversPrime", "HullSmall05Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullSmall06CraversPrime", "HullSmall06Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullMedium01CraversPrime", "HullMedium01Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullMedium02CraversPrime", "HullMedium02Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullLarge01CraversPrime", "HullLarge01Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Large00 comes after Large01 here, so the list does not follow numeric order within the
		// Large group.
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.HullGuiElement, "HullLarge00CraversPrime", "HullLarge00Cravers", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
	}

	/// <summary>
	/// Description returns a fixed display string. It is separate from ReadOnlyName, which is what
	/// the constructor passes to the base.
	/// </summary>
	public override string Description {
		get {
			return "The Cravers Prime";
		}
	}

	/// <summary>
	/// Ignite is the only override beyond Description in this file. It receives the service that
	/// the skin registration is made on.
	/// </summary>
	public override void Ignite(IDownloadableContentService downloadableContentService)
	{
		// The base Ignite runs first, so whatever it does always happens before the skin
		// registration below.
		base.Ignite(downloadableContentService);
		// Registers the custom skin under the Cravers affinity key with the literal "Prime". This
		// matches the key of the ShipCustomSkin restriction added in the constructor.
		downloadableContentService.RegisterShipCustomSkin(FactionTrait.AffinityMappingCravers, "Prime");
	}

	/// <summary>
	/// As a static readonly field, ReadOnlyName is initialized before any instance constructor
	/// runs. It is therefore already set when the constructor passes it to the base, and every
	/// instance shares the same StaticString object.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("FounderPack");

	/// <summary>
	/// Because this is a public const, its value is copied into any assembly that reads it at
	/// compile time. Changing it requires rebuilding those assemblies as well.
	/// </summary>
	public const string CraversShipCustomSkinName = "Prime";

	/// <summary>
	/// This is also a public const, so the same compile-time copying applies to this string.
	/// </summary>
	public const string CraversShipFactionDescriptorName = "ShipFactionCravers";

	/// <summary>
	/// This public const string is fixed at compile time in the same way as the two above.
	/// </summary>
	public const string CraversFactionName = "FactionCravers";

	internal const uint SteamAppId = 539420u;
}
/// <summary>
/// DownloadableContent5 has no Ignite override, so calls to Ignite resolve to the base
/// implementation, and it adds no restrictions.
/// </summary>
public class DownloadableContent5 : DownloadableContent
{
	/// <summary>
	/// Unlike DownloadableContent4, this passes Addon as the type and false as the flag. Its third
	/// argument is a value shared by DownloadableContent5 through 8.
	/// </summary>
	public DownloadableContent5() : base(5u, DownloadableContent5.ReadOnlyName, 392110u, DownloadableContentType.Addon, false, DownloadableContentSharing.SharedByServer)
	{
		// Only the release time is set here, so base.Restrictions keeps whatever the base
		// constructor leaves in it.
		base.ReleaseDate = new DateTime(2017, 6, 21, 18, 0, 0);
	}

	/// <summary>
	/// Returns a fixed display string that differs in form from the ReadOnlyName passed to the
	/// base.
	/// </summary>
	public override string Description {
		get {
			return "Stellar Prisoner";
		}
	}

	/// <summary>
	/// This is initialized before the constructor uses it, by the same static-initialization rule
	/// as in DownloadableContent4.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("StellarPrisoner");

	/// <summary>
	/// Equals the literal in this class's base call. The same value appears in
	/// DownloadableContent6, 7 and 8.
	/// </summary>
	internal const uint SteamAppId = 392110u;
}
/// <summary>
/// DownloadableContent6 has the same shape as DownloadableContent5: an Addon with no restrictions
/// and no Ignite override.
/// </summary>
public class DownloadableContent6 : DownloadableContent
{
	/// <summary>
	/// Only the first argument (6) and the name distinguish this call from the ones in
	/// DownloadableContent5, 7 and 8.
	/// </summary>
	public DownloadableContent6() : base(6u, DownloadableContent6.ReadOnlyName, 392110u, DownloadableContentType.Addon, false, DownloadableContentSharing.SharedByServer)
	{
		// This release time is identical to the one set in DownloadableContent7, so the two
		// compare equal.
		base.ReleaseDate = new DateTime(2017, 9, 12, 18, 0, 0);
	}

	public override string Description {
		get {
			return "Target Locked";
		}
	}

	/// <summary>
	/// The StaticString passed to the base as this content's name.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("TargetLocked");

	internal const uint SteamAppId = 392110u;
}
/// <summary>
/// DownloadableContent7 is again an Addon with no restrictions. It differs from
/// DownloadableContent6 only in id, name and Description.
/// </summary>
public class DownloadableContent7 : DownloadableContent
{
	/// <summary>
	/// Passes 7 as the first argument; the remaining arguments match those of DownloadableContent5,
	/// 6 and 8.
	/// </summary>
	public DownloadableContent7() : base(7u, DownloadableContent7.ReadOnlyName, 392110u, DownloadableContentType.Addon, false, DownloadableContentSharing.SharedByServer)
	{
		// This is the same release time as DownloadableContent6, so ordering by ReleaseDate alone
		// cannot separate the two.
		base.ReleaseDate = new DateTime(2017, 9, 12, 18, 0, 0);
	}

	public override string Description {
		get {
			return "Halloween Update";
		}
	}

	/// <summary>
	/// Initialized statically before the constructor hands it to the base.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("HalloweenUpdate");

	internal const uint SteamAppId = 392110u;
}
/// <summary>
/// DownloadableContent8 is the last Addon here, with the same shape as DownloadableContent5 to 7.
/// </summary>
public class DownloadableContent8 : DownloadableContent
{
	/// <summary>
	/// Passes 8 as the first argument along with the shared third value used by
	/// DownloadableContent5 to 7.
	/// </summary>
	public DownloadableContent8() : base(8u, DownloadableContent8.ReadOnlyName, 392110u, DownloadableContentType.Addon, false, DownloadableContentSharing.SharedByServer)
	{
		base.ReleaseDate = new DateTime(2017, 11, 16, 18, 0, 0);
	}

	public override string Description {
		get {
			// The display text does not contain the name "Update4" that is passed to the base, so
			// a search for one will not find the other.
			return "DLC Vaulters Free Content";
		}
	}

	/// <summary>
	/// The name passed to the base, which differs from both the class number and the Description.
	/// </summary>
	internal static readonly StaticString ReadOnlyName = new StaticString("Update4");

	/// <summary>
	/// Matches the literal in this class's base call, like the SteamAppId constants in
	/// DownloadableContent5 to 7.
	/// </summary>
	internal const uint SteamAppId = 392110u;
}
