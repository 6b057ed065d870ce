/*
 * Shows the bound content string as a single label. It hides when the string is null or empty, and
 * otherwise fits the height to the content, keeping a captured minimum.
 */
using UnityEngine;

public class PanelFeatureSimple : GuiPanelFeature
{
    public AgePrimitiveLabel SimpleLabel;

    private bool initialized;

    public PanelFeatureSimple()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        // The first Bind records the transform's current height as the minimum.
        if (!this.initialized)
        {
            this.minimumHeight = base.AgeTransform.Height;
            this.initialized = true;
        }
        this.SimpleLabel.Text = this.content;
        if (string.IsNullOrEmpty(this.content))
        {
            base.AgeTransform.Visible = false;
        }
        else
        {
            base.AgeTransform.Visible = true;
            base.AgeTransform.FitToLastVisibleChildVertically();
            base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        // Scales the minimum and rounds it, so 20 at scale 1.5 becomes 30.
        this.minimumHeight = Mathf.Round(this.minimumHeight * scale);
    }
}
