/*
 * Shows one tradable item in the marketplace sell list and passes clicks on it to the owning
 * panel. Bind stores the panel and the IGuiTradable, shows quantity and icon, sets the tooltip,
 * and enables the cell only when the quantity reaches MarketplacePanel.TradableQuantityMinimum.
 * Left and middle clicks select the toggle and report the same click quantity to the panel,
 * positive for left and negated for middle. Unbind clears both references, so clicks need a bound
 * item.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SalableItem : GuiBehaviour, ITradableItem
{
    public IGuiTradable GuiTradable { get; set; }

    public AgeControlToggle Toggle
    {
        get
        {
            return this.SelectionToggle;
        }
    }

    /// <summary>
    /// The panel notified by the click handlers. Bind sets it and Unbind clears it.
    /// </summary>
    private MarketplaceSalableItemsPanel Client { get; set; }

    public void Bind(MarketplaceSalableItemsPanel client, IGuiTradable guiTradable)
    {
        this.Client = client;
        this.GuiTradable = guiTradable;
        this.StockLabel.Text = this.GuiTradable.Quantity.ToString();
        this.IconImage.Image = this.GuiTradable.GetImage(Gui.ImageSize.Small);
        this.IconImage.TintColor = this.GuiTradable.Color;
        this.SetTooltip();
        base.AgeTransform.Enable = (this.GuiTradable.Quantity >= MarketplacePanel.TradableQuantityMinimum);
    }

    public void Unbind()
    {
        this.Client = null;
        this.GuiTradable = null;
        base.AgeTransform.AgeTooltip.ReleaseData();
    }

    public void SetTooltip()
    {
        // Only GuiSalableResource items get a custom tooltip, and any other tradable has its
        // tooltip data released.
        if (this.GuiTradable is GuiSalableResource)
        {
            GuiSalableResource guiSalableResource = (GuiSalableResource)this.GuiTradable;
            // A resource unknown to the player empire shows the generic unknown-luxury
            // description, anchored bottom-right of this cell.
            if (guiSalableResource.GuiResource.IsKnown(Gui.PlayerEmpire))
            {
                base.AgeTransform.AgeTooltip.Class = guiSalableResource.TooltipClass;
                base.AgeTransform.AgeTooltip.Content = guiSalableResource.GuiResource.Name;
                base.AgeTransform.AgeTooltip.Target = guiSalableResource.GuiResource;
                base.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
                base.AgeTransform.AgeTooltip.Anchor = null;
                base.AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.TopLeft;
            }
            else
            {
                base.AgeTransform.AgeTooltip.Class = string.Empty;
                base.AgeTransform.AgeTooltip.Content = Gui.GetDescription(GuiResource.UnknownLuxuryName);
                base.AgeTransform.AgeTooltip.Anchor = base.AgeTransform;
                base.AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.BottomRight;
            }
        }
        else
        {
            base.AgeTransform.AgeTooltip.ReleaseData();
        }
    }

    private void OnClickCb(GameObject obj = null)
    {
        // The toggle is selected before the panel is notified, so the panel sees this item as
        // selected when it handles the click.
        this.Toggle.State = true;
        int quantityToAddFromClick = MarketplacePanel.GetQuantityToAddFromClick(this.GuiTradable.Quantity);
        this.Client.OnClickTradableItem(this, quantityToAddFromClick);
        Gui.PlaySound(2127285419u);
    }

    private void OnMiddleClickCb(GameObject obj = null)
    {
        this.Toggle.State = true;
        // If GetQuantityToAddFromClick returns 5 for the current quantity, a middle click sends
        // -5.
        int quantity = MarketplacePanel.GetQuantityToAddFromClick(this.GuiTradable.Quantity) * -1;
        this.Client.OnClickTradableItem(this, quantity);
        Gui.PlaySound(3153801772u);
    }

    public AgePrimitiveImage IconImage;

    public AgePrimitiveLabel StockLabel;

    public AgeControlToggle SelectionToggle;
}
