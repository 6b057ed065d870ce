/*
 * Places, orients and scales a battle card in world space each time UpdatePositionning is called,
 * blending between following its entity while facing the camera and a flat "overview" layout.
 * Setup must come first, because every update reads the card and the holder it stores; Release
 * clears them. OverviewAnimation, from 0 to 1, drives the blend for height, side offset and
 * orientation together, and UpdateScale then keeps the card's apparent size within a range.
 */
using UnityEngine;

public class BattleEntityCardPositionning : MonoBehaviour
{
	public Vector3 PositionOffset = Vector3.zero;

	public float RelativeVisibilityAngleSinusMin = 0.003f; //~ 25px / 8200px ~ 25px @ 1080p with 80° FOV
	public float RelativeVisibilityAngleSinusMax = 0.05f; //~ 410px / 8200px ~ 410px @ 1080p with 80° FOV

	/// <summary>
	/// OverviewAnimation is the 0–1 blend factor. At 0 the card sits at the entity's position and
	/// faces the camera; at 1 it sits on OverviewPlaneY with its forward axis pointing straight up.
	/// </summary>
	[HideInInspector]
	public float OverviewPlaneY;

	[HideInInspector]
	public float OverviewAnimation;

	public float OverviewSideOffset = 50.0f;

	/// <summary>
	/// This multiplies Vector3.left in the side offset, so a negative value moves the card to the
	/// right instead.
	/// </summary>
	[HideInInspector]
	public float OverviewSideMultiplier = 1.0f;
	
	protected BattleEntityCard battleEntityCard;
	protected IGuiBattleCardHolder battleEntityCardHolder;
	
	/// <summary>
	/// Reached through the stored card, so it is only usable between Setup and Release.
	/// </summary>
	protected virtual Transform CameraTransform
	{
		get
		{
			return this.battleEntityCard.GuiGalaxyScreen.Camera.CameraTransform;
		}
	}
	
	public void Setup(BattleEntityCard shipCard, IGuiBattleCardHolder battleCardHolder)
	{
		Gui.AssertNotNull(shipCard);
		Gui.AssertNotNull(battleCardHolder);
		
		this.battleEntityCard = shipCard;
		this.battleEntityCardHolder = battleCardHolder;
		
		// This sets a uniform initial scale from the holder's factor; UpdateScale replaces it on
		// every update.
		this.transform.localScale = new Vector3(this.battleEntityCardHolder.GuiBattleCardScaleFactor, this.battleEntityCardHolder.GuiBattleCardScaleFactor, this.battleEntityCardHolder.GuiBattleCardScaleFactor);
	}
	
	public void Release()
	{
		this.battleEntityCard = null;
		this.battleEntityCardHolder = null;
	}

	#region Updates

	public void UpdatePositionning()
	{
		this.UpdatePositionAndRotation();
		this.UpdateScale();
	}

    protected virtual void UpdatePositionAndRotation()
    {
        Vector3 cameraPosition = this.CameraTransform.position;

        Vector3 encounterEntityPosition = this.battleEntityCardHolder.Position;
        Vector3 encounterEntityOverviewPosition = new Vector3(encounterEntityPosition.x, this.OverviewPlaneY, encounterEntityPosition.z);
        Vector3 encounterEntityFinalPosition = Vector3.Lerp(encounterEntityPosition, encounterEntityOverviewPosition, this.OverviewAnimation);

        Vector3 sideMultipliedVector = Vector3.left * this.OverviewSideMultiplier;

		// Try to always face the camera in a smooth way (the goal here is to avoid a flat card to be seen edge-on)
		Vector3 cameraDirection = cameraPosition - encounterEntityFinalPosition;
		cameraDirection = Vector3.Normalize(cameraDirection);
		Vector3 normalUpDirection = Vector3.up;

        Quaternion cameraToNormalDirection = Quaternion.FromToRotation(cameraDirection, normalUpDirection);
        // Slerping from identity toward the rotation that maps the camera direction onto world up
        // makes the card turn smoothly from facing the camera at 0 to lying flat at 1.
        Quaternion smoothCameraToFixedNormalRotation = Quaternion.Slerp(Quaternion.identity, cameraToNormalDirection, this.OverviewAnimation);
        Vector3 fixedCameraDirection = smoothCameraToFixedNormalRotation * cameraDirection;

        Vector3 rotatedCameraUp = smoothCameraToFixedNormalRotation * this.CameraTransform.up;

        // The side offset grows with OverviewAnimation. The whole offset is then rotated by the
        // holder's rotation and scaled by its card factor.
        Vector3 finalPositionOffset = this.PositionOffset + (this.OverviewAnimation * this.OverviewSideOffset * sideMultipliedVector);

        this.transform.position = encounterEntityFinalPosition + (this.battleEntityCardHolder.Rotation * finalPositionOffset * this.battleEntityCardHolder.GuiBattleCardScaleFactor);
        this.transform.rotation = Quaternion.LookRotation(fixedCameraDirection, rotatedCameraUp);
    }

	/// <summary>
	/// Scale factor divided by distance approximates the card's angular size. For example, a factor
	/// of 1 at distance 1000 gives 0.001, below 0.003, so the size becomes 3. At distance 10 it
	/// gives 0.1, above 0.05, so the size becomes 0.5.
	/// </summary>
	protected virtual void UpdateScale()
	{
		float sizeFactor;
		float distanceToCamera = Vector3.Distance(this.transform.position, this.CameraTransform.position);
		float referenceAngleSinus = this.battleEntityCardHolder.GuiBattleCardScaleFactor / distanceToCamera;
		if (referenceAngleSinus < this.RelativeVisibilityAngleSinusMin)
		{
			sizeFactor = distanceToCamera * this.RelativeVisibilityAngleSinusMin;
		}
		else if (referenceAngleSinus > this.RelativeVisibilityAngleSinusMax)
		{
			sizeFactor = distanceToCamera * this.RelativeVisibilityAngleSinusMax;
		}
		else
		{
			sizeFactor = this.battleEntityCardHolder.GuiBattleCardScaleFactor;
		}

		this.transform.localScale = new Vector3(sizeFactor, sizeFactor, sizeFactor);
    }

    #endregion
}
