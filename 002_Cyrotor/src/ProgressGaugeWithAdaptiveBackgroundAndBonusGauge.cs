/*
 * When bonusValue is positive, shows a bonus bar after the main fill. The positive diff bar and
 * the background are then pushed right by the bonus width plus Spacing, and the background shrinks
 * by the same amount. This runs after the base refresh because it moves bars placed there.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ProgressGaugeWithAdaptiveBackgroundAndBonusGauge : ProgressGaugeWithAdaptiveBackground
{
  public AgeTransform BonusGauge;

  public virtual void Refresh(float minimumLimit, float maximumLimit, float currentValue, float diffValue = 0f, float bonusValue = 0f)
  {
    base.Refresh(minimumLimit, maximumLimit, currentValue, diffValue);
    if (this.BonusGauge.Visible = (bonusValue > 0f))
    {
      this.BonusGauge.Width = GetDiffGaugeSize(minimumLimit, maximumLimit, bonusValue);
      // For example, width 200, range 0 to 100 and current 30 put the bonus bar at X = 60 +
      // Spacing.
      this.BonusGauge.X = GetDiffGaugeSize(minimumLimit, maximumLimit, currentValue) + Spacing;
      this.BonusGauge.ComputeExtents(0f, 0f);
      this.PositiveDiffGauge.X += this.BonusGauge.Width + Spacing;
      this.PositiveDiffGauge.ComputeExtents(0f, 0f);
      this.BackgroundGauge.X += this.BonusGauge.Width + Spacing;
      this.BackgroundGauge.Width -= this.BonusGauge.Width + Spacing;
      this.BackgroundGauge.ComputeExtents(0f, 0f);
    }
  }
}
