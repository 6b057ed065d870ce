/*
 * Shows an inspected empire's trading company slots in three stacked tables: active companies,
 * unused available slots, and locked slots with progress toward the next unlock.
 * BindInspectedEmpire subscribes to company-created and income events on the empire's
 * DepartmentOfCommerce. While the panel is shown, it also follows end-turn client state changes.
 * Each of these events marks the panel Dirty, and Refresh then recomputes the slot counts from
 * empire properties. An empire that cannot have trading companies gets a label instead, whose
 * tooltip names the required technology found in Load.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class TradeCompaniesPanel : GuiPanel
{
    public AgeTransform TradeCompanyLinesTablesTable;

    public Transform TradeCompanyLinePrefab;

    public AgeTransform TradeCompanyLinesTable;

    public Transform UnusedTradeCompanyLinePrefab;

    public AgeTransform UnusedTradeCompanyLinesTable;

    public Transform LockedTradeCompanyLinePrefab;

    public AgeTransform LockedTradeCompanyLinesTable;

    public AgePrimitiveLabel NoTradeCompaniesLabel;

    /// <summary>
    /// Set during the first Load, to StaticString.Empty when no technology carries the trading
    /// feature descriptor.
    /// </summary>
    private StaticString technologyName;

    private DepartmentOfCommerce departmentOfCommerce;

    /// <summary>
    /// Subscribed only between OnBeginShow and OnEndHide, so a hidden panel ignores client state
    /// changes.
    /// </summary>
    private IEndTurnService privateEndTurnService;

    public Empire InspectedEmpire { get; private set; }

    /// <summary>
    /// The setter detaches both commerce handlers from the previous department before attaching
    /// them to the new one, so only the bound empire's events mark the panel Dirty.
    /// </summary>
    private DepartmentOfCommerce DepartmentOfCommerce
    {
        get
        {
            return this.departmentOfCommerce;
        }
        set
        {
            if (this.departmentOfCommerce != null)
            {
                this.departmentOfCommerce.TradingCompanyCreated -= this.DepartmentOfCommerce_TradingCompanyCreated;
                this.departmentOfCommerce.TradingCompanyIncomeUpdated -= this.DepartmentOfCommerce_TradingCompanyIncomeUpdated;
            }
            this.departmentOfCommerce = value;
            if (this.departmentOfCommerce != null)
            {
                this.departmentOfCommerce.TradingCompanyCreated += this.DepartmentOfCommerce_TradingCompanyCreated;
                this.departmentOfCommerce.TradingCompanyIncomeUpdated += this.DepartmentOfCommerce_TradingCompanyIncomeUpdated;
            }
        }
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    public override void Load()
    {
        base.Load();
        // Because either branch sets the field to a non-null value, the database scan runs on the
        // first Load only.
        if (this.technologyName == null)
        {
            var db = Databases.GetDatabase<ScienceConstructibleElement>(true);
            // Picks the first science element with any descriptor whose name equals the trading
            // feature reference name.
            ScienceConstructibleElement scienceConstructibleElement = db.FirstOrDefault((ScienceConstructibleElement element) => element.GetDescriptors().Any((SimulationDescriptor descriptor) => descriptor.Name == global::DepartmentOfCommerce.TradingFeatureTechnologyReferenceName));
            if (scienceConstructibleElement != null)
            {
                this.technologyName = scienceConstructibleElement.Name;
            }
            else
            {
                this.technologyName = StaticString.Empty;
            }
        }
    }

    public void BindInspectedEmpire(Empire empire)
    {
        InspectedEmpire = empire;
        // GetAgency is called on the argument directly, so the empire must be non-null, and the
        // assert checks that the agency was found.
        this.DepartmentOfCommerce = InspectedEmpire.GetAgency<DepartmentOfCommerce>();
        Gui.AssertNotNull(this.departmentOfCommerce);
    }

    public void UnbindInspectedEmpire()
    {
        // Only active company lines are unbound here; unused and locked lines hold no company.
        var children = this.TradeCompanyLinesTable.GetChildren<TradeCompanyLine>(true);
        foreach (TradeCompanyLine tradeCompanyLine in children)
        {
            tradeCompanyLine.Unbind();
        }
        this.DepartmentOfCommerce = null;
        InspectedEmpire = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Subscribing on show and clearing on hide pairs the EndTurnService handler with
        // visibility.
        this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Dereferences InspectedEmpire, so BindInspectedEmpire must run before the panel
        // refreshes.
        if (InspectedEmpire.CanHaveTradingCompanies)
        {
            // Releases the current active and locked lines before the tables are reserved and
            // refilled below.
            this.PreRefresh();
            // availableHeadquarters is capped at maximumHeadquarters. For example, max 5, available 3
            // and 2 companies give 1 unused and 2 locked.
            int maximumHeadquarters = (int)InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
            var tradingCompanies = this.DepartmentOfCommerce.TradingCompanies;
            int availableHeadquarters = Mathf.Min((int)InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters), maximumHeadquarters);
            // Never negative, because availableHeadquarters was capped at the maximum by
            // Mathf.Min.
            int lockedSlotCount = maximumHeadquarters - availableHeadquarters;
            int unusedSlotCount = availableHeadquarters - tradingCompanies.Count;
            this.TradeCompanyLinesTable.Visible = true;
            this.UnusedTradeCompanyLinesTable.Visible = true;

            this.LockedTradeCompanyLinesTable.Visible = true;
            this.NoTradeCompaniesLabel.Visible = false;

            this.TradeCompanyLinesTable.Visible = (tradingCompanies.Count > 0);
            this.TradeCompanyLinesTable.ReserveChildren(tradingCompanies.Count, this.TradeCompanyLinePrefab, "TradeCompanyLine");
            this.TradeCompanyLinesTable.RefreshChildrenIList(tradingCompanies, RefreshActiveTradeCompanyLine);
            this.TradeCompanyLinesTable.ArrangeChildren(false);

            // unusedSlotCount is negative when the companies outnumber the available slots, and the table is
            // then hidden.
            this.UnusedTradeCompanyLinesTable.Visible = (unusedSlotCount > 0);
            this.UnusedTradeCompanyLinesTable.ReserveChildren(unusedSlotCount, this.UnusedTradeCompanyLinePrefab, "AvailableTradeCompanyLine");
            // Only the first unusedSlotCount reserved children are shown; any extra ones stay hidden.
            for (int i = 0; i < this.UnusedTradeCompanyLinesTable.Children.Count; i++)
            {
                this.UnusedTradeCompanyLinesTable.Children[i].Visible = (i < unusedSlotCount);
            }
            this.UnusedTradeCompanyLinesTable.ArrangeChildren(false);

            this.LockedTradeCompanyLinesTable.Visible = (lockedSlotCount > 0);
            if (this.LockedTradeCompanyLinesTable.Visible)
            {
                // Only the first locked slot gets a progress value; the others stay 0, and all
                // stay 0 when the threshold is not positive.
                float[] lockedSlotProgress = new float[lockedSlotCount];
                float incomeThreshold = InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeThreshold);
                if (incomeThreshold > 0f)
                {
                    var incomeAccumulator = InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator);
                    var previousIncomeThreshold = InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomePreviousThreshold);
                    // Progress is measured from the previous threshold. Example: previous 100,
                    // threshold 300, accumulator 250 gives 150 / 200 = 0.75.
                    lockedSlotProgress[0] = (incomeAccumulator - previousIncomeThreshold) / (incomeThreshold - previousIncomeThreshold);
                }
                this.LockedTradeCompanyLinesTable.ReserveChildren(lockedSlotCount, this.LockedTradeCompanyLinePrefab, "LockedTradeCompanyLine");
                // RefreshLockedTradeCompanyLine passes true only for index 0, the line that
                // carries the progress value.
                this.LockedTradeCompanyLinesTable.RefreshChildrenArray(lockedSlotProgress, RefreshLockedTradeCompanyLine);
                this.LockedTradeCompanyLinesTable.ArrangeChildren(false);
            }
            this.TradeCompanyLinesTablesTable.ArrangeChildren(false);
            // Lines stay disabled while the client state is not ready. The state-change handler
            // marks the panel Dirty on the main and finished-and-locked turn states, so this is
            // recomputed.
            this.TradeCompanyLinesTablesTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
        else
        {

            this.TradeCompanyLinesTable.Visible = false;
            this.UnusedTradeCompanyLinesTable.Visible = false;
            this.LockedTradeCompanyLinesTable.Visible = false;
            this.NoTradeCompaniesLabel.Visible = true;
            // The failure tooltip names technologyName, which is empty when Load found no matching
            // technology.
            this.NoTradeCompaniesLabel.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%EconomyNoTradeCompaniesDescription", (string)FailureFlags.MustHaveTechnology, this.technologyName, null, null);
        }
        // Height is refitted after the visibility changes above, so hidden tables take no space.
        this.AgeTransform.FitToLastVisibleChildVertically();
    }

    private void RefreshActiveTradeCompanyLine(AgeTransform tableItem, TradingCompany company, int index)
    {
        TradeCompanyLine component = tableItem.GetComponent<TradeCompanyLine>();
        if (component != null)
        {
            // Lines without a TradeCompanyLine component are skipped.
            component.Bind(company, InspectedEmpire);
        }
    }

    private void RefreshLockedTradeCompanyLine(AgeTransform tableItem, float percentage, int index)
    {
        TradeCompanyLockedLine component = tableItem.GetComponent<TradeCompanyLockedLine>();
        if (component != null)
        {
            component.Refresh(percentage, index == 0);
        }
    }

    private void PreRefresh()
    {
        foreach (AgeTransform age in this.TradeCompanyLinesTable.Children)
        {
            TradeCompanyLine component = age.GetComponent<TradeCompanyLine>();
            if (null != component)
            {
                component.Unbind();
            }
        }
        foreach (AgeTransform lockedLineTransform in this.LockedTradeCompanyLinesTable.Children)
        {
            TradeCompanyLockedLine lockedLine = lockedLineTransform.GetComponent<TradeCompanyLockedLine>();
            if (null != lockedLine)
            {
                // Each locked line is prepared for destruction before ReserveChildren reshapes the
                // locked table.
                lockedLine.PrepareDestruction();
            }
        }
    }

    /// <summary>
    /// God-mode debug action: the check reads InspectedEmpire while the unlock goes to
    /// Gui.PlayerEmpire's DepartmentOfScience, and the panel is then marked Dirty.
    /// </summary>
    private void OnPanelCb(GameObject gameObject = null)
    {
        if (!InspectedEmpire.CanHaveTradingCompanies && GodGalaxyCursor.IsGuiInGodMode())
        {
            DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
            departmentOfScience.UnlockTechnology((string)technologyName, false, false, false, false, true, false);
            this.Dirty = true;
        }
    }

    private void DepartmentOfCommerce_TradingCompanyCreated(object sender, TradingCompanyCreatedEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfCommerce_TradingCompanyIncomeUpdated(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only these two client states trigger a rebuild, which also refreshes the Enable state
        // computed in Refresh.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }
}
