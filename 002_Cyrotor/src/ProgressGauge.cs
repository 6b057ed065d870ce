/*
 * Draws a linear bar gauge, horizontal or vertical according to Vertical. MainGauge is filled
 * through percentage anchors, and two diff bars placed Spacing from its end show a pending
 * increase or decrease. RefreshMainGauge ends by recomputing MainGauge's extents, and
 * RefreshDiffGauge then reads MainGauge's Y and Right, so Refresh calls them in that order. Start
 * waits for each diff bar to report Initialized and then clears its four Attach flags.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ProgressGauge : Cyrotor.Unity.Framework.Behaviour
{
  public AgeTransform MainGauge;

  public AgeTransform PositiveDiffGauge;

  public AgeTransform NegativeDiffGauge;

  public bool Vertical;

  public float Spacing;


  /// <summary>
  /// The smallest length a shown diff bar gets: 2 multiplied by AgeUtils.CurrentUpscaleFactor(),
  /// read on every access.
  /// </summary>
  private float DiffGaugeMinimumSize
  {
    get
    {
      return 2f * AgeUtils.CurrentUpscaleFactor();
    }
  }

  public AgeTransform AgeTransform
  {
    get
    {
      // The component is fetched on first access and cached in privateAgeTransform; later reads
      // reuse it.
      if (privateAgeTransform == null)
      {
        privateAgeTransform = GetComponent<AgeTransform>();
        Gui.AssertNotNull(privateAgeTransform);
      }
      return privateAgeTransform;
    }
  }

  protected AgeTransform privateAgeTransform;

  public virtual void Refresh(float minimumLimit, float maximumLimit, float currentValue, float diffValue = 0f)
  {
    this.RefreshMainGauge(minimumLimit, maximumLimit, currentValue);
    this.RefreshDiffGauge(minimumLimit, maximumLimit, currentValue, diffValue);
  }

  protected override IEnumerator Start()
  {
    yield return base.Start();
    if (PositiveDiffGauge != null)
    {
      // Each yield of null waits one frame before checking Initialized again.
      while (!this.PositiveDiffGauge.Initialized)
      { 
        yield return null;
      }
      PositiveDiffGauge.AttachTop = false;
      PositiveDiffGauge.AttachBottom = false;
      PositiveDiffGauge.AttachLeft = false;
      PositiveDiffGauge.AttachRight = false;
    }
    if (NegativeDiffGauge != null)
    {
      while (!NegativeDiffGauge.Initialized)
      { 
        yield return null;
      }
      NegativeDiffGauge.AttachTop = false;
      NegativeDiffGauge.AttachBottom = false;
      NegativeDiffGauge.AttachLeft = false;
      NegativeDiffGauge.AttachRight = false;
    }
    yield break;
  }

  protected virtual void RefreshDiffGauge(float minimumLimit, float maximumLimit, float currentValue, float diffValue)
  {
    if (this.PositiveDiffGauge == null || this.NegativeDiffGauge == null)
    {
      Gui.LogWarning("Expected PositiveDiffGauge & NegativeDiffGauge in ProgressGauge");
    }
    else if (diffValue == 0f)
    {
      this.PositiveDiffGauge.Visible = false;
      this.NegativeDiffGauge.Visible = false;
    }
    else if (currentValue <= minimumLimit && currentValue + diffValue < minimumLimit)
    {
      // Both the value and the value plus diff lie below the minimum, so a minimum-size negative
      // bar is shown. Horizontally its right edge sits Spacing inside MainGauge.Right.
      this.PositiveDiffGauge.Visible = false;
      this.NegativeDiffGauge.Visible = true;
      if (this.Vertical)
      {
        this.NegativeDiffGauge.Height = this.DiffGaugeMinimumSize;
        this.NegativeDiffGauge.Y = this.MainGauge.Y + this.Spacing;
      }
      else
      {
        this.NegativeDiffGauge.Width = this.DiffGaugeMinimumSize;
        this.NegativeDiffGauge.Right = this.MainGauge.Right - this.Spacing;
      }
    }
    else if (currentValue >= maximumLimit && currentValue + diffValue > maximumLimit)
    {
      // Both the value and the value plus diff exceed the maximum, so a minimum-size positive bar
      // is placed Spacing beyond the main bar's end.
      this.PositiveDiffGauge.Visible = true;
      this.NegativeDiffGauge.Visible = false;
      if (this.Vertical)
      {
        this.PositiveDiffGauge.Height = this.DiffGaugeMinimumSize;
        this.PositiveDiffGauge.Bottom = this.MainGauge.Y - this.Spacing;
      }
      else
      {
        this.PositiveDiffGauge.Width = this.DiffGaugeMinimumSize;
        this.PositiveDiffGauge.X = this.MainGauge.Right + this.Spacing;
      }
    }
    else
    {
      // When the value is outside the limits, only the part of the change past the crossed limit
      // is kept. For example, max 100, current 110 and diff -30 give -20.
      if (currentValue < minimumLimit)
      {
        diffValue = currentValue + diffValue - minimumLimit;
      }
      else if (currentValue > maximumLimit)
      {
        diffValue = currentValue + diffValue - maximumLimit;
      }
      // Clamping keeps current plus diff within the limits. For example, limits 0 to 100, current
      // 95 and diff 20 give 5.
      diffValue = Mathf.Clamp(diffValue, minimumLimit - currentValue, maximumLimit - currentValue);
      if (diffValue > 0f)
      {
        // The positive bar starts Spacing after MainGauge.Right horizontally, or ends Spacing
        // before MainGauge.Y vertically.
        this.PositiveDiffGauge.Visible = true;
        this.NegativeDiffGauge.Visible = false;
        if (this.Vertical)
        {
          this.PositiveDiffGauge.Height = this.GetDiffGaugeSize(minimumLimit, maximumLimit, diffValue);
          this.PositiveDiffGauge.Bottom = this.MainGauge.Y - this.Spacing;
        }
        else
        {
          this.PositiveDiffGauge.Width = this.GetDiffGaugeSize(minimumLimit, maximumLimit, diffValue);
          this.PositiveDiffGauge.X = this.MainGauge.Right + this.Spacing;
        }
      }
      else if (diffValue < 0f)
      {
        // The negative bar ends Spacing inside MainGauge.Right horizontally, so it lies over the
        // end of the fill.
        this.PositiveDiffGauge.Visible = false;
        this.NegativeDiffGauge.Visible = true;
        if (this.Vertical)
        {
          this.NegativeDiffGauge.Height = this.GetDiffGaugeSize(minimumLimit, maximumLimit, diffValue);
          this.NegativeDiffGauge.Y = this.MainGauge.Y + this.Spacing;
        }
        else
        {
          this.NegativeDiffGauge.Width = this.GetDiffGaugeSize(minimumLimit, maximumLimit, diffValue);
          this.NegativeDiffGauge.Right = this.MainGauge.Right - this.Spacing;
        }
      }
    }
  }

  protected float GetDiffGaugeSize(float minimumLimit, float maximumLimit, float diffValue)
  {
    // The size is the diff's share of the range times this gauge's own width or height, with at
    // least DiffGaugeMinimumSize. For example, width 200, range 0 to 50 and diff 5 give 20.
    float diffRatio = Mathf.Abs(diffValue) / (maximumLimit - minimumLimit);
    if (this.Vertical)
    {
      return Mathf.Max(this.AgeTransform.Height * diffRatio, this.DiffGaugeMinimumSize);
    }
    return Mathf.Max(this.AgeTransform.Width * diffRatio, this.DiffGaugeMinimumSize);
  }

  protected virtual void RefreshMainGauge(float minimumLimit, float maximumLimit, float currentValue)
  {
    // For example, range 0 to 200 and value 50 give 25. Horizontally PercentRight becomes 25;
    // vertically PercentTop becomes 75.
    float fillPercent = 100f * ((currentValue - minimumLimit) / (maximumLimit - minimumLimit));
    if (fillPercent >= 1f)
    {
      this.MainGauge.Visible = true;
      if (this.Vertical)
      {
        this.MainGauge.PercentTop = 100f - Mathf.Clamp(fillPercent, 0f, 100f);
      }
      else
      {
        this.MainGauge.PercentRight = Mathf.Clamp(fillPercent, 0f, 100f);
      }
    }
    else
    {
      // Below 1 percent the bar is collapsed to zero length before being hidden.
      if (this.Vertical)
      {
        this.MainGauge.PercentTop = 100f;
      }
      else
      {
        this.MainGauge.PercentRight = 0f;
      }
      this.MainGauge.ComputeExtents(0f, 0f);
      this.MainGauge.Visible = false;
    }
    // Extents are recomputed after both branches, so MainGauge's Y and Right are current when
    // RefreshDiffGauge reads them.
    this.MainGauge.ComputeExtents(0f, 0f);
  }
}
