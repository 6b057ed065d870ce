/*
 * Exposes a colonized star system's defense stock, maximum, net value and ratio, troop counts by
 * type, and a formatted troop string.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface ISystemDefenseProvider
{
  ColonizedStarSystem ColonizedStarSystem { get; }

  float DefenseStock { get; }

  float DefenseMax { get; }

  float DefenseNet { get; }

  float DefenseRatio { get; }

  int GetTroopCount(GroundBattleTroopType type);

  string FormatTroops();
}
