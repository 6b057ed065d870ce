using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

/// <summary>
/// Drives every arena camera from keyboard and mouse input. It can anchor onto a collider it hits
/// so that rotation orbits that point and the camera follows the object as it moves. Position is
/// kept inside MinBBox..MaxBBox.
/// </summary>
public class EncounterCameraFlyController : EncounterFreeCameraController
{
	public GameObject AnchorGODebug;

	[UnityEngine.SerializeField]
	private GameObject anchorFeedback;

	public AnimationCurve SpeedBoostFromAltitude;

	public float SpeedBoostAltitudeMax;

	public float SpeedBoostMax;

	[Range(0f, 0.95f)]
	public float MouseFiltering;

	public float MainSpeed = 40f;

	public float MainSpeedUpMultiplier = 2f;

	public float RotationCamSensitivity = 0.1f;

	public float MouseWheelZoomInCamSensitivity = 1f;

	public float MouseWheelZoomOutCamSensitivity = 1f;

	public float MouseWheelZoomCamSensitivityWithCollider = 0.5f;

	public Vector3 MinBBox = new Vector3(-1000f, -100f, -1000f);

	public Vector3 MaxBBox = new Vector3(1000f, 300f, 1000f);

	public float DefaultFieldOfView = 40f;

	public int AutoFollowSearchStepCount = 16;

	public float AutoFollowSearchRadius = 0.1f;

	public float AutoFollowMasDistance = 50f;

	public float VelocityDampingDuration = 0.1f;

	public float MousePositionDampingDuration = 0.05f;

	public float ZoomDampingDuration = 0.05f;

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

	private bool inputsInitialized;

	private float fieldOfView;

	private Vector3 cameraPosition;

	private Quaternion cameraRotation;

	private Vector3 cameraLocalOffset;

	private Camera usedCamera;

	private Vector3 lastAnchorPosition;

	private Vector3 anchorLocalPosition;

	private Vector3 anchorLocalNormal;

	private Vector3 currentVelocity;

	private Vector3 currentAcceleration;

	private Vector3 currentMousePosition;

	private Vector3 mouseVelocity;

	private Transform anchor;

	private Vector3 zoomToDo;

	private Vector3 zoomToDoVelocity;

	private bool lastFrameCameraPan;

	private bool lastMousePositionDefined;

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

	public Transform Anchor
	{
		get
		{
			return this.anchor;
		}
	}

	public void ForgetAnchor()
	{
		this.anchor = null;
		this.lastAnchorPosition = Vector3.zero;
	}

	public void InitParameters(Vector3 cameraPosition, Quaternion cameraRotation, ICameraTarget target, Vector3 targetOffset, ICameraTarget targetToFollow, Vector3 targetToFollowOffset, float fieldOfView, Vector3 cameraLocalOffset)
	{
		this.CameraPosition = cameraPosition;
		this.CameraRotation = cameraRotation;
		this.fieldOfView = fieldOfView;
		this.cameraLocalOffset = cameraLocalOffset;
	}

