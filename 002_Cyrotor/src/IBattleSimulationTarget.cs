/*
 * Battle simulation entity that can be targeted. It adds a position for range checks, sorting
 * values keyed by StaticString, a targeter count interface, type, size and role names, and a
 * choice of which entity a weapon should aim at for a given shot.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
public interface IBattleSimulationTarget : IBattleSimulationEntity, IEncounterEntity, IEncounterEntityGroup
{
	Vector3 PositionUsedToCheckTagetingRanges { get; }

	Dictionary<StaticString, TargetingSortingValue> SortingValues { get; }

	void InitTarget();

	void AddTargeter();

	void RemoveTargeter();

	StaticString GetTargetType();

	StaticString GetTargetSize();

	StaticString GetTargetRole();

	/// <summary>
	/// Takes both the shot start time and the hit time as doubles; preferredTarget defaults to
	/// null, and the result is an IBattleSimulationEntity rather than a target.
	/// </summary>
	IBattleSimulationEntity GetEntityToTargetAtTime(BattleSimulationModule_Weapon attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null);

	/// <summary>
	/// Range-check pose at a given time, returned through out parameters, matching the
	/// PositionUsedToCheckTagetingRanges property.
	/// </summary>
	void GetPositionAndRotationUsedToCheckTagetingRangesAtTime(double time, out Vector3 position, out Quaternion rotation);
}
