/*
 * Free-flying camera controller that smooths the mouse position, turns the view while the middle
 * button is held, moves toward the point under the cursor on scroll, and translates from the
 * keyboard. A scroll that hits a collider makes that object the anchor. Middle-drag then orbits
 * the anchor point, and the camera follows the anchor when it moves; a keyboard move or a scroll
 * over empty space drops it. MoveCamera keeps its state in the last-frame fields, so it expects
 * one call per frame, from LateUpdate or from other code when AutoUpdate is off.
 */
using System;
using UnityEngine;

public class FlyCamera :
	MonoBehaviour
{
	#region Attributes

	#region Inspector
	public float	MainSpeed = 40f;		//regular speed
	public float	RotationCamSensitivity = 0.1f;
	public float	MaxZoom = 50.0f;
	public float	ZoomCamSensitivity = 0.05f;
	public float	MouseWheelZoomCamSensitivity = 1.0f;
	public float	MouseWheelZoomCamSensitivityWithCollider = 0.50f;
	public bool		AutoUpdate = true;

	[Range(0, 0.95f)]
	public float	MouseFiltering = 0; // 0 to disable. 0.95f maximum value
	[Tooltip("Value of one frame mouse move indicating a lost focus")]
	public float	LargeMouseMove = 50f; // Mouse move on warp
	public GameObject anchorFeedback;
	#endregion

	#region Internal
	/// <summary>
	/// Filtered position from the previous frame; it is the Lerp target for smoothing and the
	/// reference for the middle-drag offset.
	/// </summary>
	private Vector3		lastMousePosition = Vector3.zero; // kind of filtered mouse position
	private Vector3		lastUnityMousePosition = Vector3.zero; // raw unity mouse position
	private Camera		usedCamera;
	/// <summary>
	/// World position of the anchor point when it was last applied; MoveCamera moves the camera by
	/// the difference from the anchor's current position.
	/// </summary>
	private Vector3		lastAnchorPosition;
	/// <summary>
	/// Hit point and normal are kept in the anchor's local space, so they stay attached to the
	/// object as it moves or turns.
	/// </summary>
	private Vector3		anchorLocalPosition;
	private Vector3		anchorLocalNormal;
	private Transform	anchor = null;
	private bool		lastFrameMouse2 = false;
	private bool		lastMousePositionDefined = false;
	#endregion
	#endregion
	#region Properties
	public Transform	Anchor
	{
		get
		{
			return this.anchor;
		}
	}
	#endregion

	#region Methods

	// Public
	public void	ForgetAnchor()
	{
		this.anchor = null;
		this.lastAnchorPosition = Vector3.zero;
	}

	/// <summary>
	/// Sets the recorded anchor position to where the anchor point is now, so the next MoveCamera
	/// does not carry the camera along with movement made before this call.
	/// </summary>
	public void	RefreshAnchorPos()
	{
		if (this.anchor != null)
			this.lastAnchorPosition = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
		else
			this.lastAnchorPosition = Vector3.zero;
	}

	public void	MoveCamera(Vector3 unityMousePosition)
	{
		#region mouse filtering
		// Warp detection
		if (this.lastMousePositionDefined == false || Vector3.Distance(this.lastUnityMousePosition, unityMousePosition) > this.LargeMouseMove)
		{
			this.lastMousePosition = unityMousePosition;
			this.lastMousePositionDefined = true;
		}
		
		this.lastUnityMousePosition = unityMousePosition;
		// Mouse filtering
		float	filter = Math.Max(0, Math.Min(0.95f, this.MouseFiltering));
		// Filter 0 returns the raw position; with filter 0.5, last filtered (0,0) and raw (10,0)
		// the result is (5,0).
		Vector3	mousePosition = Vector3.Lerp(unityMousePosition, this.lastMousePosition, filter);

		#endregion
		#region camera move
		// middle click
		if (Input.GetMouseButton(2) && this.lastFrameMouse2)
		{
			Vector3	mouseOffset = mousePosition - this.lastMousePosition;
			// Vertical mouse motion pitches and horizontal motion yaws; with sensitivity 0.1, a
			// 10-pixel move to the right adds 1 degree of yaw. Roll is forced to 0 below.
			Vector3 eulerOffset = new Vector3(-mouseOffset.y * this.RotationCamSensitivity, mouseOffset.x * this.RotationCamSensitivity, 0);

			// mouse swapping, unaffected by the anchor position
			Vector3	locEuler = new Vector3(this.transform.eulerAngles.x + eulerOffset.x, this.transform.eulerAngles.y + eulerOffset.y, 0);

			// Holding LeftShift turns the camera in place instead of orbiting the anchor.
			if (this.anchor != null && Input.GetKey(KeyCode.LeftShift) == false)
			{
				Vector3 anchorPos = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				// anchored rotation 
				Vector3	posInCamera = this.transform.worldToLocalMatrix.MultiplyPoint(anchorPos);
				this.transform.eulerAngles = locEuler;
				Vector3 locAVector = this.transform.localToWorldMatrix.MultiplyVector(posInCamera);
				this.transform.position = anchorPos - locAVector;
			}
			else
			{
				this.transform.eulerAngles = locEuler;
			}
		}

		// mouse zooming
		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if (scroll != 0 && this.usedCamera != null)
		{
			Vector3 mouseTranslate = new Vector3(0, 0, 1);

			Vector3	point = mousePosition;
			Ray ray = this.usedCamera.ScreenPointToRay(point);
			ray.origin = this.usedCamera.transform.position;
			// mvt needed to be done
			float mvt;

			// raycast
			int layerMask = 0;
			// Picks the lowest layer in the camera's culling mask, so the raycast tests only that
			// one layer; with an empty culling mask the loop ends at bit 31.
			for(int i = 0; i < 32; ++i)
			{
				layerMask = 1 << i;
				if ((layerMask & this.usedCamera.cullingMask) != 0)
				{
					break;
				}
			}
			RaycastHit[] hits = Physics.RaycastAll(ray, this.usedCamera.farClipPlane, layerMask);
			if (hits != null && hits.Length > 0)
			{
				// Closest hit

				Vector3	iPoint = Vector3.zero;
				Vector3 iNormal = Vector3.zero;
				GameObject	iCollider = null;
				Vector3		iDirection = Vector3.zero;
				float		iDistance = 0;

				// Keeps the hit nearest the camera transform, since RaycastAll does not return
				// hits sorted by distance.
				for (int iter = 0; iter < hits.Length; ++iter)
				{
					Vector3	dPoint = hits[iter].point;
					Vector3	dDirection = dPoint - this.transform.position;
					float	dDistance = dDirection.magnitude;

					if (iCollider == null || dDistance < iDistance)
					{
						iCollider = hits[iter].collider.gameObject;
						iNormal = hits[iter].normal;
						iPoint = dPoint;
						iDirection = dDirection;
						iDistance = dDistance;
					}
				}

				Vector3	toPointNormal = iDirection / iDistance;

				// Translate works in local space by default, hence the conversion of the world
				// direction into camera space.
				mouseTranslate = this.transform.worldToLocalMatrix.MultiplyVector(toPointNormal);
				// The zoom step scales with the hit distance: distance 100, sensitivity 0.5 and
				// scroll 0.1 move the camera 5 units toward the hit.
				mvt = iDistance * this.MouseWheelZoomCamSensitivityWithCollider * scroll;

				this.anchor = iCollider.transform;
				// Matching the hit point makes the anchor-follow step below add no offset this
				// frame.
				this.lastAnchorPosition = iPoint;
				this.anchorLocalPosition = this.anchor.transform.worldToLocalMatrix.MultiplyPoint(iPoint);
				this.anchorLocalNormal = this.anchor.transform.worldToLocalMatrix.MultiplyVector(iNormal);
			}
			else
			{
				mouseTranslate = this.transform.worldToLocalMatrix.MultiplyVector(ray.direction).normalized;
				mvt = this.MouseWheelZoomCamSensitivity * scroll;

				this.anchor = null;
				this.lastAnchorPosition = Vector3.zero;
				this.anchorLocalPosition = Vector3.zero;
				this.anchorLocalNormal = Vector3.zero;
			}

			// Apply zoom
			Vector3	ZoomTranslate = mouseTranslate * mvt;
			this.transform.Translate(ZoomTranslate);
		}

		// keyboard move
		Vector3 kbdMove = GetBaseKeyboardMove();
		// Any keyboard move drops the anchor, so the camera stops following and middle-drag turns
		// in place.
		if (kbdMove != Vector3.zero)
		{
			// reset movement vector anchor properties			
			this.anchor = null;
			this.lastAnchorPosition = Vector3.zero;
			this.anchorLocalPosition = Vector3.zero;
			this.anchorLocalNormal = Vector3.up;
		}

		// Move the camera
		Vector3	moveTranslate = kbdMove * this.MainSpeed * Time.deltaTime;
		Vector3	transGloMove = this.transform.localToWorldMatrix.MultiplyVector(moveTranslate);
		// Horizontal axes follow the camera's orientation, but the vertical part is replaced by
		// the world value, so E and A always move straight up or down; speed 40 and deltaTime 0.02
		// give 0.8 units.
		transGloMove.y = kbdMove.y * this.MainSpeed * Time.deltaTime;
		this.transform.position = this.transform.position + transGloMove;
		
		// Update the camera translation based on anchor position
		if (this.anchor != null)
		{
			Vector3	anchorPos = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
			// Moves the camera by the anchor point's displacement since the last frame, so it
			// tracks a moving anchored object.
			this.transform.position += anchorPos - this.lastAnchorPosition;
			this.lastAnchorPosition = anchorPos;
		}
		#endregion

		#region record last frame values

		this.lastMousePosition = mousePosition;
		this.lastFrameMouse2 = Input.GetMouseButton(2);
		#endregion;

		#region Rendering feedback
		if (this.anchorFeedback != null)
		{
			if (this.anchor == null)
			{
				this.anchorFeedback.SetActive(false);
			}
			else
			{
				this.anchorFeedback.transform.position = this.anchor.transform.localToWorldMatrix.MultiplyPoint(this.anchorLocalPosition);
				Vector3	worldNormal = this.anchor.transform.localToWorldMatrix.MultiplyVector(this.anchorLocalNormal);
				// Points the feedback object's forward axis along the stored surface normal in
				// world space.
				this.anchorFeedback.transform.LookAt(this.anchorFeedback.transform.position + worldNormal * 100);

				this.anchorFeedback.SetActive(true);
			}
		}
		#endregion
	}
	#endregion

	#region Events
	protected void	Start()
	{
		// Without a Camera on this object, usedCamera stays null and scroll zoom is skipped.
		this.usedCamera = this.GetComponent<Camera>();
	}

	protected void	OnEnable()
	{
		// Forces the warp branch on the next MoveCamera, so the filter restarts from the current
		// mouse position.
		this.lastMousePositionDefined = false;
	}

	// below unity update
	protected void	LateUpdate()
	{
		if (this.AutoUpdate)
		{
			Vector3	mousePos = Input.mousePosition;
			this.MoveCamera(mousePos);
		}
	}
	#endregion

	/// <summary>
	/// Sums the pressed keys into a camera-local direction: x strafes, y moves vertically, z goes
	/// forward; opposite keys cancel to zero.
	/// </summary>
	private Vector3	GetBaseKeyboardMove()
	{
		Vector3	result = new Vector3();
		if (Input.GetKey(KeyCode.Z) == true || Input.GetKey(KeyCode.UpArrow) == true)
		{
			result += new Vector3(0, 0, 1);
		}
		if (Input.GetKey(KeyCode.S) == true || Input.GetKey(KeyCode.DownArrow) == true)
		{
			result += new Vector3(0, 0, -1);
		}
		if (Input.GetKey(KeyCode.Q) == true || Input.GetKey(KeyCode.LeftArrow) == true)
		{
			result += new Vector3(-1, 0, 0);
		}
		if (Input.GetKey(KeyCode.D) == true || Input.GetKey(KeyCode.RightArrow) == true)
		{
			result += new Vector3(1, 0, 0);
		}
		if (Input.GetKey(KeyCode.E))
		{
			result += new Vector3(0, 1, 0);
		}
		if (Input.GetKey(KeyCode.A))
		{
			result += new Vector3(0, -1, 0);
		}
		// The modifiers multiply the sum: Alt gives 10, Shift gives 100, and both give 1000.
		if (Input.GetKey(KeyCode.LeftAlt))
		{
			result *= 10;
		}
		if (Input.GetKey(KeyCode.LeftShift))
		{
			result *= 100;
		}
		return (result);
	}
}
