/*
 * Adds a background bar that fills the width left after the main bar and any visible positive diff
 * bar, with Spacing between each. It is hidden when no width remains. The diff is clamped first so
 * that value plus diff stays within the limits.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ProgressGaugeWithAdaptiveBackground : ProgressGauge
{
  public AgeTransform BackgroundGauge;

  public override void Refresh(float minimumLimit, float maximumLimit, float currentValue, float diffValue = 0f)
  {
    diffValue = Mathf.Clamp(diffValue, minimumLimit - currentValue, maximumLimit - currentValue);
    base.Refresh(minimumLimit, maximumLimit, currentValue, diffValue);
    this.RefreshBackgroundGauge();
  }

  private void RefreshBackgroundGauge()
  {
    // The background layout uses only X and Width, so it follows a horizontal gauge.
    if (this.PositiveDiffGauge.Visible)
    {
      this.BackgroundGauge.X = this.PositiveDiffGauge.X + this.PositiveDiffGauge.Width + this.Spacing;
      this.BackgroundGauge.Width = this.AgeTransform.Width - this.MainGauge.Width - this.PositiveDiffGauge.Width - 2f * this.Spacing;
    }
    else
    {
      this.BackgroundGauge.X = this.MainGauge.X + this.MainGauge.Width + this.Spacing;
      this.BackgroundGauge.Width = this.AgeTransform.Width - this.MainGauge.Width - this.Spacing;
    }
    this.BackgroundGauge.ComputeExtents(0f, 0f);
    // Extents are computed before visibility is read, and a zero or negative remaining width hides
    // the bar.
    this.BackgroundGauge.Visible = (this.BackgroundGauge.Width > 0f);
  }
}
