/*
 * Drives a galaxy-map camera that orbits an invisible CameraTarget object, keeping the real camera
 * a zoom-dependent distance behind the target and looking at it. Once a camera is bound, each
 * Update reads mouse, wheel and key bindings in CheckInputs and then runs UpdateCamera, which
 * moves the target (damped recentering, mouse drag or keyboard pan), eases the zoom value toward
 * the wanted step, applies damped rotation and pulls the target back inside scaledDragRadius.
 * OnUpdateCamera then places the bound camera from that target pose. A disabled FakeCamera is
 * posed at a prospective zoom so that the world point under the cursor can be kept there when
 * zooming. OnUnbindCamera saves the target pose into the initial-pose fields, and the next
 * OnBindCamera rebuilds the target from them.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;
using static Gui;
using UnityEngine;
using Input = UnityEngine.Input;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;
using AnimationCurve = UnityEngine.AnimationCurve;

public partial class GalaxyViewCameraController : Cyrotor.Unity.Framework.Behaviour, IGalaxyViewCameraController, IInputHandler, ICameraController
{
	public Camera Camera { get; set; }

	public float FarClipPlane { get; set; }

	/// <summary>
	/// Awake sets this to 50, and it is returned as the field of view by the
	/// GetCamera...Transformation methods. The bound Camera's own fieldOfView is not written here.
	/// </summary>
	public float FieldOfView { get; set; }

	public float NearClipPlane { get; set; }

	public bool IsCameraBinded
	{
		get
		{
			return this.isCameraBound;
		}
	}

	public Transform CameraTransform
	{
		get
		{
			return this.cameraTransform;
		}
	}

	/// <summary>
	/// This and the next three properties are copied at the end of each UpdateCamera. They hold
	/// last frame's values and stay at their defaults until the first bound Update.
	/// </summary>
	public Vector3 CameraPositionCurrent { get; private set; }

	public Quaternion CameraRotationCurrent { get; private set; }

	public Vector3 TargetPositionCurrent { get; private set; }

	public Quaternion TargetRotationCurrent { get; private set; }

	/// <summary>
	/// The offset is always Vector3.back scaled by the interpolated zoom distance, so its length is
	/// that distance.
	/// </summary>
	public float CameraDistanceFromTarget
	{
		get
		{
			return this.cameraOffsetCurrent.magnitude;
		}
	}

	/// <summary>
	/// This is the damped value that follows zoomValueWanted while a zoom animates, not the target
	/// value.
	/// </summary>
	public float ZoomRatio
	{
		get
		{
			return this.zoomValueCurrent;
		}
	}

	public int ZoomStepCurrent
	{
		get
		{
			return this.zoomStepCurrent;
		}
	}

	/// <summary>
	/// The step is neither clamped nor animated here; callers set isZooming themselves. With
	/// ZoomStepsCount 5 and no step curve, step 3 gives a wanted value of 3/4 = 0.75.
	/// </summary>
	public void SetZoomStep(int zoomStep, bool silent = false)
	{
		int previousZoomStep = this.zoomStepCurrent;
		this.zoomStepCurrent = zoomStep;
		if (!silent)
		{
			this.OnZoomStepChanged(previousZoomStep, this.zoomStepCurrent);
		}
		// GetZoomValueFromZoomStep reads zoomStepCurrent, so the assignment above must come first.
		this.zoomValueWanted = this.GetZoomValueFromZoomStep(zoomStep);
	}

	/// <summary>
	/// ClampCameraPosition uses the scaled radius. For example, DragRadius 100 with factor 1.5 lets
	/// the target go 150 units from the origin.
	/// </summary>
	public void SetDragRadiusScaleFactor(float scaleFactor)
	{
		this.scaledDragRadius = this.DragRadius * scaleFactor;
	}

	/// <summary>
	/// The pose is rebuilt from the saved target pose as target + rotation * offset. With an
	/// identity rotation, target (5,0,0) and offset (0,0,-10), the position is (5,0,-10).
	/// </summary>
	public void GetCameraInitialTransformation(out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		rotation = this.cameraTargetInitialRotation;
		position = this.cameraTargetInitialPosition + this.cameraTargetInitialRotation * this.cameraOffsetCurrent;
		fieldOfView = this.FieldOfView;
	}

	/// <summary>
	/// Computes the pose for the wanted zoom from an identity heading or from the reference
	/// camera's rotation, and stores it as the initial pose that the next BuildCameraTarget uses.
	/// With RecenterOnReactivation, the target is also shifted so that the world point under the
	/// mouse in cameraReference stays under the mouse. That path poses fakeCamera, so it relies on
	/// an earlier OnBindCamera having built it.
	/// </summary>
	public void GetCameraNearestTransformationFromCurrentPosition(Vector3 targetPosition, Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView, bool resetRotation = false)
	{
		if (!this.RecenterOnReactivation)
		{
			// worldPlane has normal up and distance 0, so this puts the target on y = 0.
			targetPosition.y = this.worldPlane.distance;
			if (resetRotation)
			{
				// The last argument is true when vertical rotation is off. The pitch then comes
				// from the zoom angle curve; otherwise the reference's pitch is kept.
				this.ComputeZoomTransformation(this.zoomValueWanted, Quaternion.identity, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
			}
			else
			{
				this.ComputeZoomTransformation(this.zoomValueWanted, cameraReference.transform, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
			}
			this.cameraTargetInitialPosition = targetPosition;
			rotation = this.cameraTargetInitialRotation;
			position = this.cameraTargetInitialPosition + this.cameraTargetInitialRotation * this.cameraOffsetCurrent;
			fieldOfView = this.FieldOfView;
			return;
		}
		targetPosition.y = this.worldPlane.distance;
		if (resetRotation)
		{
			this.ComputeZoomTransformation(this.zoomValueWanted, Quaternion.identity, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
		}
		else
		{
			this.ComputeZoomTransformation(this.zoomValueWanted, cameraReference.transform, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
		}
		this.fakeCameraTransform.rotation = this.cameraTargetInitialRotation;
		this.fakeCameraTransform.position = targetPosition + this.cameraTargetInitialRotation * this.cameraOffsetCurrent;
		// Both rays use the current mouse position. The first goes through the reference camera
		// and the second through the fake camera at the new pose, so their difference is how far
		// the world under the cursor would slide.
		Vector3 mouseWorldPointBefore = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, cameraReference);
		Vector3 mouseWorldPointAfter = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, this.fakeCamera.GetComponent<Camera>());
		Vector3 mouseShift = mouseWorldPointBefore - mouseWorldPointAfter;
		// A translated camera sees every point shifted by the same amount. If the point was
		// (10,0,5) before and would be (8,0,5) after, adding (2,0,0) to the target brings (10,0,5)
		// back under the cursor.
		this.cameraTargetInitialPosition = targetPosition + mouseShift;
		rotation = this.cameraTargetInitialRotation;
		position = this.cameraTargetInitialPosition + this.cameraTargetInitialRotation * this.cameraOffsetCurrent;
		fieldOfView = this.FieldOfView;
	}

	/// <summary>
	/// Unlike the method above, the point is used as given, without flattening onto y = 0 or any
	/// mouse compensation. A live target is moved at once.
	/// </summary>
	public void GetCameraTransformationFromTarget(Vector3 point, Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView, bool resetRotation = false)
	{
		if (resetRotation)
		{
			this.ComputeZoomTransformation(this.zoomValueWanted, Quaternion.identity, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
		}
		else
		{
			this.ComputeZoomTransformation(this.zoomValueWanted, cameraReference.transform, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
		}
		this.cameraTargetInitialPosition = point;
		if (this.cameraTargetTransform != null)
		{
			this.cameraTargetTransform.position = point;
		}
		rotation = this.cameraTargetInitialRotation;
		position = point + this.cameraTargetInitialRotation * this.cameraOffsetCurrent;
		fieldOfView = this.FieldOfView;
	}

	/// <summary>
	/// Assigning the step directly skips OnZoomStepChanged, so no layer descriptor swap happens.
	/// The zoom is not animated either; only the wanted value and the resulting pose change.
	/// </summary>
	public void GetCameraTransformationFromTargetAtZoomStep(Vector3 point, Camera cameraReference, int zoomIndex, out Vector3 position, out Quaternion rotation, out float fieldOfView, bool resetRotation = false)
	{
		this.zoomStepCurrent = zoomIndex;
		this.zoomValueWanted = this.GetZoomValueFromZoomStep(this.zoomStepCurrent);
		this.GetCameraTransformationFromTarget(point, cameraReference, out position, out rotation, out fieldOfView, resetRotation);
	}

	public void OnAspectRatioChange(float aspectRatio)
	{
	}

	/// <summary>
	/// The order matters here. Optional reset, then the target is rebuilt from the initial pose,
	/// then the fake camera is built by copying the bound camera's projection. ResetZoom comes
	/// after BuildCameraTarget because it writes to cameraTargetTransform, and it also swaps in the
	/// layer descriptor for the current step.
	/// </summary>
	public void OnBindCamera(Camera camera)
	{
		this.Camera = camera;
		this.cameraTransform = camera.transform;
		if (this.ResetOnCameraBinding)
		{
			this.ResetController();
		}
		this.BuildCameraTarget();
		this.BuildFakeCamera();
		this.isCameraBound = true;
		this.ResetZoom(this.zoomStepCurrent);
		this.ResetDragging();
		this.ResetRotation();
	}

	/// <summary>
	/// Stores the live target pose so that a later bind restores it. A recentering in flight is
	/// jumped to its destination first so that it is not lost. The fake camera is kept.
	/// </summary>
	public void OnUnbindCamera()
	{
		this.Camera = null;
		this.cameraTransform = null;
		if (this.cameraTarget != null)
		{
			if (this.isRecentering)
			{
				this.cameraTargetTransform.position = this.recenteringTargetPosition;
			}
			// Using the target itself as reference keeps its heading, and also its pitch when
			// vertical rotation is enabled.
			this.ComputeZoomTransformation(this.zoomValueWanted, this.cameraTargetTransform, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
			this.cameraTargetInitialPosition = this.cameraTargetTransform.position;
			this.DestroyCameraTarget();
		}
		this.isCameraBound = false;
		this.ResetDragging();
	}

	/// <summary>
	/// Returns the point on y = 0 under the screen position. When the ray misses the plane,
	/// Vector3.zero is returned, as InterpolateMousePositionOnPlane shows.
	/// </summary>
	public Vector3 InterpolateMousePositionOnWorldPlane(Vector3 screenPosition, Camera camera = null)
	{
		return this.InterpolateMousePositionOnPlane(screenPosition, this.worldPlane, camera);
	}

	/// <summary>
	/// Expects a bound camera, because cameraTransform and the target are null after
	/// OnUnbindCamera. With the target at the origin pitched 90 degrees and offset (0,0,-10), the
	/// rotated offset is (0,10,0), so the camera sits 10 units above and looks down.
	/// </summary>
	public void OnUpdateCamera()
	{
		this.cameraTransform.position = this.cameraTargetTransform.position + this.cameraTargetTransform.rotation * this.cameraOffsetCurrent;
		this.cameraTransform.LookAt(this.cameraTargetTransform);
	}

	public void OnGalaxyViewTechniqueChanged()
	{
		this.ResetController();
	}

	/// <summary>
	/// dampingDuration is the SmoothDamp smooth time. Travel ends when within about 0.032 units
	/// (squared 0.001), and a drag or keyboard pan cancels it.
	/// </summary>
	public void CenterOnPoint(Vector3 targetPoint, float dampingDuration)
	{
		this.StartRecentering(targetPoint, dampingDuration);
	}

	public bool CanHandleInput()
	{
		return this.Camera != null && !AgeManager.IsMouseCovered;
	}

	public bool HandleInput(StaticString inputAction)
	{
		return !(this.Camera == null) && !AgeManager.IsMouseCovered && false;
	}

	/// <summary>
	/// Inputs are read before the camera update, so a press affects the same frame. Nothing runs
	/// until OnBindCamera has set isCameraBound.
	/// </summary>
	public void Update()
	{
		if (!this.isCameraBound)
		{
			return;
		}
		this.CheckInputs();
		this.UpdateCamera();
	}

	public Vector3 GetTargetPositionFromGalaxyEntity(IGalaxyEntityWithFocus galaxyEntity)
	{
		// HoveredStarSystemOffset defaults to (-0.85,0,0), so the view centres slightly beside the
		// entity rather than on it.
		return galaxyEntity.Position + this.HoveredStarSystemOffset;
	}

	public bool CanFocusGalaxyEntity()
	{
		// Only the highest step, the one scrolling up moves toward, allows focusing.
		return this.zoomStepCurrent == this.ZoomStepsCount - 1;
	}

	/// <summary>
	/// Searches from the camera target, not the mouse. The threshold is compared with squared
	/// distances, so the default 2 catches entities within about 1.41 units. Only a strictly nearer
	/// entity replaces the current pick, so the first of equal candidates wins. An empty list gives
	/// null.
	/// </summary>
	public IGalaxyEntityWithFocus GetGalaxyEntityToFocus(List<IGalaxyEntityWithFocus> availableEntities)
	{
		if (!this.CanFocusGalaxyEntity())
		{
			return null;
		}
		float nearestSqrDistance = this.DistanceMinToCatchFocusOnNode;
		IGalaxyEntityWithFocus result = null;
		for (int i = 0; i < availableEntities.Count; i++)
		{
			float sqrDistance = Vector3.SqrMagnitude(this.cameraTargetTransform.position - availableEntities[i].Position);
			if (sqrDistance < nearestSqrDistance)
			{
				nearestSqrDistance = sqrDistance;
				result = availableEntities[i];
			}
		}
		return result;
	}

	public void ForceZoomingOnPosition(int zoomStep, Vector3 position)
	{
		if (this.Camera == null)
		{
			View.LogWarning("Trying to force zoom on a position, but the Camera is null.", new object[0]);
			return;
		}
		// Only the most recent forced zoom is remembered; a second call overwrites these values.
		this.lastCameraTargetPosition = this.TargetPositionCurrent;
		this.lastZoomStep = this.ZoomStepCurrent;
		this.StartZoomingOnPosition(zoomStep, position);
	}

	public void RestoreLastCameraParameters()
	{
		// Without a prior ForceZoomingOnPosition, the field defaults apply: step 0 and the origin.
		this.StartZoomingOnPosition(this.lastZoomStep, this.lastCameraTargetPosition);
	}

	/// <summary>
	/// Writes only the stored initial pose and the zoom fields, snapping the current zoom to the
	/// wanted one without animation. A live CameraTarget keeps its own transform until the next
	/// bind rebuilds it.
	/// </summary>
	public void ResetController()
	{
		this.cameraTargetInitialPosition = this.TargetStartingPosition;
		this.SetZoomStep(this.ZoomDefaultStep, false);
		this.zoomValueCurrent = this.zoomValueWanted;
		this.ComputeZoomTransformation(this.zoomValueCurrent, Quaternion.identity, out this.cameraTargetInitialRotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
	}

	/// <summary>
	/// scaledDragRadius starts unscaled. ResetController runs SetZoomStep unsilenced, so the
	/// default step's layer descriptor is requested already here.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.worldPlane = new Plane(new Vector3(0f, 1f, 0f), 0f);
		this.FieldOfView = 50f;
		this.scaledDragRadius = this.DragRadius;
		this.ResetController();
	}

	protected virtual void OnDrawGizmos()
	{
	}

	/// <summary>
	/// Created once and reused across binds. The camera is disabled and given depth -1, so it never
	/// renders; it only serves ScreenPointToRay for poses the real camera does not have yet. It
	/// copies the projection of this.Camera, so it must be called after that is set.
	/// </summary>
	private void BuildFakeCamera()
	{
		if (this.fakeCamera != null)
		{
			return;
		}
		this.fakeCamera = new GameObject("FakeCamera");
		this.fakeCameraTransform = this.fakeCamera.transform;
		this.fakeCameraTransform.parent = base.transform;
		this.fakeCameraTransform.position = Vector3.zero;
		this.fakeCameraTransform.localPosition = Vector3.zero;
		Camera camera = this.fakeCamera.AddComponent<Camera>();
		camera.fieldOfView = this.Camera.fieldOfView;
		camera.nearClipPlane = this.Camera.nearClipPlane;
		camera.farClipPlane = this.Camera.farClipPlane;
		camera.enabled = false;
		camera.depth = -1f;
	}

	private void DestroyFakeCamera()
	{
		UnityEngine.Object.Destroy(this.fakeCamera);
		this.fakeCamera = null;
	}

	/// <summary>
	/// Any existing target is replaced. The parent is set before the world pose, and the final
	/// position and rotation come from the saved initial pose.
	/// </summary>
	private void BuildCameraTarget()
	{
		if (this.cameraTarget != null)
		{
			this.DestroyCameraTarget();
		}
		this.cameraTarget = new GameObject("CameraTarget");
		this.cameraTargetTransform = this.cameraTarget.transform;
		this.cameraTargetTransform.parent = base.transform;
		this.cameraTargetTransform.localPosition = Vector3.zero;
		this.cameraTargetTransform.position = this.cameraTargetInitialPosition;
		this.cameraTargetTransform.rotation = this.cameraTargetInitialRotation;
	}

	private void DestroyCameraTarget()
	{
		UnityEngine.Object.Destroy(this.cameraTarget);
		this.cameraTarget = null;
	}

	/// <summary>
	/// A null camera means the bound Camera. Plane.Raycast returns false for a ray parallel to the
	/// plane or pointing away from it, and the result then stays Vector3.zero.
	/// </summary>
	private Vector3 InterpolateMousePositionOnPlane(Vector3 screenPosition, Plane plane, Camera camera = null)
	{
		if (camera == null)
		{
			camera = this.Camera;
		}
		Vector3 planePoint = Vector3.zero;
		Ray ray = camera.ScreenPointToRay(screenPosition);
		float hitDistance = 0f;
		if (plane.Raycast(ray, out hitDistance))
		{
			planePoint = ray.GetPoint(hitDistance);
		}
		return planePoint;
	}

	/// <summary>
	/// Reads the six bindings only when the input options service is available, but
	/// inputsInitialized is set either way. CheckInputs calls this after its zoom block, so
	/// keyboard zoom is skipped on the first call.
	/// </summary>
	private void InitializedInputs()
	{
		IInputOptionsService inputOptionsService = Services.GetService<IInputOptionsService>();
		if (inputOptionsService != null)
		{
			this.inputBindingsUp = inputOptionsService.InputBindingsGalaxyCameraUp;
			this.inputBindingsDown = inputOptionsService.InputBindingsGalaxyCameraDown;
			this.inputBindingsLeft = inputOptionsService.InputBindingsGalaxyCameraLeft;
			this.inputBindingsRight = inputOptionsService.InputBindingsGalaxyCameraRight;
			this.inputBindingsZoomIn = inputOptionsService.InputBindingsZoomIn;
			this.inputBindingsZoomOut = inputOptionsService.InputBindingsZoomOut;
		}
		this.inputsInitialized = true;
	}

	private void CheckInputs()
	{
		// The pan amounts are rebuilt from held keys each call and never carry over between
		// frames.
		this.verticalTranslation = 0f;
		this.horizontalTranslation = 0f;
		// mouseInputAllowed gates mouse-button input, and wheelInputAllowed gates the wheel and zoom keys. Losing mouse
		// input ends any drag or rotation in progress.
		bool mouseInputAllowed = !AgeManager.IsMouseCovered && !DebugUIController.IsVisible && !DragDropWindow.IsGalaxyDragAndDropInProgress;
		bool wheelInputAllowed = !AgeManager.IsWheelGrabbed && !DebugUIController.IsVisible;
		if (!mouseInputAllowed)
		{
			if (this.isDragging)
			{
				this.StopDragging();
			}
			if (this.isRotating)
			{
				this.StopRotating();
			}
		}
		else if (Input.GetMouseButton(0))
		{
			// Holding the left button keeps one drag going; releasing it or losing mouse input
			// ends it.
			if (!this.isDragging)
			{
				this.StartDragging();
			}
		}
		else if (this.isDragging)
		{
			this.StopDragging();
		}
		if (wheelInputAllowed)
		{
			float axis = Input.GetAxis("Mouse ScrollWheel");
			// float.Epsilon is the smallest positive float, so any nonzero wheel
			// movement counts.
			if (Mathf.Abs(axis) > float.Epsilon)
			{
				this.HandleScrollwheel(axis);
			}
			// The zoom keys are ignored while a GUI notification is showing.
			if (this.inputsInitialized)
			{
				IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
				if (guiNotificationService == null || GuiNotificationService.CurrentGuiNotification == null)
				{
					if (this.KeyboardZoomStepByStep)
					{
						if (this.IsInputDown(this.inputBindingsZoomIn))
						{
							this.HandleScrollwheel(1f);
						}
						else if (this.IsInputDown(this.inputBindingsZoomOut))
						{
							this.HandleScrollwheel(-1f);
						}
					}
					else if (this.IsInputPressed(this.inputBindingsZoomIn))
					{
						// zoomValue accumulates how long the key is held, and one step fires each
						// time it passes 0.1 s, with the remainder carried. Holding 0.35 s gives
						// three steps. At most one step fires per frame.
						this.zoomValue += Time.deltaTime;
						if (this.zoomValue > 0.1f)
						{
							this.HandleScrollwheel(1f);
							this.zoomValue -= 0.1f;
						}
					}
					else if (this.IsInputPressed(this.inputBindingsZoomOut))
					{
						this.zoomValue -= Time.deltaTime;
						if (this.zoomValue < -0.1f)
						{
							this.HandleScrollwheel(-1f);
							this.zoomValue += 0.1f;
						}
					}
					else
					{
						// Releasing both zoom keys clears the accumulator, so the next press
						// starts a fresh 0.1 s wait.
						this.zoomValue = 0f;
					}
				}
			}
		}
		this.InitializedInputs();
		// Panning keys are ignored while a text field has focus, so typing does not move the map.
		// The zoom keys above are not gated by this.
		bool textFieldFocused = AgeManager.Instance.FocusedControl != null && AgeManager.Instance.FocusedControl is AgeControlTextField;
		if (this.inputsInitialized)
		{
			IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
			if (guiNotificationService == null || GuiNotificationService.CurrentGuiNotification == null)
			{
				if (!textFieldFocused)
				{
					// Opposite keys cancel out: up and down together leave verticalTranslation at
					// 0 but still set keyboardPanned, which stops recentering.
					bool keyboardPanned = false;
					if (this.IsInputPressed(this.inputBindingsUp))
					{
						this.verticalTranslation += 1f;
						keyboardPanned = true;
					}
					if (this.IsInputPressed(this.inputBindingsDown))
					{
						this.verticalTranslation -= 1f;
						keyboardPanned = true;
					}
					if (this.IsInputPressed(this.inputBindingsLeft))
					{
						this.horizontalTranslation -= 1f;
						keyboardPanned = true;
					}
					if (this.IsInputPressed(this.inputBindingsRight))
					{
						this.horizontalTranslation += 1f;
						keyboardPanned = true;
					}
					if (keyboardPanned)
					{
						this.StopRecentering();
					}
				}
			}
		}
	}

	/// <summary>
	/// Only the sign of the argument is used. In the top two steps the first highlighted cursor
	/// target is checked for a star system. With ZoomStepsCount 5, steps 3 and 4 look it up, and
	/// scrolling in at step 4 selects the hovered system in GalaxyView instead of stepping further.
	/// A zoom in with a hovered system and CenterOnHoveredStarSystemOnZoomIn set centres on that
	/// system; any other zoom keeps the world point under the cursor.
	/// </summary>
	private void HandleScrollwheel(float scrollWheel)
	{
		GalaxyStarSystemCursorTarget galaxyStarSystemCursorTarget = null;
		bool zoomingIn = false;
		if (this.zoomStepCurrent >= this.ZoomStepsCount - 2)
		{
			ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
			if (cursorTargetService != null && cursorTargetService.HighlightedCursorTargets != null && cursorTargetService.HighlightedCursorTargets.Count > 0 && cursorTargetService.HighlightedCursorTargets[0] is GalaxyStarSystemCursorTarget)
			{
				galaxyStarSystemCursorTarget = (cursorTargetService.HighlightedCursorTargets[0] as GalaxyStarSystemCursorTarget);
			}
		}
		int zoomStep = this.zoomStepCurrent;
		if (scrollWheel > 0f)
		{
			if (this.zoomStepCurrent < this.ZoomStepsCount - 1)
			{
				zoomStep++;
			}
			else if (galaxyStarSystemCursorTarget != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
					if (galaxyView != null)
					{
						galaxyView.SelectGameNode(galaxyStarSystemCursorTarget.GalaxyStarSystem);
					}
				}
			}
			zoomingIn = true;
		}
		else if (scrollWheel < 0f && this.zoomStepCurrent > 0)
		{
			zoomStep--;
		}
		if (zoomingIn && this.CenterOnHoveredStarSystemOnZoomIn && galaxyStarSystemCursorTarget != null)
		{
			// At the top step the step is unchanged, so this only recenters on the hovered system.
			this.StartZoomingOnPosition(zoomStep, this.GetTargetPositionFromGalaxyEntity(galaxyStarSystemCursorTarget.GalaxyStarSystem));
		}
		else
		{
			this.StartZooming(zoomStep);
		}
	}

	/// <summary>
	/// Either the primary or the secondary combination counts. A combination is held only when
	/// every key in it is held, and a null or empty combination never matches.
	/// </summary>
	private bool IsInputPressed(InputBinding inputBinding)
	{
		return this.IsInputKeyCombinationPressed(inputBinding.PrimaryKeyCombination) || this.IsInputKeyCombinationPressed(inputBinding.SecondaryKeyCombination);
	}

	private bool IsInputKeyCombinationPressed(KeyCombination keyCombination)
	{
		if (keyCombination == null || keyCombination.KeyCodes.Count == 0)
		{
			return false;
		}
		for (int i = 0; i < keyCombination.KeyCodes.Count; i++)
		{
			if (!Input.GetKey(keyCombination.KeyCodes[i]))
			{
				return false;
			}
		}
		return true;
	}

	private bool IsInputDown(InputBinding inputBinding)
	{
		return this.IsInputKeyCombinationDown(inputBinding.PrimaryKeyCombination) || this.IsInputKeyCombinationDown(inputBinding.SecondaryKeyCombination);
	}

	/// <summary>
	/// True only on a frame where every key is held and at least one of them went down that frame.
	/// Holding Ctrl and then pressing Z triggers once, which stops step-by-step zoom from repeating
	/// while held.
	/// </summary>
	private bool IsInputKeyCombinationDown(KeyCombination keyCombination)
	{
		if (keyCombination == null || keyCombination.KeyCodes.Count == 0)
		{
			return false;
		}
		bool result = false;
		for (int i = 0; i < keyCombination.KeyCodes.Count; i++)
		{
			if (Input.GetKeyDown(keyCombination.KeyCodes[i]))
			{
				result = true;
			}
			if (!Input.GetKey(keyCombination.KeyCodes[i]))
			{
				return false;
			}
		}
		return result;
	}

	private bool IsRecenteringAvailable()
	{
		// While a zoom restoration is pending, recentering also needs
		// RecenteringDuringZoomRestorationEnabled.
		return (!this.zoomNeedsToBeRestored) ? this.RecenterOnZooming : (this.RecenterOnZooming && this.RecenteringDuringZoomRestorationEnabled);
	}

	/// <summary>
	/// Turning vertical rotation off marks the zoom for restoration, so UpdateZoom slerps back
	/// toward the zoom pitch instead of snapping. StopZooming clears the mark.
	/// </summary>
	private void ActivateVerticalRotation(bool activation)
	{
		if (!activation)
		{
			this.zoomNeedsToBeRestored = true;
		}
		else
		{
			this.zoomNeedsToBeRestored = false;
		}
		this.RotationVerticalEnabled = activation;
	}

	/// <summary>
	/// The drag keeps two anchors, the world point under the cursor and the screen position, for
	/// the two dragging modes in UpdateCameraTargetPosition.
	/// </summary>
	private void StartDragging()
	{
		View.Assert(!this.isDragging, string.Empty);
		if (this.isRecentering)
		{
			this.StopRecentering();
		}
		this.isDragging = true;
		this.dragPositionStart = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, null);
		this.dragPositionCurrent = this.dragPositionStart;
		this.dragScreenPositionStart = Input.mousePosition;
		this.dragScreenPositionCurrent = this.dragScreenPositionStart;
	}

	private void StopDragging()
	{
		View.Assert(this.isDragging, string.Empty);
		// The CameraDrag cursor key is added only after the mouse moves more than
		// PixelCountToDisplayDragMouseCursor pixels, so it is removed only if it was added.
		if (this.dragMouseKeyAdded)
		{
			IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
			if (mouseCursorService != null)
			{
				mouseCursorService.RemoveKey("CameraDrag");
			}
			this.dragMouseKeyAdded = false;
		}
		this.isDragging = false;
	}

	private void StartRotating()
	{
		if (this.isRotating)
		{
			return;
		}
		this.isRotating = true;
		this.rotationPositionStart = Input.mousePosition;
	}

	private void StopRotating()
	{
		this.isRotating = false;
	}

	private void StartRecentering(Vector3 positionToTarget, float dampingDuration)
	{
		if (this.isDragging)
		{
			this.StopDragging();
		}
		// The damping velocity is cleared only on a fresh start, so retargeting an ongoing
		// recentering continues smoothly.
		if (!this.isRecentering)
		{
			this.cameraTargetDampingVelocityCurrent = Vector3.zero;
		}
		this.isRecentering = true;
		this.recenteringTargetPosition = positionToTarget;
		this.recenteringDampingDuration = dampingDuration;
	}

	private void StopRecentering()
	{
		this.isRecentering = false;
	}

	/// <summary>
	/// Recenters on the given position rather than the cursor point. If the step is unchanged, no
	/// zoom animation starts and only the recentering, when available, happens.
	/// </summary>
	private void StartZoomingOnPosition(int zoomStep, Vector3 position)
	{
		if (zoomStep != this.zoomStepCurrent)
		{
			this.SetZoomStep(zoomStep, false);
			this.isZooming = true;
		}
		if (this.IsRecenteringAvailable())
		{
			this.ResetFakeCameraTransformFromZoomStep(zoomStep);
			this.StartRecentering(position, this.ZoomValueDampingDuration);
		}
	}

	/// <summary>
	/// Zooms about the cursor. The shift between the cursor's world point now and at the new step's
	/// fake-camera pose is added to the target as the recentering goal, using the same reasoning as
	/// GetCameraNearestTransformationFromCurrentPosition.
	/// </summary>
	private void StartZooming(int zoomStep)
	{
		if (zoomStep == this.zoomStepCurrent)
		{
			return;
		}
		this.SetZoomStep(zoomStep, false);
		this.isZooming = true;
		if (this.IsRecenteringAvailable())
		{
			Vector3 mouseWorldPointBefore = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, null);
			this.ResetFakeCameraTransformFromZoomStep(zoomStep);
			Vector3 mouseWorldPointAfter = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, this.fakeCamera.GetComponent<Camera>());
			Vector3 mouseShift = mouseWorldPointBefore - mouseWorldPointAfter;
			this.StartRecentering(this.cameraTargetTransform.position + mouseShift, this.ZoomValueDampingDuration);
		}
	}

	/// <summary>
	/// Also ends any recentering, including one started by CenterOnPoint, once the zoom value
	/// settles.
	/// </summary>
	private void StopZooming()
	{
		this.isZooming = false;
		if (this.zoomNeedsToBeRestored)
		{
			this.zoomNeedsToBeRestored = false;
		}
		if (this.isRecentering)
		{
			this.StopRecentering();
		}
	}

	/// <summary>
	/// Poses the fake camera where the real camera would be at that step, keeping the current
	/// target's heading.
	/// </summary>
	private void ResetFakeCameraTransformFromZoomStep(int zoomStep)
	{
		float zoomValue = this.GetZoomValueFromZoomStep(zoomStep);
		Quaternion cameraRotation;
		Vector3 cameraOffset;
		this.ComputeZoomTransformation(zoomValue, this.cameraTargetTransform, out cameraRotation, out cameraOffset, !this.RotationVerticalEnabled);
		this.fakeCameraTransform.rotation = cameraRotation;
		this.fakeCameraTransform.position = this.cameraTargetTransform.position + cameraRotation * cameraOffset;
		this.fakeCameraTransform.LookAt(this.cameraTargetTransform.position);
	}

	/// <summary>
	/// Works from zoomStepCurrent. The linear form maps step 2 of 5 to 2/4 = 0.5. The curve form
	/// evaluates ZoomStepsCurve at the step number itself.
	/// </summary>
	private float GetZoomValueFromZoomStep(int zoomStep)
	{
		if (this.UseZoomStepsCurve)
		{
			return this.ZoomStepsCurve.Evaluate(this.zoomStepCurrent);
		}
		return this.zoomStepCurrent / (float)(this.ZoomStepsCount - 1);
	}

	/// <summary>
	/// The camera target's rotation and the camera's offset from it at a zoom value: the camera
	/// stands behind the target along its forward axis and looks at it. The target keeps the
	/// reference's heading; with applyZoomAngle its pitch is the zoom angle, otherwise it keeps the
	/// reference's pitch. Angle and distance go from their Min to their Max as ZoomAngleCurve and
	/// ZoomDistanceCurve say for that zoom value.
	/// </summary>
	private void ComputeZoomTransformation(float zoomValue, Transform reference, out Quaternion rotation, out Vector3 offset, bool applyZoomAngle)
	{
		this.ComputeZoomTransformation(zoomValue, (reference != null) ? reference.rotation : Quaternion.identity, out rotation, out offset, applyZoomAngle);
	}

	private void ComputeZoomTransformation(float zoomValue, Quaternion reference, out Quaternion rotation, out Vector3 offset, bool applyZoomAngle)
	{
		Vector3 eulerAngles = reference.eulerAngles;
		if (applyZoomAngle)
		{
			// With no curve the zoom value is used directly. ZoomAngleMin 30, Max 80 and zoom 0.5
			// give a pitch of 55.
			eulerAngles.x = Mathf.Lerp(this.ZoomAngleMin, this.ZoomAngleMax, (this.ZoomAngleCurve != null) ? this.ZoomAngleCurve.Evaluate(zoomValue) : zoomValue);
		}
		// Roll is always dropped, and only pitch and heading are kept.
		rotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, 0f);
		// ZoomDistanceMin 10, Max 110 and zoom 0.25 give distance 35, so the offset is (0,0,-35).
		float distance = Mathf.Lerp(this.ZoomDistanceMin, this.ZoomDistanceMax, (this.ZoomDistanceCurve != null) ? this.ZoomDistanceCurve.Evaluate(zoomValue) : zoomValue);
		offset = Vector3.back * distance;
	}

	/// <summary>
	/// Snaps to the step with no animation and clears the damping velocity. It writes to
	/// cameraTargetTransform, so the target must exist.
	/// </summary>
	private void ResetZoom(int zoomStep)
	{
		this.SetZoomStep(zoomStep, false);
		this.isZooming = false;
		this.zoomValueCurrent = this.zoomValueWanted;
		this.zoomValueDampingVelocity = 0f;
		Quaternion rotation;
		this.ComputeZoomTransformation(this.zoomValueCurrent, this.cameraTargetTransform, out rotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
		this.cameraTargetTransform.rotation = rotation;
	}

	/// <summary>
	/// Clears both target velocities and any recentering as well as the drag.
	/// </summary>
	private void ResetDragging()
	{
		if (this.isDragging)
		{
			this.StopDragging();
		}
		this.isDragging = false;
		this.cameraTargetVelocityCurrent = Vector3.zero;
		this.cameraTargetDampingVelocityCurrent = Vector3.zero;
		this.isRecentering = false;
	}

	private void ResetRotation()
	{
		this.isRotating = false;
		this.rotationHorizontalSpeedCurrent = 0f;
		this.rotationVerticalSpeedCurrent = 0f;
		this.rotationHorizontalDampingVelocity = 0f;
		this.rotationVerticalDampingVelocity = 0f;
	}

	/// <summary>
	/// Steps past the end of the array reuse the last name. With three names, step 4 uses index 2.
	/// Nothing happens without names or without a layer service.
	/// </summary>
	private void OnZoomStepChanged(int previousZoomStep, int newZoomStep)
	{
		if (this.LayerDescriptorNamesByZoomIndex == null || this.LayerDescriptorNamesByZoomIndex.Length <= 0)
		{
			return;
		}
		ILayerService layerService = Services.GetService<ILayerService>();
		if (layerService != null)
		{
			if (newZoomStep < this.LayerDescriptorNamesByZoomIndex.Length)
			{
				layerService.SwapLayerDescriptor(this.LayerDescriptorNamesByZoomIndex[newZoomStep]);
			}
			else
			{
				layerService.SwapLayerDescriptor(this.LayerDescriptorNamesByZoomIndex[this.LayerDescriptorNamesByZoomIndex.Length - 1]);
			}
		}
	}

	/// <summary>
	/// The clamp runs after every move, so overshoot from recentering, dragging, keyboard or zoom
	/// is pulled back before the public snapshot is taken.
	/// </summary>
	private void UpdateCamera()
	{
		this.UpdateCameraTargetPosition();
		this.UpdateZoom();
		this.UpdateRotation();
		this.ClampCameraPosition();
		this.CameraPositionCurrent = this.cameraTransform.position;
		this.CameraRotationCurrent = this.cameraTransform.rotation;
		this.TargetPositionCurrent = this.cameraTargetTransform.position;
		this.TargetRotationCurrent = this.cameraTargetTransform.rotation;
	}

	/// <summary>
	/// The limit is the full 3D distance from the world origin. With radius 100, a target at
	/// (120,0,160), which is 200 units away, is moved to (60,0,80). Zeroing the velocities keeps it
	/// from pushing out again next frame.
	/// </summary>
	private void ClampCameraPosition()
	{
		if (this.cameraTargetTransform.position.magnitude > this.scaledDragRadius)
		{
			this.cameraTargetTransform.position = Vector3.Normalize(this.cameraTargetTransform.position) * this.scaledDragRadius;
			this.cameraTargetDampingVelocityCurrent = Vector3.zero;
			this.cameraTargetVelocityCurrent = Vector3.zero;
		}
	}

	private void UpdateCameraTargetPosition()
	{
		if (this.isRecentering)
		{
			// Within about 0.032 units the target snaps onto the goal and recentering ends.
			if ((this.cameraTargetTransform.position - this.recenteringTargetPosition).sqrMagnitude < 0.001f)
			{
				this.cameraTargetTransform.position = this.recenteringTargetPosition;
				this.cameraTargetVelocityCurrent = Vector3.zero;
				this.StopRecentering();
			}
			else
			{
				this.cameraTargetTransform.position = Vector3.SmoothDamp(this.cameraTargetTransform.position, this.recenteringTargetPosition, ref this.cameraTargetDampingVelocityCurrent, this.recenteringDampingDuration);
			}
		}
		else
		{
			Vector3 targetMove;
			if (this.isDragging)
			{
				if (!this.dragMouseKeyAdded)
				{
					Vector3 mousePosition = Input.mousePosition;
					float pixelCountToDisplayDragMouseCursor = PixelCountToDisplayDragMouseCursor;
					// Squared values avoid a square root: 5 pixels compares against 25.
					if ((mousePosition - this.dragScreenPositionStart).sqrMagnitude > pixelCountToDisplayDragMouseCursor * pixelCountToDisplayDragMouseCursor)
					{
						this.dragMouseKeyAdded = true;
						IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
						if (mouseCursorService != null)
						{
							mouseCursorService.AddKey("CameraDrag");
						}
					}
				}
				if (this.UseScreenCoordinatesForDragging)
				{
					this.dragScreenPositionCurrent = Input.mousePosition;
					// Start minus current moves the target against the mouse, so the map follows
					// the cursor. A 10 px move to the right gives x = -10.
					targetMove = this.dragScreenPositionStart - this.dragScreenPositionCurrent;
					// flatForward is the camera forward flattened onto the ground plane. It is not
					// normalized, so it gets shorter as the camera pitches down. flatRight is the
					// horizontal direction perpendicular to it. Screen x maps to flatRight and screen y
					// maps to flatForward.
					Vector3 flatForward = Vector3.Cross(Vector3.up, Vector3.Cross(this.cameraTargetTransform.forward, Vector3.up));
					Vector3 flatRight = Vector3.Cross(Vector3.up, flatForward);
					if (targetMove.sqrMagnitude < 0.01f)
					{
						targetMove = Vector3.zero;
					}
					else
					{
						// Unity reports pitch in [0,360), and values above 180 are upward pitches.
						// For those the vertical drag direction is flipped.
						if (this.cameraTargetTransform.eulerAngles.x > 180f)
						{
							targetMove.y = -targetMove.y;
						}
						targetMove = flatRight * targetMove.x + flatForward * targetMove.y;
						// The factor curve is sampled at distance over ZoomDistanceMax, so drag
						// speed can vary with zoom.
						float dragSpeedFactor = this.ScreenCoordinatesDragSpeedFactorCurve.Evaluate(this.cameraOffsetCurrent.magnitude / this.ZoomDistanceMax);
						targetMove *= this.ScreenCoordinatesDragSpeed * dragSpeedFactor;
					}
					// Resetting the start each frame makes targetMove the pixel delta for this frame rather
					// than the total since the drag began.
					this.dragScreenPositionStart = this.dragScreenPositionCurrent;
					// The per-frame screen move becomes a damped velocity target. Position is
					// advanced by velocity * deltaTime further down.
					this.cameraTargetVelocityCurrent = Vector3.SmoothDamp(this.cameraTargetVelocityCurrent, targetMove, ref this.cameraTargetDampingVelocityCurrent, this.ScreenCoordinatesDragDampingDuration);
				}
				else
				{
					this.dragPositionCurrent = this.InterpolateMousePositionOnWorldPlane(Input.mousePosition, null);
					// The world anchor is not reset. As the target moves, the cursor re-projects
					// and the gap shrinks toward zero.
					targetMove = this.dragPositionStart - this.dragPositionCurrent;
					float magnitude = targetMove.magnitude;
					if (magnitude < 0.01f)
					{
						this.cameraTargetVelocityCurrent = Vector3.zero;
						// Returning here skips the move and the rest logic below, with velocity
						// already zeroed.
						return;
					}
					targetMove = targetMove / Time.deltaTime;
					this.cameraTargetVelocityCurrent = targetMove;
				}
			}
			else
			{
				targetMove = Vector3.zero;
				if (Mathf.Abs(this.verticalTranslation) > 9.999999E-05f)
				{
					targetMove = new Vector3(targetMove.x, targetMove.y, this.verticalTranslation);
				}
				if (Mathf.Abs(this.horizontalTranslation) > 9.999999E-05f)
				{
					targetMove = new Vector3(this.horizontalTranslation, targetMove.y, targetMove.z);
				}
				// The axes are world x and z, not the camera heading. Normalizing stops diagonals
				// from being faster: (1,0,1) becomes about (0.707,0,0.707). A zero vector stays
				// zero.
				targetMove = targetMove.normalized;
				float keyboardSpeed = this.KeyboardCameraTranslationSpeedMax;
				keyboardSpeed *= this.KeyboardCameraTranslationSpeedFactorCurve.Evaluate(this.cameraOffsetCurrent.magnitude / this.ZoomDistanceMax);
				targetMove *= keyboardSpeed;
				this.cameraTargetVelocityCurrent = Vector3.SmoothDamp(this.cameraTargetVelocityCurrent, targetMove, ref this.cameraTargetDampingVelocityCurrent, this.DragDampingDuration);
			}
			// Below a speed of about 0.032 the target is brought fully to rest.
			if (this.cameraTargetVelocityCurrent.sqrMagnitude > 0.001f)
			{
				this.cameraTargetTransform.position = this.cameraTargetTransform.position + this.cameraTargetVelocityCurrent * Time.deltaTime;
			}
			else
			{
				this.cameraTargetDampingVelocityCurrent = Vector3.zero;
				this.cameraTargetVelocityCurrent = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Runs only while isZooming. The pose is recomputed from the target's own rotation each frame,
	/// which keeps the heading and forces the zoom pitch when vertical rotation is off.
	/// </summary>
	private void UpdateZoom()
	{
		Quaternion rotation = this.cameraTargetTransform.rotation;
		if (this.isZooming)
		{
			if (Mathf.Abs(this.zoomValueCurrent - this.zoomValueWanted) > 9.999999E-05f)
			{
				this.zoomValueCurrent = Mathf.SmoothDamp(this.zoomValueCurrent, this.zoomValueWanted, ref this.zoomValueDampingVelocity, this.ZoomValueDampingDuration);
			}
			else
			{
				// Within 1e-4 the value snaps and zooming stops, but the pose below is still
				// computed with the final value this frame.
				this.zoomValueCurrent = this.zoomValueWanted;
				this.StopZooming();
			}
			this.ComputeZoomTransformation(this.zoomValueCurrent, this.cameraTargetTransform, out rotation, out this.cameraOffsetCurrent, !this.RotationVerticalEnabled);
			if (this.zoomNeedsToBeRestored)
			{
				// The slerp covers only a fraction of the remaining angle each frame. A factor of
				// 0.1 moves 10% of the way, so the approach depends on frame rate.
				rotation = Quaternion.Slerp(this.cameraTargetTransform.rotation, rotation, this.ZoomRestoringSlerpFactor);
			}
			this.cameraTargetTransform.rotation = rotation;
		}
	}

	/// <summary>
	/// Rotation speeds are damped toward mouse delta times speed while rotating, and decay toward 0
	/// otherwise. Yaw decreases by speed * deltaTime; pitch follows vertical speed only when
	/// RotationVerticalEnabled.
	/// </summary>
	private void UpdateRotation()
	{
		float horizontalSpeed = 0f;
		float verticalSpeed = 0f;
		if (this.isRotating)
		{
			this.rotationPositionCurrent = Input.mousePosition;
			Vector3 mouseDelta = this.rotationPositionStart - this.rotationPositionCurrent;
			horizontalSpeed = mouseDelta.x;
			if (Mathf.Abs(horizontalSpeed) < 0.01f)
			{
				horizontalSpeed = 0f;
			}
			horizontalSpeed *= this.RotationHorizontalSpeed;
			this.rotationHorizontalSpeedCurrent = Mathf.SmoothDamp(this.rotationHorizontalSpeedCurrent, horizontalSpeed, ref this.rotationHorizontalDampingVelocity, this.RotationDampingDuration);
			if (this.RotationVerticalEnabled)
			{
				verticalSpeed = mouseDelta.y;
				if (Mathf.Abs(verticalSpeed) < 0.01f)
				{
					verticalSpeed = 0f;
				}
				verticalSpeed *= this.RotationVerticalSpeed;
				this.rotationVerticalSpeedCurrent = Mathf.SmoothDamp(this.rotationVerticalSpeedCurrent, verticalSpeed, ref this.rotationVerticalDampingVelocity, this.RotationDampingDuration);
			}
			// As in screen-space dragging, resetting the start makes mouseDelta a per-frame delta.
			this.rotationPositionStart = this.rotationPositionCurrent;
		}
		else
		{
			horizontalSpeed = 0f;
			this.rotationHorizontalSpeedCurrent = Mathf.SmoothDamp(this.rotationHorizontalSpeedCurrent, horizontalSpeed, ref this.rotationHorizontalDampingVelocity, this.RotationDampingDuration);
			verticalSpeed = 0f;
			this.rotationVerticalSpeedCurrent = Mathf.SmoothDamp(this.rotationVerticalSpeedCurrent, verticalSpeed, ref this.rotationVerticalDampingVelocity, this.RotationDampingDuration);
		}
		if (Mathf.Abs(this.rotationHorizontalSpeedCurrent) > 0.001f)
		{
			Vector3 eulerAngles = this.cameraTargetTransform.eulerAngles;
			eulerAngles.y -= this.rotationHorizontalSpeedCurrent * Time.deltaTime;
			this.cameraTargetTransform.eulerAngles = eulerAngles;
		}
		else
		{
			this.rotationHorizontalDampingVelocity = 0f;
			this.rotationHorizontalSpeedCurrent = 0f;
		}
		if (Mathf.Abs(this.rotationVerticalSpeedCurrent) > 0.001f)
		{
			Vector3 pitchEulerAngles = this.cameraTargetTransform.eulerAngles;
			pitchEulerAngles.x += this.rotationVerticalSpeedCurrent * Time.deltaTime;
			// Converting to a signed angle lets the limits compare correctly: 350 becomes -10.
			if (pitchEulerAngles.x > 180f)
			{
				pitchEulerAngles.x -= 360f;
			}
			// Hitting a limit also zeroes the vertical speed, so the damping does not keep pushing
			// against it.
			if (pitchEulerAngles.x > this.RotationVerticalAngleMax)
			{
				pitchEulerAngles.x = this.RotationVerticalAngleMax;
				this.rotationVerticalDampingVelocity = 0f;
				this.rotationVerticalSpeedCurrent = 0f;
			}
			else if (pitchEulerAngles.x < this.RotationVerticalAngleMin)
			{
				pitchEulerAngles.x = this.RotationVerticalAngleMin;
				this.rotationVerticalDampingVelocity = 0f;
				this.rotationVerticalSpeedCurrent = 0f;
			}
			this.cameraTargetTransform.eulerAngles = pitchEulerAngles;
		}
		else
		{
			this.rotationVerticalDampingVelocity = 0f;
			this.rotationVerticalSpeedCurrent = 0f;
		}
	}

	/// <summary>
	/// ResetController copies this into the initial pose, so it takes effect on the next
	/// CameraTarget build.
	/// </summary>
	public Vector3 TargetStartingPosition;

	public float DragDampingDuration;

	public bool UseScreenCoordinatesForDragging;

	/// <summary>
	/// Base radius for ClampCameraPosition, scaled by SetDragRadiusScaleFactor.
	/// </summary>
	public float DragRadius;

	public float ScreenCoordinatesDragSpeed;

	public float ScreenCoordinatesDragDampingDuration;

	public AnimationCurve ScreenCoordinatesDragSpeedFactorCurve;

	public AnimationCurve ZoomAngleCurve;

	public AnimationCurve ZoomDistanceCurve;

	public bool CenterOnHoveredStarSystemOnZoomIn = true;

	public Vector3 HoveredStarSystemOffset = new Vector3(-0.85f, 0f, 0f);

	/// <summary>
	/// Compared against squared distances in GetGalaxyEntityToFocus.
	/// </summary>
	public float DistanceMinToCatchFocusOnNode = 2f;

	public AnimationCurve ZoomStepsCurve;

	public bool UseZoomStepsCurve;

	public float ZoomAngleMin;

	public float ZoomAngleMax;

	public float ZoomDistanceMin;

	public float ZoomDistanceMax;

	/// <summary>
	/// The steps run from 0 to ZoomStepsCount - 1, and the highest step is the one that allows
	/// focusing and star-system selection.
	/// </summary>
	public int ZoomStepsCount;

	/// <summary>
	/// Indexed by zoom step. Steps past the end use the last entry.
	/// </summary>
	public string[] LayerDescriptorNamesByZoomIndex;

	public int ZoomDefaultStep;

	public float ZoomValueDampingDuration;

	/// <summary>
	/// Slerp fraction applied once per frame during zoom restoration.
	/// </summary>
	public float ZoomRestoringSlerpFactor;

	/// <summary>
	/// When true, each key press steps once; otherwise holding a key steps every 0.1 s.
	/// </summary>
	public bool KeyboardZoomStepByStep;

	public bool RecenterOnZooming;

	public bool RecenteringDuringZoomRestorationEnabled;

	public float RotationDampingDuration;

	public float RotationHorizontalSpeed;

	public bool RotationVerticalEnabled;

	public float RotationVerticalSpeed;

	public float RotationVerticalAngleMin;

	public float RotationVerticalAngleMax;

	public bool ResetOnCameraBinding;

	/// <summary>
	/// Enables the cursor-preserving shift in GetCameraNearestTransformationFromCurrentPosition.
	/// </summary>
	public bool RecenterOnReactivation;

	public AnimationCurve KeyboardCameraTranslationSpeedFactorCurve;

	public float KeyboardCameraTranslationSpeedMax = 5f;

	private Transform cameraTransform;

	private Plane worldPlane;

	private bool isCameraBound;

	private GameObject cameraTarget;

	private Transform cameraTargetTransform;

	private Vector3 cameraTargetVelocityCurrent;

	private Vector3 cameraTargetDampingVelocityCurrent;

	/// <summary>
	/// This and the next field are the saved target pose: written by reset, unbind and the
	/// GetCamera... methods, and read by BuildCameraTarget.
	/// </summary>
	private Vector3 cameraTargetInitialPosition;

	private Quaternion cameraTargetInitialRotation;

	private InputBinding inputBindingsZoomIn;

	private InputBinding inputBindingsZoomOut;

	private InputBinding inputBindingsUp;

	private InputBinding inputBindingsDown;

	private InputBinding inputBindingsLeft;

	private InputBinding inputBindingsRight;

	private bool inputsInitialized;

	private float verticalTranslation;

	private float horizontalTranslation;

	/// <summary>
	/// Held-key accumulator for continuous keyboard zoom, in seconds. It is signed: positive for
	/// zoom in, negative for zoom out.
	/// </summary>
	private float zoomValue;

	/// <summary>
	/// Always Vector3.back times the zoom distance, in the target's local frame.
	/// </summary>
	private Vector3 cameraOffsetCurrent;

	private bool isDragging;

	private Vector3 dragPositionStart;

	private Vector3 dragPositionCurrent;

	private Vector3 dragScreenPositionStart;

	private Vector3 dragScreenPositionCurrent;

	private bool isZooming;

	/// <summary>
	/// Damped zoom in the range of the step mapping; it eases toward zoomValueWanted while
	/// isZooming.
	/// </summary>
	private float zoomValueCurrent;

	private float zoomValueWanted;

	private float zoomValueDampingVelocity;

	private int zoomStepCurrent;

	/// <summary>
	/// Set when vertical rotation is turned off and cleared when a zoom ends. While set, it gates
	/// recentering and makes the zoom pitch change gradual.
	/// </summary>
	private bool zoomNeedsToBeRestored;

	private bool isRecentering;

	private Vector3 recenteringTargetPosition;

	private float recenteringDampingDuration;

	private bool isRotating;

	private float rotationHorizontalDampingVelocity;

	private float rotationHorizontalSpeedCurrent;

	private float rotationVerticalDampingVelocity;

	private float rotationVerticalSpeedCurrent;

	private Vector3 rotationPositionStart;

	private Vector3 rotationPositionCurrent;

	private bool dragMouseKeyAdded;

	/// <summary>
	/// Lives as a child of this object from the first bind onward and is reused.
	/// </summary>
	private GameObject fakeCamera;

	private Transform fakeCameraTransform;

	private float scaledDragRadius;

	/// <summary>
	/// This and lastZoomStep are recorded by ForceZoomingOnPosition for
	/// RestoreLastCameraParameters.
	/// </summary>
	private Vector3 lastCameraTargetPosition;

	private int lastZoomStep;

	/// <summary>
	/// Mouse travel in pixels before a drag shows the CameraDrag cursor.
	/// </summary>
	public static readonly int PixelCountToDisplayDragMouseCursor = 5;
}
