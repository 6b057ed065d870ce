/*
 * Exposes a plain scene object as a static camera target for the DirectorController found on it or
 * its parents. Name, position and rotation come straight from the GameObject and its transform,
 * and the time-based queries ignore the requested time and report the current pose. Registration
 * follows enable and disable, and the registered flag stops a register or unregister from
 * repeating.
 */
using UnityEngine;

public class DiscoveryTarget : MonoBehaviour, ICameraTarget, IEncounterEntityWithPositionAtTime
{
	private bool registered;

	public Cyrotor.StaticString Name
	{
		get
		{
			return (Cyrotor.StaticString)base.gameObject.name;
		}
	}

	public Vector3 Position
	{
		get
		{
			return base.transform.position;
		}
		set
		{
			base.transform.position = value;
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return base.transform.rotation;
		}
		set
		{
			base.transform.rotation = value;
		}
	}

	public bool CanOccludeCameraVision
	{
		get
		{
            return false;
		}
	}

	/// <summary>
	/// Stored as given; it is not derived from the transform or renderers.
	/// </summary>
	public Bounds LocalBounds { get; set; }

	public GameEntityGUID OcclusionGUID
	{
		get
		{
			return GameEntityGUID.Zero;
		}
	}

	public bool CanPositionBeAnticipatedByDirector
	{
		get
		{
			return true;
		}
	}

	public bool IsValid()
	{
		return true;
	}

	public bool IsValidAtTime(double time)
	{
		return true;
	}

	public void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false, uint actionId = 0u)
	{
		position = base.transform.position;
		rotation = base.transform.rotation;
	}

	public void SetUsedByDirector(bool used)
	{
	}

	public void RegisterIFN()
	{
		if (this.registered)
		{
			return;
		}
		// If no DirectorController is found, registered stays false, so the next OnEnable tries
		// again.
		DirectorController directorController = base.transform.GetComponentInParent<DirectorController>();
		if (directorController != null)
		{
			directorController.RegisterStaticCameraTarget(this);
			this.registered = true;
		}
	}

	protected virtual void OnEnable()
	{
		this.RegisterIFN();
	}

	protected virtual void OnDisable()
	{
		this.UnregisterIFN();
	}

	private void UnregisterIFN()
	{
		if (!this.registered)
		{
			return;
		}
		// If no controller is found here, registered stays true and a later RegisterIFN returns
		// early.
		DirectorController directorController = base.transform.GetComponentInParent<DirectorController>();
		if (directorController != null)
		{
			directorController.UnregisterStaticCameraTarget(this);
			this.registered = false;
		}
	}
}
