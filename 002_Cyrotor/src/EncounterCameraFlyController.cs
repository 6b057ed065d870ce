/*
 * Drives a free-flying camera for an encounter arena. Each LateUpdate while active, it reads key
 * bindings, mouse panning and the scroll wheel to rotate, zoom and fly the arena's first camera,
 * then copies the resulting pose and field of view onto every arena camera. Zooming raycasts under
 * the mouse, and a hit anchors the camera to that object: the camera then follows the object's
 * motion and orbits around the hit point while panning. Keyboard movement drops the anchor. Awake
 * must find the arena and Activate must set the used camera before the per-frame work can run.
 */
using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

public class EncounterCameraFlyController : EncounterFreeCameraController
{
	public GameObject AnchorGODebug;

	/// <summary>
	/// Optional marker placed on the anchor point and turned to face along its surface normal; it
	/// is hidden whenever there is no anchor.
	/// </summary>
	[UnityEngine.SerializeField]
	private GameObject anchorFeedback;

	/// <summary>
	/// Sampled with the altitude ratio in [0, 1]; the sample times SpeedBoostMax gives the speed
	/// boost, which is floored at 1.
	/// </summary>
	public AnimationCurve SpeedBoostFromAltitude;

	/// <summary>
	/// Absolute camera height at which the altitude ratio reaches 1; higher altitudes are capped at
	/// that ratio.
	/// </summary>
	public float SpeedBoostAltitudeMax;

	public float SpeedBoostMax;

	[Range(0f, 0.95f)]
	public float MouseFiltering;

	/// <summary>
	/// Speed for a full keyboard input, scaled by (1 + speedBoost) on the camera's local axes but
	/// not for the vertical component.
	/// </summary>
	public float MainSpeed = 40f;

	public float MainSpeedUpMultiplier = 2f;

	/// <summary>
	/// Degrees of rotation per pixel of smoothed mouse movement while panning.
	/// </summary>
	public float RotationCamSensitivity = 0.1f;

	/// <summary>
	/// Used only when the zoom ray hits nothing. The in or out factor is chosen from the real wheel
	/// axis alone, so key-driven zoom with a still wheel takes the zoom-out factor.
	/// </summary>
	public float MouseWheelZoomInCamSensitivity = 1f;

	public float MouseWheelZoomOutCamSensitivity = 1f;

	/// <summary>
	/// When the zoom ray hits, the step is distance × this × scroll, so zoom slows near the
	/// surface: at 100 units with scroll 0.1, the step is 100 × 0.5 × 0.1 = 5 units.
	/// </summary>
	public float MouseWheelZoomCamSensitivityWithCollider = 0.5f;

	/// <summary>
	/// World-space box that the camera position is clamped into at the end of each frame.
	/// </summary>
	public Vector3 MinBBox = new Vector3(-1000f, -100f, -1000f);

	public Vector3 MaxBBox = new Vector3(1000f, 300f, 1000f);

	public float DefaultFieldOfView = 40f;

	/// <summary>
	/// Number of rays cast in a ring around the screen centre when looking for an object to anchor
	/// to on activation.
	/// </summary>
	public int AutoFollowSearchStepCount = 16;

	/// <summary>
	/// Ring radius as a fraction of screen height; 0.1 on a 1080-pixel screen gives 108 pixels.
	/// </summary>
	public float AutoFollowSearchRadius = 0.1f;

	/// <summary>
	/// An auto-lock candidate farther than this from the camera is ignored.
	/// </summary>
	public float AutoFollowMasDistance = 50f;

	/// <summary>
	/// SmoothDamp smoothing time in seconds for the keyboard velocity; the two fields below play
	/// the same role for the mouse position and for zoom.
	/// </summary>
	public float VelocityDampingDuration = 0.1f;

	public float MousePositionDampingDuration = 0.05f;

	public float ZoomDampingDuration = 0.05f;

	/// <summary>
	/// Scroll units per second emulated while a zoom key is held.
	/// </summary>
	public float FakeMouseScrollWheelSpeed = 600f;

