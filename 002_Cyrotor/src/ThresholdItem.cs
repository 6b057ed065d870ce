/*
 * Draws where a value sits between two thresholds as a split progress bar ending in a circle, and
 * lists the provider's effects in the circle's tooltip. Bind computes a fill ratio and snaps it to
 * empty or to full when it lies within minRatio of either end. The circle stays dimmed until the
 * ratio reaches 1.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;
using System.Collections.Generic;
using EffectDescription = Cyrotor.Unity.Gui.SimulationEffect.EffectDescription;

public class ThresholdItem : GuiBehaviour
{
    public AgeTransform ProgressCurrent;
    public AgeTransform ProgressOverall;
    public AgeTransform Circle;
    public AgeTooltip CircleTooltip;
    public AgePrimitiveLabel ThresholdMaxValue;
    //ratio used to clamp progress bars on the extremes ex .15 will display as full (r - .15) and in those cases we display full ie both progress bars full
    public float minRatio = 0.0f;

    public void Bind(IDescriptorEffectProvider descriptorEffectProvider, float minThreshold, float maxThreshold, float currentValue, float circleSize)
    {
        Circle.Width = circleSize;
        Circle.Height = circleSize;

        Circle.PixelOffsetTop = -0.5f * circleSize;
        ProgressCurrent.PixelMarginRight = circleSize;
        ProgressOverall.PixelMarginRight = circleSize;

        ThresholdMaxValue.Text = maxThreshold.ToString();


        // A zero or reversed range leaves the ratio at 0, so the bar shows empty. For example, min
        // 10, max 30 and current 25 give (25-10)/(30-10) = 0.75.
        float ratio = 0;
        if (maxThreshold > minThreshold)
        {
            ratio = (currentValue - minThreshold) / (maxThreshold - minThreshold);
        }

        // if snapped left
        if (ratio <= minRatio)
        {
            ProgressCurrent.Visible        = false;
            ProgressOverall.Visible        = true;
            ProgressOverall.PercentLeft    = 0;
        }
        // if snapped right
        else if(ratio >= (1-minRatio))
        {
            ProgressCurrent.Visible        = true;
            ProgressOverall.Visible        = false; 
            ProgressCurrent.PercentRight   = 100; 
            ProgressCurrent.PixelOffsetRight = 0;
        }
        // normal display
        else
        {
            float percent = 100 * ratio;

            ProgressCurrent.Visible          = true;
            ProgressOverall.Visible          = true;
            // Leaves a small gap between the two bars, scaled by the UI upscale factor.
            ProgressCurrent.PixelOffsetRight = 2 * AgeUtils.CurrentUpscaleFactor();
            ProgressCurrent.PercentRight     = percent; 
            ProgressOverall.PercentLeft      = percent;
        }


        // Only a ratio of 1 or more makes the circle opaque, so a bar snapped to full at 0.9 still
        // has a dim circle.
        Circle.Alpha = ratio >= 1.0f ? 1.0f : 0.3f;

        this.CircleTooltip.ReleaseData();
        if (descriptorEffectProvider != null)
        {
            List<EffectDescription> effectDescriptions = new List<EffectDescription>();
            SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
            simulationEffectParser.ParseSimulationDescriptors(descriptorEffectProvider.GetDescriptors(), ref effectDescriptions, descriptorEffectProvider.DefaultClass);
            CircleTooltip.Content = string.Empty;
            foreach (var descriptionEffect in effectDescriptions)
            {
                // Effect descriptions are joined one per line, with a newline added only between
                // entries.
                if (!string.IsNullOrEmpty(CircleTooltip.Content))
                {
                    CircleTooltip.Content += "\n";
                }
                CircleTooltip.Content += descriptionEffect.ToString(); 
            }
        }
    }
}
