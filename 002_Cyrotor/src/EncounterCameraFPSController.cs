/*
 * Free-fly editor camera whose own position, rotation and field of view drive every camera of the
 * parent GalaxyEncounterArena. Each active frame, Update reads the first arena camera back,
 * applies mouse rotation, roll and keyboard movement, and writes the result to all arena cameras.
 * An optional target keeps the camera aimed at a point stored as an offset in the target's local
 * frame. An optional target to follow carries the camera along, again through a local-frame
 * offset. Targets are set either directly through InitParameters or from filters that
 * InitTargetsAtTime evaluates at a given time.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Cinematic;
using UnityEngine;

public class EncounterCameraFPSController : EncounterFreeCameraController
{
	public bool IsEditingCameraLocalOffset
	{
		get
		{
			return this.isEditingCameraLocalOffset;
		}
	}

	public override float FieldOfView
	{
		get
		{
			return this.fieldOfView;
		}
		set
		{
			this.fieldOfView = value;
		}
	}

	public override Vector3 CameraPosition
	{
		get
		{
			return this.cameraPosition;
		}
		set
		{
			this.cameraPosition = value;
		}
	}

	public override Quaternion CameraRotation
	{
		get
		{
			return this.cameraRotation;
		}
		set
		{
			this.cameraRotation = value;
		}
	}

	public Vector3 TargetPosition
	{
		get
		{
			if (this.target != null)
			{
				return this.target.Position;
			}
			return Vector3.zero;
		}
	}

	public Quaternion TargetRotation
	{
		get
		{
			if (this.target != null)
			{
				return this.target.Rotation;
			}
			return Quaternion.identity;
		}
	}

	public Vector3 TargetOffset { get; set; }

	public StaticString TargetName
	{
		get
		{
			if (this.target != null)
			{
				return this.target.Name;
			}
			return null;
		}
	}

	public Vector3 TargetToFollowOffset { get; set; }

	public StaticString TargetToFollowName
	{
		get
		{
			if (this.targetToFollow != null)
			{
				return this.targetToFollow.Name;
			}
			return null;
		}
	}

	public Vector3 CameraLocalOffset { get; set; }

	public CameraTargetFilterDefinition TargetFilter { get; set; }

	public CameraTargetFilterDefinition TargetToFollowFilter { get; set; }

	public void InitTargetFilters(CameraTargetFilterDefinition targetFilter, CameraTargetFilterDefinition targetToFollowFilter)
	{
		// The stored filters are the results of Clone, not the passed objects. A null argument
		// clears the stored filter, and InitTargetsAtTime then clears the matching target.
		if (targetFilter != null)
		{
			this.TargetFilter = (targetFilter.Clone() as CameraTargetFilterDefinition);
		}
		else
		{
			this.TargetFilter = null;
		}
		if (targetToFollowFilter != null)
		{
			this.TargetToFollowFilter = (targetToFollowFilter.Clone() as CameraTargetFilterDefinition);
		}
		else
		{
			this.TargetToFollowFilter = null;
		}
	}

	public void InitTargetsAtTime(double time, List<ICameraTarget> availableTargets, params object[] parameters)
	{
		if (this.TargetFilter != null)
		{
			// Only the target object is chosen again here; the current TargetOffset is passed
			// back, so the aim point relative to the target is kept.
			ICameraTarget cameraTarget = this.TargetFilter.GetCameraTarget(time, availableTargets, parameters);
			this.SetTarget(cameraTarget, this.TargetOffset);
		}
		else
		{
			// Without a filter, both the target and its offset are reset.
			this.SetTarget(null, Vector3.zero);
		}
		if (this.TargetToFollowFilter != null)
		{
			ICameraTarget followTarget = this.TargetToFollowFilter.GetCameraTarget(time, availableTargets, parameters);
			this.SetTargetToFollow(followTarget, this.TargetToFollowOffset);
		}
		else
		{
			this.SetTargetToFollow(null, Vector3.zero);
		}
	}

	public void InitParameters(Vector3 cameraPosition, Quaternion cameraRotation, ICameraTarget target, Vector3 targetOffset, ICameraTarget targetToFollow, Vector3 targetToFollowOffset, float fieldOfView, Vector3 cameraLocalOffset)
	{
		// Values are applied and pushed to every arena camera at once, so the view changes without
		// waiting for Update.
		this.SetTarget(target, targetOffset);
		this.CameraPosition = cameraPosition;
		this.CameraRotation = cameraRotation;
		this.SetTargetToFollow(targetToFollow, targetToFollowOffset);
		this.fieldOfView = fieldOfView;
		this.CameraLocalOffset = cameraLocalOffset;
		Camera[] arenaCameras = this.arena.ArenaCameras;
		if (arenaCameras != null && arenaCameras.Length > 0)
		{
			for (int i = 0; i < arenaCameras.Length; i++)
			{
				arenaCameras[i].transform.rotation = this.CameraRotation;
				arenaCameras[i].transform.position = this.CameraPosition;
				arenaCameras[i].fieldOfView = this.fieldOfView;
			}
		}
	}

	/// <summary>
	/// Switching to a different target zeroes the offset, so the camera aims at the target's
	/// origin. Setting the same target again keeps the offset.
	/// </summary>
	public override void SetTarget(ICameraTarget target)
	{
		if (this.target != target)
		{
			this.target = target;
			this.TargetOffset = Vector3.zero;
		}
	}

	/// <summary>
	/// Sets both the target and the offset every time, even when the target is unchanged.
	/// </summary>
	public virtual void SetTarget(ICameraTarget target, Vector3 offset)
	{
		this.target = target;
		this.TargetOffset = offset;
	}

	/// <summary>
	/// Turns the current camera-to-target vector into the target's local frame, so the camera keeps
	/// its relative place as the target moves. A camera at (0,0,10) with an unrotated target at the
	/// origin gives an offset of (0,0,10). Passing null keeps the old offset.
	/// </summary>
	public virtual void SetTargetToFollow(ICameraTarget target)
	{
		if (this.targetToFollow != target)
		{
			this.targetToFollow = target;
			if (this.targetToFollow != null)
			{
				Vector3 worldOffset = this.CameraPosition - target.Position;
				this.TargetToFollowOffset = Quaternion.Inverse(target.Rotation) * worldOffset;
			}
		}
	}

	public virtual void SetTargetToFollow(ICameraTarget target, Vector3 offset)
	{
		this.targetToFollow = target;
		this.TargetToFollowOffset = offset;
	}

	/// <summary>
	/// While this is on, Update adds movement to CameraLocalOffset instead of moving the camera.
	/// </summary>
	public void EditCameraLocalOffset(bool edit)
	{
		this.isEditingCameraLocalOffset = edit;
	}

	public override void Activate(bool active)
	{
		// On activation, the state is seeded from the first arena camera so the view does not
		// jump. On deactivation, targets, offsets and pose are reset, the field of view is set to
		// 40, and the result is pushed to the cameras.
		base.Activate(active);
		if (active)
		{
			Camera[] arenaCameras = this.arena.ArenaCameras;
			if (arenaCameras != null && arenaCameras.Length > 0)
			{
				this.CameraPosition = arenaCameras[0].transform.position;
				this.CameraRotation = arenaCameras[0].transform.rotation;
				this.fieldOfView = arenaCameras[0].fieldOfView;
			}
		}
		else
		{
			this.InitParameters(Vector3.zero, Quaternion.identity, null, Vector3.zero, null, Vector3.zero, 40f, Vector3.zero);
		}
		this.CanMove = active;
		// Offset editing ends on every activation change.
		this.isEditingCameraLocalOffset = false;
	}

	protected virtual void Awake()
	{
		// Activate, InitParameters and Update read the arena cameras through this reference.
		this.arena = base.GetComponentInParent<GalaxyEncounterArena>();
	}

	protected virtual void Update()
	{
		if (!this.IsActive)
		{
			return;
		}
		// The pose is re-read from the first camera each frame, so changes made to that camera
		// elsewhere are picked up before input is applied.
		Camera[] arenaCameras = this.arena.ArenaCameras;
		if (arenaCameras != null && arenaCameras.Length > 0)
		{
			this.CameraPosition = arenaCameras[0].transform.position;
			this.CameraRotation = arenaCameras[0].transform.rotation;
		}
		// Rotation lasts while the right mouse button is held. lastMousePosition is reset on press
		// so the first frame does not jump.
		if (Input.GetMouseButtonDown(1))
		{
			this.isRotating = true;
			this.lastMousePosition = Input.mousePosition;
		}
		else if (Input.GetMouseButtonUp(1))
		{
			this.isRotating = false;
		}
		Vector3 rotationDelta = Vector3.zero;
		Vector3 cameraEuler = Vector3.zero;
		if (this.isRotating)
		{
			Vector3 currentMousePosition = Input.mousePosition;
			Vector3 mouseDelta = currentMousePosition - this.lastMousePosition;
			// The y delta is negated because positive x Euler rotation tilts the view down in
			// Unity. A delta of (4, -2) pixels with both speeds at 10 and a 0.02 s frame gives 0.4
			// degrees of pitch and 0.8 degrees of yaw.
			float pitchInput = -mouseDelta.y;
			float yawInput = mouseDelta.x;
			float x = pitchInput * this.verticalRotationSpeed;
			float y = yawInput * this.horizontalRotationSpeed;
			float pitchDelta = x * Time.smoothDeltaTime;
			float yawDelta = y * Time.smoothDeltaTime;
			rotationDelta = new Vector3(pitchDelta, yawDelta, 0f);
			this.lastMousePosition = Input.mousePosition;
			cameraEuler = this.CameraRotation.eulerAngles;
			cameraEuler += rotationDelta;
			this.CameraRotation = Quaternion.Euler(cameraEuler);
			// With a target, the rotated view ray is intersected with the plane through the target
			// that faces the camera. The hit point, in the target's frame, becomes the new
			// TargetOffset, so dragging re-aims at a nearby point. A missed ray keeps the offset.
			if (this.target != null)
			{
				Vector3 viewDirection = this.CameraRotation * Vector3.forward;
				Vector3 planeNormal = Vector3.Normalize(this.CameraPosition - this.TargetPosition);
				Plane plane = new Plane(planeNormal, this.TargetPosition);
				Ray ray = new Ray(this.CameraPosition, viewDirection);
				float distanceToActivatedTrajectoryControl = 0f;
				if (plane.Raycast(ray, out distanceToActivatedTrajectoryControl))
				{
					Vector3 point = ray.GetPoint(distanceToActivatedTrajectoryControl);
					Vector3 aimOffset = point - this.TargetPosition;
					this.TargetOffset = Quaternion.Inverse(this.TargetRotation) * aimOffset;
				}
			}
		}
		// Roll is saved before LookRotation, which gives zero roll, so the roll can be restored
		// below.
		float z = this.CameraRotation.eulerAngles.z;
		// With a target, the aim overrides free rotation: the camera looks at the target position
		// plus the offset rotated by the target's rotation.
		if (this.target != null)
		{
			Vector3 aimPoint = this.TargetPosition + this.TargetRotation * this.TargetOffset;
			Vector3 lookDirection = Vector3.Normalize(aimPoint - this.CameraPosition);
			this.CameraRotation = Quaternion.LookRotation(lookDirection);
		}
		cameraEuler = this.CameraRotation.eulerAngles;
		// R levels the roll to zero; otherwise the negated RollRotation axis adds to the saved
		// roll.
		if (Input.GetKeyDown(KeyCode.R))
		{
			cameraEuler = new Vector3(cameraEuler.x, cameraEuler.y, 0f);
		}
		else
		{
			float axis = -Input.GetAxis("RollRotation");
			cameraEuler = new Vector3(cameraEuler.x, cameraEuler.y, z + axis * this.rollRotationSpeed * Time.smoothDeltaTime);
		}
		this.CameraRotation = Quaternion.Euler(cameraEuler);
		if (this.CanMove)
		{
			float horizontalInput = 0f;
			float verticalInput = 0f;
			float elevationInput = 0f;
			horizontalInput = Input.GetAxis("Horizontal");
			verticalInput = Input.GetAxis("Vertical");
			elevationInput = Input.GetAxis("Elevation");
			// The input is in camera-local axes: Horizontal drives x, Elevation y and Vertical z.
			// Shift multiplies the result, so full Vertical input at 15 becomes 150 units per
			// second.
			Vector3 inputVelocity = new Vector3(horizontalInput * this.horizontalSpeed, elevationInput * this.elevationSpeed, verticalInput * this.verticalSpeed);
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				inputVelocity *= this.speedUpFactor;
			}
			this.velocityCurrent = inputVelocity;
			Vector3 step = this.velocityCurrent * Time.smoothDeltaTime;
			// In offset-editing mode the step goes into CameraLocalOffset and the free movement of
			// the camera is cancelled.
			if (this.isEditingCameraLocalOffset)
			{
				this.CameraLocalOffset += step;
				step = Vector3.zero;
			}
			// When following, the step is turned into world space by the camera rotation and added
			// to the follow offset in the target's frame. The position is then rebuilt from the
			// target, and CameraLocalOffset is added along the camera's axes. Without a follow
			// target, CameraLocalOffset does not affect the position.
			if (this.targetToFollow != null)
			{
				this.TargetToFollowOffset += Quaternion.Inverse(this.targetToFollow.Rotation) * (this.CameraRotation * step);
				this.CameraPosition = this.targetToFollow.Position + this.targetToFollow.Rotation * this.TargetToFollowOffset;
				this.CameraPosition += this.CameraRotation * this.CameraLocalOffset;
			}
			else
			{
				this.CameraPosition += this.CameraRotation * step;
			}
		}
		// Every arena camera gets the same pose and field of view.
		if (arenaCameras != null && arenaCameras.Length > 0)
		{
			for (int i = 0; i < arenaCameras.Length; i++)
			{
				arenaCameras[i].transform.rotation = this.CameraRotation;
				arenaCameras[i].transform.position = this.CameraPosition;
				arenaCameras[i].fieldOfView = this.fieldOfView;
			}
		}
	}

	/// <summary>
	/// Rotation speeds multiply the mouse delta in pixels and then the smoothed frame time.
	/// </summary>
	[UnityEngine.SerializeField]
	protected float verticalRotationSpeed = 10f;

	[UnityEngine.SerializeField]
	protected float horizontalRotationSpeed = 10f;

	[UnityEngine.SerializeField]
	protected float rollRotationSpeed = 10f;

	/// <summary>
	/// Movement speeds are units per second at full axis input, before the Shift factor.
	/// </summary>
	[UnityEngine.SerializeField]
	protected float verticalSpeed = 15f;

	[UnityEngine.SerializeField]
	protected float horizontalSpeed = 10f;

	[UnityEngine.SerializeField]
	protected float elevationSpeed = 10f;

	[UnityEngine.SerializeField]
	protected float velocityDampingDuration = 0.1f;

	[UnityEngine.SerializeField]
	protected float speedUpFactor = 10f;

	protected Vector3 lastMousePosition;

	protected GalaxyEncounterArena arena;

	protected bool isRotating;

	protected ICameraTarget target;

	protected ICameraTarget targetToFollow;

	protected bool isEditingCameraLocalOffset;

	protected Vector3 velocityCurrent;

	protected Vector3 velocityDampingVelocity;

	protected float fieldOfView;

	protected Vector3 cameraPosition;

	protected Quaternion cameraRotation;
}
