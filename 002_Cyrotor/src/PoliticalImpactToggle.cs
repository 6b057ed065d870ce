/*
 * Shows one politics as a toggle with its name, a support score and a vertical gauge. Bind sets
 * the name, tooltip and gauge colours once. Refresh updates the toggle state, score text and gauge
 * fill from a support fraction.
 */
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;

public class PoliticalImpactToggle : GuiBehaviour
{
    public AgeControlToggle Toggle;

    public AgePrimitiveLabel PoliticsName;

    public AgePrimitiveLabel PoliticsSensitivityScore;

    public PoliticsSensitivityGauge Gauge;

    public AgeTooltip Tooltip;

    public GuiPolitics GuiPolitics { get; set; }

    public void Bind(GuiPolitics guiPolitics)
    {
        this.GuiPolitics = guiPolitics;
        this.PoliticsName.Text = guiPolitics.Title;
        this.Tooltip.Class = guiPolitics.TooltipClass;
        this.Tooltip.Content = guiPolitics.Name;
        this.Tooltip.Target = guiPolitics;
        this.Tooltip.AnchorMode = AgeTooltipAnchorMode.TopLeft;
        this.Tooltip.Anchor = null;
        this.Tooltip.Context = Gui.PlayerEmpire;
        PoliticsSensitivityGauge gauge = this.Gauge;
        gauge.Gauge.TintColor = guiPolitics.Color;
        this.PoliticsSensitivityScore.TintColor = gauge.Gauge.TintColor;
        // The gauge icon is made fully transparent.
        gauge.Icon.AgeTransform.Alpha = 0f;
    }

    public void Refresh(float support, bool selected)
    {
        this.Toggle.State = selected;
        this.PoliticsSensitivityScore.Text = support.ToString(0, true, false);
        PoliticsSensitivityGauge gauge = this.Gauge;
        // The gauge image is first stretched to the widget's full height so that clipping alone
        // sets the fill.
        gauge.Gauge.AgeTransform.Height = gauge.AgeTransform.Height;
        // Support is a fraction; the clipper removes the top part. For example, support 0.25 gives
        // PercentTop 75, leaving the bottom quarter showing.
        gauge.Clipper.PercentTop = 100f * (1f - support);
    }

    public void Unbind()
    {
        this.GuiPolitics = null;
    }
}
