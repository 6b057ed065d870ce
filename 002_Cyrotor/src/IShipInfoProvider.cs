/*
 * Exposes ship details: role, size and level names; experience and probe stock figures; weapon and
 * absorption values; and lookups for properties, stats, images and titles.
 */
#define TRACE
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public interface IShipInfoProvider
{
  StaticString Role { get; }

  StaticString Size { get; }

  StaticString Level { get; }

  float CurrentExperience { get; }

  float ExperiencePerTurn { get; }

  float NextLevelExperience { get; }

  float CurrentProbeStock { get; }

  float MaximumProbeStock { get; }

  string ExpeditionPower { get; }

  string AutomatedShipCargo { get; }

  bool IsMercenary { get; }

  float KineticPower { get; }

  float MissilePower { get; }

  float LaserPower { get; }

  float BeamPower { get; }

  float FighterUnitsCount { get; }

  float BomberUnitsCount { get; }

  float PlatingAbsorption { get; }

  float ShieldAbsorption { get; }

  float GetPropertyValue(StaticString propertyName);

  /// <summary>
  /// formatHighAmount is optional and defaults to false.
  /// </summary>
  string GetStatValue(StaticString statName, bool formatHighAmount = false);

  /// <summary>
  /// Takes a size name and returns a Texture2D.
  /// </summary>
  Texture2D GetImage(StaticString size);

  /// <summary>
  /// Takes the target label and an optional word-wrap flag that defaults to false.
  /// </summary>
  string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);
}
