/*
 * Describes one piece of downloadable content as a fixed record. The constructor passes identity
 * and sharing settings to the DownloadableContent base, sets a release time, and fills the
 * inherited Restrictions collection with 76 entries. Thirty-three entries each name one content
 * key under a category (faction, affinity, affinity mapping, faction trait, population, population
 * trait, hero) and are marked Shared. The other 43 are Mapping entries that pair a prefab path
 * with a second path and are marked Activated | Shared. Nothing branches or reads outside state,
 * so every instance is built from the same literals; the only shared state is the static
 * ReadOnlyName passed to the base.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;

/// <summary>
/// Adds no logic of its own beyond the Description override; it only supplies values through the
/// base constructor, ReleaseDate and Restrictions. Editing an entry here changes only the data this
/// content exposes through those inherited members.
/// </summary>
public class DownloadableContent9 : DownloadableContent {
	/// <summary>
	/// Holds the same number that the constructor passes as its third base argument. Being a const,
	/// its value is copied into each site that reads it at compile time rather than looked up at
	/// run time.
	/// </summary>
	internal const UInt32 SteamAppId = 733140u;
	/// <summary>
	/// Arguments reach the base in this order: 9 (the digit in the class name), the static
	/// ReadOnlyName, the same number as SteamAppId, the Exclusive content type, true, and
	/// SharedByServer sharing. The base constructor finishes before this body runs, and the body
	/// adds to Restrictions at once, so Restrictions must be usable as soon as the base returns.
	/// ReadOnlyName is initialised by the runtime before this first use, so the base does not
	/// receive an unset field.
	/// </summary>
	public DownloadableContent9() : base(9u, ReadOnlyName, 733140u, DownloadableContentType.Exclusive, true, DownloadableContentSharing.SharedByServer) {
		// No DateTimeKind is passed, so the value's Kind is Unspecified; DateTime comparisons
		// ignore Kind, so this value is compared by its components against any other time without
		// time-zone conversion.
		this.ReleaseDate = new DateTime(2017, 11, 16, 18, 0, 0);
		// From here through the HeroOpbot01 entry, each entry uses the four-argument form: a
		// category, one key string, Shared alone, and false. No key repeats within this block. The
		// Vaulters keys come first, in the order faction, affinity, affinity mapping, traits, then
		// populations.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionVaulters", DownloadableContentAccessibility.Shared, false));
		// The FactionAffinity and FactionAffinityMapping keys share the Vaulters suffix with the
		// faction key above, differing only in their AffinityGameplay and AffinityMapping
		// prefixes.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityGameplayVaulters", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinityMapping, "AffinityMappingVaulters", DownloadableContentAccessibility.Shared, false));
		// Five FactionTrait keys follow. Unlike the entries around them, none carries the Vaulters
		// name, yet they are added under this content in the same Shared form as the rest.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitHomeSystemGoldenAge", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitManualHomeSystem", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitCoreWorlds", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitMaterialExpertise", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitCorsairs", DownloadableContentAccessibility.Shared, false));
		// Three Population keys follow: the base Vaulters affinity plus Science and Military
		// variants. The same three suffixes appear again in both the collection-bonus and the
		// modifier PopulationTrait keys below.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinityVaulters", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinityVaultersScience", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinityVaultersMilitary", DownloadableContentAccessibility.Shared, false));
		// The SistersOfMercy group repeats the Vaulters shape on a smaller scale: one Faction,
		// FactionAffinity, FactionAffinityMapping, FactionTrait and Population entry each. Its
		// faction key has the MinorFaction prefix and its trait key the FactionTraitMinor prefix.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "MinorFactionSistersOfMercy", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityGameplaySistersOfMercy", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinityMapping, "AffinityMappingSistersOfMercy", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitMinorSistersOfMercy", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinitySistersOfMercy", DownloadableContentAccessibility.Shared, false));
		// PopulationTrait entries form two families, PopulationCollectionBonusTrait and
		// PopulationModifiersTrait, each keyed by the population suffixes above. The
		// collection-bonus family also holds a CustomFactionScienceDefense key, which has no
		// matching Population entry in this constructor.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitVaulters", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitVaultersScience", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitVaultersMilitary", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitSistersOfMercy", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitCustomFactionScienceDefense", DownloadableContentAccessibility.Shared, false));
		// In the modifier family, two keys without a faction name sit among the faction-specific
		// ones: SecondaryGroundBattleAttackerDamage01 after the base Vaulters trait, and
		// PrimaryScience03 after the Science trait.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitVaulters", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitSecondaryGroundBattleAttackerDamage01", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitVaultersScience", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitPrimaryScience03", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitVaultersMilitary", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitSistersOfMercy", DownloadableContentAccessibility.Shared, false));
		// Six Hero keys follow: four numbered Vaulters heroes, one SistersOfMercy hero, and
		// HeroOpbot01. All are Shared, with false as the last argument, like every other entry in
		// this constructor.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroVaulters01", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroVaulters02", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroVaulters03", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroVaulters04", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroSistersOfMercy01", DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroOpbot01", DownloadableContentAccessibility.Shared, false));
		// From here to the end of the constructor, each entry uses the five-argument Mapping form:
		// a prefab path, a second path, Activated | Shared, and false. In every pair the second
		// path is the first with _NoDLC inserted before the final two-digit number; for example,
		// SS_Vaulters_Large_01 becomes SS_Vaulters_Large_NoDLC_01. The | combines two flag values,
		// so these entries carry both Activated and Shared, where the name-only entries above
		// carry only Shared.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Vaulters_Large_01", "Prefabs/Game/SpaceShips/SS_Vaulters_Large_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Ship pairs run one large hull, then three medium and three small hulls numbered 01 to
		// 03, for seven entries under Prefabs/Game/SpaceShips.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Vaulters_Medium_01", "Prefabs/Game/SpaceShips/SS_Vaulters_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Vaulters_Medium_02", "Prefabs/Game/SpaceShips/SS_Vaulters_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Vaulters_Medium_03", "Prefabs/Game/SpaceShips/SS_Vaulters_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Vaulters_Small_01", "Prefabs/Game/SpaceShips/SS_Vaulters_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Vaulters_Small_02", "Prefabs/Game/SpaceShips/SS_Vaulters_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Vaulters_Small_03", "Prefabs/Game/SpaceShips/SS_Vaulters_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Weapon mappings cover four families (Beam, Kinetic, Laser, Missile), each in Medium,
		// Small and SmallSide sizes with variants 01 to 03. That gives 4 × 3 × 3 = 36 entries
		// under Prefabs/Game/Weapons. With the seven ship pairs this makes 43 Mapping entries, and
		// with the 33 name-only entries, 76 in all.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// SmallSide sizes keep the same _NoDLC pattern; the inserted segment comes after the size
		// word, as in Beam_SmallSide_NoDLC_01.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Beam_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The Kinetic block repeats the Beam layout of three sizes by three variants. Renaming a
		// prefab means editing both strings of its pair to keep the pattern every pair follows.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Kinetic_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The Laser block repeats the same nine-entry layout, with only the family word in the
		// path changed.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The Missile block is the last weapon family, again with nine entries in Medium, Small,
		// SmallSide order.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Last entry; once the constructor returns, Restrictions holds every entry added above in
		// the order written, after anything the base constructor had already put there.
		this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Missile_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
	}
	/// <summary>
	/// Returns the same literal on every call. It contains a space, while ReadOnlyName holds the
	/// same words without one, so the two strings do not compare equal and cannot stand in for each
	/// other.
	/// </summary>
	public override string Description {
		get {
			return "DLC Vaulters";
		}
	}
	/// <summary>
	/// Being static readonly, one StaticString instance is built for the type and shared by every
	/// DownloadableContent9 through the base-constructor call. It is declared after the constructor
	/// in the source, but the runtime initialises static fields before the constructor's first read
	/// of this one, so source order has no effect here.
	/// </summary>
	internal static readonly Cyrotor.StaticString ReadOnlyName = new Cyrotor.StaticString("DLCVaulters");
}
