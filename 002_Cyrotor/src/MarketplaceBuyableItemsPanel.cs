/*
 * Lists what the inspected empire can buy on the marketplace, grouped into sections built from the
 * economy screen's section elements. The player picks an item, sees its price in dust or empire
 * points, and posts a buyout order. A line click goes through OnLineSelection and
 * OnClickTradableItem into SelectedTradableItem, which keeps the table's selected line, the base
 * SelectedGuiTradable and the history curves panel in step. Bind must run before any refresh
 * because it sets DepartmentOfTheInterior and picks a default ship spawn point; Unbind clears the
 * selection and the department again. Buying a ship needs a spawn point. Without a usable one, a
 * system selection window opens and its callback posts the order using the currency and tradable
 * UID stored beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class MarketplaceBuyableItemsPanel : MarketplaceTradableItemsPanel
{
    public static StaticString CurrencyBuyoutMarket = new StaticString("UserOptions/Gameplay/CurrencyBuyoutMarket");


    public TradableHistoryCurvesPanel TradableHistoryCurvesPanel;

    public AgeTransform SelectedBuyableNameGroup;

    public AgePrimitiveLabel SelectedBuyableNameLabel;

    public GuiTable BuyableItemsGuiTable;

    public AgePrimitiveLabel TotalDustPriceLabel;

    public AgeControlButton DustTradeButton;

    public AgePrimitiveLabel TotalEmpirePointPriceLabel;

    public AgeControlButton EmpirePointTradeButton;

    public AgeTransform ShipSpawnPointButtonGroup;

    public AgePrimitiveLabel ShipSpawnPointButtonLabel;

    /// <summary>
    /// Reused buffer for the table refresh, cleared and refilled on each RefreshTradableItemsTable
    /// call; it holds every tradable of the current section.
    /// </summary>
    private List<object> currentBuyablesObjectList = new List<object>();

    /// <summary>
    /// Reused buffer holding the subset of the current section's tradables whose Quantity is 0, so
    /// the table can show them disabled.
    /// </summary>
    private List<object> currentDisabledBuyablesObjectList = new List<object>();

    /// <summary>
    /// Width of the name group at upscale factor 1, captured in Load by dividing by the current
    /// factor. For example, 300 at factor 1.5 is stored as 200, and RefreshBottomGroup multiplies
    /// it back by whatever factor is current.
    /// </summary>
    private float baseBuyableNameWidth;

    private ITradableItem privateSelectedTradableItem;

    private DepartmentOfTheInterior privateDepartmentOfTheInterior;

    /// <summary>
    /// System where bought ships appear. Bind resets it when the inspected empire changes, and the
    /// collection-change handler clears it when that system is removed.
    /// </summary>
    private ColonizedStarSystem selectedShipSpawnPoint;

    /// <summary>
    /// Currency of a ship purchase that had to wait for a spawn point choice; it is set in OnBuy
    /// and read in OnSpawnPointSelectedWhenBuying.
    /// </summary>
    private StaticString selectedCurrency;

    /// <summary>
    /// UID of the tradable whose purchase is waiting for a spawn point choice; it is paired with
    /// selectedCurrency.
    /// </summary>
    private ulong selectedBuyableUID;

    /// <summary>
    /// The setter moves the collection-change subscription: it detaches from the previous
    /// department before storing the new one, so assigning null only unsubscribes.
    /// </summary>
    protected DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get
        {
            return this.privateDepartmentOfTheInterior;
        }
        set
        {
            if (this.privateDepartmentOfTheInterior != null)
            {
                this.privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            }
            this.privateDepartmentOfTheInterior = value;
            if (this.privateDepartmentOfTheInterior != null)
            {
                this.privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            }
        }
    }

    /// <summary>
    /// The setter acts only on a real change. It resets the chosen quantity to 0 first, then
    /// selects the matching table line (null when the item is not a GuiTableLine). It also mirrors
    /// the item's GuiTradable into the base class and tells the curves panel.
    /// </summary>
    protected override ITradableItem SelectedTradableItem
    {
        get
        {
            return this.privateSelectedTradableItem;
        }
        set
        {
            if (this.privateSelectedTradableItem != value)
            {
                base.SelectedTradableQuantity = 0;
                this.privateSelectedTradableItem = value;
                this.BuyableItemsGuiTable.SelectedLine = (this.privateSelectedTradableItem as GuiTableLine);
                if (this.privateSelectedTradableItem != null)
                {
                    base.SelectedGuiTradable = this.privateSelectedTradableItem.GuiTradable;
                }
                else
                {
                    base.SelectedGuiTradable = null;
                }
                this.TradableHistoryCurvesPanel.OnSelectedItemChanged();
            }
        }
    }

    /// <summary>
    /// Shows the selected item's title, and shows the spawn point button only for ships. When the
    /// button is visible, the name group gives up the button's width. Example: base 200 at factor
    /// 1.5 with a 100-wide button gives 300 - 100 = 200.
    /// </summary>
    protected override void RefreshBottomGroup()
    {
        base.RefreshBottomGroup();
        if (base.SelectedGuiTradable != null)
        {
            this.SelectedBuyableNameLabel.Text = base.SelectedGuiTradable.Title;
            if (base.SelectedGuiTradable is GuiBuyableShip)
            {
                this.ShipSpawnPointButtonGroup.Visible = true;
                if (this.selectedShipSpawnPoint != null)
                {
                    this.ShipSpawnPointButtonLabel.Text = this.selectedShipSpawnPoint.LocalizedName;
                }
                else
                {
                    // Localization key shown when no spawn point is chosen.
                    this.ShipSpawnPointButtonLabel.Text = "%MarketplaceNoSelectedShipSpawnPointTitle";
                }
            }
            else
            {
                this.ShipSpawnPointButtonGroup.Visible = false;
            }
        }
        else
        {
            this.SelectedBuyableNameLabel.Text = string.Empty;
            this.ShipSpawnPointButtonGroup.Visible = false;
        }
        if (this.ShipSpawnPointButtonGroup.Visible)
        {
            this.SelectedBuyableNameGroup.Width = this.baseBuyableNameWidth * AgeUtils.CurrentUpscaleFactor() - this.ShipSpawnPointButtonGroup.Width;
        }
        else
        {
            this.SelectedBuyableNameGroup.Width = this.baseBuyableNameWidth * AgeUtils.CurrentUpscaleFactor();
        }
    }

    /// <summary>
    /// Sections are built before the curves panel loads. The name width is read after base.Load, at
    /// the current upscale factor.
    /// </summary>
    public override void Load()
    {
        base.Load();
        this.BuildGuiTradableSections();
        this.TradableHistoryCurvesPanel.Load();
        this.baseBuyableNameWidth = this.SelectedBuyableNameGroup.Width / AgeUtils.CurrentUpscaleFactor();
    }

    public override void Unload()
    {
        base.Unload();
        this.TradableHistoryCurvesPanel.Unload();
        this.availableGuiTradableSections.Clear();
        this.BuyableItemsGuiTable.Unbind();
    }

    /// <summary>
    /// The department is taken from the newly inspected empire, so the star system subscription
    /// follows the inspected empire.
    /// </summary>
    public override void Bind(MarketplacePanel marketplaceScreen, GuiEmpire inspectedGuiEmpire)
    {
        base.Bind(marketplaceScreen, inspectedGuiEmpire);
        this.DepartmentOfTheInterior = base.InspectedGuiEmpire.Empire.GetAgency<DepartmentOfTheInterior>();
        Gui.AssertNotNull(base.DepartmentOfTheTreasury);
        this.TradableHistoryCurvesPanel.Bind(base.InspectedGuiEmpire, this.BuyableItemsGuiTable);
        // A previous spawn point is kept only if it still belongs to the newly inspected empire.
        // Otherwise the first colonized system is used, or null when the empire has none.
        if (this.selectedShipSpawnPoint == null || this.selectedShipSpawnPoint.Empire != inspectedGuiEmpire.Empire)
        {
            if (this.DepartmentOfTheInterior.ColonizedStarSystems.Count > 0)
            {
                this.selectedShipSpawnPoint = this.DepartmentOfTheInterior.ColonizedStarSystems[0];
            }
            else
            {
                this.selectedShipSpawnPoint = null;
            }
        }
    }

    public override void Unbind()
    {
        base.Unbind();
        this.TradableHistoryCurvesPanel.Unbind();
        // The selection is cleared through the property so the table line and curves panel are
        // reset too; the department is then set to null to unsubscribe.
        this.SelectedTradableItem = null;
        this.DepartmentOfTheInterior = null;
    }

    public override void OnClickTradableItem(ITradableItem item, int quantity)
    {
        // The selection is set before the base call, so base logic already sees the clicked item
        // as selected.
        this.SelectedTradableItem = item;
        base.OnClickTradableItem(item, quantity);
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.BuyableItemsGuiTable.BeginShow();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        this.BuyableItemsGuiTable.BeginHide();
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.BuyableItemsGuiTable.EndHide();
    }

    /// <summary>
    /// Each section's tradables are refreshed before the selection is checked against them. The
    /// refresh of the base class and the curves runs afterwards, on the final selection.
    /// </summary>
    protected override void Refresh()
    {
        for (int i = 0; i < this.availableGuiTradableSections.Count; i++)
        {
            this.availableGuiTradableSections[i].RefreshGuiTradables();
        }
        if (base.SelectedGuiTradable == null)
        {
            this.SelectedTradableItem = null;
        }
        // Drops the selection when its quantity reached 0 or when no tradable of the current
        // section has the same Name anymore.
        if (base.SelectedGuiTradable != null && (base.SelectedGuiTradable.Quantity == 0 || !base.CurrentGuiTradableSection.GuiTradables.Any((IGuiTradable match) => match.Name == base.SelectedGuiTradable.Name)))
        {
            this.SelectedTradableItem = null;
        }
        base.Refresh();
        this.TradableHistoryCurvesPanel.RefreshNow();
    }

    /// <summary>
    /// Rebuilds the section list from the EconomyScreen element, keeping only sections whose
    /// element exists and allows buying on this screen. A category that cannot be found is logged
    /// and the method stops there. The kept sections are sorted by their element's Order, and the
    /// first tab is opened.
    /// </summary>
    protected override void BuildGuiTradableSections()
    {
        this.availableGuiTradableSections.Clear();
        EconomyScreenGuiElement economyScreenGuiElement = Gui.GetGuiElement("EconomyScreen") as EconomyScreenGuiElement;
        Gui.AssertNotNull(economyScreenGuiElement);
        Gui.AssertNotNull(economyScreenGuiElement.Sections);
        for (int i = 0; i < economyScreenGuiElement.Sections.Length; i++)
        {
            TradableSectionGuiElement tradableSectionGuiElement = Gui.GetGuiElement(economyScreenGuiElement.Sections[i].SectionName) as TradableSectionGuiElement;
            if (!(tradableSectionGuiElement == null) && tradableSectionGuiElement.CanBuyInMarketplaceScreen)
            {
                TradableCategory tradableCategory;
                if (!TradingManagementService.Target.TryGetTradableCategory(economyScreenGuiElement.Sections[i].CategoryName, out tradableCategory))
                {
                    Gui.LogError("Could not retrieve TradableCategory '{0}'", new object[]
                    {
                        economyScreenGuiElement.Sections[i].CategoryName
                    });
                    return;
                }
                this.availableGuiTradableSections.Add(new GuiBuyableSection(tradableCategory, economyScreenGuiElement.Sections[i].SectionName));
            }
        }
        this.availableGuiTradableSections = (from match in this.availableGuiTradableSections
                                             orderby match.TradableSectionGuiElement.Order
                                             select match).ToList<IGuiTradableSection>();
        this.OnTabChanged(0);
    }

    /// <summary>
    /// Fills both buffers in one pass, then refreshes the table. If something is selected, the
    /// method looks for the line whose tradable has the same Name, because refreshing the table can
    /// replace line objects.
    /// </summary>
    protected override void RefreshTradableItemsTable()
    {
        if (base.CurrentGuiTradableSection != null)
        {
            this.currentBuyablesObjectList.Clear();
            this.currentDisabledBuyablesObjectList.Clear();
            using (IEnumerator<IGuiTradable> enumerator = base.CurrentGuiTradableSection.GuiTradables.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IGuiTradable guiTradable = enumerator.Current;
                    this.currentBuyablesObjectList.Add(guiTradable);
                    if (guiTradable.Quantity == 0)
                    {
                        this.currentDisabledBuyablesObjectList.Add(guiTradable);
                    }
                }
            }
            this.BuyableItemsGuiTable.Refresh(this.currentBuyablesObjectList, this.currentDisabledBuyablesObjectList, null);
            if (base.SelectedGuiTradable != null)
            {
                using (IEnumerator<GuiTableLineBuyable> lineEnumerator = this.BuyableItemsGuiTable.LinesTable.GetChildren<GuiTableLineBuyable>(true).GetEnumerator())
                {
                    while (lineEnumerator.MoveNext())
                    {
                        GuiTableLineBuyable guiTableLineBuyable = lineEnumerator.Current;
                        if (guiTableLineBuyable != null && guiTableLineBuyable.GuiTradable.Name == base.SelectedGuiTradable.Name)
                        {
                            // Assigns the backing field directly, not the property, so the chosen
                            // quantity is not reset and the curves panel is not told of a change.
                            this.privateSelectedTradableItem = guiTableLineBuyable;
                            this.BuyableItemsGuiTable.SelectedLine = guiTableLineBuyable;
                            break;
                        }
                    }
                    return;
                }
            }
        }
    }

    protected override void BindTradableItem(AgeTransform tableItem, IGuiTradable guiTradable, int index)
    {
    }

    /// <summary>
    /// Switching tabs clears the selection, then hides and unbinds the table before binding it to
    /// the new section's table element and showing it again; with no current section the table
    /// stays unbound.
    /// </summary>
    protected override void OnTabChanged(int tabIndex)
    {
        base.OnTabChanged(tabIndex);
        this.SelectedTradableItem = null;
        this.BuyableItemsGuiTable.EndHide();
        this.BuyableItemsGuiTable.Unbind();
        if (base.CurrentGuiTradableSection != null)
        {
            this.BuyableItemsGuiTable.Bind(base.gameObject, base.CurrentGuiTradableSection.TradableSectionGuiElement.TableGuiElement, true, true, true, false);
            this.BuyableItemsGuiTable.BeginShow();
        }
    }

    /// <summary>
    /// Once empire point buyout is unlocked, the single trade button is replaced by separate dust
    /// and empire-point buttons, each priced in its own currency. Otherwise only the base button is
    /// shown, priced in EmpireMoney.
    /// </summary>
    protected override void RefreshTradeButtons()
    {
        if (base.DepartmentOfTheTreasury.IsEmpirePointBuyoutUnlocked)
        {
            base.TradeButton.Visible = false;
            this.DustTradeButton.Visible = true;
            this.EmpirePointTradeButton.Visible = true;
            this.RefreshTradeButton(this.DustTradeButton, this.TotalDustPriceLabel, DepartmentOfTheTreasury.Resources.EmpireMoney);
            this.RefreshTradeButton(this.EmpirePointTradeButton, this.TotalEmpirePointPriceLabel, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint);
        }
        else
        {
            base.TradeButton.Visible = true;
            this.DustTradeButton.Visible = false;
            this.EmpirePointTradeButton.Visible = false;
            this.RefreshTradeButton(base.TradeButton, base.TotalPriceLabel, DepartmentOfTheTreasury.Resources.EmpireMoney);
        }
    }

    /// <summary>
    /// The label tint is reset to the normal color on every call, so an earlier "unaffordable" tint
    /// does not stick. The tooltip is marked dirty so new content shows.
    /// </summary>
    private void RefreshTradeButton(AgeControlButton button, AgePrimitiveLabel totalPriceLabel, StaticString currency)
    {
        button.AgeTransform.AgeTooltip.DirtyTarget = true;
        totalPriceLabel.TintColor = Gui.GetColor("ColorMiscInteractiveText", false);
        if (base.SelectedGuiTradable != null)
        {
            if (base.TransactionInProgress)
            {
                button.Enable = false;
                button.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%MarketplaceScreenBuyButtonDescription", FailureFlags.TransactionInProgress, null, null, null);
            }
            else
            {
                // The total is negated before the transfer check, which therefore asks whether
                // this amount can be taken from the empire. The amount is passed by ref, so the
                // failure tooltip shows its absolute value after the check.
                float amount = base.SelectedGuiTradable.GetTotalPrice(base.SelectedTradableQuantity, currency) * -1f;
                if (base.DepartmentOfTheTreasury.IsTransferOfResourcePossible(base.InspectedGuiEmpire.Empire, currency, ref amount))
                {
                    button.Enable = true;
                    button.AgeTransform.AgeTooltip.Content = Gui.Localize("%MarketplaceScreenBuyButtonDescription");
                }
                else
                {
                    button.Enable = false;
                    button.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%MarketplaceScreenBuyButtonDescription", FailureFlags.CannotAfford, Mathf.Abs(amount), null, null);
                    totalPriceLabel.TintColor = Gui.GetColor("UnaffordableCost", false);
                }
            }
            // The price label is written whatever the affordability result is, using the positive
            // total and the currency symbol.
            totalPriceLabel.Text = string.Format("{0} {1}", Gui.GetSymbolString(currency, true, false), Gui.FormatAmount(base.SelectedGuiTradable.GetTotalPrice(base.SelectedTradableQuantity, currency), true, false, false));
        }
        else
        {
            button.Enable = false;
            button.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%MarketplaceScreenBuyButtonDescription", FailureFlags.NoTradableSelected, null, null, null);
            totalPriceLabel.Text = "-";
        }
    }

    /// <summary>
    /// Lines that are not buyable lines are ignored. The quantity added comes from
    /// MarketplacePanel.GetQuantityToAddFromClick, based on how many units the line has available.
    /// </summary>
    private void OnLineSelection(GuiTableLine line)
    {
        GuiTableLineBuyable guiTableLineBuyable = line as GuiTableLineBuyable;
        if (guiTableLineBuyable != null)
        {
            int quantityToAddFromClick = MarketplacePanel.GetQuantityToAddFromClick(guiTableLineBuyable.GuiTradable.Quantity);
            this.OnClickTradableItem(guiTableLineBuyable, quantityToAddFromClick);
        }
    }

    private void OnLineDoubleClick(GuiTableLine line)
    {
    }

    /// <summary>
    /// Buy callback for the dust button and for the single button; it differs from
    /// OnBuyEmpirePointCb only in the currency passed.
    /// </summary>
    private void OnBuyCb(GameObject obj)
    {
        this.OnBuy(DepartmentOfTheTreasury.Resources.EmpireMoney);
        Gui.PlaySound(3487607754u);
    }

    private void OnBuyEmpirePointCb(GameObject obj)
    {
        this.OnBuy(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint);
        Gui.PlaySound(3487607754u);
    }

    /// <summary>
    /// Opens the system picker only to change the spawn point; OnSpawnPointSelected stores the
    /// choice without buying anything.
    /// </summary>
    private void OnSelectShipSpawnPointCb(GameObject obj)
    {
        SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
        window.ValidDelegate = new SystemSelectionModalWindow.ValidationDelegate(this.SpawnPointValidator);
        window.SelectDelegate = new SystemSelectionModalWindow.SelectionDelegate(this.OnSpawnPointSelected);
        window.Purpose = "TradableShipDestination";
        Gui.GuiService.ShowWindow(window, false);
    }

    /// <summary>
    /// The cast assumes the selected tradable is a GuiBuyable. Ships need a spawn point that is set
    /// and not destroyed, and their order carries that system's NodePosition; other buyables are
    /// ordered without a position.
    /// </summary>
    private void OnBuy(StaticString currency)
    {
        if (base.SelectedGuiTradable != null)
        {
            GuiBuyable guiBuyable = (GuiBuyable)base.SelectedGuiTradable;
            OrderBuyoutTradable order;
            if (guiBuyable is GuiBuyableShip)
            {
                if (this.selectedShipSpawnPoint != null && !this.selectedShipSpawnPoint.Destroyed)
                {
                    order = new OrderBuyoutTradable(base.InspectedGuiEmpire.Empire.Index, guiBuyable.Tradable.UID, base.SelectedTradableQuantity, currency, this.selectedShipSpawnPoint.NodePosition);
                }
                else
                {
                    // When there is no usable spawn point, the purchase is postponed. The picker
                    // opens, currency and UID are stored, and the method returns without posting,
                    // so TransactionInProgress stays false.
                    SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
                    window.ValidDelegate = new SystemSelectionModalWindow.ValidationDelegate(this.SpawnPointValidator);
                    window.SelectDelegate = new SystemSelectionModalWindow.SelectionDelegate(this.OnSpawnPointSelectedWhenBuying);
                    window.Purpose = "TradableShipDestination";
                    Gui.GuiService.ShowWindow(window, false);
                    this.selectedCurrency = currency;
                    this.selectedBuyableUID = guiBuyable.Tradable.UID;
                    return;
                }
            }
            else
            {
                order = new OrderBuyoutTradable(base.InspectedGuiEmpire.Empire.Index, guiBuyable.Tradable.UID, base.SelectedTradableQuantity, currency);
            }
            Ticket ticket;
            // The order completes through OnTransactionOrderCompleted. Setting
            // TransactionInProgress makes RefreshTradeButton disable the buy buttons until then,
            // and DirtyInteraction asks the screen to update its interaction state.
            base.InspectedGuiEmpire.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTransactionOrderCompleted));
            base.TransactionInProgress = true;
            base.MarketplaceScreen.DirtyInteraction = true;
        }
    }

    /// <summary>
    /// Only systems in the Colony state are accepted. The failure key is built from the flag's
    /// name, and an empty description means the system is valid.
    /// </summary>
    private bool SpawnPointValidator(ColonizedStarSystem starSystem, out string failureDescription)
    {
        if (starSystem.State != StarSystemState.Colony)
        {
            failureDescription = "%Failure" + FailureFlags.StarSystemStateIsntColony + "Description";
        }
        else
        {
            failureDescription = string.Empty;
        }
        return failureDescription == string.Empty;
    }

    private void OnSpawnPointSelected(ColonizedStarSystem colonizedStarSystem)
    {
        this.selectedShipSpawnPoint = colonizedStarSystem;
        // Marks the panel dirty so the spawn point label is redrawn.
        this.Dirty = true;
    }

    /// <summary>
    /// Stores the picked system, then posts the postponed order. It uses the saved UID and
    /// currency, and the SelectedTradableQuantity at the time of the pick.
    /// </summary>
    private void OnSpawnPointSelectedWhenBuying(ColonizedStarSystem colonizedStarSystem)
    {
        this.OnSpawnPointSelected(colonizedStarSystem);
        OrderBuyoutTradable order = new OrderBuyoutTradable(base.InspectedGuiEmpire.Empire.Index, this.selectedBuyableUID, base.SelectedTradableQuantity, this.selectedCurrency, this.selectedShipSpawnPoint.NodePosition);
        Ticket ticket;
        base.InspectedGuiEmpire.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTransactionOrderCompleted));
        base.TransactionInProgress = true;
        base.MarketplaceScreen.DirtyInteraction = true;
    }

    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // Only a removal of the currently chosen system clears it; other changes to the collection
        // leave the choice alone.
        if (e.Action == System.ComponentModel.CollectionChangeAction.Remove && e.Element == this.selectedShipSpawnPoint)
        {
            this.selectedShipSpawnPoint = null;
            this.Dirty = true;
        }
    }
}
