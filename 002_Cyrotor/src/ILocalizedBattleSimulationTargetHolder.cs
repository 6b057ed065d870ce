/*
 * Battle target holder that adds a current position and rotation, and returns both for a given
 * time through out parameters.
 */
using UnityEngine;

public interface ILocalizedBattleSimulationTargetHolder : IBattleSimulationTargetHolder
{
	Vector3 Position { get; }

	Quaternion Rotation { get; }

	void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation);
}
