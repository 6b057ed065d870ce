/*
 * Orbits a camera around one ship of a flotilla and hands its pose to the base controller through
 * GetPosition, GetRotation and GetFieldOfView. Each Update reads input first. A middle-button drag
 * changes the azimuth and site angles. The scroll wheel scales the distance to the target.
 * PageDown and PageUp pick the next or previous ship. UpdatePosition then places the camera behind
 * the current ship along the view direction. After a ship change, it eases the camera out from
 * where it was, and that start point is stored relative to the flotilla.
 */
using System;
using UnityEngine;

public class CameraMotionBehaviourControllerFreeCam : CameraMotionBehaviourController
{
	public CameraMotionBehaviourControllerFreeCam (GalaxyEncounterFlotilla flotilla)
		: base (flotilla.transform)
	{
		this.flotilla = flotilla;
		UpdateViewDirectionAndUp();
		position = flotilla.transform.position - distanceToTarget * viewDirection;
		lastMousePosition = Input.mousePosition;
		fromPositionOffset = position - flotilla.transform.position;
		currentShipIndex = 0;
		// A zero factor makes UpdatePosition snap straight onto ship 0 instead of easing in from
		// the field default of 1.
		fromToLerpFactor = 0.0f;
		UpdatePosition();
	}
	
	public override void Update ()
	{
		if (Input.GetMouseButton(2)) // mouse middle button
        {
            Vector3 puv = Input.mousePosition - lastMousePosition;
            site += puv.y * rotationCamVerticalSensitivity;
            // Keeping site within ±89 degrees keeps viewDirection off the world up axis, so the
            // cross product in UpdateViewDirectionAndUp never collapses to zero.
            site = Math.Max(-89.0f, Math.Min(89.0f, site));
            azimuth -= puv.x * rotationCamHorizontalSensitivity;
            // Wraps azimuth back into the range -180 to 180 degrees.
            while(azimuth > 180.0f)
            	azimuth -= 360.0f;
            while(azimuth < -180.0f)
            	azimuth += 360.0f;
            UpdateViewDirectionAndUp ();
        }
        float zoomWheel = Input.GetAxis("Mouse ScrollWheel");
        if(zoomWheel != 0.0f)
        {
			float zoomingFactor = zoomWheel > 0.0f ? zoomInFactor : zoomOutFactor;
			// Example: a wheel delta of 0.1 gives 0.8^0.1 ≈ 0.978, so a distance of 15 becomes
			// about 14.67.
			float globalZoomingFactor = (float)Math.Pow(zoomingFactor, Math.Abs(zoomWheel));
			distanceToTarget *= globalZoomingFactor;
        }
		// The position is updated before the ship keys are checked, so a new ship index takes
		// effect on the next call.
		UpdatePosition();
        lastMousePosition = Input.mousePosition;
        
        //next ship
        if(Input.GetKeyDown(KeyCode.PageDown))
		{     
			// The offset is stored relative to the flotilla so the start of the transition moves
			// along with the flotilla.
			fromPositionOffset = position - flotilla.transform.position;
		    currentShipIndex = (currentShipIndex + 1) % flotilla.Ships.Length;
		    fromToLerpFactor = 1.0f;       
		}
		if(Input.GetKeyDown(KeyCode.PageUp))
		{     
			fromPositionOffset = position - flotilla.transform.position;
		    // Adding Length keeps the operand non-negative: with 3 ships, index 0 goes to (0 + 2)
		    // % 3 = 2.
		    currentShipIndex = (currentShipIndex + flotilla.Ships.Length - 1) % flotilla.Ships.Length;
		    fromToLerpFactor = 1.0f;       
		}
	}
	
	protected override Vector3 GetPosition ()
	{
		return this.position;
	}

	protected override Quaternion GetRotation ()
	{
		return this.rotation;
	}

	protected override float GetFieldOfView ()
	{
		return this.fieldOfView;
	}
	
	protected override void Dispose (bool disposing)
	{
		base.Dispose (disposing);
		flotilla = null;
	}
	
	private void UpdateViewDirectionAndUp()
	{
		float azimuthRad = (float)(this.azimuth * Math.PI / 180.0);
		float siteRad = (float)(this.site * Math.PI / 180.0);
		Vector2 ezAzimuthCossinRad = new Vector2((float)Math.Cos(azimuthRad), (float)Math.Sin(azimuthRad));
	    Vector2 ezsiteCossinRad = new Vector2((float)Math.Cos(siteRad), (float)Math.Sin(siteRad));
	    // Converts the angles to a unit vector: azimuth turns around Y and site is the elevation,
	    // so 0 and 0 gives (1, 0, 0).
	    viewDirection = new Vector3(ezAzimuthCossinRad.x * ezsiteCossinRad.x, ezsiteCossinRad.y, ezAzimuthCossinRad.y * ezsiteCossinRad.x);
		Vector3 userUp = new Vector3(0, 1, 0);
		Vector3 viewLeft = Vector3.Cross(this.viewDirection, userUp);
		// Gives an up vector perpendicular to the view that stays in the vertical plane through
		// it.
		this.viewUp = Vector3.Cross(viewLeft, this.viewDirection).normalized;
		rotation = Quaternion.LookRotation(this.viewDirection, this.viewUp);
	}
	
	void UpdatePosition ()
	{
		Vector3 targetPosition = flotilla.Ships[currentShipIndex].transform.position;
		Vector3 newPosition = targetPosition - distanceToTarget * viewDirection;
		if(this.fromToLerpFactor < 0.01f)
		{
			this.fromToLerpFactor = 0.0f;
			this.position = newPosition;
		}
		else
		{
			// The factor decays as exp(-3t), so it falls below 0.01 and snaps after about 1.5
			// seconds.
			this.fromToLerpFactor *= (float)Math.Exp(-Time.deltaTime * this.translationTimeFactor);
			Vector3 fromPosition = fromPositionOffset + flotilla.transform.position;
			// The weight 1 - factor moves from the captured start toward the orbit position.
			this.position =  Vector3.Lerp(fromPosition, newPosition, 1.0f - this.fromToLerpFactor);
		}
	}

	private GalaxyEncounterFlotilla flotilla;
	private Vector3 position;
	private Quaternion rotation;
	private float azimuth;
	private int currentShipIndex;
	private float site = -30;
	private Vector3 viewDirection = Vector3.forward;
	private Vector3 viewUp = Vector3.up;
	private float fieldOfView = 60;
	private float distanceToTarget = 15;
	private Vector3 lastMousePosition = Vector3.zero;
	private float rotationCamHorizontalSensitivity = 0.1f;
	private float rotationCamVerticalSensitivity = 0.05f;
	private Vector3 fromPositionOffset = Vector3.zero;
	private float fromToLerpFactor = 1.0f;
	private float translationTimeFactor = 3.0f;
	private float zoomInFactor = 0.8f;
	private float zoomOutFactor = 1.3f;
}
