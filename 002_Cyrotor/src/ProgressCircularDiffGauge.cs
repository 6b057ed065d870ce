/*
 * Draws a circular gauge whose main sector shows where the current value sits between two limits.
 * A second sector just after the main arc's end (positive) or just before it (negative) shows a
 * pending change. Refresh sets MainGauge.MaxAngle first, and RefreshDiffGauge then builds the diff
 * sector from that angle, so the two calls must run in this order. AngularJitter leaves a gap
 * between the arcs.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ProgressCircularDiffGauge : ProgressCircularGauge
{
  public const float DiffGaugeMinimumSize = 2f;

  public AgePrimitiveSector PositiveDiffGauge;

  public AgePrimitiveSector NegativeDiffGauge;

  public void Refresh(float minimumLimit, float maximumLimit, float currentValue, float diffValue = 0f)
  {
    this.RefreshMainGauge(minimumLimit, maximumLimit, currentValue);
    this.RefreshDiffGauge(minimumLimit, maximumLimit, currentValue, diffValue);
  }

  protected virtual void RefreshDiffGauge(float minimumLimit, float maximumLimit, float currentValue, float diffValue)
  {
    if (this.PositiveDiffGauge == null || this.NegativeDiffGauge == null)
    {
      Gui.LogWarning("Expected PositiveDiffGauge & NegativeDiffGauge in ProgressGauge");
    }
    else if (diffValue == 0f)
    {
      this.PositiveDiffGauge.AgeTransform.Visible = false;
      this.NegativeDiffGauge.AgeTransform.Visible = false;
    }
    else if (currentValue <= minimumLimit && currentValue + diffValue < minimumLimit)
    {
      // Both the value and the value plus diff lie below the minimum, so only a fixed 2-degree
      // negative marker is drawn just before the main arc's end.
      this.PositiveDiffGauge.AgeTransform.Visible = false;
      this.NegativeDiffGauge.AgeTransform.Visible = true;
      this.NegativeDiffGauge.MaxAngle = this.MainGauge.MaxAngle - this.AngularJitter;
      this.NegativeDiffGauge.MinAngle = this.NegativeDiffGauge.MaxAngle - 2f;
    }
    else if (currentValue >= maximumLimit && currentValue + diffValue > maximumLimit)
    {
      // Both the value and the value plus diff exceed the maximum, so a fixed 2-degree positive
      // marker follows the main arc's end.
      this.PositiveDiffGauge.AgeTransform.Visible = true;
      this.NegativeDiffGauge.AgeTransform.Visible = false;
      this.PositiveDiffGauge.MinAngle = this.MainGauge.MaxAngle + this.AngularJitter;
      this.PositiveDiffGauge.MaxAngle = this.PositiveDiffGauge.MinAngle + 2f;
    }
    else
    {
      // When the value is out of range but the change crosses back over the limit, only the part
      // past that limit counts. For example, min 0, current -5 and diff 15 leave a diff of 10.
      if (currentValue < minimumLimit)
      {
        diffValue = currentValue + diffValue - minimumLimit;
      }
      else if (currentValue > maximumLimit)
      {
        diffValue = currentValue + diffValue - maximumLimit;
      }
      // Clamping keeps current plus diff inside the limits. For example, limits 0 to 100, current
      // 90 and diff 30 give 10. A diff that clamps to exactly 0 leaves both sectors' visibility
      // unchanged.
      diffValue = Mathf.Clamp(diffValue, minimumLimit - currentValue, maximumLimit - currentValue);
      if (diffValue > 0f)
      {
        this.PositiveDiffGauge.AgeTransform.Visible = true;
        this.NegativeDiffGauge.AgeTransform.Visible = false;
        this.PositiveDiffGauge.MinAngle = this.MainGauge.MaxAngle + this.AngularJitter;
        this.PositiveDiffGauge.MaxAngle = this.PositiveDiffGauge.MinAngle + this.GetDiffGaugeSize(minimumLimit, maximumLimit, diffValue);
      }
      else if (diffValue < 0f)
      {
        this.PositiveDiffGauge.AgeTransform.Visible = false;
        this.NegativeDiffGauge.AgeTransform.Visible = true;
        this.NegativeDiffGauge.MaxAngle = this.MainGauge.MaxAngle - this.AngularJitter;
        this.NegativeDiffGauge.MinAngle = this.NegativeDiffGauge.MaxAngle - this.GetDiffGaugeSize(minimumLimit, maximumLimit, diffValue);
      }
    }
  }

  protected float GetDiffGaugeSize(float minimumLimit, float maximumLimit, float diffValue)
  {
    // The diff becomes degrees as its share of the range times 360, with at least 2 degrees. For
    // example, range 0 to 200 and diff 10 give 18.
    float diffRatio = Mathf.Abs(diffValue) / (maximumLimit - minimumLimit);
    return Mathf.Max(360f * diffRatio, 2f);
  }

  protected virtual void RefreshMainGauge(float minimumLimit, float maximumLimit, float currentValue)
  {
    // For example, range 0 to 100 and value 25 give 90 degrees. Below 1 degree the sector is
    // hidden and its end angle is set to 0, which is where any diff sector then starts.
    float fillAngle = 360f * ((currentValue - minimumLimit) / (maximumLimit - minimumLimit));
    if (fillAngle >= 1f)
    {
      this.MainGauge.AgeTransform.Visible = true;
      this.MainGauge.MaxAngle = Mathf.Clamp(fillAngle, 0f, 360f);
    }
    else
    {
      this.MainGauge.AgeTransform.Visible = false;
      this.MainGauge.MaxAngle = 0f;
    }
  }
}
