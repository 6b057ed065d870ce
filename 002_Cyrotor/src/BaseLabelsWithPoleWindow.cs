/*
 * Adds pole settings to the label window. Both the pole offset factor and the pole height are
 * multiplied by the current upscale factor before labels use them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public abstract class BaseLabelsWithPoleWindow : BaseLabelsWindow, ILabelsWithPolePanel, ILabelsPanel
{
    public float DockPoleBottomOffsetFactor;

    public float MaximumPoleHeight;

    public float RealDockPoleBottomOffsetFactor
    {
        get
        {
            return this.DockPoleBottomOffsetFactor * AgeUtils.CurrentUpscaleFactor();
        }
    }

    public float RealMaximumPoleHeight
    {
        get
        {
            return this.MaximumPoleHeight * AgeUtils.CurrentUpscaleFactor();
        }
    }
}
