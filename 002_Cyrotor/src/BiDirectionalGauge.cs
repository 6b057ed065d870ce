using UnityEngine;

public class BiDirectionalGauge : ProgressGauge
{
	public AgeTransform PositiveGauge;

	public AgeTransform NegativeGauge;

	/// <summary>
	/// The diff gauges are always hidden for this gauge.
	/// </summary>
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
		// Values are scaled by 100 around a centre at 50. 0.4 becomes 40 and places the positive
		// edge at 70.
		float num = 100f * Mathf.Clamp(currentValue, minimumLimit, maximumLimit);
		// Magnitudes below 1 after scaling count as zero, so both bars collapse to the centre and
		// are hidden.
		if (num >= 1f || num <= -1f)
		{
			if (num > 0f)
			{
				PositiveGauge.Visible = true;
				NegativeGauge.Visible = false;
				float num2 = 50f + num * 0.5f;
				if (Vertical)
				{
					PositiveGauge.PercentTop = num2;
				}
				else
				{
					PositiveGauge.PercentRight = num2;
				}
				PositiveGauge.ComputeExtents();
			}
			else
			{
				PositiveGauge.Visible = false;
				NegativeGauge.Visible = true;
				// -0.4 becomes -40 and places the negative edge at 30.
				float num3 = 50f - Mathf.Abs(num) * 0.5f;
				if (Vertical)
				{
					NegativeGauge.PercentBottom = num3;
				}
				else
				{
					NegativeGauge.PercentLeft = num3;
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
