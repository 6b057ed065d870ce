/*
 * Shows a target's upkeep text and hides the panel when the target has no upkeep provider or its
 * total upkeep is below float.Epsilon, so zero or negative upkeep shows nothing.
 */
using UnityEngine;

public class PanelFeatureUpkeep : GuiPanelFeature
{
    public AgePrimitiveLabel UpkeepValue;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);

        if (target == null)
        {
            this.FailAndHide("Target is null.");
            return;
        }

        var provider = this.target as IUpkeepProvider;
        if (provider == null)
        {
            this.AgeTransform.Visible = false;
            return;
        }

        if (provider.UpkeepTotalValue < float.Epsilon)
        {
            this.AgeTransform.Visible = false;
            return;
        }

        this.UpkeepValue.Text = provider.Upkeep;
    }
}
