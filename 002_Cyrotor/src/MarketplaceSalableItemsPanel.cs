/*
 * Shows the items the inspected empire can sell on the marketplace and posts a sell order for the
 * selected resource. Load builds one section for each economy-screen section flagged as sellable
 * here, sorted by its Order, and opens the first tab. Each Refresh updates every section, drops
 * the selection once its quantity reaches zero, and enables the table only while some tab radio is
 * enabled. One item at a time is selected, and the selection, SelectedGuiTradable and
 * SelectedTradableQuantity are only changed together through the SelectedTradableItem setter.
 * Changing tab or unbinding clears the selection, and changing tab also destroys the table rows
 * until the next table refresh.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;
using UnityEngine;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using System.Linq;
using System;

public class MarketplaceSalableItemsPanel : MarketplaceTradableItemsPanel
{
    public Transform SalableItemPrefab;
    public AgeTransform SalableItemsTable;
    public AgeTransform BottomGroup;

    /// <summary>
    /// Backing field for SelectedTradableItem. Change it only through the property so that the row
    /// toggle, the quantity and SelectedGuiTradable stay in step.
    /// </summary>
    private ITradableItem privateSelectedTradableItem = null;

    protected override ITradableItem SelectedTradableItem
    {
        get
        {
            return this.privateSelectedTradableItem;
        }
        set
        {
            // Handle ITradableItem selection.
            if (this.privateSelectedTradableItem != value)
            {
                // Turns the previous row's toggle off so at most one row shows as selected.
                if (this.privateSelectedTradableItem != null)
                {
                    this.privateSelectedTradableItem.Toggle.State = false;
                }
                // Reset before the new item is stored, so a quantity chosen for one item never
                // carries over to another.
                this.SelectedTradableQuantity = 0;
                this.privateSelectedTradableItem = value;
                if (this.privateSelectedTradableItem != null)
                {
                    // Refresh, RefreshTradeButtons and OnSellCb read SelectedGuiTradable, not the
                    // item itself.
                    this.SelectedGuiTradable = this.privateSelectedTradableItem.GuiTradable;
                }
                else
                {
                    this.SelectedGuiTradable = null;
                }
            }
        }
    }

    public override void Load()
    {
        base.Load();
        BuildGuiTradableSections();
    }

    public override void Bind(MarketplacePanel marketplaceScreen, GuiEmpire inspectedGuiEmpire)
    {
        base.Bind(marketplaceScreen, inspectedGuiEmpire);
    }

    public override void Unbind()
    {
        base.Unbind();
        this.SelectedTradableItem = null;
        this.availableGuiTradableSections.Clear();
    }

    public override void OnClickTradableItem(ITradableItem item, int quantity)
    {
        // Selecting first means the setter's quantity reset, which happens only when the item
        // changes, is done before the base class handles the clicked quantity.
        this.SelectedTradableItem = item;
        base.OnClickTradableItem(item, quantity);
    }

    protected override void Refresh()
    {
        for (int i = 0, c = this.availableGuiTradableSections.Count; i < c; i++)
        {
            // Sections update their tradables before the selection is checked, so the check below
            // sees current quantities.
            this.availableGuiTradableSections[i].RefreshGuiTradables();
        }
        // A selected tradable whose quantity has dropped to zero is deselected before base.Refresh
        // redraws, so the trade button falls back to the nothing-selected state.
        if (this.SelectedGuiTradable != null && this.SelectedGuiTradable.Quantity == 0)
        {
            this.SelectedTradableItem = null;
        }
        base.Refresh();

        bool hasOneTabEnabled = false;
        foreach(MarketTabRadio menuItem in this.MarketTabRadiosTable.GetChildren<MarketTabRadio>(true))
        {
            if(menuItem.Toggle.Enable)
            {
                hasOneTabEnabled = true;
                break;
            }
        }
        // The table and the bottom group stay disabled when no tab radio is enabled.
        SalableItemsTable.Enable = hasOneTabEnabled;
        BottomGroup.Enable = hasOneTabEnabled;
    }

    protected override void BuildGuiTradableSections()
    {
        // Rebuilt from scratch, so repeated calls do not duplicate sections.
        this.availableGuiTradableSections.Clear();
        EconomyScreenGuiElement economyScreenGuiElement = Gui.GetGuiElement("EconomyScreen") as EconomyScreenGuiElement;
        Gui.AssertNotNull(economyScreenGuiElement);
        Gui.AssertNotNull(economyScreenGuiElement.Sections);
        for (int i = 0; i < economyScreenGuiElement.Sections.Length; i++)
        {
            TradableSectionGuiElement tradableSectionGuiElement = Gui.GetGuiElement(economyScreenGuiElement.Sections[i].SectionName) as TradableSectionGuiElement;
            // Sections that are not TradableSectionGuiElement or are not flagged for selling here
            // are skipped.
            if (tradableSectionGuiElement != null && tradableSectionGuiElement.CanSellInMarketplaceScreen)
            {
                TradableCategory category;
                if (!TradingManagementService.Target.TryGetTradableCategory(economyScreenGuiElement.Sections[i].CategoryName, out category))
                {
                    Gui.LogError("Could not retrieve TradableCategory '{0}'", new object[]
                    {
                        economyScreenGuiElement.Sections[i].CategoryName
                    });
                    // An unknown category stops the build: sections added so far stay unsorted and
                    // no tab is opened.
                    return;
                }
                this.availableGuiTradableSections.Add(new GuiSalableSection(category, economyScreenGuiElement.Sections[i].SectionName));
            }
        }
        // Sorted by Order ascending, so Orders 3, 1, 2 become 1, 2, 3. LINQ orderby is stable, so
        // equal Orders keep economy-screen order.
        this.availableGuiTradableSections = (from match in this.availableGuiTradableSections
                                             orderby match.TradableSectionGuiElement.Order
                                             select match).ToList<IGuiTradableSection>();
        this.OnTabChanged(0);
    }

    protected override void RefreshTradableItemsTable()
    {
        // With no current section, or one with no tradables, the table is hidden rather than left
        // with old rows.
        if (this.CurrentGuiTradableSection != null && this.CurrentGuiTradableSection.GuiTradables.Count > 0)
        {
            this.SalableItemsTable.Visible = true;
            // One row per tradable is reserved from the prefab, then each is bound through
            // BindTradableItem before layout.
            this.SalableItemsTable.ReserveChildren(this.CurrentGuiTradableSection.GuiTradables.Count, this.SalableItemPrefab, "SalableItem");
            this.SalableItemsTable.RefreshChildrenIList<IGuiTradable>(this.CurrentGuiTradableSection.GuiTradables, new AgeTransform.RefreshTableItem<IGuiTradable>(this.BindTradableItem));
            this.SalableItemsTable.ArrangeChildren(false);
        }
        else
        {
            this.SalableItemsTable.Visible = false;
        }
    }

    protected override void BindTradableItem(AgeTransform tableItem, IGuiTradable guiTradable, int index)
    {
        SalableItem salableItem = tableItem.GetComponent<SalableItem>();
        // Rows without a SalableItem component are left unbound.
        if (salableItem != null)
        {
            salableItem.Bind(this, guiTradable);
        }
    }

    protected override void RefreshTradeButtons()
    {
        // Marked dirty so the tooltip redraws with the content set below.
        this.TradeButton.AgeTransform.AgeTooltip.DirtyTarget = true;
        if (this.SelectedGuiTradable != null)
        {
            // While a sale is pending the button is disabled and the tooltip gives the failure
            // reason.
            if (this.TransactionInProgress)
            {
                this.TradeButton.Enable = false;
                string transactionInProgress = FailureFlags.TransactionInProgress;
                this.TradeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%MarketplaceScreenSellButtonDescription", transactionInProgress, null, null, null);
            }
            else
            {
                this.TradeButton.Enable = true;
                this.TradeButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%MarketplaceScreenSellButtonDescription");
            }
            // Total price of SelectedTradableQuantity units in empire money, prefixed by the money
            // symbol.
            this.TotalPriceLabel.Text = string.Format("{0} {1}", Gui.GetSymbolString(global::DepartmentOfTheTreasury.Resources.EmpireMoney, true, false), Gui.FormatAmount(this.SelectedGuiTradable.GetTotalPrice(this.SelectedTradableQuantity, global::DepartmentOfTheTreasury.Resources.EmpireMoney), true, false, false));
        }
        else
        {
            this.TradeButton.Enable = false;
            string noTradableSelected = FailureFlags.NoTradableSelected;
            this.TradeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%MarketplaceScreenSellButtonDescription", noTradableSelected, null, null, null);
            this.TotalPriceLabel.Text = "-";
        }
    }

    protected override void OnTabChanged(int tabIndex)
    {
        base.OnTabChanged(tabIndex);
        // Rows are destroyed and the selection cleared, so no row from the old tab stays selected.
        this.SelectedTradableItem = null;
        this.SalableItemsTable.DestroyAllChildren();
    }

    private void OnSellCb(GameObject obj)
    {
        // Only GuiSalableResource tradables are sold here; for any other selection a click does
        // nothing.
        if (this.SelectedGuiTradable != null && this.SelectedGuiTradable is GuiSalableResource)
        {
            GuiSalableResource guiSalableResource = (GuiSalableResource)this.SelectedGuiTradable;
            // The order carries the empire index, the resource name and the currently selected
            // quantity.
            Order order = new OrderSelloutTradableResource(this.InspectedGuiEmpire.Empire.Index, guiSalableResource.GuiResource.Name, this.SelectedTradableQuantity);
            Ticket ticket;
            this.InspectedGuiEmpire.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTransactionOrderCompleted));
            // RefreshTradeButtons keeps the trade button disabled while this flag is set.
            this.TransactionInProgress = true;
            this.MarketplaceScreen.DirtyInteraction = true;
            Gui.PlaySound(2996899324u);
        }
    }

    public static StaticString CurrencySelloutMarket = new StaticString("UserOptions/Gameplay/CurrencySelloutMarket");
}
