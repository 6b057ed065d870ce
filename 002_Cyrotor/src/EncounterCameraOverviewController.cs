using UnityEngine;
using Cyrotor.Unity.Game;

/// <summary>
/// Glides the arena camera from its current pose to a fixed-angle view that frames every flotilla.
/// The target is recomputed each frame, so fleet movement is followed.
/// </summary>
public class EncounterCameraOverviewController : MonoBehaviour
{
	private bool isActive;

	private GalaxyEncounterArena arena;

	private GalaxyEncounter cachedGalaxyEncounter;

	private float aspectRatio;

	[UnityEngine.SerializeField]
	private Vector3 offset;

	[UnityEngine.SerializeField]
	private Vector3 rotation;

	[UnityEngine.SerializeField]
	private float editableFOV;

	[UnityEngine.SerializeField]
	private float cameraBoundsMargin;

	[UnityEngine.SerializeField]
	private AnimationCurve positionAnimationCurve;

	[UnityEngine.SerializeField]
	private AnimationCurve rotationAnimationCurve;

	[UnityEngine.SerializeField]
	private float animationDuration;

	[UnityEngine.SerializeField]
	private float planeHeight;

	private Vector3 initialPosition;

	private Quaternion initialRotation;

	private Vector3 initialViewPoint;

	private float animationCurrentTime;

	public float FieldOfView
	{
		get;
		set;
	}

	public Vector3 CameraPosition
	{
		get;
		set;
	}

	public Quaternion CameraRotation
	{
		get;
		set;
	}

	public bool MoveFinished
	{
		get
		{
			// True at once when animationDuration is zero or less.
			return this.animationCurrentTime >= this.animationDuration;
		}
	}

	public bool MoveStarted
	{
		get
		{
			return this.animationCurrentTime > 0f;
		}
	}

	private GalaxyEncounter GalaxyEncounter
	{
		get
		{
			if (this.cachedGalaxyEncounter == null)
			{
				this.cachedGalaxyEncounter = base.GetComponentInParent<GalaxyEncounter>();
			}
			return this.cachedGalaxyEncounter;
		}
	}

	public void Activate(bool active)
	{
		this.isActive = active;
		if (active)
		{
			this.animationCurrentTime = 0f;
			Camera[] arenaCameras = this.arena.ArenaCameras;
			if (arenaCameras != null && arenaCameras.Length > 0)
			{
				Camera camera = arenaCameras[0];
				this.CameraPosition = camera.transform.position;
				this.CameraRotation = camera.transform.rotation;
				this.FieldOfView = camera.fieldOfView;
				this.aspectRatio = camera.aspect;
				this.initialPosition = this.CameraPosition;
				this.initialRotation = this.CameraRotation;
				Vector3 position;
				Vector3 b;
				this.GetTargetCameraPosition(this.aspectRatio, out position, out b);
				// Starts the look-at point straight ahead at the target's distance, so the
				// rotation blend begins from the current view without a jump.
				this.initialViewPoint = this.CameraPosition + this.CameraRotation * Vector3.forward * (this.CameraPosition - b).magnitude;
			}
		}
		else
		{
			this.CameraPosition = Vector3.zero;
			this.CameraRotation = Quaternion.identity;
			this.FieldOfView = 40f;
			this.aspectRatio = 16f / 9f;
		}
	}

	public void GetTargetCameraPosition(float aspectRatio, out Vector3 targetCameraPosition, out Vector3 cameraTargetViewPoint)
	{
		float d = this.cameraBoundsMargin;
		float d2 = this.editableFOV;
		// editableFOV is the full vertical angle in degrees; this is its half-angle in radians.
		// For example, 40 degrees gives 0.349 rad, and at 16:9 the horizontal half-angle is about
		// 33 degrees.
		float num = d2 * 3.14159274f / 360f;
		float d3 = Mathf.Atan(aspectRatio * Mathf.Tan(num));
		// default(Bounds) is a zero-size box at the origin, so the origin is always inside the
		// framed area.
		Bounds bounds = default(Bounds);
		for (int i = 0; i < this.GalaxyEncounter.Encounter.FlotillaMatches.Length; i++)
		{
			EncounterFlotillaMatch encounterFlotillaMatch = this.GalaxyEncounter.Encounter.FlotillaMatches[i];
			if (encounterFlotillaMatch != null)
			{
				bounds.Encapsulate(encounterFlotillaMatch.Bounds);
			}
		}
		bounds.extents += new Vector3(d, 0f, d);
		// Corners are relative to the bounds centre at planeHeight, then brought into the view
		// rotation's frame.
		Vector3[] array = new Vector3[]
		{
			new Vector3(-bounds.extents.x, this.planeHeight, -bounds.extents.z),
			new Vector3(-bounds.extents.x, this.planeHeight, bounds.extents.z),
			new Vector3(bounds.extents.x, this.planeHeight, -bounds.extents.z),
			new Vector3(bounds.extents.x, this.planeHeight, bounds.extents.z)
		};
		Quaternion quaternion = Quaternion.Euler(this.rotation);
		Quaternion quaternion2 = Quaternion.Inverse(quaternion);
		Vector3 vector = this.offset;
		for (int j = 0; j < array.Length; j++)
		{
			array[j] = quaternion2 * (array[j] - vector);
		}
		float num2 = 0f;
		for (int k = 0; k < array.Length; k++)
		{
			// Pull-back needed for this corner to fit horizontally and vertically. Starting from 0
			// keeps the camera from passing the view point.
			float num3 = Mathf.Abs(array[k].x) / Mathf.Tan(d3) - array[k].z;
			float num4 = Mathf.Abs(array[k].y) / Mathf.Tan(num) - array[k].z;
			num2 = Mathf.Max(new float[]
			{
				num2,
				num3,
				num4
			});
		}
		Vector3 b = quaternion * Vector3.forward;
		cameraTargetViewPoint = vector + new Vector3(bounds.center.x, this.planeHeight, bounds.center.z);
		targetCameraPosition = cameraTargetViewPoint - b * num2;
	}

	public void Update()
	{
		if (this.isActive)
		{
			Vector3 a;
			Vector3 a2;
			this.GetTargetCameraPosition(this.aspectRatio, out a, out a2);
			if (this.animationDuration > 0f && this.animationCurrentTime < this.animationDuration)
			{
				// Time advances before the check, so the frame that reaches the duration snaps
				// exactly to the target.
				this.animationCurrentTime += Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
			}
			Quaternion quaternion = Quaternion.Euler(this.rotation);
			if (this.animationDuration > 0f && this.animationCurrentTime < this.animationDuration)
			{
				float t = this.animationCurrentTime / this.animationDuration;
				float t2 = this.positionAnimationCurve.Evaluate(t);
				float t3 = this.rotationAnimationCurve.Evaluate(t);
				this.CameraPosition = this.initialPosition + t2 * (a - this.initialPosition);
				Vector3 vector = quaternion * Vector3.up;
				Vector3 vector2 = this.initialRotation * Vector3.up;
				Vector3 b = Vector3.Lerp(this.initialViewPoint, a2, t3);
				Vector3 upwards = Vector3.Lerp(vector2, vector, t3);
				this.CameraRotation = Quaternion.LookRotation(b - this.CameraPosition, upwards);
				this.FieldOfView = this.editableFOV;
			}
			else
			{
				this.CameraPosition = a;
				this.CameraRotation = quaternion;
				this.FieldOfView = this.editableFOV;
			}
		}
	}

	protected virtual void Awake()
	{
		this.arena = base.GetComponentInParent<GalaxyEncounterArena>();
	}
}
