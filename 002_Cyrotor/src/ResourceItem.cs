/*
 * Shows one resource's icon, stock and net change in a row. The first Bind ties the row to a
 * GuiLocatedResource, makes it transparent when the resource does not exist for the player empire,
 * and otherwise calls Refresh and sets the tooltip. Refresh reads cached stock and net values and
 * feeds them to animated GuiValueField components when the labels have them, or formats text when
 * they do not. The second Bind shows a fixed amount and can mark it when withdrawing it is not
 * possible. Click handlers act only in god mode and post transfer orders for the player empire.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class ResourceItem : GuiBehaviour
{
    /// <summary>
    /// Bind sets this and Unbind clears it. Refresh and SetTooltipProperties read it without a null
    /// check, so they must only run while the row is bound.
    /// </summary>
    public GuiLocatedResource GuiLocatedResource { get; private set; }

    /// <summary>
    /// Looks up the GuiValueField on StockLabel lazily and caches it. A missing component leaves
    /// the cache null, so the lookup repeats on each access.
    /// </summary>
    private GuiValueField StockLabelGuiValueField
    {
        get
        {
            if (this.privateStockLabelGuiValueField == null)
            {
                this.privateStockLabelGuiValueField = this.StockLabel.GetComponent<GuiValueField>();
            }
            return this.privateStockLabelGuiValueField;
        }
    }

    /// <summary>
    /// Looks up NetLabel's GuiValueField the same lazy way as the stock field.
    /// </summary>
    private GuiValueField NetLabelGuiValueField
    {
        get
        {
            if (this.privateNetLabelGuiValueField == null)
            {
                this.privateNetLabelGuiValueField = this.NetLabel.GetComponent<GuiValueField>();
            }
            return this.privateNetLabelGuiValueField;
        }
    }

    public virtual void Bind(GuiLocatedResource guiLocatedResource, bool firstRefresh, bool usePlusForNet, bool showSmallValueDecimal = true)
    {
        this.GuiLocatedResource = guiLocatedResource;
        this.usePlusForNet = usePlusForNet;
        this.showSmallValueDecimal = showSmallValueDecimal;
        // The second argument is true outside god mode. A missing resource is hidden through Alpha
        // 0, and its tooltip target and context are cleared. It returns before Refresh, so its
        // labels keep their old text.
        if (!this.GuiLocatedResource.Exists(Gui.PlayerEmpire, !GodGalaxyCursor.IsGuiInGodMode()))
        {
            base.AgeTransform.Alpha = 0f;
            this.Tooltip.Target = null;
            this.Tooltip.Context = string.Empty;
            return;
        }
        base.AgeTransform.Alpha = 1f;
        if (this.StockLabelGuiValueField != null)
        {
            // SetStaticMode runs before Refresh assigns TargetValue, so the mode chosen by
            // firstRefresh applies to the value that Refresh sets.
            this.StockLabelGuiValueField.SetStaticMode(firstRefresh);
        }
        if (this.NetLabelGuiValueField != null)
        {
            this.NetLabelGuiValueField.SetStaticMode(firstRefresh);
        }
        this.IconImage.Image = this.GuiLocatedResource.GetImage(Gui.PlayerEmpire, Gui.ImageSize.Small);
        this.IconImage.TintColor = this.GuiLocatedResource.GetColor(Gui.PlayerEmpire);
        // Refresh relies on GuiLocatedResource, usePlusForNet and showSmallValueDecimal, which are
        // set at the top of this method.
        this.Refresh();
        this.SetTooltipProperties();
    }

    /// <summary>
    /// Unlike the first Bind, this one skips the Exists check, always makes the row opaque, clears
    /// NetLabel and leaves usePlusForNet unchanged.
    /// </summary>
    public void Bind(GuiLocatedResource guiLocatedResource, float amount, bool showAvailability, bool showSmallValueDecimal = true)
    {
        this.GuiLocatedResource = guiLocatedResource;
        this.showSmallValueDecimal = showSmallValueDecimal;
        base.AgeTransform.Alpha = 1f;
        this.IconImage.Image = this.GuiLocatedResource.GetImage(Gui.PlayerEmpire, Gui.ImageSize.Small);
        this.IconImage.TintColor = this.GuiLocatedResource.GetColor(Gui.PlayerEmpire);
        this.StockLabel.Text = Gui.FormatAmount(amount, true, true, false);
        if (this.NetLabel != null)
        {
            this.NetLabel.Text = string.Empty;
        }
        this.SetTooltipProperties();
        if (showAvailability)
        {
            // The test is a withdrawal of the shown amount. The call may change it through ref.
            // If the transfer is not possible, the stock text is wrapped in colour markup followed
            // by Gui.RevertString.
            float withdrawal = -amount;
            // IsTransferOfResourcePossible tests a withdrawal of the shown amount, so an amount of
            // 30 is tested as -30.
            if (!this.GuiLocatedResource.DepartmentOfTheTreasury.IsTransferOfResourcePossible(this.GuiLocatedResource.Location, this.GuiLocatedResource.Name, ref withdrawal))
            {
                AgePrimitiveLabel stockLabel = this.StockLabel;
                stockLabel.Text = string.Concat(new string[]
                {
                    "#E73C3C#",
                    stockLabel.Text,
                    Gui.RevertString
                });
            }
        }
    }

    public void Unbind()
    {
        this.Tooltip.ReleaseData();
        this.GuiLocatedResource = null;
        base.AgeTransform.Visible = false;
    }

    /// <summary>
    /// Stock and net come from the resource's cache, not from a new query. Each label takes one of
    /// three paths: its value field, formatted text for luxury or strategic resources, or plain
    /// formatted text.
    /// </summary>
    public void Refresh()
    {
        float stockValueFromCache = this.GuiLocatedResource.GetStockValueFromCache();
        float netValueFromCache = this.GuiLocatedResource.GetNetValueFromCache();
        if (this.StockLabelGuiValueField != null)
        {
            float flooredStock = stockValueFromCache;
            int chosenDecimals;
            // One decimal applies only when small decimals are enabled, the resource is luxury or
            // strategic, and the stock is below 10. For example, 7.46 gives one decimal, and 12
            // gives none.
            if (this.showSmallValueDecimal && (this.GuiLocatedResource.IsLuxury || this.GuiLocatedResource.IsStrategic) && stockValueFromCache < 10f)
            {
                chosenDecimals = 1;
            }
            else
            {
                chosenDecimals = 0;
            }
            int decimals = chosenDecimals;
            // This floors to that many decimals. With 1 decimal, 7.46 becomes 74.6, then 74, then 7.4.
            // Floor rounds negatives down, so -0.35 becomes -0.4.
            float scale = Mathf.Pow(10f, decimals);
            flooredStock *= Mathf.Pow(10f, decimals);
            flooredStock = Mathf.Floor(flooredStock);
            flooredStock /= scale;
            this.StockLabelGuiValueField.ValueDecimals = decimals;
            this.StockLabelGuiValueField.TargetValue = flooredStock;
        }
        else if (this.GuiLocatedResource.IsLuxury || this.GuiLocatedResource.IsStrategic)
        {
            // Without a value field, luxury and strategic stock is formatted with Rounding.None,
            // so it is not floored as on the value-field path.
            AgePrimitiveLabel stockLabel = this.StockLabel;
            float stockValue = stockValueFromCache;
            bool useSign = true;
            Gui.Rounding rounding = Gui.Rounding.None;
            bool usePlus = false;
            int stockDecimals;
            if (this.showSmallValueDecimal && stockValueFromCache < 10f)
            {
                stockDecimals = 1;
            }
            else
            {
                stockDecimals = 0;
            }
            stockLabel.Text = Gui.FormatAmount(stockValue, useSign, rounding, usePlus, stockDecimals);
        }
        else
        {
            // Other resources use the boolean FormatAmount overload with no decimal count.
            this.StockLabel.Text = Gui.FormatAmount(stockValueFromCache, true, true, false);
        }
        if (this.NetLabel != null)
        {
            // The net value field gets the raw cached value, with no decimals setting and no
            // flooring.
            if (this.NetLabelGuiValueField != null)
            {
                this.NetLabelGuiValueField.TargetValue = netValueFromCache;
            }
            else if (this.GuiLocatedResource.IsLuxury || this.GuiLocatedResource.IsStrategic)
            {
                AgePrimitiveLabel netLabel = this.NetLabel;
                float netValue = netValueFromCache;
                bool netUseSign = true;
                Gui.Rounding netRounding = Gui.Rounding.None;
                bool usePlus = this.usePlusForNet;
                int netDecimals;
                // The test is "below 10", not a magnitude, so every negative net gets one decimal.
                // A net of -25 shows a decimal, while +25 shows none.
                if (this.showSmallValueDecimal && netValueFromCache < 10f)
                {
                    netDecimals = 1;
                }
                else
                {
                    netDecimals = 0;
                }
                netLabel.Text = Gui.FormatAmount(netValue, netUseSign, netRounding, usePlus, netDecimals);
            }
            else
            {
                this.NetLabel.Text = Gui.FormatAmount(netValueFromCache, true, true, this.usePlusForNet);
            }
        }
    }

    /// <summary>
    /// A known resource gets a tooltip whose target is the resource and whose context is its
    /// location, anchored top-left with no anchor transform. An unknown one gets the generic
    /// unknown-luxury description, anchored bottom-right of this row.
    /// </summary>
    public virtual void SetTooltipProperties()
    {
        if (this.GuiLocatedResource.IsKnown(Gui.PlayerEmpire))
        {
            this.Tooltip.Class = this.GuiLocatedResource.TooltipClass;
            this.Tooltip.Target = this.GuiLocatedResource;
            this.Tooltip.Context = this.GuiLocatedResource.Location;
            this.Tooltip.Anchor = null;
            this.Tooltip.AnchorMode = AgeTooltipAnchorMode.TopLeft;
        }
        else
        {
            this.Tooltip.Class = string.Empty;
            this.Tooltip.Content = Gui.GetDescription(GuiResource.UnknownLuxuryName);
            this.Tooltip.Anchor = base.AgeTransform;
            this.Tooltip.AnchorMode = AgeTooltipAnchorMode.BottomRight;
        }
    }

    /// <summary>
    /// Posts a transfer of 10 of this resource for the player empire. It does nothing outside god
    /// mode or when the empire has no DepartmentOfTheTreasury.
    /// </summary>
    private void OnClickCb(GameObject obj = null)
    {
        if (!GodGalaxyCursor.IsGuiInGodMode())
        {
            return;
        }
        DepartmentOfTheTreasury departmentOfTheTreasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury == null)
        {
            return;
        }
        // Holding Left Control flips the sign, so a control-click posts -10, and a control
        // double-click posts -90.
        int sign = (!Input.GetKey(KeyCode.LeftControl)) ? 1 : -1;
        Order order = new OrderTransferResource(Gui.PlayerEmpire.Index, this.GuiLocatedResource.Name, 10f * sign);
        Gui.GetActivePlayerController().PostOrder(order);
    }

    /// <summary>
    /// Double-click posts a transfer of 90, with the same god-mode gate and Control sign rule, but
    /// with no treasury check.
    /// </summary>
    private void OnDoubleClickCb(GameObject obj = null)
    {
        if (!GodGalaxyCursor.IsGuiInGodMode())
        {
            return;
        }
        int sign = (!Input.GetKey(KeyCode.LeftControl)) ? 1 : -1;
        Order order = new OrderTransferResource(Gui.PlayerEmpire.Index, this.GuiLocatedResource.Name, 90f * sign);
        Gui.GetActivePlayerController().PostOrder(order);
    }

    /// <summary>
    /// Middle click withdraws at most 5. A stock of 3.2 posts -3.2, and a stock of 8 posts -5. A
    /// negative stock such as -2 posts +2.
    /// </summary>
    private void OnMiddleClickCb(GameObject obj = null)
    {
        if (!GodGalaxyCursor.IsGuiInGodMode())
        {
            return;
        }
        DepartmentOfTheTreasury departmentOfTheTreasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
        Gui.AssertNotNull(departmentOfTheTreasury);
        float stock;
        // The boolean result is ignored, and the order amount comes from the out value alone.
        departmentOfTheTreasury.TryGetResourceStockValue(Gui.PlayerEmpire, this.GuiLocatedResource.Name, out stock, false);
        if (stock < 5f)
        {
            Order order = new OrderTransferResource(Gui.PlayerEmpire.Index, this.GuiLocatedResource.Name, -stock);
            Gui.GetActivePlayerController().PostOrder(order);
        }
        else
        {
            Order maxWithdrawalOrder = new OrderTransferResource(Gui.PlayerEmpire.Index, this.GuiLocatedResource.Name, -5f);
            Gui.GetActivePlayerController().PostOrder(maxWithdrawalOrder);
        }
    }

    public AgePrimitiveImage IconImage;

    public AgePrimitiveLabel StockLabel;

    public AgePrimitiveLabel NetLabel;

    public AgeControlButton Button;

    public AgeTooltip Tooltip;

    private GuiValueField privateStockLabelGuiValueField;

    private GuiValueField privateNetLabelGuiValueField;

    /// <summary>
    /// Stored by the first Bind for Refresh to decide whether a positive net gets a plus sign.
    /// </summary>
    private bool usePlusForNet;

    /// <summary>
    /// Stored by both Bind overloads. Refresh uses it to allow one decimal for values below 10.
    /// </summary>
    private bool showSmallValueDecimal;
}