	private GalaxyEncounterArena arena;

	private InputBinding inputBindingsUp;

	private InputBinding inputBindingsDown;

	private InputBinding inputBindingsLeft;

	private InputBinding inputBindingsRight;

	private InputBinding inputBindingsElevationUp;

	private InputBinding inputBindingsElevationDown;

	private InputBinding inputBindingsMousePan;

	private InputBinding inputBindingsMouseAltPan;

	private InputBinding inputBindingsZoomIn;

	private InputBinding inputBindingsZoomOut;

	/// <summary>
	/// Set once bindings have been fetched from the input options service; until then every binding
	/// is null and reads as not pressed.
	/// </summary>
	private bool inputsInitialized;

	private float fieldOfView;

	private Vector3 cameraPosition;

	private Quaternion cameraRotation;

	private Vector3 cameraLocalOffset;

	private Camera usedCamera;

	/// <summary>
	/// World position of the anchor point on the previous frame; its change is added to the camera
	/// so the camera follows the anchored object.
	/// </summary>
	private Vector3 lastAnchorPosition;

	/// <summary>
	/// Anchor hit point and surface normal in the anchor's local space, so they move with the
	/// object.
	/// </summary>
	private Vector3 anchorLocalPosition;

	private Vector3 anchorLocalNormal;

	private Vector3 currentVelocity;

	private Vector3 currentAcceleration;

	private Vector3 currentMousePosition;

	private Vector3 mouseVelocity;

	private Transform anchor;

	/// <summary>
	/// World-space zoom displacement still to apply; each frame a smoothed part of it is removed
	/// and added to the camera position.
	/// </summary>
	private Vector3 zoomToDo;

	private Vector3 zoomToDoVelocity;

	/// <summary>
	/// Rotation is applied only when panning was also held on the previous frame, so the first pan
	/// frame doesn't rotate by a delta built from a stale mouse position.
	/// </summary>
	private bool lastFrameCameraPan;

	private bool lastMousePositionDefined;

	/// <summary>
	/// Set by Activate; the next MoveCamera resets mouse smoothing and attempts an auto-lock.
	/// </summary>
	private bool nextFrameIsFirstFrame;

	private Vector3 lastMousePosition = Vector3.zero;

	private Vector3 lastUnityMousePosition = Vector3.zero;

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

	/// <summary>
	/// Null while the camera is not anchored.
	/// </summary>
	public Transform Anchor
	{
		get
		{
			return this.anchor;
		}
	}

	/// <summary>
	/// Clearing the anchor stops follow and orbit behaviour and hides the feedback marker on the
	/// next frame.
	/// </summary>
	public void ForgetAnchor()
	{
		this.anchor = null;
		this.lastAnchorPosition = Vector3.zero;
	}

	/// <summary>
	/// Stores only the pose, field of view and local offset; the target arguments are not read.
	/// </summary>
	public void InitParameters(Vector3 cameraPosition, Quaternion cameraRotation, ICameraTarget target, Vector3 targetOffset, ICameraTarget targetToFollow, Vector3 targetToFollowOffset, float fieldOfView, Vector3 cameraLocalOffset)
	{
		this.CameraPosition = cameraPosition;
		this.CameraRotation = cameraRotation;
		this.fieldOfView = fieldOfView;
		this.cameraLocalOffset = cameraLocalOffset;
	}

