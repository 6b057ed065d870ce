/*
 * Draws a line in the indented rendering mode, adding a Ratio that the shader reads from property
 * slot 3, after the base line's size and thickness.
 */
using UnityEngine;

/// <summary>
/// A line with an indent: Ratio (0 to 1) places the indent along the line.
/// </summary>
public class AgePrimitiveLineIndented : AgePrimitiveLine
{
    [SerializeField] private float ratio = 0.5f;

    [AgeModifierTarget]
    public float Ratio
    {
        get { return ratio; }
        set
        {
            // Clamping comes before the comparison, so 1.5 is stored as 1 and only dirties the
            // render data if the ratio was not already 1.
            value = Mathf.Clamp01(value);
            if (ratio != value)
            {
                ratio = value;
                DirtyRenderData = true;
            }
        }
    }

    protected override void UpdateQuadInfo()
    {
        base.UpdateQuadInfo();
        // This must follow the base call, which sets the plain Line mode.
        quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.LineIndented;
    }

    protected override void FillPropertyBlock()
    {
        // The base fills slots 0 to 2 with the size and thickness.
        base.FillPropertyBlock();
        propertyBlock.SetFloat(3, ratio);
    }
}
