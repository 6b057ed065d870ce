/*
 * Draws an unlock as a circle placed around a container circle, with its category icon and a
 * subcategory ring. SetRadialPosition places it on the container's circle and cuts a gap into the
 * ring where the two circles overlap. Bind sets the images, colours and tooltip, and Unbind hides
 * the item and releases the tooltip data.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class UnlockableItem : GuiBehaviour
{
	public void Bind(GuiUnlock guiUnlock, ICostResolutionContext costResolutionContext)
	{
		base.AgeTransform.Visible = true;
		this.UnlockCategory.Image = guiUnlock.CategoryIcon;
		this.UnlockCategory.TintColor = guiUnlock.CategoryColor;
		this.UnlockSubcategory.TintColor = guiUnlock.SubCategoryColor;
		// Bind resets the ring to a full circle; any gap comes from a later SetRadialPosition
		// call.
		this.UnlockSubcategory.MinAngle = 0f;
		this.UnlockSubcategory.MaxAngle = 360f;
		if (this.Background != null)
		{
			this.Background.AgeTransform.Visible = false;
		}
		AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Class = guiUnlock.TooltipClass;
			ageTooltip.Content = guiUnlock.Title;
			ageTooltip.Target = guiUnlock;
			ageTooltip.Context = costResolutionContext;
		}
	}

	public void SetRadialPosition(float unlockCircleRadius, float containerCircleRadius, float distance, float angle, float centerX, float centerY)
	{
		base.AgeTransform.Width = 2f * unlockCircleRadius;
		base.AgeTransform.Height = 2f * unlockCircleRadius;
		// The angle is measured clockwise from straight up, since Y is subtracted: 0 puts the
		// centre above centerY and 90 puts it to the right. 0.017453292 converts degrees to
		// radians.
		float unlockCenterX = centerX + distance * Mathf.Cos(0.017453292f * (90f - angle));
		float unlockCenterY = centerY - distance * Mathf.Sin(0.017453292f * (90f - angle));
		base.AgeTransform.X = unlockCenterX - unlockCircleRadius;
		base.AgeTransform.Y = unlockCenterY - unlockCircleRadius;
		// The ring stays whole when the circles don't overlap (distance at least the sum of the
		// radii) or when the unlock's centre lies inside the container.
		if (unlockCircleRadius + containerCircleRadius <= distance || distance <= containerCircleRadius)
		{
			this.UnlockSubcategory.MinAngle = 0f;
			this.UnlockSubcategory.MaxAngle = 360f;
			return;
		}
		float unlockRadius = unlockCircleRadius;
		float containerRadius = containerCircleRadius;
		// Circle intersection: chordDistance is the distance from the unlock centre to the common
		// chord, and halfChord is the half chord. Example: radii 10 and 50 at distance 55 give 5.68
		// and 8.23, so a half angle of about 55.4 degrees.
		float chordDistance = (unlockRadius * unlockRadius - containerRadius * containerRadius + distance * distance) / (2f * distance);
		float halfChord = Mathf.Sqrt(unlockRadius * unlockRadius - chordDistance * chordDistance);
		float halfAngleRadians = Mathf.Abs(Mathf.Asin(halfChord / unlockRadius));
		float halfAngle = halfAngleRadians * Mathf.Rad2Deg;
		// facingAngle points back toward the container centre, and the arc runs from facingAngle
		// plus halfAngle round to facingAngle minus halfAngle, leaving a gap of twice halfAngle.
		// Example: angle 30 and halfAngle 55.4 give 265.4 to 514.6.
		float facingAngle = Mathf.Repeat(angle + 180f, 360f);
		this.UnlockSubcategory.MinAngle = facingAngle + halfAngle;
		this.UnlockSubcategory.MaxAngle = facingAngle - halfAngle + 360f;
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
		this.UnlockCategory.Image = null;
		AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.ReleaseData();
		}
	}

	public AgePrimitiveSector Background;

	public AgePrimitiveImage UnlockCategory;

	public AgePrimitiveArc UnlockSubcategory;
}
