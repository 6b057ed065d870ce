/*
 * Target the camera can frame. It provides a name, local bounds, an occlusion GUID and occlusion
 * and anticipation flags, validity now or at a given time, and a switch marking whether the
 * director is using it.
 */
using Cyrotor;
using UnityEngine;
public interface ICameraTarget : IEncounterEntityWithPositionAtTime
{
	StaticString Name { get; }

	bool CanOccludeCameraVision { get; }

	Bounds LocalBounds { get; }

	GameEntityGUID OcclusionGUID { get; }

	bool CanPositionBeAnticipatedByDirector { get; }

	bool IsValid();

	bool IsValidAtTime(double time);

	void SetUsedByDirector(bool used);
}
