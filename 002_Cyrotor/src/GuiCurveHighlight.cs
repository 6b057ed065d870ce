/*
 * Tints the assigned curve primitive with the color that Apply picks.
 */
#region

using Cyrotor.Unity.Framework;

#endregion

public class GuiCurveHighlight : GuiHighlight
{
    protected override void SetColor(UnityEngine.Color color)
    {
        Curve.TintColor = color;
    }

    public AgePrimitiveCurve Curve;
}