	public override void Activate(bool active)
	{
		base.Activate(active);
		if (active)
		{
			// The next MoveCamera call resets the smoothed mouse and tries an automatic lock on
			// whatever is near the screen centre.
			this.nextFrameIsFirstFrame = true;
			Camera[] arenaCameras = this.arena.ArenaCameras;
			if (arenaCameras != null && arenaCameras.Length > 0)
			{
				this.usedCamera = arenaCameras[0];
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
		// Returns false until the input options service exists. Unassigned bindings count as not
		// pressed.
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
		// Retried every frame until the service appears. The result can be ignored because
		// IsInputPressed treats null bindings as not pressed.
		this.InitializedInputs();
		Vector3 mousePosition = UnityEngine.Input.mousePosition;
		this.MoveCamera(mousePosition);
	}

	private bool InitializedInputs()
	{
		bool result;
		if (!this.inputsInitialized)
		{
			IInputOptionsService service = Cyrotor.Unity.Framework.Services.GetService<IInputOptionsService>();
			if (service != null)
			{
				this.inputBindingsUp = service.InputBindingsEncounterCameraUp;
				this.inputBindingsDown = service.InputBindingsEncounterCameraDown;
				this.inputBindingsLeft = service.InputBindingsEncounterCameraLeft;
				this.inputBindingsRight = service.InputBindingsEncounterCameraRight;
				this.inputBindingsElevationUp = service.InputBindingsEncounterCameraElevationUp;
				this.inputBindingsElevationDown = service.InputBindingsEncounterCameraElevationDown;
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
		return inputBinding != null && (this.InputsMatch(inputBinding.PrimaryKeyCombination) || this.InputsMatch(inputBinding.SecondaryKeyCombination));
	}

	/// <summary>
	/// Modifiers must match exactly: a modifier left out of the combination must be up, so Ctrl+W
	/// does not also fire W. A null combination or an empty key list never matches. Every listed
	/// key must be held.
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
		// Altitude ratio is clamped to 1, then mapped through the curve. For example, y = 150 with
		// SpeedBoostAltitudeMax = 300 gives 0.5, and the boost is curve(0.5) * SpeedBoostMax. The
		// boost is never below 1.
		float num = Math.Min(1f, Math.Abs(this.usedCamera.transform.position.y) / this.SpeedBoostAltitudeMax);
		float num2 = Math.Max(1f, this.SpeedBoostFromAltitude.Evaluate(num) * this.SpeedBoostMax);
		Vector3 value = Vector3.SmoothDamp(this.currentMousePosition, unityMousePosition, ref this.mouseVelocity, this.MousePositionDampingDuration);
		this.currentMousePosition = value;
		bool flag = this.IsInputPressed(this.inputBindingsMousePan);
		bool flag2 = this.IsInputPressed(this.inputBindingsMouseAltPan);
		// Pan must also have been held last frame. Otherwise the first pressed frame would rotate
		// by the whole distance moved since the last stored mouse position.
		if ((flag || flag2) && this.lastFrameCameraPan)
		{
			Vector3 vector = value - this.lastMousePosition;
			// Moving the mouse up pitches up, and roll is forced to zero. With sensitivity 0.1, 10
			// pixels give 1 degree.
			Vector3 vector2 = new Vector3(-vector.y * this.RotationCamSensitivity, vector.x * this.RotationCamSensitivity, 0f);
			Vector3 eulerAngles = this.usedCamera.transform.eulerAngles;
			Vector3 vector3 = new Vector3(eulerAngles.x + vector2.x, eulerAngles.y + vector2.y, 0f);
			// Orbit: the anchor point is expressed in camera space before rotating. The camera is
			// then moved so that the same camera-space point lands back on the anchor. Alt pan
			// rotates in place instead.
			if (this.anchor != null && !flag2)
			{
				Vector3 position = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				Vector3 position2 = this.usedCamera.transform.worldToLocalMatrix.MultiplyPoint(position);
				this.usedCamera.transform.eulerAngles = vector3;
				Vector3 b = this.usedCamera.transform.localToWorldMatrix.MultiplyVector(position2);
				this.usedCamera.transform.position = position - b;
			}
			else
			{
				this.usedCamera.transform.eulerAngles = vector3;
			}
		}
		float axis = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
		bool flag3 = this.IsInputPressed(this.inputBindingsZoomIn);
		bool flag4 = this.IsInputPressed(this.inputBindingsZoomOut);
		if ((axis != 0f || flag3 || flag4) && this.usedCamera != null)
		{
			Ray ray = this.usedCamera.ScreenPointToRay(unityMousePosition);
			Vector3 direction = ray.direction;
			// ScreenPointToRay starts on the near plane, so the origin is moved to the camera
			// itself. Hit distances are then measured from the eye.
			ray.origin = this.usedCamera.transform.position;
			float num3 = 0f;
			// Zoom keys act as a fake wheel. At 600 and a 0.016 s frame this adds 9.6 per frame.
			// Holding both keys cancels out.
			float num4 = ((!flag3) ? 0f : (UnityEngine.Time.deltaTime * this.FakeMouseScrollWheelSpeed)) - ((!flag4) ? 0f : (UnityEngine.Time.deltaTime * this.FakeMouseScrollWheelSpeed));
			int num5 = 0;
			// Uses only the lowest layer set in the culling mask as the raycast mask.
			for (int i = 0; i < 32; i++)
			{
				num5 = 1 << i;
				if ((num5 & this.usedCamera.cullingMask) != 0)
				{
					break;
				}
			}
			Vector3 origin = Vector3.zero;
			Vector3 a = Vector3.zero;
			GameObject x = null;
			if (this.RayCast(ray, num5, ref x, ref origin, ref a))
			{
				float magnitude = (origin - ray.origin).magnitude;
				// A hit scales the step by distance. For example, 100 units away with 0.5
				// sensitivity and a wheel value of 0.1 gives 5 units, so zoom slows near the
				// surface. The hit object becomes the anchor.
				num3 = magnitude * this.MouseWheelZoomCamSensitivityWithCollider * (axis + num4);
				this.anchor = x.transform;
				this.lastAnchorPosition = origin;
				this.anchorLocalPosition = this.anchor.transform.worldToLocalMatrix.MultiplyPoint(origin);
				this.anchorLocalNormal = this.anchor.transform.worldToLocalMatrix.MultiplyVector(a);
			}
			else
			{
				// With no hit, the step uses the altitude boost and the in/out sensitivity, and
				// any anchor is dropped.
				num3 = num2 * (axis + num4) * ((axis <= 0f) ? this.MouseWheelZoomOutCamSensitivity : this.MouseWheelZoomInCamSensitivity);
				this.anchor = null;
				this.lastAnchorPosition = Vector3.zero;
				this.anchorLocalPosition = Vector3.zero;
				this.anchorLocalNormal = Vector3.zero;
			}
			if (num3 != 0f)
			{
				// Accumulated along the mouse ray, not the camera forward, so zoom heads toward
				// the cursor.
				this.zoomToDo += direction * num3;
			}
		}
		// Each frame moves by a damped share of the pending zoom and keeps the remainder. The
		// total travel therefore equals the total requested.
		Vector3 vector4 = Vector3.SmoothDamp(Vector3.zero, this.zoomToDo, ref this.zoomToDoVelocity, this.ZoomDampingDuration);
		this.zoomToDo -= vector4;
		this.usedCamera.transform.position += vector4;
		Vector3 baseKeyboardMove = this.GetBaseKeyboardMove();
		this.currentVelocity = Vector3.SmoothDamp(this.currentVelocity, baseKeyboardMove, ref this.currentAcceleration, this.VelocityDampingDuration);
		// Any keyboard movement releases the anchor.
		if (baseKeyboardMove != Vector3.zero)
		{
			this.anchor = null;
			this.lastAnchorPosition = Vector3.zero;
			this.anchorLocalPosition = Vector3.zero;
			this.anchorLocalNormal = Vector3.up;
		}
		// Horizontal speed is scaled by (1 + boost), so it is at least twice MainSpeed. With
		// MainSpeed 40 that is 80 units/s.
		Vector3 vector5 = this.currentVelocity * this.MainSpeed * (1f + num2) * UnityEngine.Time.deltaTime;
		Vector3 b2 = this.usedCamera.transform.localToWorldMatrix.MultiplyVector(vector5);
		// The vertical component is replaced by world-space elevation input at unboosted
		// MainSpeed. Pitch therefore never makes forward movement climb.
		b2.y = this.currentVelocity.y * this.MainSpeed * UnityEngine.Time.deltaTime;
		this.usedCamera.transform.position += b2;
		// Shifts the camera by how far the anchor point moved since last frame, so a moving ship
		// stays fixed in view.
		if (this.anchor != null)
		{
			Vector3 vector6 = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
			this.usedCamera.transform.position += vector6 - this.lastAnchorPosition;
			this.lastAnchorPosition = vector6;
		}
		// The smoothed position is stored so next frame's pan delta is measured against it.
		this.lastMousePosition = value;
		this.lastFrameCameraPan = (flag || flag2);
		if (this.anchorFeedback != null)
		{
			if (this.anchor == null)
			{
				this.anchorFeedback.SetActive(false);
			}
			else
			{
				this.anchorFeedback.transform.position = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				Vector3 vector7 = this.anchor.transform.localToWorldMatrix.MultiplyVector(this.anchorLocalNormal);
				// The marker sits on the anchor point and faces along the stored surface normal.
				this.anchorFeedback.transform.LookAt(this.anchorFeedback.transform.position + vector7 * 100f);
				this.anchorFeedback.SetActive(true);
			}
		}
		this.cameraPosition = this.usedCamera.transform.position;
		this.CameraRotation = this.usedCamera.transform.rotation;
		// FOV eases toward DefaultFieldOfView. For example, a 0.02 s smooth delta moves it 2% of
		// the way per frame. The weight is capped at 1.
		float t = Math.Min(1f, UnityEngine.Time.smoothDeltaTime);
		this.fieldOfView = this.fieldOfView * (1f - t) + this.DefaultFieldOfView * t;
		Vector3 vector8 = this.CameraPosition;
		vector8.x = (float)Math.Max((double)this.MinBBox.x, Math.Min((double)this.MaxBBox.x, (double)vector8.x));
		vector8.y = (float)Math.Max((double)this.MinBBox.y, Math.Min((double)this.MaxBBox.y, (double)vector8.y));
		vector8.z = (float)Math.Max((double)this.MinBBox.z, Math.Min((double)this.MaxBBox.z, (double)vector8.z));
		if (vector8 != this.CameraPosition)
		{
			// When anchored, the camera is pulled back along its line to the anchor instead of
			// being clamped per axis, so the view direction to the anchor is kept. For example,
			// 400 above an anchor at y = 0 with MaxBBox.y = 300 gives a ratio of 0.75. Axes with
			// under 0.01 of offset are ignored. Subtracting 0.001 lands just inside the box.
			if (this.anchor != null)
			{
				Vector3 vector9 = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				Vector3 vector10 = this.cameraPosition - vector9;
				Vector3 vector11 = new Vector3(Math.Abs(vector10.x), Math.Abs(vector10.y), Math.Abs(vector10.z));
				float num6 = (vector11.x < 0.01f) ? 1f : (Math.Abs(vector8.x - vector9.x) / vector11.x);
				float num7 = (vector11.y < 0.01f) ? 1f : (Math.Abs(vector8.y - vector9.y) / vector11.y);
				float num8 = (vector11.z < 0.01f) ? 1f : (Math.Abs(vector8.z - vector9.z) / vector11.z);
				float num9 = Math.Min(Math.Min(1f, num6), Math.Min(num7, num8));
				Vector3 b3 = vector10 * (num9 - 0.001f);
				vector8 = vector9 + b3;
			}
			this.usedCamera.transform.position = vector8;
			this.cameraPosition = this.usedCamera.transform.position;
		}
		// Every arena camera receives the same pose and FOV.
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
	/// Casts AutoFollowSearchStepCount rays on a circle around the screen centre. For example, 16
	/// steps on a 1080-pixel screen with radius 0.1 give 108 px, 22.5 degrees apart. The nearest
	/// hit closer than AutoFollowMasDistance becomes the anchor.
	/// </summary>
	private void TryToAutoLock()
	{
		int num = 0;
		for (int i = 0; i < 32; i++)
		{
			num = 1 << i;
			if ((num & this.usedCamera.cullingMask) != 0)
			{
				break;
			}
		}
		GameObject gameObject = null;
		float num2 = 0f;
		Vector3 vector = Vector3.zero;
		Vector3 vector2 = Vector3.zero;
		Vector3 a = new Vector3((float)Screen.width * 0.5f, (float)Screen.height * 0.5f, 0f);
		int autoFollowSearchStepCount = this.AutoFollowSearchStepCount;
		float num3 = (float)Screen.height * this.AutoFollowSearchRadius;
		float f = (float)(6.2831853071795862 / (double)autoFollowSearchStepCount);
		float num4 = (float)Math.Sin((double)f);
		float num5 = (float)Math.Cos((double)f);
		Vector3 vector3 = new Vector2(num3, 0f);
		for (int j = 0; j < autoFollowSearchStepCount; j++)
		{
			Vector3 delta = a + vector3;
			Ray ray = this.usedCamera.ScreenPointToRay(delta);
			ray.origin = this.usedCamera.transform.position;
			Vector3 vector4 = Vector3.zero;
			Vector3 a2 = Vector3.zero;
			GameObject gameObject2 = null;
			if (this.RayCast(ray, num, ref gameObject2, ref vector4, ref a2))
			{
				float magnitude = (vector4 - ray.origin).magnitude;
				if (gameObject == null || num2 > magnitude)
				{
					gameObject = gameObject2;
					num2 = magnitude;
					vector = vector4;
					vector2 = a2;
				}
			}
			// Rotates the screen offset by one step angle around the centre.
			vector3 = new Vector3(vector3.x * num5 + vector3.y * num4, vector3.y * num5 - vector3.x * num4, 0f);
		}
		if (gameObject != null && num2 < this.AutoFollowMasDistance)
		{
			this.lastAnchorPosition = vector;
			this.anchor = gameObject.transform;
			this.anchorLocalPosition = this.anchor.transform.worldToLocalMatrix.MultiplyPoint(vector);
			this.anchorLocalNormal = this.anchor.transform.worldToLocalMatrix.MultiplyVector(vector2);
		}
	}

	private bool RayCast(Ray ray, int layerMask, ref GameObject raycastGO, ref Vector3 racastHitPoint, ref Vector3 racastHitNormal)
	{
		racastHitPoint = Vector3.zero;
		racastHitNormal = Vector3.zero;
		raycastGO = null;
		// RaycastAll returns hits in no guaranteed order, so the loop keeps the nearest. On a miss
		// the outputs stay zero and null.
		RaycastHit[] array = Physics.RaycastAll(ray, this.usedCamera.farClipPlane, layerMask);
		if (array != null && array.Length > 0)
		{
			float num = 0f;
			for (int i = 0; i < array.Length; i++)
			{
				Vector3 point = array[i].point;
				Vector3 a = point - ray.origin;
				float magnitude = a.magnitude;
				if (raycastGO == null || magnitude < num)
				{
					raycastGO = array[i].collider.gameObject;
					racastHitNormal = array[i].normal;
					racastHitPoint = point;
					num = magnitude;
				}
			}
		}
		return raycastGO != null;
	}

	private Vector3 GetBaseKeyboardMove()
	{
		// Opposite keys cancel. Combined directions are not normalised, so the length can reach
		// sqrt(3).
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
