/*
 * Draws a horizontal gauge with a main bar and a diff bar that previews how a value will change.
 * SetBoundaries must run before RefreshContent, since the offsets divide by maxValue minus
 * minValue and equal bounds make that zero. Both values are clamped to the range. The main bar
 * spans from the anchor to the future value, and the diff bar covers the span between current and
 * future, hidden when they match.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GaugeWithDiff : GuiBehaviour
{
	public GaugeWithDiff()
	{
	}

	public AgePrimitiveImage CurrentGauge;

	public AgePrimitiveImage FutureDiffGauge;

	private float minValue;

	private float maxValue;

	private float anchorValue;

	public void SetBoundaries(float minValue, float maxValue, float anchorValue)
	{
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.anchorValue = anchorValue;
	}

	public void RefreshContent(float currentValue, float diffValue)
	{
		float futureValue = Mathf.Clamp(currentValue + diffValue, this.minValue, this.maxValue);
		currentValue = Mathf.Clamp(currentValue, this.minValue, this.maxValue);
		// The diff is recomputed after clamping. For example, with a range of 0 to 10, current 8
		// and diff 5, the future value clamps to 10 and the shown diff becomes 2.
		diffValue = futureValue - currentValue;
		this.FutureDiffGauge.AgeTransform.Visible = (diffValue != 0f);
		// A future value at or above the anchor draws the bar from the anchor rightward; one below
		// draws it from the future value up to the anchor.
		if (futureValue >= this.anchorValue)
		{
			this.CurrentGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(this.anchorValue);
			this.CurrentGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
			// With a zero diff, the diff bar keeps its previous offsets, which is harmless because
			// it was just hidden.
			if (diffValue > 0f)
			{
				this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(currentValue);
				this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
			}
			else if (diffValue < 0f)
			{
				this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
				this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(currentValue);
			}
		}
		else
		{
			this.CurrentGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(this.anchorValue);
			this.CurrentGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
			if (diffValue > 0f)
			{
				this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(currentValue);
				this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
			}
			else if (diffValue < 0f)
			{
				this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
				this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(currentValue);
			}
		}
	}

	private float ToOffsetLeft(float value)
	{
		// Example: with a range of 0 to 100, a width of 200 and a value of 25, the fraction is
		// 0.25, giving a left offset of 50. ToOffsetRight returns 150 for the same value, measured
		// from the right edge.
		float fraction = (value - this.minValue) / (this.maxValue - this.minValue);
		return base.AgeTransform.Width * fraction;
	}

	private float ToOffsetRight(float value)
	{
		float fraction = (value - this.minValue) / (this.maxValue - this.minValue);
		return base.AgeTransform.Width * (1f - fraction);
	}
}
