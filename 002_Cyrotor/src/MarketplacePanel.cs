/*
 * Hosts the marketplace view and coordinates its four item panels: salable items, taxes, exchange
 * information and buyable items. OnGameCreated takes weak references to the trading and end-turn
 * services, loads the panels and binds them to the player's empire; OnGameReleasing undoes this in
 * reverse. Refreshing is split in two. Dirty triggers a full refresh of the panels, while
 * DirtyInteraction is consumed in SpecificUpdate to re-evaluate whether the panel is enabled for
 * the current client state. Service and empire events only set these flags, so several events
 * before the next update lead to a single interaction refresh.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Input = Cyrotor.Unity.Input.Input;

public class MarketplacePanel : GuiPanel
{
    // Fields
    public MarketplaceSalableItemsPanel SalableItemsPanel;
    public MarketplaceTaxesPanel TaxesPanel;
    public MarketplaceExchangeInformationsPanel ExchangeInformationsPanel;
    public MarketplaceBuyableItemsPanel BuyableItemsPanel;
    public MarketplaceAdBanner AdsBanner;
    public MarketplaceEventsBanner EventsBanner;
    private GuiEmpire inspectedGuiEmpire;
    private Cyrotor.WeakReference<ITradingManagementService> tradingManagementService;
    private Cyrotor.WeakReference<IEndTurnService> endTurnService;
    private DepartmentOfCommerce departmentOfCommerce;
    public static readonly int TradableQuantityMinimum = 1;
    public static readonly int TradableQuantityMultiplierOnCtrlClick = 5;

    // Properties
    public bool DirtyInteraction { get; set; }

    public bool AllowInteraction
    {
        get
        {
            // True only while the current client state is reported ready; RefreshInteraction
            // copies this into the panel's Enable flag.
            return Gui.GuiGameWindowService.IsClientStateReady(Gui.GuiGameWindowService.CurrentGameClientStateType);
        }
    }

    private GuiEmpire InspectedGuiEmpire
    {
        get
        {
            return this.inspectedGuiEmpire;
        }
        set
        {
            // Hands the Refreshed subscription from the previous empire to the new one; null only
            // detaches.
            if (this.inspectedGuiEmpire != null)
                this.inspectedGuiEmpire.Empire.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.InspectedGuiEmpire_Refreshed);
            this.inspectedGuiEmpire = value;
            if (this.inspectedGuiEmpire == null)
                return;
            this.inspectedGuiEmpire.Empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.InspectedGuiEmpire_Refreshed);
        }
    }

    private Cyrotor.WeakReference<ITradingManagementService> TradingManagementService
    {
        get
        {
            return this.tradingManagementService;
        }
        set
        {
            // The three event subscriptions are removed only if the old service is still alive.
            // They are added only if the new reference is non-null and has a live target.
            if (this.tradingManagementService != null && this.tradingManagementService.Target != null)
            {
                this.tradingManagementService.Target.TradableCategoryUpdated -= new EventHandler<TradableCategoryUpdatedEventArgs>(this.TradingManagementService_TradableCategoryUpdated);
                this.tradingManagementService.Target.OwnerChanged -= new EventHandler<EventArgs>(this.TradingManagementService_OwnerChanged);
                this.tradingManagementService.Target.TaxValueChanged -= new EventHandler<EventArgs>(this.TradingManagementService_TaxValueChanged);
            }
            this.tradingManagementService = value;
            if (this.tradingManagementService == null || this.tradingManagementService.Target == null)
                return;
            this.tradingManagementService.Target.TradableCategoryUpdated += new EventHandler<TradableCategoryUpdatedEventArgs>(this.TradingManagementService_TradableCategoryUpdated);
            this.tradingManagementService.Target.OwnerChanged += new EventHandler<EventArgs>(this.TradingManagementService_OwnerChanged);
            this.tradingManagementService.Target.TaxValueChanged += new EventHandler<EventArgs>(this.TradingManagementService_TaxValueChanged);
        }
    }

    private Cyrotor.WeakReference<IEndTurnService> EndTurnService
    {
        get
        {
            return this.endTurnService;
        }
        set
        {
            if (this.endTurnService != null && this.endTurnService.Target != null)
                this.endTurnService.Target.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
            this.endTurnService = value;
            if (this.endTurnService == null || this.endTurnService.Target == null)
                return;
            this.endTurnService.Target.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
        }
    }

    private DepartmentOfCommerce DepartmentOfCommerce
    {
        get
        {
            return this.departmentOfCommerce;
        }
        set
        {
            this.departmentOfCommerce = value;
        }
    }

    // Methods
    public static int GetQuantityToAddFromClick(int totalStock)
    {
        // Control takes precedence over Shift. Control gives 1 x 5 = 5, Shift alone gives the
        // whole stock (12 for a stock of 12, 0 for an empty stock), and no modifier gives 1.
        int quantity = 1;
        if (Input.IsControlKeyDown())
            quantity *= MarketplacePanel.TradableQuantityMultiplierOnCtrlClick;
        else if (Input.IsShiftKeyDown())
            quantity *= totalStock;
        return quantity;
    }

    public bool IsAccessible(Empire empire, out List<FailureInfo> failureInfos)
    {
        // The list is always created, so callers get an empty list when access succeeds at once.
        failureInfos = new List<FailureInfo>();
        if (empire.HasAccessToMarketplace)
            return true;
        // Without direct marketplace access, one valid buyable section is enough. Each section is
        // validated for the player empire, and failure reasons accumulate in the shared list until
        // a section passes.
        foreach (IGuiTradableSection buyableTradableSection in this.BuyableItemsPanel.AvailableGuiTradableSections)
        {
            if (buyableTradableSection.IsValid(Gui.PlayerEmpire, failureInfos))
                return true;
        }
        return false;
    }

    public void OnGameCreated()
    {
        // Services are attached before the panels load, and the empire is bound last so the panels
        // are already loaded when they receive it.
        this.TradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();
        this.EndTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        this.SalableItemsPanel.Load();
        this.TaxesPanel.Load();
        this.ExchangeInformationsPanel.Load();
        this.BuyableItemsPanel.Load();
        this.BindGuiInspectedEmpire(Gui.PlayerEmpire);
    }

    public void OnGameReleasing()
    {
        // Teardown mirrors OnGameCreated: panels are unloaded, the empire is unbound, and the
        // service setters, given null, remove their event subscriptions.
        this.SalableItemsPanel.Unload();
        this.TaxesPanel.Unload();
        this.ExchangeInformationsPanel.Unload();
        this.BuyableItemsPanel.Unload();
        this.UnbindGuiInspectedEmpire();
        this.TradingManagementService = null;
        this.EndTurnService = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // The panels and the events banner are shown with this panel and hidden again in
        // OnEndHide.
        this.SalableItemsPanel.Show(true);
        this.TaxesPanel.Show(true);
        this.ExchangeInformationsPanel.Show(true);
        this.BuyableItemsPanel.Show(true);
        this.EventsBanner.Show(true);
        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialManagementService);
        // Registers this type's full name as a tutorial key while the panel is visible; OnEndHide
        // removes the same key.
        tutorialManagementService.AddKey(((StaticString)base.GetType().ToString()));
        this.Dirty = true;
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.EventsBanner.Hide(true);
        this.SalableItemsPanel.Hide(true);
        this.TaxesPanel.Hide(true);
        this.ExchangeInformationsPanel.Hide(true);
        this.BuyableItemsPanel.Hide(true);
        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialManagementService);
        tutorialManagementService.RemoveKey(((StaticString)base.GetType().ToString()));
    }

    protected override void Refresh()
    {
        base.Refresh();
        this.SalableItemsPanel.RefreshNow();
        this.TaxesPanel.RefreshNow();
        this.ExchangeInformationsPanel.RefreshNow();
        this.BuyableItemsPanel.RefreshNow();
        // After every full refresh, the interaction state is re-evaluated on the next
        // SpecificUpdate.
        this.DirtyInteraction = true;
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        if (!this.DirtyInteraction)
            return;
        // The flag is cleared before RefreshInteraction runs, so a flag set during that call
        // schedules another pass.
        this.DirtyInteraction = false;
        this.RefreshInteraction();
    }

    private void BindGuiInspectedEmpire(Empire empire)
    {
        // A null empire is logged as an error and leaves the panel fully unbound.
        if (empire == null)
        {
            Gui.LogError("Trying to bind a null empire in the Marketplace Screen.");
            this.UnbindGuiInspectedEmpire();
        }
        else
        {
            // The setter moves the Refreshed subscription to this empire; the panels are then
            // rebound without an unbind in between.
            this.InspectedGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
            Gui.AssertNotNull(this.InspectedGuiEmpire);
            // The empire is expected to own a DepartmentOfCommerce agency, which is asserted right
            // after lookup.
            this.DepartmentOfCommerce = this.InspectedGuiEmpire.Empire.GetAgency<DepartmentOfCommerce>();
            Gui.AssertNotNull(this.DepartmentOfCommerce);
            this.SalableItemsPanel.Bind(this, this.InspectedGuiEmpire);
            this.TaxesPanel.Bind(this, this.InspectedGuiEmpire);
            this.ExchangeInformationsPanel.Bind(this, this.InspectedGuiEmpire);
            this.BuyableItemsPanel.Bind(this, this.InspectedGuiEmpire);
        }
    }

    private void UnbindGuiInspectedEmpire()
    {
        this.InspectedGuiEmpire = null;
        this.DepartmentOfCommerce = null;
        this.SalableItemsPanel.Unbind();
        this.TaxesPanel.Unbind();
        this.ExchangeInformationsPanel.Unbind();
        this.BuyableItemsPanel.Unbind();
    }

    private void RefreshInteraction()
    {
        // Only the salable and buyable panels have interaction state to refresh; taxes and
        // exchange information are updated only through Refresh.
        this.AgeTransform.Enable = this.AllowInteraction;
        this.SalableItemsPanel.RefreshInteraction();
        this.BuyableItemsPanel.RefreshInteraction();
    }

    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        // A null player empire only unbinds, without setting either flag; a new empire is bound
        // and both flags are set.
        if (playerEmpire == null)
        {
            this.UnbindGuiInspectedEmpire();
        }
        else
        {
            this.BindGuiInspectedEmpire(playerEmpire);
            this.Dirty = true;
            this.DirtyInteraction = true;
        }
    }

    private void InspectedGuiEmpire_Refreshed(object sender)
    {
        // An empire refresh sets only DirtyInteraction, while the service events below set both
        // flags.
        this.DirtyInteraction = true;
    }

    private void TradingManagementService_TradableCategoryUpdated(object sender, TradableCategoryUpdatedEventArgs e)
    {
        this.Dirty = true;
        this.DirtyInteraction = true;
    }

    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        this.Dirty = true;
        this.DirtyInteraction = true;
    }

    private void TradingManagementService_OwnerChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
        this.DirtyInteraction = true;
    }

    private void TradingManagementService_TaxValueChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
        this.DirtyInteraction = true;
    }

    /// <summary>
    /// Names of the tradable categories, held as StaticString constants: luxury and strategic
    /// resources, heroes and ships.
    /// </summary>
    public static class TradableCategoryNames
    {
        // Fields
        public static readonly StaticString TradableCategoryResourceLuxury = (StaticString)"TradableCategoryResourceLuxury";
        public static readonly StaticString TradableCategoryResourceStrategic = (StaticString)"TradableCategoryResourceStrategic";
        public static readonly StaticString TradableCategoryHero = (StaticString)"TradableCategoryHero";
        public static readonly StaticString TradableCategoryShip = (StaticString)"TradableCategoryShip";
    }
}
