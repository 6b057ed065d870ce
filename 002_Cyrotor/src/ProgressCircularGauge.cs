/*
 * Draws a circular progress gauge as two sectors. MainGauge sweeps from 0 to the value's share of
 * 360 degrees, and BackgroundGauge covers the rest. AngularJitter is trimmed at the joins.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ProgressCircularGauge : Cyrotor.Unity.Framework.Behaviour
{
  public AgePrimitiveSector BackgroundGauge;

  public AgePrimitiveSector MainGauge;

  public float AngularJitter;

  public AgeTransform AgeTransform { get; private set; }

  public void Refresh(float currentValue, float maxValue)
  {
    float sweepAngle = 0f;
    // A zero maxValue leaves the sweep at 0, which hides the main sector. For example, 3 of 4
    // gives 270 degrees.
    if (maxValue != 0f)
    {
      sweepAngle = 360f * (currentValue / maxValue);
    }
    if (this.BackgroundGauge != null)
    {
      this.BackgroundGauge.AgeTransform.Visible = true;
      this.BackgroundGauge.MinAngle = sweepAngle + this.AngularJitter;
      this.BackgroundGauge.MaxAngle = 360f - this.AngularJitter;
    }
    if (this.MainGauge != null)
    {
      this.MainGauge.AgeTransform.Visible = (sweepAngle > 0f);
      this.MainGauge.MinAngle = this.AngularJitter;
      this.MainGauge.MaxAngle = sweepAngle - this.AngularJitter;
    }
  }

  protected override void Awake()
  {
    base.Awake();
    this.AgeTransform = base.GetComponent<AgeTransform>();
  }
}
