/*
 * Places and sizes a card that floats at a duel position so it stays readable from the galaxy
 * camera. Each UpdatePositionning call first picks a mode from the camera's angle to the vertical.
 * Seen steeply from above, the card lies flat one unit over the duel. Otherwise it stands at the
 * duel facing the camera, and the overview values can lift it and push it sideways. Scale is then
 * set from the new position's distance to the camera, so position must be updated first. Setup
 * must run before any update, because the camera is reached through the bound card.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleFighterDuelCardPositionning : MonoBehaviour
{
	public Vector3 PositionOffset;
	/// <summary>
	/// OverviewPlaneY and OverviewAnimation act only in side mode: 0 keeps the duel height, and 1
	/// moves the card fully to the plane height and adds the full sideways offset.
	/// </summary>
	[HideInInspector]
	public float OverviewPlaneY;
	[HideInInspector]
	public float OverviewAnimation;

	protected BattleFighterDuelCard fighterDuelCard;
	protected Vector3 duelPosition;
	/// <summary>
	/// Remembers the current mode so the top/side switch can use hysteresis.
	/// </summary>
	private bool isCardOnTop;

	/// <summary>
	/// Bounds on card size divided by camera distance; UpdateScale clamps the scale to stay within
	/// this range.
	/// </summary>
	public float RelativeVisibilityAngleSinusMin = 0.003f;
	public float RelativeVisibilityAngleSinusMax = 0.05f;
	public float OverviewSideOffset = 50f;
	public float TransitionDeadZone = 0.05f;
	public float SideCardMaxAngle = 35f;
	public float TopCardVisibilityThreshold = 45f;

	[HideInInspector]
	public float OverviewSideMultiplier = 1f;

	private float pivotRightAxisSignCurrent = 1f;

	protected virtual Transform CameraTransform
	{
		get
		{
			return this.fighterDuelCard.GuiGalaxyScreen.Camera.CameraTransform;
		}
	}

	public void Setup(BattleFighterDuelCard fighterDuelCard, Vector3 duelPosition)
	{
		Gui.AssertNotNull(fighterDuelCard);
		this.fighterDuelCard = fighterDuelCard;
		this.duelPosition = duelPosition;
		this.transform.localScale = new Vector3(BattleFighterDuelCardController.ScaleFactor, BattleFighterDuelCardController.ScaleFactor, BattleFighterDuelCardController.ScaleFactor);
	}

	public void Release()
	{
		this.fighterDuelCard = null;
	}

	public void UpdatePositionning()
	{
		this.UpdatePositionAndRotation();
		this.UpdateScale();
	}

	private void UpdatePositionAndRotation()
	{
		Vector3 fromTargetPoint = this.CameraTransform.position - this.duelPosition;
		float angle = Vector3.Angle(Vector3.up, fromTargetPoint);

		// Enters top mode below the threshold but leaves it only above threshold × (1 + dead
		// zone), e.g. 45 × 1.05 = 47.25°, so small camera moves near the boundary don't flip modes
		// every frame.
		if (!this.isCardOnTop && angle < this.TopCardVisibilityThreshold)
		{
			this.isCardOnTop = true;
			this.fighterDuelCard.Hide(true);
			this.DisplayCardOnTheTop();
			this.fighterDuelCard.Show();
		}
		else if (this.isCardOnTop && angle < this.TopCardVisibilityThreshold * (1f + this.TransitionDeadZone))
		{
			this.DisplayCardOnTheTop();
		}
		else
		{
			this.DisplayCardOnTheSide();
			this.isCardOnTop = false;
		}
	}

	private void DisplayCardOnTheTop()
	{
		Vector3 fromTargetPoint = this.CameraTransform.position - this.duelPosition;
		Vector3 heightOffset = Vector3.up;

		this.transform.rotation = Quaternion.LookRotation(fromTargetPoint);
		float angle = Vector3.Angle(this.transform.rotation * Vector3.up, Vector3.up);
		// Cancels the look rotation's pitch. A camera 60° above the horizon gives angle 60 and an
		// extra −30°, for a total of −90°, so the card lies flat while keeping the camera's
		// heading.
		this.transform.rotation *= Quaternion.AngleAxis(-90f + angle, Vector3.right);

		this.transform.position = this.duelPosition + heightOffset;
	}

	private void DisplayCardOnTheSide()
	{
		Vector3 a = this.duelPosition;
		Vector3 b = new Vector3(a.x, this.OverviewPlaneY, a.z);
		Vector3 c = Vector3.Lerp(a, b, this.OverviewAnimation);

		var deviationFromCenterDirection = Vector3.left * this.OverviewSideMultiplier;

		var offset = this.PositionOffset + this.OverviewAnimation * this.OverviewSideOffset * deviationFromCenterDirection;
		this.transform.position = c + offset * BattleFighterDuelCardController.ScaleFactor;

		Vector3 fromTargetPoint = this.CameraTransform.position - this.duelPosition;
		this.transform.rotation = Quaternion.LookRotation(fromTargetPoint);
	}

	private void UpdateScale()
	{
		float d = BattleFighterDuelCardController.ScaleFactor;
		float distance = Vector3.Distance(this.transform.position, this.CameraTransform.position);
		// Example: scale factor 1 at distance 1000 gives 0.001, below the 0.003 minimum, so d
		// becomes 3; at distance 10 it gives 0.1, above 0.05, so d becomes 0.5.
		float visibilitySinus = d / distance;

		if (visibilitySinus < this.RelativeVisibilityAngleSinusMin)
		{
			d = distance * this.RelativeVisibilityAngleSinusMin;
		}
		else if (visibilitySinus > this.RelativeVisibilityAngleSinusMax)
		{
			d = distance * this.RelativeVisibilityAngleSinusMax;
		}
		else
		{
			d = BattleFighterDuelCardController.ScaleFactor;
		}

		this.transform.localScale = new Vector3(d, d, d);
	}
}
