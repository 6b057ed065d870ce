/*
 * Moves a small tinted image through the corner points of a link path. Bind writes the angles as
 * keyframes into modifier item 0 and the radiuses into item 1. The two properties are marked as
 * modifier targets, and each setter calls PositionSpark to turn the polar pair into normalized
 * coordinates. Animate shows the image, starts the modifiers and schedules HideSpark, which hides
 * and resets everything after one second.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using System.Collections;
using UnityEngine;

public class TechnologyLinkSpark : GuiBehaviour
{
	public const float SparkNormalizedSize = 4f;

	public const float SparkDuration = 1f;

	public AgePrimitiveImage SparkImage;

	public AgeModifierSet SparkModifier;

	public GuiValueObserverMultiplier SparkMultiplier;

	private float currentSparkAngle;

	private float currentSparkRadius;

	private bool animating;

	[AgeModifierTarget]
	public float CurrentSparkAngle
	{
		get
		{
			return this.currentSparkAngle;
		}
		set
		{
			this.currentSparkAngle = value;
			this.PositionSpark();
		}
	}

	[AgeModifierTarget]
	public float CurrentSparkRadius
	{
		get
		{
			return this.currentSparkRadius;
		}
		set
		{
			this.currentSparkRadius = value;
			this.PositionSpark();
		}
	}

	public void Bind(Color color, float[] angles, float[] radiuses, GuiValueController zoomController)
	{
		this.SparkImage.TintColor = color;
		this.SparkMultiplier.Bind(zoomController);
		base.AgeTransform.Visible = false;
		this.SparkMultiplier.NormalizedWidth = 4f;
		this.SparkMultiplier.NormalizedHeight = 4f;
		// Writes one keyframe per waypoint, so radiuses must hold at least as many entries as
		// angles.
		for (int i = 0; i < angles.Length; i++)
		{
			this.SparkModifier.ModifierItems[0].SetValue(i, angles[i]);
			this.SparkModifier.ModifierItems[1].SetValue(i, radiuses[i]);
		}
		this.SparkModifier.ModifierItems[0].Duration = 1f;
		this.SparkModifier.ModifierItems[1].Duration = 1f;
		this.SparkModifier.ModifierItems[2].Duration = 1f;
		this.SparkModifier.ResetModifiers(true, false);
	}

	public void Unbind()
	{
		this.SparkMultiplier.Unbind();
	}

	public void Animate()
	{
		// The flag covers the time until HideSpark has reset the modifiers. A call in that window
		// neither restarts the run nor stacks a second coroutine.
		if (!this.SparkModifier.ModifiersRunning && !this.animating)
		{
			base.AgeTransform.Visible = true;
			this.SparkModifier.StartModifiers(true);
			this.animating = true;
			base.StartCoroutine(this.HideSpark(1f));
		}
	}

	private IEnumerator HideSpark(float duration)
	{
		yield return new WaitForSeconds(duration);
		base.AgeTransform.Visible = false;
		this.SparkModifier.ResetModifiers(true, true);
		this.animating = false;
		yield break;
	}

	private void PositionSpark()
	{
		float centerX = 340f;
		float centerY = 340f;
		// Angle 0 maps to the point directly above or below the center, depending on the screen's
		// Y direction, because the code uses 90 minus the angle and subtracts the Y term. For
		// example, angle 0 and radius 0.5 give x 340, y 170. After the offset of 2, which is half
		// of SparkNormalizedSize and centers the 4-wide image, they become 338 and 168.
		float f = Mathf.Deg2Rad * (90f - this.currentSparkAngle);
		float sparkX = centerX + this.currentSparkRadius * 680f * 0.5f * Mathf.Cos(f);
		float sparkY = centerY - this.currentSparkRadius * 680f * 0.5f * Mathf.Sin(f);
		sparkX -= 2f;
		sparkY -= 2f;
		this.SparkMultiplier.NormalizedX = sparkX;
		this.SparkMultiplier.NormalizedY = sparkY;
	}
}
