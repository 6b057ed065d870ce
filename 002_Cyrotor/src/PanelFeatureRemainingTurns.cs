/*
 * Base for panels that show a turn count. Bind rejects a null target or context and asks the
 * subclass for the count through GetRemainingTurns. It hides on a negative result, and otherwise
 * writes the formatted turns and resizes to fit.
 */
using UnityEngine;

public abstract class PanelFeatureRemainingTurns : GuiPanelFeature
{
    private static readonly string Format;

    public AgePrimitiveLabel RemainingTurnsLabel;

    static PanelFeatureRemainingTurns()
    {
        PanelFeatureRemainingTurns.Format = "{0} [turnColored]";
    }

    protected PanelFeatureRemainingTurns()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        if (context == null)
        {
            this.FailAndHide("Context is null.", new object[0]);
            return;
        }
        int remainingTurns = this.GetRemainingTurns(content, target, context);
        if (remainingTurns < 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        string str = ConstructionLine.FormatNumberOfTurns(remainingTurns);
        this.RemainingTurnsLabel.Text = string.Format(PanelFeatureRemainingTurns.Format, str);
        base.AgeTransform.FitToLastVisibleChildVertically();
        // Height never drops below minimumHeight after fitting to the last visible child.
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }

    /// <summary>
    /// Return a negative number to hide the panel; zero and above are displayed.
    /// </summary>
    protected abstract int GetRemainingTurns(string content, object target, object context);
}
