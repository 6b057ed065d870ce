/*
 * Contract for an encounter entity shown in the galaxy, combining five interfaces. It adds
 * callbacks for destruction, property and health updates, enabling, and time-scale change. It also
 * adds three update steps that each take a double current time, plus a settable meta formation and
 * a motion-reset event.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public interface IGalaxyEncounterEntity : IEncounterEntity, IAlterable, IGalaxyTarget, ICameraTarget, IEncounterEntityWithPositionAtTime
{
	bool IsTrackedByDirector
	{
		get;
	}

	SquadronMetaFormation OwnedMetaFormation
	{
		get;
		set;
	}

	event EventHandler MotionReseted;

	void AddIncomingStatus(double time, EncounterEntityStatus status);

	void OnDestruction(double destructionDuration);

	void OnDestructionComplete();

	void OnUpdateSimulationProperty(StaticString propertyName, float newValue, float deltaValue);

	/// <summary>
	/// Receives the new health, the change in health, and the new health ratio together in one
	/// call.
	/// </summary>
	void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio);

	void OnEntityEnabled(bool enabled);

	void OnTimeScaleChanged(float timeScaleFactor);

	/// <summary>
	/// Same signature as the method in IGalaxySquadronTrajectoryHolder: a double time and a Vector3
	/// offset go in, and position and rotation come back through out parameters.
	/// </summary>
	void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation);

	void PreUpdateEntity(double currentTime);

	void UpdateEntity(double currentTime);

	void UpdatePositionAndRotation(double currentTime);
}
