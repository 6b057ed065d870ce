/*
 * Settable position and rotation, plus a query for both at a given time. The query can ignore
 * alterations and filter by an action id, which default to false and 0.
 */
using UnityEngine;

public interface IEncounterEntityWithPositionAtTime
{
	Vector3 Position { get; set; }
	Quaternion Rotation { get; set; }
	void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0u);
}
