/*
 * Tints the assigned border image with the color that Apply picks.
 */
#region

using Cyrotor.Unity.Framework;

#endregion

public class GuiRectangularHighlight : GuiHighlight
{
    protected override void SetColor(UnityEngine.Color color)
    {
        Border.TintColor = color;
    }

    public AgePrimitiveImage Border;
}