	/// <summary>
	/// Activating takes the pose of the arena's first camera and zeroes the keyboard motion.
	/// Deactivating reads usedCamera.fieldOfView, so the camera must already have been set by an
	/// earlier activation.
	/// </summary>
	public override void Activate(bool active)
	{
		base.Activate(active);
		if (active)
		{
			this.nextFrameIsFirstFrame = true;
			Camera[] arenaCameras = this.arena.ArenaCameras;
			if (arenaCameras != null && arenaCameras.Length > 0)
			{
				this.usedCamera = arenaCameras[0];
				// The targets are passed as null and the local offset as zero because this
				// controller uses only the camera pose and field of view.
				this.InitParameters(arenaCameras[0].transform.position, arenaCameras[0].transform.rotation, null, Vector3.zero, null, Vector3.zero, this.usedCamera.fieldOfView, Vector3.zero);
			}
			this.currentVelocity = Vector3.zero;
			this.currentAcceleration = Vector3.zero;
		}
		else
		{
			this.InitParameters(Vector3.zero, Quaternion.identity, null, Vector3.zero, null, Vector3.zero, this.usedCamera.fieldOfView, Vector3.zero);
			this.currentVelocity = Vector3.zero;
			this.currentAcceleration = Vector3.zero;
		}
		this.CanMove = active;
	}

	public override bool IsAskingForFocus()
	{
		// Returns false until the bindings are loaded; after that, true while any camera binding
		// is held.
		return this.InitializedInputs() && (this.IsInputPressed(this.inputBindingsUp) || this.IsInputPressed(this.inputBindingsDown) || this.IsInputPressed(this.inputBindingsLeft) || this.IsInputPressed(this.inputBindingsRight) || this.IsInputPressed(this.inputBindingsElevationUp) || this.IsInputPressed(this.inputBindingsElevationDown) || this.IsInputPressed(this.inputBindingsMousePan) || this.IsInputPressed(this.inputBindingsMouseAltPan) || this.IsInputPressed(this.inputBindingsZoomIn) || this.IsInputPressed(this.inputBindingsZoomOut));
	}

	protected void Awake()
	{
		this.arena = base.GetComponentInParent<GalaxyEncounterArena>();
	}

	protected void LateUpdate()
	{
		if (!this.IsActive)
		{
			return;
		}
		// Retries loading the bindings every frame until the service exists; the result is not
		// needed here.
		this.InitializedInputs();
		this.MoveCamera(UnityEngine.Input.mousePosition);
	}

	private bool InitializedInputs()
	{
		bool result;
		// Bindings are fetched once. While the service is missing, this returns false and leaves
		// the flag unset so a later call can retry.
		if (!this.inputsInitialized)
		{
			IInputOptionsService inputOptionsService = Cyrotor.Unity.Framework.Services.GetService<IInputOptionsService>();
			if (inputOptionsService != null)
			{
				this.inputBindingsUp = inputOptionsService.InputBindingsEncounterCameraUp;
				this.inputBindingsDown = inputOptionsService.InputBindingsEncounterCameraDown;
				this.inputBindingsLeft = inputOptionsService.InputBindingsEncounterCameraLeft;
				this.inputBindingsRight = inputOptionsService.InputBindingsEncounterCameraRight;
				this.inputBindingsElevationUp = inputOptionsService.InputBindingsEncounterCameraElevationUp;
				this.inputBindingsElevationDown = inputOptionsService.InputBindingsEncounterCameraElevationDown;
				this.inputBindingsMousePan = inputOptionsService.InputBindingsRightClick;
				this.inputBindingsMouseAltPan = inputOptionsService.InputBindingsForceFreeMovement;
				this.inputBindingsZoomIn = inputOptionsService.InputBindingsZoomIn;
				this.inputBindingsZoomOut = inputOptionsService.InputBindingsZoomOut;
				this.inputsInitialized = true;
			}
			else
			{
				result = false;
				return result;
			}
		}
		result = true;
		return result;
	}

	private bool IsInputPressed(InputBinding inputBinding)
	{
		// A binding counts as pressed if either its primary or its secondary combination matches.
		return inputBinding != null && (this.InputsMatch(inputBinding.PrimaryKeyCombination) || this.InputsMatch(inputBinding.SecondaryKeyCombination));
	}

