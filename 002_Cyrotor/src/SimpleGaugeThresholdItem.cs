/*
 * Places one threshold marker on a simple gauge. Bind looks up a GuiElement named by the prefix
 * plus "SimpleGaugeThreshold", shows its medium icon and localized description when found, and
 * otherwise hides the icon and releases any child tooltip. The value positions the marker as a
 * left percentage or as an absolute X.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Gui;

#endregion

public class SimpleGaugeThresholdItem : GuiBehaviour
{
    #region Public Fields

    public AgePrimitiveImage SeparatorIcon;

    #endregion

    #region Public Methods and Operators

    public void Bind(float value, string prefix = "", bool usePercent = true)
    {
        // With the default empty prefix the key is just "SimpleGaugeThreshold".
        GuiElement simpleGaugeThresholdElement = Gui.GetGuiElement(prefix + "SimpleGaugeThreshold");
        AgeTooltip tooltip = this.AgeTransform.GetComponentInChildren<AgeTooltip>();

        if (simpleGaugeThresholdElement != null)
        {
            this.SeparatorIcon.Visible = true;
            this.SeparatorIcon.Image = Gui.GetTexture(simpleGaugeThresholdElement, Gui.ImageSize.Medium);

            // The tooltip is an optional child; an element without description leaves its content
            // unchanged.
            if (tooltip != null && string.IsNullOrEmpty(simpleGaugeThresholdElement.Description) == false)
            {
                tooltip.Content = Gui.Localize(simpleGaugeThresholdElement.Description);
            }
        }
        else
        {
            this.SeparatorIcon.Visible = false;

            if (tooltip != null)
            {
                tooltip.ReleaseData();
            }
        }

        // Example: value 25 gives PercentLeft 25 with usePercent, or X 25 without it.
        if (usePercent)
        {
            this.AgeTransform.PercentLeft = value;
        }
        else
        {
            this.AgeTransform.X = value;
        }
    }

    #endregion
}
