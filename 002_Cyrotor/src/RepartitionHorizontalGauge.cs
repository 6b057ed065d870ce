using UnityEngine;

public class RepartitionHorizontalGauge : GuiBehaviour
{
    public AgeTransform LeftGauge;
    public AgeTransform RightGauge;
    public float MinimumAlpha = 0.5f;
    public float MaximumAlpha = 1f;

    public virtual void Refresh(float maximumValue, float leftValue, float rightValue)
    {
        if (maximumValue <= 0f || leftValue < 0f || rightValue < 0f)
        {
            LeftGauge.Visible = false;
            RightGauge.Visible = false;
            return;
        }
        LeftGauge.Visible = true;
        RightGauge.Visible = true;
        // Both bars grow outward from the 50% centre line. For example, with max 200 and left 50,
        // leftRatio is 0.25, the bar spans 37.5 to 50, and alpha is 0.625 with the default limits. A
        // zero value hides its bar.
        float leftRatio = leftValue / maximumValue;
        LeftGauge.PercentRight = 50f;
        LeftGauge.PercentLeft = 50f - 50f * leftRatio;
        LeftGauge.Alpha = MinimumAlpha + leftRatio * (MaximumAlpha - MinimumAlpha);
        LeftGauge.Visible = LeftGauge.PercentLeft != LeftGauge.PercentRight;
        float rightRatio = rightValue / maximumValue;
        RightGauge.PercentLeft = 50f;
        RightGauge.PercentRight = 50f + 50f * rightRatio;
        RightGauge.Alpha = MinimumAlpha + rightRatio * (MaximumAlpha - MinimumAlpha);
        RightGauge.Visible = RightGauge.PercentLeft != RightGauge.PercentRight;
    }
}