	/// <summary>
	/// Modifiers must match exactly: each of Ctrl, Shift, Alt and Windows/Apple must be held if and
	/// only if the combination includes it. A plain W binding therefore fails while Ctrl is held,
	/// and Ctrl+W fails without Ctrl. A null combination or one with no key codes never matches.
	/// </summary>
	private bool InputsMatch(KeyCombination keyCombination)
	{
		bool result;
		if (keyCombination == null || keyCombination.KeyCodes.Count == 0)
		{
			result = false;
		}
		else
		{
			if ((keyCombination.Modifiers & Cyrotor.Unity.Input.Input.KeyModifier.Ctrl) != Cyrotor.Unity.Input.Input.KeyModifier.Ctrl)
			{
				if (Cyrotor.Unity.Input.Input.IsControlKeyDown())
				{
					result = false;
					return result;
				}
			}
			else if (!Cyrotor.Unity.Input.Input.IsControlKeyDown())
			{
				result = false;
				return result;
			}
			if ((keyCombination.Modifiers & Cyrotor.Unity.Input.Input.KeyModifier.Shift) != Cyrotor.Unity.Input.Input.KeyModifier.Shift)
			{
				if (Cyrotor.Unity.Input.Input.IsShiftKeyDown())
				{
					result = false;
					return result;
				}
			}
			else if (!Cyrotor.Unity.Input.Input.IsShiftKeyDown())
			{
				result = false;
				return result;
			}
			if ((keyCombination.Modifiers & Cyrotor.Unity.Input.Input.KeyModifier.Alt) != Cyrotor.Unity.Input.Input.KeyModifier.Alt)
			{
				if (Cyrotor.Unity.Input.Input.IsAltKeyDown())
				{
					result = false;
					return result;
				}
			}
			else if (!Cyrotor.Unity.Input.Input.IsAltKeyDown())
			{
				result = false;
				return result;
			}
			if ((keyCombination.Modifiers & Cyrotor.Unity.Input.Input.KeyModifier.WindowsOrApple) != Cyrotor.Unity.Input.Input.KeyModifier.WindowsOrApple)
			{
				if (Cyrotor.Unity.Input.Input.IsWindowsAppleKeyDown())
				{
					result = false;
					return result;
				}
			}
			else if (!Cyrotor.Unity.Input.Input.IsWindowsAppleKeyDown())
			{
				result = false;
				return result;
			}
			// Every listed key must be held this frame; GetKey checks held state, not the press
			// edge.
			int i = 0;
			while (i < keyCombination.KeyCodes.Count)
			{
				if (!UnityEngine.Input.GetKey(keyCombination.KeyCodes[i]))
				{
					result = false;
					return result;
				}
				i++;
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Order within a frame: mouse smoothing, pan rotation, zoom with anchoring, keyboard flight,
	/// anchor following, feedback marker, field-of-view easing, box clamping, and finally copying
	/// the pose to all arena cameras.
	/// </summary>
	private void MoveCamera(Vector3 unityMousePosition)
	{
		if (!this.lastMousePositionDefined)
		{
			this.lastMousePosition = unityMousePosition;
			this.lastMousePositionDefined = true;
		}
		if (this.nextFrameIsFirstFrame)
		{
			this.nextFrameIsFirstFrame = false;
			this.currentMousePosition = unityMousePosition;
			this.mouseVelocity = Vector3.zero;
			this.TryToAutoLock();
		}
		this.lastUnityMousePosition = unityMousePosition;
		// Example: a camera height of −150 with a maximum of 300 gives a ratio of 0.5; anything
		// beyond the maximum gives 1.
		float altitudeRatio = Math.Min(1f, Math.Abs(this.usedCamera.transform.position.y) / this.SpeedBoostAltitudeMax);
		// Example: a curve value of 0.4 at ratio 0.5 with SpeedBoostMax 5 gives 2. A product below
		// 1 still yields 1.
		float speedBoost = Math.Max(1f, this.SpeedBoostFromAltitude.Evaluate(altitudeRatio) * this.SpeedBoostMax);
		Vector3 smoothedMousePosition = Vector3.SmoothDamp(this.currentMousePosition, unityMousePosition, ref this.mouseVelocity, this.MousePositionDampingDuration);
		this.currentMousePosition = smoothedMousePosition;
		bool isPanning = this.IsInputPressed(this.inputBindingsMousePan);
		bool isAltPanning = this.IsInputPressed(this.inputBindingsMouseAltPan);
		if ((isPanning || isAltPanning) && this.lastFrameCameraPan)
		{
			Vector3 mouseDelta = smoothedMousePosition - this.lastMousePosition;
			// Horizontal mouse movement yaws the camera and vertical movement pitches it; roll is
			// forced to zero.
			Vector3 rotationDelta = new Vector3(-mouseDelta.y * this.RotationCamSensitivity, mouseDelta.x * this.RotationCamSensitivity, 0f);
			Vector3 eulerAngles = this.usedCamera.transform.eulerAngles;
			Vector3 newEulerAngles = new Vector3(eulerAngles.x + rotationDelta.x, eulerAngles.y + rotationDelta.y, 0f);
			// With an anchor, the anchor's camera-space coordinates are kept across the rotation,
			// so the camera orbits the hit point and the point stays at the same place on screen.
			// Alt-pan always rotates in place.
			if (this.anchor != null && !isAltPanning)
			{
				Vector3 anchorPoint = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				Vector3 anchorInCameraSpace = this.usedCamera.transform.worldToLocalMatrix.MultiplyPoint(anchorPoint);
				this.usedCamera.transform.eulerAngles = newEulerAngles;
				Vector3 anchorOffset = this.usedCamera.transform.localToWorldMatrix.MultiplyVector(anchorInCameraSpace);
				this.usedCamera.transform.position = anchorPoint - anchorOffset;
			}
			else
			{
				this.usedCamera.transform.eulerAngles = newEulerAngles;
			}
		}
		float scrollWheel = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
		bool isZoomInPressed = this.IsInputPressed(this.inputBindingsZoomIn);
		bool isZoomOutPressed = this.IsInputPressed(this.inputBindingsZoomOut);
		if ((scrollWheel != 0f || isZoomInPressed || isZoomOutPressed) && this.usedCamera != null)
		{
			// The ray direction through the mouse becomes the zoom direction; the origin is moved
			// to the camera so hit distances are measured from the camera itself.
			Ray ray = this.usedCamera.ScreenPointToRay(unityMousePosition);
			Vector3 direction = ray.direction;
			ray.origin = this.usedCamera.transform.position;
			float zoomStep = 0f;
			// Net key zoom: zoom in minus zoom out, each worth deltaTime ×
			// FakeMouseScrollWheelSpeed. At 0.016 s and 600, that is 9.6 per frame.
			float fakeScrollWheel = ((!isZoomInPressed) ? 0f : (UnityEngine.Time.deltaTime * this.FakeMouseScrollWheelSpeed)) - ((!isZoomOutPressed) ? 0f : (UnityEngine.Time.deltaTime * this.FakeMouseScrollWheelSpeed));
			// Picks the lowest layer bit present in the camera's culling mask, so only that single
			// layer is raycast. With an empty culling mask, the loop ends holding bit 31.
			int raycastMask = 0;
			for (int i = 0; i < 32; i++)
			{
				raycastMask = 1 << i;
				if ((raycastMask & this.usedCamera.cullingMask) != 0)
				{
					break;
				}
			}
			Vector3 hitPoint = Vector3.zero;
			Vector3 hitNormal = Vector3.zero;
			GameObject hitObject = null;
			// A hit makes the hit object the new anchor, recording the hit point and normal in its
			// local space.
			if (this.RayCast(ray, raycastMask, ref hitObject, ref hitPoint, ref hitNormal))
			{
				float magnitude = (hitPoint - ray.origin).magnitude;
				zoomStep = magnitude * this.MouseWheelZoomCamSensitivityWithCollider * (scrollWheel + fakeScrollWheel);
				this.anchor = hitObject.transform;
				this.lastAnchorPosition = hitPoint;
				this.anchorLocalPosition = this.anchor.transform.worldToLocalMatrix.MultiplyPoint(hitPoint);
				this.anchorLocalNormal = this.anchor.transform.worldToLocalMatrix.MultiplyVector(hitNormal);
			}
			else
			{
				zoomStep = speedBoost * (scrollWheel + fakeScrollWheel) * ((scrollWheel <= 0f) ? this.MouseWheelZoomOutCamSensitivity : this.MouseWheelZoomInCamSensitivity);
				this.anchor = null;
				this.lastAnchorPosition = Vector3.zero;
				this.anchorLocalPosition = Vector3.zero;
				this.anchorLocalNormal = Vector3.zero;
			}
			// Steps are accumulated rather than applied at once, so repeated scrolls add up and
			// are eased in below.
			if (zoomStep != 0f)
			{
				this.zoomToDo += direction * zoomStep;
			}
		}
		// SmoothDamp from zero toward the remaining zoom gives this frame's share. Subtracting it
		// shrinks the remainder, so the total applied converges to the requested zoom.
		Vector3 zoomThisFrame = Vector3.SmoothDamp(Vector3.zero, this.zoomToDo, ref this.zoomToDoVelocity, this.ZoomDampingDuration);
		this.zoomToDo -= zoomThisFrame;
		this.usedCamera.transform.position += zoomThisFrame;
		Vector3 baseKeyboardMove = this.GetBaseKeyboardMove();
		// Velocity eases toward the raw key vector, so movement ramps up and coasts to a stop
		// after keys are released.
		this.currentVelocity = Vector3.SmoothDamp(this.currentVelocity, baseKeyboardMove, ref this.currentAcceleration, this.VelocityDampingDuration);
		// Any keyboard movement drops the anchor, and the feedback normal resets to up.
		if (baseKeyboardMove != Vector3.zero)
		{
			this.anchor = null;
			this.lastAnchorPosition = Vector3.zero;
			this.anchorLocalPosition = Vector3.zero;
			this.anchorLocalNormal = Vector3.up;
		}
		// Example: with a boost of 2, local movement runs at 3 × MainSpeed per unit of input.
		Vector3 localMove = this.currentVelocity * this.MainSpeed * (1f + speedBoost) * UnityEngine.Time.deltaTime;
		Vector3 worldMove = this.usedCamera.transform.localToWorldMatrix.MultiplyVector(localMove);
		// The world vertical component is replaced by the elevation input alone, without boost.
		// Moving forward with a pitched camera therefore keeps its height.
		worldMove.y = this.currentVelocity.y * this.MainSpeed * UnityEngine.Time.deltaTime;
		this.usedCamera.transform.position += worldMove;
		// Shifts the camera by however far the anchor point moved since the last frame, so the
		// camera rides along with the anchored object.
		if (this.anchor != null)
		{
			Vector3 currentAnchorPoint = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
			this.usedCamera.transform.position += currentAnchorPoint - this.lastAnchorPosition;
			this.lastAnchorPosition = currentAnchorPoint;
		}
		this.lastMousePosition = smoothedMousePosition;
		this.lastFrameCameraPan = (isPanning || isAltPanning);
		if (this.anchorFeedback != null)
		{
			if (this.anchor == null)
			{
				this.anchorFeedback.SetActive(false);
			}
			else
			{
				this.anchorFeedback.transform.position = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				Vector3 anchorNormal = this.anchor.transform.localToWorldMatrix.MultiplyVector(this.anchorLocalNormal);
				// Looks at a point out along the normal, so the marker's forward axis faces away
				// from the surface.
				this.anchorFeedback.transform.LookAt(this.anchorFeedback.transform.position + anchorNormal * 100f);
				this.anchorFeedback.SetActive(true);
			}
		}
		this.cameraPosition = this.usedCamera.transform.position;
		this.CameraRotation = this.usedCamera.transform.rotation;
		// Each frame, the field of view moves a fraction t = smoothDeltaTime (capped at 1) toward
		// DefaultFieldOfView. For example, 60 with a default of 40 and t = 0.02 becomes 59.6.
		float t = Math.Min(1f, UnityEngine.Time.smoothDeltaTime);
		this.fieldOfView = this.fieldOfView * (1f - t) + this.DefaultFieldOfView * t;
		Vector3 clampedPosition = this.CameraPosition;
		clampedPosition.x = (float)Math.Max(this.MinBBox.x, Math.Min(this.MaxBBox.x, (double)clampedPosition.x));
		clampedPosition.y = (float)Math.Max(this.MinBBox.y, Math.Min(this.MaxBBox.y, (double)clampedPosition.y));
		clampedPosition.z = (float)Math.Max(this.MinBBox.z, Math.Min(this.MaxBBox.z, (double)clampedPosition.z));
		if (clampedPosition != this.CameraPosition)
		{
			// When anchored, the camera is not simply clamped per axis. Its offset from the anchor
			// is scaled by the smallest per-axis ratio that brings it inside the box, keeping the
			// camera on its line to the anchor. Example: anchor x 900, camera x 1100, box max 1000
			// gives a ratio of 100 / 200 = 0.5, and the offset is scaled by 0.499.
			if (this.anchor != null)
			{
				Vector3 anchorWorldPoint = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				Vector3 anchorToCamera = this.cameraPosition - anchorWorldPoint;
				Vector3 anchorToCameraAbs = new Vector3(Math.Abs(anchorToCamera.x), Math.Abs(anchorToCamera.y), Math.Abs(anchorToCamera.z));
				// Axes where the camera is within 0.01 of the anchor use a ratio of 1 to avoid
				// dividing by almost zero.
				float ratioX = (anchorToCameraAbs.x < 0.01f) ? 1f : (Math.Abs(clampedPosition.x - anchorWorldPoint.x) / anchorToCameraAbs.x);
				float ratioY = (anchorToCameraAbs.y < 0.01f) ? 1f : (Math.Abs(clampedPosition.y - anchorWorldPoint.y) / anchorToCameraAbs.y);
				float ratioZ = (anchorToCameraAbs.z < 0.01f) ? 1f : (Math.Abs(clampedPosition.z - anchorWorldPoint.z) / anchorToCameraAbs.z);
				float ratio = Math.Min(Math.Min(1f, ratioX), Math.Min(ratioY, ratioZ));
				Vector3 clampedOffset = anchorToCamera * (ratio - 0.001f);
				clampedPosition = anchorWorldPoint + clampedOffset;
			}
			this.usedCamera.transform.position = clampedPosition;
			this.cameraPosition = this.usedCamera.transform.position;
		}
		// Every arena camera receives the same pose and field of view, so they stay in sync with
		// the camera driven above.
		Camera[] arenaCameras = this.arena.ArenaCameras;
		if (arenaCameras != null && arenaCameras.Length > 0)
		{
			for (int j = 0; j < arenaCameras.Length; j++)
			{
				arenaCameras[j].transform.rotation = this.CameraRotation;
				arenaCameras[j].transform.position = this.CameraPosition;
				arenaCameras[j].fieldOfView = this.fieldOfView;
			}
		}
	}

	/// <summary>
	/// Casts AutoFollowSearchStepCount rays through points on a circle around the screen centre,
	/// not through the centre itself. The nearest hit closer than AutoFollowMasDistance becomes the
	/// anchor. With 16 steps, the points are 22.5° apart.
	/// </summary>
	private void TryToAutoLock()
	{
		int raycastMask = 0;
		for (int i = 0; i < 32; i++)
		{
			raycastMask = 1 << i;
			if ((raycastMask & this.usedCamera.cullingMask) != 0)
			{
				break;
			}
		}
		GameObject nearestObject = null;
		float nearestDistance = 0f;
		Vector3 nearestPoint = Vector3.zero;
		Vector3 nearestNormal = Vector3.zero;
		Vector3 screenCentre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
		int autoFollowSearchStepCount = this.AutoFollowSearchStepCount;
		float searchRadius = Screen.height * this.AutoFollowSearchRadius;
		float stepAngle = (float)(6.2831853071795862 / autoFollowSearchStepCount);
		float stepSin = (float)Math.Sin((double)stepAngle);
		float stepCos = (float)Math.Cos((double)stepAngle);
		Vector3 screenOffset = new Vector2(searchRadius, 0f);
		for (int j = 0; j < autoFollowSearchStepCount; j++)
		{
			Vector3 screenPoint = screenCentre + screenOffset;
			Ray ray = this.usedCamera.ScreenPointToRay(screenPoint);
			ray.origin = this.usedCamera.transform.position;
			Vector3 hitPoint = Vector3.zero;
			Vector3 hitNormal = Vector3.zero;
			GameObject hitObject = null;
			if (this.RayCast(ray, raycastMask, ref hitObject, ref hitPoint, ref hitNormal))
			{
				float magnitude = (hitPoint - ray.origin).magnitude;
				if (nearestObject == null || nearestDistance > magnitude)
				{
					nearestObject = hitObject;
					nearestDistance = magnitude;
					nearestPoint = hitPoint;
					nearestNormal = hitNormal;
				}
			}
			// Rotates the screen offset by one step angle using the precomputed sine and cosine,
			// keeping its radius.
			screenOffset = new Vector3(screenOffset.x * stepCos + screenOffset.y * stepSin, screenOffset.y * stepCos - screenOffset.x * stepSin, 0f);
		}
		if (nearestObject != null && nearestDistance < this.AutoFollowMasDistance)
		{
			this.lastAnchorPosition = nearestPoint;
			this.anchor = nearestObject.transform;
			this.anchorLocalPosition = this.anchor.transform.worldToLocalMatrix.MultiplyPoint(nearestPoint);
			this.anchorLocalNormal = this.anchor.transform.worldToLocalMatrix.MultiplyVector(nearestNormal);
		}
	}

	/// <summary>
	/// The out values are reset first and then set to the hit nearest the ray origin among all hits
	/// within the camera's far clip distance on the given layers. Returns whether any hit was
	/// found.
	/// </summary>
	private bool RayCast(Ray ray, int layerMask, ref GameObject raycastGO, ref Vector3 racastHitPoint, ref Vector3 racastHitNormal)
	{
		racastHitPoint = Vector3.zero;
		racastHitNormal = Vector3.zero;
		raycastGO = null;
		RaycastHit[] hits = Physics.RaycastAll(ray, this.usedCamera.farClipPlane, layerMask);
		if (hits != null && hits.Length > 0)
		{
			float nearestDistance = 0f;
			for (int i = 0; i < hits.Length; i++)
			{
				Vector3 point = hits[i].point;
				Vector3 toHit = point - ray.origin;
				float magnitude = toHit.magnitude;
				if (raycastGO == null || magnitude < nearestDistance)
				{
					raycastGO = hits[i].collider.gameObject;
					racastHitNormal = hits[i].normal;
					racastHitPoint = point;
					nearestDistance = magnitude;
				}
			}
		}
		return raycastGO != null;
	}

	/// <summary>
	/// Sums a unit vector per held key: opposite keys cancel, and two axes together give a vector
	/// of length √2 because the sum is not normalised.
	/// </summary>
	private Vector3 GetBaseKeyboardMove()
	{
		Vector3 result = default(Vector3);
		if (this.IsInputPressed(this.inputBindingsUp))
		{
			result += new Vector3(0f, 0f, 1f);
		}
		if (this.IsInputPressed(this.inputBindingsDown))
		{
			result += new Vector3(0f, 0f, -1f);
		}
		if (this.IsInputPressed(this.inputBindingsLeft))
		{
			result += new Vector3(-1f, 0f, 0f);
		}
		if (this.IsInputPressed(this.inputBindingsRight))
		{
			result += new Vector3(1f, 0f, 0f);
		}
		if (this.IsInputPressed(this.inputBindingsElevationUp))
		{
			result += new Vector3(0f, 1f, 0f);
		}
		if (this.IsInputPressed(this.inputBindingsElevationDown))
		{
			result += new Vector3(0f, -1f, 0f);
		}
		return result;
	}
}
