/*
 * Drives a camera that sits above and behind a bound galaxy fleet, and lets the player pan it by
 * dragging with the left mouse button, within DragRadius of an anchor point. When the button is
 * released, the camera eases back to the anchor. The camera comes in through OnBindCamera and the
 * fleet through BindGalaxyFleet, and Update does nothing until both are set. Each frame the
 * fleet's movement is added to the camera, to the recentering target and to the drag points, so
 * they keep their offsets while the fleet travels. Scrolling down or right-clicking asks the
 * current GalaxyView to switch to the overview level.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;

public class FleetOverviewCameraController : Cyrotor.Unity.Framework.Behaviour, ICameraController
{
	private bool isCameraBinded;
	public float DragSpeedFactor = 0.1f;
	public float DragRadius;
	public float AngularRotation = 50f;
	public float DistanceToFleet = 2f;
	/// <summary>
	/// Smoothing time handed to SmoothDamp when the camera recenters after a drag ends.
	/// </summary>
	public float ReceteringDampingDuration;
	/// <summary>
	/// Horizontal plane that drag raycasts hit. It is built from the fleet's height when the fleet
	/// is bound and is not updated afterwards.
	/// </summary>
	private Plane worldPlane;
	private Transform cameraTransform;
	private Vector3 cameraVelocityCurrent;
	private Vector3 cameraDampingVelocityCurrent;
	/// <summary>
	/// Anchor position from the previous frame; the difference from the current anchor gives how
	/// far the fleet moved.
	/// </summary>
	private Vector3 previousTargetPosition;
	private bool isDragging;
	private Vector3 dragPositionStart;
	private Vector3 dragPositionCurrent;
	private bool isRecentering;
	private Vector3 recenteringTargetPosition;
	private float recenteringDampingDuration;
	public Camera Camera { get; set; }
	public float FarClipPlane { get; set; }
	public float FieldOfView { get; set; }
	public float NearClipPlane { get; set; }
	public GalaxyFleet GalaxyFleet { get; private set; }

	/// <summary>
	/// The orientation pitches down by AngularRotation, and direction equals that orientation's
	/// forward vector, so the camera looks at the fleet. With 50 degrees and DistanceToFleet 2,
	/// direction is about (0, -0.766, 0.643), giving the fleet position plus (0, 1.532, -1.286).
	/// </summary>
	public void GetAnchorPosition(GalaxyFleet fleet, out Vector3 position, out Quaternion orientation)
	{
		orientation = Quaternion.Euler(new Vector3(this.AngularRotation, 0f, 0f));
		position = fleet.Transform.position;
		Vector3 direction = new Vector3(0f, -((float)Math.Sin(this.AngularRotation * 3.1415926535897931 / 180.0)), (float)Math.Cos(this.AngularRotation * 3.1415926535897931 / 180.0));
		position = position - direction * this.DistanceToFleet;
	}

	public void BindGalaxyFleet(GalaxyFleet fleet)
	{
		// Binding the same fleet again does nothing, and the previous fleet is returned to
		// defaultView. The camera itself is not moved here.
		if (fleet == this.GalaxyFleet)
		{
			return;
		}
		if (this.GalaxyFleet != null)
		{
			this.GalaxyFleet.ViewType = GalaxyFleet.ViewTypeEnum.defaultView;
		}
		this.GalaxyFleet = fleet;
		if (this.GalaxyFleet != null)
		{
			this.GalaxyFleet.ViewType = GalaxyFleet.ViewTypeEnum.Overview;
			this.worldPlane = new Plane(Vector3.up, this.GalaxyFleet.Transform.position.y);
			Quaternion quaternion;
			// Seeding previousTargetPosition with the current anchor keeps the first frame's fleet
			// delta at zero.
			this.GetAnchorPosition(this.GalaxyFleet, out this.previousTargetPosition, out quaternion);
		}
	}

	public void OnAspectRatioChange(float aspectRatio)
	{
	}

	public void OnBindCamera(Camera camera)
	{
		this.Camera = camera;
		this.isCameraBinded = true;
		this.cameraTransform = this.Camera.transform;
	}

	/// <summary>
	/// Clearing the drag and recenter flags makes a later bind start idle.
	/// </summary>
	public void OnUnbindCamera()
	{
		this.Camera = null;
		this.isCameraBinded = false;
		this.cameraTransform = null;
		this.isDragging = false;
		this.isRecentering = false;
	}

	public void OnUpdateCamera()
	{
	}

	protected override void Awake()
	{
		base.Awake();
	}

	private void CheckInputs()
	{
		if (Input.GetMouseButtonDown(0))
		{
			if (!AgeManager.IsMouseCovered && !this.isDragging)
			{
				this.StartDragging();
			}
		}
		else if (Input.GetMouseButtonUp(0) && this.isDragging)
		{
			this.StopDragging();
		}
		if (!AgeManager.IsMouseCovered)
		{
			// Only a negative scroll requests the overview level, with no arguments; positive
			// scrolling is ignored.
			float axis = Input.GetAxis("Mouse ScrollWheel");
			if (Mathf.Abs(axis) > Mathf.Epsilon)
			{
				IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
				if (viewService != null && viewService.CurrentView != null)
				{
					GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
					if (galaxyView != null)
					{
						if (axis < 0f)
						{
							galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[0]);
						}
					}
				}
			}
		}
		// A right-click during a drag only ends the drag, which starts a recenter. Otherwise it
		// requests the overview level with the argument true.
		if (Input.GetMouseButtonDown(1))
		{
			if (this.isDragging)
			{
				this.StopDragging();
				return;
			}
			IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
			if (viewService != null && viewService.CurrentView != null)
			{
				GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
				if (galaxyView != null)
				{
					galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[]
					{
						true
					});
				}
			}
		}
	}

	private void Update()
	{
		if (!this.isCameraBinded)
		{
			return;
		}
		if (this.GalaxyFleet == null)
		{
			return;
		}
		this.CheckInputs();
		this.UpdateCameraPosition();
	}

	private Vector3 InterpolateMousePositionOnWorldPlane(Vector3 screenPosition, Camera camera = null)
	{
		return this.InterpolateMousePositionOnPlane(screenPosition, this.worldPlane, camera);
	}

	/// <summary>
	/// When the ray misses the plane, Vector3.zero is returned.
	/// </summary>
	private Vector3 InterpolateMousePositionOnPlane(Vector3 screenPosition, Plane plane, Camera camera = null)
	{
		if (camera == null)
		{
			camera = this.Camera;
		}
		Vector3 result = Vector3.zero;
		Ray ray = camera.ScreenPointToRay(screenPosition);
		float distance = 0f;
		if (plane.Raycast(ray, out distance))
		{
			result = ray.GetPoint(distance);
		}
		return result;
	}

	/// <summary>
	/// Start and current are set to the same point, so the first drag offset is zero.
	/// </summary>
	private void StartDragging()
	{
		if (this.isRecentering)
		{
			this.StopRecentering();
		}
		this.isDragging = true;
		this.dragPositionStart = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, null);
		this.dragPositionCurrent = this.dragPositionStart;
	}

	private void StopDragging()
	{
		this.isDragging = false;
		Vector3 positionToTarget;
		Quaternion quaternion;
		this.GetAnchorPosition(this.GalaxyFleet, out positionToTarget, out quaternion);
		this.StartRecentering(positionToTarget, this.ReceteringDampingDuration);
	}

	/// <summary>
	/// Requests are ignored while dragging. The damping velocity is reset only when a recenter
	/// starts fresh, so retargeting mid-recenter keeps its momentum.
	/// </summary>
	private void StartRecentering(Vector3 positionToTarget, float dampingDuration)
	{
		if (this.isDragging)
		{
			return;
		}
		if (!this.isRecentering)
		{
			this.cameraDampingVelocityCurrent = Vector3.zero;
		}
		this.isRecentering = true;
		this.recenteringTargetPosition = positionToTarget;
		this.recenteringDampingDuration = dampingDuration;
	}

	private void StopRecentering()
	{
		this.isRecentering = false;
	}

	private void UpdateCameraPosition()
	{
		Quaternion quaternion;
		Vector3 anchorPosition;
		this.GetAnchorPosition(this.GalaxyFleet, out anchorPosition, out quaternion);
		// The fleet delta is applied to every stored position before any input is handled.
		Vector3 anchorDelta = anchorPosition - this.previousTargetPosition;
		this.previousTargetPosition = anchorPosition;
		this.cameraTransform.position += anchorDelta;
		this.recenteringTargetPosition += anchorDelta;
		this.dragPositionStart += anchorDelta;
		this.dragPositionCurrent += anchorDelta;
		if (this.isRecentering)
		{
			// A squared distance of 0.0001 is a distance of 0.01, close enough to stop.
			if ((this.cameraTransform.position - this.recenteringTargetPosition).sqrMagnitude < 0.0001f)
			{
				this.cameraVelocityCurrent = Vector3.zero;
				this.StopRecentering();
				return;
			}
			this.cameraTransform.position = Vector3.SmoothDamp(this.cameraTransform.position, this.recenteringTargetPosition, ref this.cameraDampingVelocityCurrent, this.recenteringDampingDuration);
			return;
		}
		else
		{
			Vector3 dragOffset;
			if (this.isDragging)
			{
				this.dragPositionCurrent = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, null);
				// Start minus current moves the camera against the mouse's motion on the plane.
				// For an offset of (10, 0, 0) and a factor of 0.1, the result is (1, 0, 0). At a
				// deltaTime of 0.02 that becomes a velocity of (50, 0, 0), and multiplying by
				// deltaTime again below gives a step of 1. The start point is not reset here.
				dragOffset = this.dragPositionStart - this.dragPositionCurrent;
				dragOffset *= this.DragSpeedFactor;
				if (dragOffset.magnitude < 0.01f)
				{
					this.cameraVelocityCurrent = Vector3.zero;
					return;
				}
				dragOffset /= Time.deltaTime;
				this.cameraVelocityCurrent = dragOffset;
			}
			else
			{
				dragOffset = Vector3.zero;
				this.cameraVelocityCurrent = Vector3.zero;
			}
			// Velocities with a squared magnitude of 0.001 or less are treated as a stop.
			if (this.cameraVelocityCurrent.sqrMagnitude > 0.001f)
			{
				Vector3 newPosition = this.cameraTransform.position + this.cameraVelocityCurrent * Time.deltaTime;
				Vector3 anchor;
				Quaternion anchorOrientation;
				this.GetAnchorPosition(this.GalaxyFleet, out anchor, out anchorOrientation);
				Vector3 offsetFromAnchor = newPosition - anchor;
				// The camera is clamped to a sphere of radius DragRadius around the anchor. With
				// the anchor at the origin and a radius of 3, (4, 0, 0) becomes (3, 0, 0). The
				// drag start is then re-grabbed under the mouse, so further dragging continues
				// from the clamp.
				if (offsetFromAnchor.magnitude > this.DragRadius)
				{
					newPosition = anchor + Vector3.Normalize(offsetFromAnchor) * this.DragRadius;
					this.cameraDampingVelocityCurrent = Vector3.zero;
					this.cameraVelocityCurrent = Vector3.zero;
					this.cameraTransform.position = newPosition;
					this.dragPositionStart = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, null);
					return;
				}
				this.cameraTransform.position = newPosition;
				return;
			}
			else
			{
				this.cameraDampingVelocityCurrent = Vector3.zero;
				this.cameraVelocityCurrent = Vector3.zero;
			}
			return;
		}
	}
}
