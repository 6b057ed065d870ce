/*
 * Produces an overview camera pose framing the current encounter. When activated, it records the
 * first arena camera's pose. Each Update then recomputes a target pose from the bounds of the
 * encounter's flotilla matches and animates toward it over animationDuration, after which it holds
 * the target. Position follows positionAnimationCurve. Orientation looks at a point that moves
 * from the initial view point to the target view point, with the up vector blended, following
 * rotationAnimationCurve. The results are only exposed through CameraPosition, CameraRotation and
 * FieldOfView.
 */
using UnityEngine;
using Cyrotor.Unity.Game;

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

	/// <summary>
	/// Also true immediately when animationDuration is zero or negative.
	/// </summary>
	public bool MoveFinished
	{
		get
		{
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
				Vector3 targetPosition;
				Vector3 targetViewPoint;
				this.GetTargetCameraPosition(this.aspectRatio, out targetPosition, out targetViewPoint);
				// A point straight ahead of the current camera at the same distance as the target
				// view point, so the look-at blend starts from the present view direction without
				// a jump.
				this.initialViewPoint = this.CameraPosition + this.CameraRotation * Vector3.forward * (this.CameraPosition - targetViewPoint).magnitude;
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

	/// <summary>
	/// Fits the padded flotilla bounds in view. Example: editableFOV 40 gives a vertical half angle
	/// of 20°, and aspect 16/9 gives a horizontal half angle of atan(1.778 × tan 20°) ≈ 32.9°.
	/// </summary>
	public void GetTargetCameraPosition(float aspectRatio, out Vector3 targetCameraPosition, out Vector3 cameraTargetViewPoint)
	{
		float margin = this.cameraBoundsMargin;
		float verticalFov = this.editableFOV;
		float verticalHalfAngle = verticalFov * Mathf.PI / 360f;
		float horizontalHalfAngle = Mathf.Atan(aspectRatio * Mathf.Tan(verticalHalfAngle));
		// A default Bounds is a zero-size box at the origin, so the encapsulated bounds always
		// include the world origin.
		Bounds bounds = default(Bounds);
		for (int i = 0; i < this.GalaxyEncounter.Encounter.FlotillaMatches.Length; i++)
		{
			EncounterFlotillaMatch encounterFlotillaMatch = this.GalaxyEncounter.Encounter.FlotillaMatches[i];
			if (encounterFlotillaMatch != null)
			{
				bounds.Encapsulate(encounterFlotillaMatch.Bounds);
			}
		}
		bounds.extents += new Vector3(margin, 0f, margin);
		// Corners are built around the origin at planeHeight from the extents alone; the bounds
		// centre is added back to the view point at the end.
		Vector3[] corners = new Vector3[]
		{
			new Vector3(-bounds.extents.x, this.planeHeight, -bounds.extents.z),
			new Vector3(-bounds.extents.x, this.planeHeight, bounds.extents.z),
			new Vector3(bounds.extents.x, this.planeHeight, -bounds.extents.z),
			new Vector3(bounds.extents.x, this.planeHeight, bounds.extents.z)
		};
		Quaternion viewRotation = Quaternion.Euler(this.rotation);
		Quaternion inverseViewRotation = Quaternion.Inverse(viewRotation);
		Vector3 viewOffset = this.offset;
		for (int j = 0; j < corners.Length; j++)
		{
			// Expresses each corner in the view's frame relative to the offset, with z along the
			// view direction.
			corners[j] = inverseViewRotation * (corners[j] - viewOffset);
		}
		float pullBack = 0f;
		for (int k = 0; k < corners.Length; k++)
		{
			// How far back along the view axis the camera must sit for this corner to fit inside
			// the half angle: |x| / tan(half angle) − z. The largest value over all corners and
			// both axes wins.
			float horizontalPullBack = Mathf.Abs(corners[k].x) / Mathf.Tan(horizontalHalfAngle) - corners[k].z;
			float verticalPullBack = Mathf.Abs(corners[k].y) / Mathf.Tan(verticalHalfAngle) - corners[k].z;
			pullBack = Mathf.Max(new float[]
			{
				pullBack,
				horizontalPullBack,
				verticalPullBack
			});
		}
		Vector3 viewForward = viewRotation * Vector3.forward;
		cameraTargetViewPoint = viewOffset + new Vector3(bounds.center.x, this.planeHeight, bounds.center.z);
		targetCameraPosition = cameraTargetViewPoint - viewForward * pullBack;
	}

	public void Update()
	{
		if (this.isActive)
		{
			Vector3 targetPosition;
			Vector3 targetViewPoint;
			this.GetTargetCameraPosition(this.aspectRatio, out targetPosition, out targetViewPoint);
			if (this.animationDuration > 0f && this.animationCurrentTime < this.animationDuration)
			{
				// Time advances only while the animation is running and is never reset here;
				// Activate resets it.
				this.animationCurrentTime += Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
			}
			Quaternion targetRotation = Quaternion.Euler(this.rotation);
			if (this.animationDuration > 0f && this.animationCurrentTime < this.animationDuration)
			{
				float t = this.animationCurrentTime / this.animationDuration;
				float positionProgress = this.positionAnimationCurve.Evaluate(t);
				float rotationProgress = this.rotationAnimationCurve.Evaluate(t);
				// Curves may leave [0, 1], which moves the camera past or short of the target.
				this.CameraPosition = this.initialPosition + positionProgress * (targetPosition - this.initialPosition);
				Vector3 targetUp = targetRotation * Vector3.up;
				Vector3 initialUp = this.initialRotation * Vector3.up;
				Vector3 viewPoint = Vector3.Lerp(this.initialViewPoint, targetViewPoint, rotationProgress);
				Vector3 upwards = Vector3.Lerp(initialUp, targetUp, rotationProgress);
				this.CameraRotation = Quaternion.LookRotation(viewPoint - this.CameraPosition, upwards);
				this.FieldOfView = this.editableFOV;
			}
			else
			{
				this.CameraPosition = targetPosition;
				this.CameraRotation = targetRotation;
				this.FieldOfView = this.editableFOV;
			}
		}
	}

	/// <summary>
	/// The arena supplies the cameras read on activation, so it must be found before Activate is
	/// called.
	/// </summary>
	protected virtual void Awake()
	{
		this.arena = base.GetComponentInParent<GalaxyEncounterArena>();
	}
}
