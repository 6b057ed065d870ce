/*
 * Draws a signed value as a bar that grows from the gauge's centre toward one side. PositiveGauge
 * covers values above zero and NegativeGauge covers values below. The difference gauges are always
 * hidden.
 */
using UnityEngine;

public class BiDirectionalGauge : ProgressGauge
{
	public AgeTransform PositiveGauge;

	public AgeTransform NegativeGauge;

	protected override void RefreshDiffGauge(float minimumLimit, float maximumLimit, float currentValue, float diffValue)
	{
		if (PositiveDiffGauge != null)
		{
			PositiveDiffGauge.Visible = false;
		}
		if (NegativeDiffGauge != null)
		{
			NegativeDiffGauge.Visible = false;
		}
	}

	protected override void RefreshMainGauge(float minimumLimit, float maximumLimit, float currentValue)
	{
		// The clamped value is scaled by 100 and halved onto a 0 to 100 percent span centred on
		// 50. A value of 0.4 gives 40 and a positive edge at 70, while -0.4 gives a negative edge
		// at 30.
		float scaledValue = 100f * Mathf.Clamp(currentValue, minimumLimit, maximumLimit);
		// Values whose scaled magnitude is under 1, such as 0.005, collapse both bars to the 50
		// percent line and hide them.
		if (scaledValue >= 1f || scaledValue <= -1f)
		{
			if (scaledValue > 0f)
			{
				PositiveGauge.Visible = true;
				NegativeGauge.Visible = false;
				float positiveEdge = 50f + scaledValue * 0.5f;
				if (Vertical)
				{
					PositiveGauge.PercentTop = positiveEdge;
				}
				else
				{
					PositiveGauge.PercentRight = positiveEdge;
				}
				PositiveGauge.ComputeExtents();
			}
			else
			{
				PositiveGauge.Visible = false;
				NegativeGauge.Visible = true;
				float negativeEdge = 50f - Mathf.Abs(scaledValue) * 0.5f;
				if (Vertical)
				{
					NegativeGauge.PercentBottom = negativeEdge;
				}
				else
				{
					NegativeGauge.PercentLeft = negativeEdge;
				}
				NegativeGauge.ComputeExtents();
			}
		}
		else
		{
			if (Vertical)
			{
				PositiveGauge.PercentBottom = 50f;
				PositiveGauge.PercentTop = 50f;
				NegativeGauge.PercentBottom = 50f;
				NegativeGauge.PercentTop = 50f;
			}
			else
			{
				PositiveGauge.PercentLeft = 50f;
				PositiveGauge.PercentRight = 50f;
				NegativeGauge.PercentLeft = 50f;
				NegativeGauge.PercentRight = 50f;
			}
			PositiveGauge.ComputeExtents();
			PositiveGauge.Visible = false;
			NegativeGauge.ComputeExtents();
			NegativeGauge.Visible = false;
		}
	}
}
