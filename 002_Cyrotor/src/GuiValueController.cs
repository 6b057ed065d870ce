/*
 * Holds one float, starting at 1, and raises ValueChanged with the new value. The CurrentValue
 * setter raises it only on an actual change, while ForceValue raises it on every call.
 */
using UnityEngine;
using System;
using Cyrotor.Unity.Framework;
using Cyrotor;
using static Cyrotor.Extensions.FloatExtensions;

public class GuiValueController : GuiBehaviour
{
    private float currentValue = 1f;

    public event Action<float> ValueChanged = (float value) => { };

    [AgeModifierTarget]
    public float CurrentValue
    {
        get
        {
            return currentValue;
        }
        set
        {
            if (value != currentValue)
            {
                currentValue = value;
                if (this.ValueChanged != null)
                {
                    this.ValueChanged(currentValue);
                }
            }
        }
    }

    /// <summary>
    /// Unlike the setter, this raises ValueChanged even when the value equals the current one.
    /// </summary>
    public void ForceValue(float value)
    {
        currentValue = value;

        if (this.ValueChanged != null)
        {
            this.ValueChanged(currentValue);
        }
    }
}
