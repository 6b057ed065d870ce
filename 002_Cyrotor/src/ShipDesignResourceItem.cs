/*
 * Shows one resource cost of a ship design: the amount as a label plus the resource icon, tint and
 * tooltip. RefreshCost resolves the resource through the GUI wrapper provider and falls back to a
 * texture and colour looked up by name when none exists. Clear releases the tooltip and hides the
 * item.
 */
#region

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

#endregion

public class ShipDesignResourceItem : GuiBehaviour
{
    #region Public Fields

    public AgePrimitiveImage ResourceIcon;
    public AgePrimitiveLabel StockLabel;
    public AgeTooltip Tooltip;

    #endregion

    #region Public Methods and Operators

    public void RefreshCost(StaticString resource, float cost, Empire empire)
    {
        // Released first so a resource with no GuiResource keeps no tooltip from the previous
        // cost.
        this.Tooltip.ReleaseData();
        this.StockLabel.Text = cost.ToString(0, false, false);
        GuiResource guiResource = Gui.GuiWrapperProviderService.GetGuiResource(resource);
        if (guiResource != null)
        {
            this.ResourceIcon.Image = guiResource.GetImage(Gui.ImageSize.Small);
            this.ResourceIcon.TintColor = guiResource.Color;
            // Strategic resources use the StrategicResourceBanner tooltip class; others use the
            // resource's own.
            this.Tooltip.Class = guiResource.ResourceType == ResourceDefinition.Type.Strategic ? "StrategicResourceBanner" : guiResource.TooltipClass;
            this.Tooltip.Context = empire;
            this.Tooltip.Target = guiResource;
            this.Tooltip.Content = guiResource.Title;
        }
        else
        {
            // Fallback: icon and tint still come from the resource name, but no tooltip is set.
            Gui.LogWarning("Could not find GuiResource for {0}", resource);
            this.ResourceIcon.Image = Gui.GetTexture(resource, Gui.ImageSize.Small);
            this.ResourceIcon.TintColor = Gui.GetColor(resource);
        }
    }

    #endregion

    public void Clear()
    {
        this.Tooltip.ReleaseData();
        this.AgeTransform.Visible = false;
    }
}
