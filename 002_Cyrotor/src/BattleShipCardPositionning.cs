using UnityEngine;

/// <summary>
/// Positionning of a battleship card, placed on the battleship between the isoSpheroid and the face of the battleship.
/// </summary>
public class BattleShipCardPositionning : BattleEntityCardPositionning
{
	/// <summary>
	/// Used two ways: as a fraction of TopCardVisibilityThreshold (45 × 1.05 = 47.25 degrees to
	/// leave top mode), and as a dot-product margin before the card flips sides.
	/// </summary>
	public float TransitionDeadZone = 0.05f;
    public float SideCardMaxAngle = 35f;
	/// <summary>
	/// Angle in degrees between world up and the card-to-camera offset.
	/// </summary>
	public float TopCardVisibilityThreshold = 45f ;
    /// <summary>
    ///  1 means the card is on the left of the battleship, -1 means the card is on the right of the battleship.
    /// </summary>
    private float pivotRightAxisSignCurrent = 1f;
	private bool isCardOnTop = false;

    /// <summary>
    /// Updates the positionning of the card.
    /// </summary>
    protected override void UpdatePositionAndRotation()
    {
		var offsetCamToCard = this.CameraTransform.position - this.battleEntityCardHolder.Position;
		// Vector3.Angle returns 0 to 180. Small values mean the camera is above the ship.
		var angleBetweenTopAndOffset = Vector3.Angle(Vector3.up, offsetCamToCard);

        // If the camera is nearly on top,
		if (!isCardOnTop)
		{
			// Top mode is entered below 45 degrees but left only above 47.25 degrees, so the card
			// does not flicker near the threshold.
			if (angleBetweenTopAndOffset < TopCardVisibilityThreshold)
			{
				isCardOnTop = true;
				// hide the card,
				this.battleEntityCard.Hide(true);
				// Position and rotat the card,
				this.DisplayCardOnTheTop();
				//show the card.
				this.battleEntityCard.Show();
			}
			else
			{
				this.DisplayCardOnTheSide();
			}
		}
		else
		{
            //This part of the if is an "dead zone" preventing back and forth when we are directly over a ship 
			if (angleBetweenTopAndOffset < TopCardVisibilityThreshold*(1+TransitionDeadZone))
			{
				this.DisplayCardOnTheTop();
			}
            else
            {
				this.DisplayCardOnTheSide();
				// The flag is cleared after DisplayCardOnTheSide because that method reads it to
				// adopt the current side immediately, without the dead zone.
				isCardOnTop = false;
            }
		}
    }

	/// <summary>
	/// Position and rotat the card on the top.
	/// </summary>
	private void DisplayCardOnTheTop()
	{
		var offsetCamToCard = this.CameraTransform.position - this.battleEntityCardHolder.Position;
		var battleshipUp = this.battleEntityCardHolder.Rotation * Vector3.up;
		this.transform.rotation = Quaternion.LookRotation(offsetCamToCard);
		
        var angle = Vector3.Angle(this.transform.rotation * Vector3.up, Vector3.up);
        // The card is pitched about its local right axis by the angle between its up and world up,
        // minus 90 degrees.
        this.transform.rotation *= Quaternion.AngleAxis(-90 + angle, Vector3.right);

        // The card is lifted by the bounds' half-height along the ship's up. Unlike the side
        // placement, the scale factor is not applied here.
        this.transform.position = this.battleEntityCardHolder.Position + (battleshipUp * this.battleEntityCardHolder.LocalBounds.extents.y);
	}

	/// <summary>
	/// Position and rotat the card on the left or the right of the battleship.
	/// </summary>
	private void DisplayCardOnTheSide()
	{
		var offsetCamToCard = this.CameraTransform.position - this.battleEntityCardHolder.Position;
		// The offset is flattened to the horizontal plane. With the camera straight above, it
		// normalises to zero, the dot product is 0, and Mathf.Sign(0) returns 1.
		offsetCamToCard.y = 0f;
		offsetCamToCard = Vector3.Normalize(offsetCamToCard);

		var rightAxis = this.battleEntityCardHolder.Rotation * Vector3.right;
		rightAxis.y = 0f;
		rightAxis = Vector3.Normalize(rightAxis);
		var dotProd = Vector3.Dot(offsetCamToCard, rightAxis);
		//the battleShip has turned to the left or to the right and we passed the right angle to transit the pivot
		var currentPivotRightAxisSign = Mathf.Sign(dotProd);
		if (isCardOnTop)
		{
			this.battleEntityCard.Hide(true);
			pivotRightAxisSignCurrent = currentPivotRightAxisSign;
			this.battleEntityCard.Show();
		}
		else
        {
			// The card flips sides only when the sign has changed and the dot product is past
			// ±TransitionDeadZone (0.05). Coming from top mode, the current side is adopted
			// directly.
			if (currentPivotRightAxisSign * pivotRightAxisSignCurrent < 0)
			{
				if (currentPivotRightAxisSign > 0 && dotProd > TransitionDeadZone
					|| currentPivotRightAxisSign < 0 && dotProd < -TransitionDeadZone)
				{
					this.battleEntityCard.Hide(true);
					pivotRightAxisSignCurrent = currentPivotRightAxisSign;
					this.battleEntityCard.Show();
				}
			}
        }
		//end of the estimation of the pivot's right axis

		if (Mathf.Abs(dotProd) >= Mathf.Cos(SideCardMaxAngle*Mathf.Deg2Rad))
		{
			this.transform.rotation = Quaternion.LookRotation(offsetCamToCard);
		}
		else
		{
			var rotationAxis = Vector3.Cross(offsetCamToCard, rightAxis);

            // Angle between the card and the pivotRightAxis
            var angleYaw = pivotRightAxisSignCurrent * SideCardMaxAngle;
			if (rotationAxis.y > 0)
			{
				angleYaw *= -1;
			}

			var quaternionAxisYaw = Quaternion.AngleAxis(angleYaw, Vector3.up);
			this.transform.rotation = Quaternion.LookRotation(rightAxis* pivotRightAxisSignCurrent) * quaternionAxisYaw;
		}

		// The offset is rotated with the ship and scaled, then the card is pushed out by the
		// bounds' half-width toward the chosen side.
		this.transform.position = this.battleEntityCardHolder.Position + this.battleEntityCardHolder.Rotation * this.PositionOffset * this.battleEntityCardHolder.GuiBattleCardScaleFactor;
		this.transform.position += this.battleEntityCardHolder.LocalBounds.extents.x * pivotRightAxisSignCurrent * rightAxis;
	}
}
