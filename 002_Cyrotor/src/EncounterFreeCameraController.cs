/*
 * Abstract base for encounter cameras that expose a pose and field of view. Activate only records
 * IsActive; focus requests and targets default to doing nothing.
 */
using UnityEngine;

public abstract class EncounterFreeCameraController : MonoBehaviour
{
	public bool IsActive;

	public bool CanMove;

	public abstract float FieldOfView
	{
		get;
		set;
	}

	public abstract Vector3 CameraPosition
	{
		get;
		set;
	}

	public abstract Quaternion CameraRotation
	{
		get;
		set;
	}

	public virtual void Activate(bool active)
	{
		this.IsActive = active;
	}

	public virtual bool IsAskingForFocus()
	{
		return false;
	}

	public virtual void SetTarget(ICameraTarget target)
	{
	}
}
