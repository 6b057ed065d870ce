/*
 * Lays out a two-sided bar for a negotiation window: a left fill up to the current value, a right
 * part for the rest, a diff segment for a pending change, a stripe for gifts and a sliding trend
 * marker. Bind stores the window that Refresh reads for both empires, their relation and the
 * contract, so Bind must come before Refresh. Refresh sets every segment in percent of the bar,
 * then shifts the segments for the stripe, then places the trend anchor from the diff segment's
 * final spot.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DualityGauge : GuiBehaviour
{
    /// <summary>
    /// Added to the diff segment's Width to set how far the trend anchor travels.
    /// </summary>
    public const float GaugeTrendModifierOffset = 7f;
    public AgeTransform LeftGauge;
    public AgeTransform RightGauge;
    public AgeTransform DiffGauge;
    public AgeTransform GaugeStripeMask;
    public AgePrimitiveImage GaugeStripeImage;
    public AgePrimitiveImage LeftGaugeImage;
    public AgePrimitiveImage RightGaugeImage;
    public AgePrimitiveImage DiffGaugeImage;
    public AgePrimitiveImage GaugeTrendImage;
    public AgeModifierAnchor GaugeTrendModifierAnchor;
    private NegotiationModalWindow parentNegotiationModalWindow;
    /// <summary>
    /// Color keys looked up with Gui.GetColor; the war-exhaust pair replaces the pressure pair when
    /// the empires are at war.
    /// </summary>
    private readonly string diffPressureGaugePositiveColor = "DiffPressurePositiveBlue";
    private readonly string diffPressureGaugeNegativeColor = "DiffPressureNegativeRed";
    private readonly string diffWarExhaustGaugePositiveColor = "DiffWarExhaustPositiveBlue";
    private readonly string diffWarExhaustGaugeNegativeColor = "DiffWarExhaustNegativeRed";

    public void Bind(NegotiationModalWindow negotiationModalWindow)
    {
        this.parentNegotiationModalWindow = negotiationModalWindow;
    }

    public void Unbind()
    {
        this.parentNegotiationModalWindow = null;
    }

    /// <summary>
    /// Values are fractions of the bar, multiplied by 100 for percent; minimumLimit is not read,
    /// and maximumLimit only sets a dead band of one percent of it.
    /// </summary>
    public virtual void Refresh(float minimumLimit, float maximumLimit, float currentValue, float diffValue = 0f, float stripeValue = 0f)
    {
        this.LeftGauge.PercentLeft = 0f;
        // A currentValue of 0.4 gives a left fill of 0 to 40 and a right part of 40 to 100; a part
        // with zero width is hidden.
        this.LeftGauge.PercentRight = Mathf.Min(100f, this.LeftGauge.PercentLeft + (100f * Mathf.Clamp01(currentValue)));
        this.LeftGauge.Visible = this.LeftGauge.PercentLeft != this.LeftGauge.PercentRight;
        this.RightGauge.PercentLeft = this.LeftGauge.PercentRight;
        this.RightGauge.PercentRight = 100f;
        this.RightGauge.Visible = this.RightGauge.PercentLeft != this.RightGauge.PercentRight;
        this.LeftGaugeImage.TintColor = DiplomacyScreen.GetPressureColor(this.parentNegotiationModalWindow.WatchingGuiEmpire, this.parentNegotiationModalWindow.InspectedGuiEmpire, true);
        this.RightGaugeImage.TintColor = DiplomacyScreen.GetPressureColor(this.parentNegotiationModalWindow.WatchingGuiEmpire, this.parentNegotiationModalWindow.InspectedGuiEmpire, false);
        bool isWarState = this.parentNegotiationModalWindow.WatchingGuiEmpire.GetRelationStateWith(this.parentNegotiationModalWindow.InspectedGuiEmpire).IsWarState;
        if (diffValue > (maximumLimit * 0.01f))
        {
            this.DiffGaugeImage.TintColor = isWarState ? Gui.GetColor(new StaticString(this.diffWarExhaustGaugePositiveColor), false) : Gui.GetColor(new StaticString(this.diffPressureGaugePositiveColor), false);
            // A gain grows right from the fill edge, so diffValue 0.1 gives 40 to 50.
            this.DiffGauge.PercentLeft = Mathf.Max(0f, this.LeftGauge.PercentRight);
            this.DiffGauge.PercentRight = Mathf.Min(100f, this.DiffGauge.PercentLeft + (100f * diffValue));
        }
        else if (diffValue < (-maximumLimit * 0.01f))
        {
            this.DiffGaugeImage.TintColor = isWarState ? Gui.GetColor(new StaticString(this.diffWarExhaustGaugeNegativeColor), false) : Gui.GetColor(new StaticString(this.diffPressureGaugeNegativeColor), false);
            // A loss grows left, back from the fill edge, so diffValue -0.1 gives 30 to 40.
            this.DiffGauge.PercentLeft = Mathf.Max(0f, this.RightGauge.PercentLeft - (100f * Mathf.Abs(diffValue)));
            this.DiffGauge.PercentRight = Mathf.Min(100f, this.LeftGauge.PercentRight);
        }
        else
        {
            // Inside the dead band the diff segment shrinks to zero width and turns fully
            // transparent.
            this.DiffGauge.PercentLeft = this.LeftGauge.PercentRight;
            this.DiffGauge.PercentRight = this.LeftGauge.PercentRight;
            this.DiffGaugeImage.TintColor = new Color(this.DiffGaugeImage.TintColor.r, this.DiffGaugeImage.TintColor.g, this.DiffGaugeImage.TintColor.b, 0f);
            this.RightGauge.PercentLeft = this.LeftGauge.PercentRight;
        }
        this.GaugeStripeMask.Visible = this.parentNegotiationModalWindow.CurrentContract.IsGift && stripeValue != 0f;
        this.DiffGauge.ComputeExtents(0f, 0f);
        float diffWidth = this.DiffGauge.PercentRight - this.DiffGauge.PercentLeft;
        if (this.GaugeStripeMask.Visible)
        {
            // The stripe starts where the diff segment did, and the fill is cut there. The diff
            // segment then moves past the stripe and keeps its width, so the gain case with
            // stripeValue 0.05 gives a stripe of 40 to 45 and a diff of 45 to 55.
            this.GaugeStripeMask.PercentLeft = this.DiffGauge.PercentLeft;
            if (diffValue < 0f)
            {
                // Capping at 50 minus the diff width keeps the moved loss segment ending by 50:
                // the loss case gives a stripe of 30 to 35 and a diff of 35 to 45.
                this.GaugeStripeMask.PercentRight = Mathf.Min((50f - diffWidth), this.GaugeStripeMask.PercentLeft + (100f * Mathf.Abs(stripeValue)));
                this.LeftGauge.PercentRight = this.DiffGauge.PercentLeft;
                this.RightGauge.PercentLeft = this.DiffGauge.PercentLeft;
            }
            else
            {
                this.GaugeStripeMask.PercentRight = Mathf.Min(50f, this.GaugeStripeMask.PercentLeft + (100f * Mathf.Abs(stripeValue)));
                this.LeftGauge.PercentRight = this.DiffGauge.PercentLeft;
                this.RightGauge.PercentLeft = this.LeftGauge.PercentRight;
            }
            this.DiffGauge.PercentLeft = this.GaugeStripeMask.PercentRight;
            this.DiffGauge.PercentRight = this.DiffGauge.PercentLeft + diffWidth;
            this.GaugeStripeImage.TintColor = this.LeftGaugeImage.TintColor;
        }
        // The marker also shows inside the dead band, where the diff segment has zero width.
        this.GaugeTrendImage.Visible = diffValue != 0f && !this.GaugeStripeMask.Visible;
        if (this.GaugeTrendImage.Visible)
        {
            // A gain puts the anchor just left of the diff start, moved back by its own width; a
            // loss puts it at the diff end.
            this.GaugeTrendModifierAnchor.AgeTransform.PercentLeft = (diffValue > 0f) ? this.DiffGauge.PercentLeft : this.DiffGauge.PercentRight;
            this.GaugeTrendModifierAnchor.AgeTransform.PixelOffsetLeft = (diffValue > 0f) ? -this.GaugeTrendModifierAnchor.AgeTransform.Width : 0f;
            this.GaugeTrendModifierAnchor.StartLeftOffset = this.GaugeTrendModifierAnchor.AgeTransform.PixelOffsetLeft;
            // A diff width of 40 gives a travel of 47, and the far end adds the anchor width.
            float trendTravel = this.DiffGauge.Width + DualityGauge.GaugeTrendModifierOffset;
            float trendFarEnd = (this.DiffGauge.Width + DualityGauge.GaugeTrendModifierOffset) + this.GaugeTrendModifierAnchor.AgeTransform.Width;
            this.GaugeTrendImage.TintColor = (diffValue > 0f) ? this.LeftGaugeImage.TintColor : this.RightGaugeImage.TintColor;
            // The end offsets take the sign of the change, so the marker slides right for a gain
            // and left for a loss.
            this.GaugeTrendModifierAnchor.EndLeftOffset = (diffValue > 0f) ? trendTravel : -trendTravel;
            this.GaugeTrendModifierAnchor.EndRightOffset = (diffValue > 0f) ? trendFarEnd : -trendFarEnd;
        }
    }
}
