/*
 * Shows a star system's population growth state: a turn counter, the next population to change (as
 * an icon or as a signed symbol label) and a growth tooltip. Bind takes one of two branches on
 * PopulationTypesWhichShouldGrowCount; when it is positive, a GuiSystemGrowth built from the
 * system supplies the tooltip, the direction of the next change and the turn count. Otherwise the
 * tooltip gets a fixed localized text and the counter and next-population widgets are hidden.
 * Unbind releases the growth tooltip's data and should pair with each Bind.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class GrowthItem : GuiBehaviour
{
    public virtual void Bind(ColonizedStarSystem colonizedStarSystem)
    {
        // Zero (or fewer) population types that should grow takes the else branch, which clears
        // the tooltip target instead of building a GuiSystemGrowth.
        if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
        {
            GuiSystemGrowth guiSystemGrowth = new GuiSystemGrowth(colonizedStarSystem);
            this.SystemGrowthTooltip.Class = guiSystemGrowth.TooltipClass;
            this.SystemGrowthTooltip.Target = guiSystemGrowth;
            this.NextPopulationChange = guiSystemGrowth.NextChange;
            Population nextChangingPopulation = guiSystemGrowth.NextChangingPopulation;
            this.TurnsBeforeChange = guiSystemGrowth.TurnsBeforeChange;
            // A count of 0 is shown as 1; negative counts fall through to "--" below. For example,
            // 0 gives "1[turnColored]", 5 gives "5[turnColored]" and -1 gives "--[turnColored]".
            if (this.TurnsBeforeChange == 0)
            {
                this.TurnsBeforeChange = 1;
            }
            this.TurnsBeforeNextPop.Visible = true;
            this.TurnsBeforeNextPop.Text = ((this.TurnsBeforeChange >= 0) ? this.TurnsBeforeChange.ToString() : "--") + "[turnColored]";
            if (nextChangingPopulation != null)
            {
                GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(nextChangingPopulation.Affinity);
                // Reset so that, when neither icon nor label is assigned, no tooltip from an
                // earlier Bind is reused below.
                this.NextPopulationTooltip = null;
                // The icon takes precedence: when both widgets are assigned, only the icon is
                // filled and the label is left untouched.
                if (this.NextPopulationIcon != null)
                {
                    this.NextPopulationIcon.Visible = true;
                    this.NextPopulationIcon.Image = guiPopulationDefinition.GetImage(Gui.ImageSize.Small);
                    this.NextPopulationTooltip = this.NextPopulationIcon.AgeTransform.AgeTooltip;
                }
                else if (this.NextPopulationLabel != null)
                {
                    this.NextPopulationLabel.Visible = true;
                    if (this.NextPopulationChange == PopulationChange.Gain)
                    {
                        this.NextPopulationLabel.Text = "+" + guiPopulationDefinition.SymbolString;
                    }
                    else if (this.NextPopulationChange == PopulationChange.Loss)
                    {
                        this.NextPopulationLabel.Text = "-" + guiPopulationDefinition.SymbolString;
                    }
                    else if (this.NextPopulationChange == PopulationChange.None)
                    {
                        this.NextPopulationLabel.Text = string.Empty;
                    }
                    this.NextPopulationTooltip = this.NextPopulationLabel.AgeTransform.AgeTooltip;
                }
                if (this.NextPopulationTooltip != null)
                {
                    // Stays empty if NextPopulationChange matches none of the three cases, so
                    // Localize receives an empty key.
                    string strKey = string.Empty;
                    if (this.NextPopulationChange == PopulationChange.Gain)
                    {
                        strKey = "%StarSystemSideNextPopulationGainDescription";
                    }
                    else if (this.NextPopulationChange == PopulationChange.Loss)
                    {
                        strKey = "%StarSystemSideNextPopulationLossDescription";
                    }
                    else if (this.NextPopulationChange == PopulationChange.None)
                    {
                        strKey = "%StarSystemSideNextPopulationNoneDescription";
                    }
                    this.NextPopulationTooltip.Content = Gui.Localize(strKey, new object[]
                    {
                        guiPopulationDefinition.GetFullTitle(false, true)
                    });
                }
            }
            else if (this.NextPopulationIcon != null)
            {
                this.NextPopulationIcon.Visible = false;
            }
            else if (this.NextPopulationLabel != null)
            {
                this.NextPopulationLabel.Visible = false;
            }
        }
        else
        {
            // Class and Target are cleared so the tooltip shows only the plain Content string set
            // next.
            this.SystemGrowthTooltip.Class = string.Empty;
            this.SystemGrowthTooltip.Target = null;
            this.SystemGrowthTooltip.Content = Gui.Localize("%PanelFeatureGrowthNoPopulationTypesWhichShouldGrowDescription");
            this.TurnsBeforeNextPop.Visible = false;
            if (this.NextPopulationIcon != null)
            {
                this.NextPopulationIcon.Visible = false;
            }
            else if (this.NextPopulationLabel != null)
            {
                this.NextPopulationLabel.Visible = false;
            }
        }
    }
    public virtual void Unbind()
    {
        this.SystemGrowthTooltip.ReleaseData();
    }
    /// <summary>
    /// Gets min and max from the system's growth limits. Below the maximum population count, stock
    /// and net are the system's current growth stock and net growth. At or above it, stock is
    /// pinned to max and net to 0, e.g. limits 0..120 at full population yield stock 120 and net 0.
    /// </summary>
    protected virtual void GetGrowthValues(ColonizedStarSystem colonizedStarSystem, out float stock, out float net, out float min, out float max)
    {
        colonizedStarSystem.GetGrowthLimits(out min, out max);
        if (colonizedStarSystem.PopulationCount < colonizedStarSystem.MaximumPopulationCount)
        {
            stock = colonizedStarSystem.SystemGrowthStock;
            net = colonizedStarSystem.NetSystemGrowth;
        }
        else
        {
            stock = max;
            net = 0f;
        }
    }
    public PopulationChange NextPopulationChange
    {
        get;
        set;
    }
    public int TurnsBeforeChange
    {
        get;
        set;
    }
    /// <summary>
    /// Tooltip of whichever widget (icon or label) Bind last used for the next population; null
    /// when neither is assigned or there was no next changing population to describe.
    /// </summary>
    public AgeTooltip NextPopulationTooltip
    {
        get;
        private set;
    }
    public AgePrimitiveLabel TurnsBeforeNextPop;
    public AgeTooltip SystemGrowthTooltip;
    /// <summary>
    /// Optional: Bind checks this and NextPopulationLabel for null and uses the icon when both
    /// exist.
    /// </summary>
    public AgePrimitiveImage NextPopulationIcon;
    public AgePrimitiveLabel NextPopulationLabel;
}
