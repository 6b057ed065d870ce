/*
 * Shows which empire owns the marketplace, where it is and what tax rate it charges, and lets the
 * owning player edit and apply a new rate. Refresh reads the rate bounds, location and owner from
 * TradingManagementService.Target each time and shows either the read-only group or the owner's
 * edit group. The owner's edits live in taxRate, a pending fraction where -1 means it has not yet
 * been read from the service. It is set back to -1 on hide and after an apply, so the next Refresh
 * reloads it. The text field shows whole percents, and typed or stepped values are checked against
 * the service's minimum and maximum. The treasury is hooked while bound so that money changes mark
 * the panel dirty and the affordability of the change is checked again.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Base.Simulation.Game.Orders.GameClient;

public class MarketplaceTaxesPanel : MarketplaceBasePanel
{
    public AgeTransform NotOwnedGroup;
    public AgePrimitiveLabel NotOwnedOwnerNameLabel;
    public AgePrimitiveLabel NotOwnedLocationLabel;
    public AgeTransform NotOwnedLocationButton;
    public AgePrimitiveLabel NotOwnedTaxRateLabel;
    public AgeTooltip NotOwnedTaxRateTooltip;

    public AgeTransform OwnedGroup;
    public AgePrimitiveLabel OwnedLocationLabel;
    public AgeTransform OwnedLocationButton;
    public AgeTooltip OwnedTaxRateTooltip;
    public AgeControlTextField TaxRateTextField;
    public AgePrimitiveLabel ApplyTaxRateButtonLabel;
    public AgeTransform ApplyTaxRateButton;
    public AgeControlButton IncreaseTaxRateButton;
    public AgeControlButton DecreaseTaxRateButton;

    /// <summary>
    /// Set only through the DepartmentOfTheTreasury property, which moves the event handlers with
    /// it.
    /// </summary>
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private UnityEngine.Color defaultTaxRateLabelTintColor;
    private static readonly StaticString MarketplaceImprovementName = "StarSystemImprovementWonder3";

    private float minTaxRate;
    private float maxTaxRate;
    /// <summary>
    /// -1 is the sentinel for "no pending rate"; Refresh replaces it with the service's current
    /// rate.
    /// </summary>
    private float taxRate = -1f;

    public DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get { return this.departmentOfTheTreasury; }
        private set
        {
            // Handlers are detached before replacing, so rebinding does not subscribe twice and
            // setting null fully detaches.
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded -= DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }

            this.departmentOfTheTreasury = value;

            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded += DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }

    public string TaxRateToString
    {
        get
        {
            // Converts the fraction to whole percents, e.g. 0.15 gives 15.
            return Mathf.RoundToInt(taxRate * 100.0f).ToString();
        }
    }

    public override void Load()
    {
        base.Load();
        // Both groups get the same location tooltip naming the marketplace improvement.
        string tooltipLocation = Gui.Localize("%MarketplaceScreenLocationDescription", Gui.GetLocalizedTitle(MarketplaceImprovementName));
        NotOwnedLocationButton.AgeTooltip.Content = tooltipLocation;
        OwnedLocationButton.AgeTooltip.Content = tooltipLocation;
    }

    public override void Bind(MarketplacePanel marketplaceScreen, GuiEmpire inspectedGuiEmpire)
    {
        base.Bind(marketplaceScreen, inspectedGuiEmpire);

        // The treasury is looked up only when an empire is given.
        if (inspectedGuiEmpire != null)
        {
            this.DepartmentOfTheTreasury = inspectedGuiEmpire.Empire.GetAgency<DepartmentOfTheTreasury>();
            Gui.AssertNotNull(this.DepartmentOfTheTreasury);
        }
    }

    public override void Unbind()
    {
        base.Unbind();
        this.DepartmentOfTheTreasury = null;
    }

    protected override void Awake()
    {
        base.Awake();

        // Captured once so the normal tint can be restored after invalid input has been coloured.
        this.defaultTaxRateLabelTintColor = TaxRateTextField.Label.TintColor;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        // An edit not yet applied is dropped, so the next show starts from the service's rate.
        taxRate = -1f;
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Bounds are reread on every Refresh; IsTaxRateValid and the step buttons use these cached
        // values.
        minTaxRate = TradingManagementService.Target.MinimumOwnerTaxRate;
        maxTaxRate = TradingManagementService.Target.MaximumOwnerTaxRate;
        string taxRateDescription = Gui.Localize("%MarketplaceScreenTaxRateDescription", minTaxRate.ToString(0, true), maxTaxRate.ToString(0, true), TradingManagementService.Target.AbstractTaxRate.ToString(0, true));
        NotOwnedTaxRateTooltip.Content = taxRateDescription;
        OwnedTaxRateTooltip.Content = taxRateDescription;
        if (TradingManagementService.Target.Location.IsValid)
        {
            IPositioningService positioningService = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
            Gui.AssertNotNull(positioningService);
            GameNode gameNode = positioningService.GetGameNode(TradingManagementService.Target.Location);
            Gui.AssertNotNull(gameNode);
            // The location is named and its button enabled only when the player's exploration
            // value for the node is at least 2; otherwise a placeholder title is shown.
            if ((byte)gameNode.Exploration[Gui.PlayerEmpire] >= 2)
            {
                NotOwnedLocationLabel.Text = gameNode.LocalizedName;
                OwnedLocationLabel.Text = gameNode.LocalizedName;
                NotOwnedLocationButton.Enable = true;
                OwnedLocationButton.Enable = true;
            }
            else
            {
                NotOwnedLocationLabel.Text = "%MarketplaceScreenUnknownLocationTitle";
                OwnedLocationLabel.Text = "%MarketplaceScreenUnknownLocationTitle";
                NotOwnedLocationButton.Enable = false;
                OwnedLocationButton.Enable = false;
            }
        }
        else
        {
            NotOwnedLocationLabel.Text = "%MarketplaceScreenNoLocationTitle";
            OwnedLocationLabel.Text = "%MarketplaceScreenNoLocationTitle";
            NotOwnedLocationButton.Enable = false;
            OwnedLocationButton.Enable = false;
        }
        Empire owner = TradingManagementService.Target.Owner;
        float tax = TradingManagementService.Target.OwnerTaxRate;
        // Any empire other than the player, or no owner, gets the read-only view.
        if (owner != Gui.PlayerEmpire)
        {
            OwnedGroup.Visible = false;
            NotOwnedGroup.Visible = true;
            if (owner != null)
            {
                NotOwnedOwnerNameLabel.Text = Gui.GuiWrapperProviderService.GetGuiEmpire(owner).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
            }
            else
            {
                NotOwnedOwnerNameLabel.Text = "%MarketplaceScreenNoOwnerTitle";
            }
            NotOwnedTaxRateLabel.Text = tax.ToString(0, true);
        }
        else
        {
            OwnedGroup.Visible = true;
            NotOwnedGroup.Visible = false;
            // The pending rate is taken from the service only when it is the sentinel, so edits
            // survive refreshes triggered by treasury events.
            if (taxRate == -1f)
            {
                taxRate = tax;
                TaxRateTextField.ReplaceInputText(TaxRateToString);
            }
            TaxRateTextField.AgeTransform.Enable = true;
            float taxRateChangeCost = TradingManagementService.Target.GetTaxRateChangeCost(taxRate, Gui.PlayerEmpire);
            // The cost is passed negated, as an amount taken from the empire's money. It goes by
            // ref, so the label uses the untouched taxRateChangeCost.
            float withdrawal = -taxRateChangeCost;
            // Apply is enabled only if the cost is affordable, the rate differs from the current
            // one and is in range. For example, current 0.10 and pending 0.10 leaves it disabled.
            if (DepartmentOfTheTreasury.IsTransferOfResourcePossible(InspectedGuiEmpire.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref withdrawal))
            {
                ApplyTaxRateButton.Enable = (tax != taxRate) && IsTaxRateValid(taxRate);
                ApplyTaxRateButtonLabel.Text = Gui.Localize("%MarketplaceSetTaxRateButtonTitle", taxRateChangeCost.ToString(0, false));
            }
            else
            {
                ApplyTaxRateButton.Enable = false;
                // An unaffordable cost is shown in the warning colour and the button stays
                // disabled.
                ApplyTaxRateButtonLabel.Text = Gui.Localize("%MarketplaceSetTaxRateButtonTitle", Gui.ColorizeText(taxRateChangeCost.ToString(0, false), Gui.GetColor("UnaffordableCost", false)));
            }
        }
    }

    private Boolean IsTaxRateValid(float taxRate)
    {
        // Both bounds are inclusive.
        return ((taxRate >= minTaxRate) && (taxRate <= maxTaxRate));
    }
    private void OnChangeTaxRateCb()
    {
        // Warning tint and a disabled button are set first and are restored only when every check
        // below passes, so bad input stays marked.
        TaxRateTextField.Label.TintColor = Gui.GetColor("UnaffordableCost", false);
        ApplyTaxRateButton.Enable = false;
        if (TaxRateTextField.Label.Text.Trim().Length == 0)
        {
            return;
        }
        int textTaxRate;
        // Whole numbers only: "15" becomes 0.15, while "12.5" or "abc" fail and leave taxRate
        // unchanged.
        if (!Int32.TryParse(TaxRateTextField.Label.Text, out textTaxRate))
        {
            return;
        }
        float newTaxRate = (textTaxRate / 100.0f);
        if (!IsTaxRateValid(newTaxRate))
        {
            return;
        }
        this.taxRate = newTaxRate;
        TaxRateTextField.Label.TintColor = defaultTaxRateLabelTintColor;
        // Refreshes at once so the cost label and the apply button follow the new rate.
        RefreshNow();
    }

    private void OnTaxRateFocusGainCb()
    {
    }
    private void OnTaxRateFocusLostCb()
    {
        // Losing focus replaces whatever was typed with the pending rate and clears the warning
        // tint.
        TaxRateTextField.ReplaceInputText(TaxRateToString);
        TaxRateTextField.Label.TintColor = defaultTaxRateLabelTintColor;
        Dirty = true;
    }

    private void OnValidateTaxRateCb()
    {
    }

    private void OnApplyTaxRateButtonClickCb()
    {
        // Ownership is checked again because it may have changed since the last Refresh.
        if (TradingManagementService.Target.Owner != Gui.PlayerEmpire)
        {
            Gui.LogWarning("Cannot set tax value.");
            return;
        }
        Cyrotor.Unity.Game.Orders.Order order = new OrderSetMarketplaceTaxRate(Gui.PlayerEmpire.Index, this.taxRate);
        Gui.GetActivePlayerController().PostOrder(order);
        TaxRateTextField.AgeTransform.Enable = false;
        ApplyTaxRateButton.Enable = false;
        // The field and button stay disabled and the sentinel makes the next Refresh reload the
        // rate and re-enable the field.
        taxRate = -1f;
    }

    private void OnIncreaseTaxRateButtonClickCb()
    {
        // Steps one percentage point, clamped to the bounds; e.g. at a maximum of 0.20 the rate
        // stays 0.20. A rate still at -1 is clamped up to minTaxRate.
        taxRate = Mathf.Clamp(taxRate + 0.01f, minTaxRate, maxTaxRate);
        TaxRateTextField.ReplaceInputText(TaxRateToString);
        RefreshNow();
    }

    private void OnDecreaseTaxRateButtonClickCb()
    {
        taxRate = Mathf.Clamp(taxRate - 0.01f, minTaxRate, maxTaxRate);
        TaxRateTextField.ReplaceInputText(TaxRateToString);
        RefreshNow();
    }

    private void OnShowLocationButtonClickCb()
    {
        IPositioningService positioningService = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
        Gui.AssertNotNull(positioningService);
        GameNode gameNode = positioningService.GetGameNode(TradingManagementService.Target.Location);
        Gui.AssertNotNull(gameNode);
        // Moves the galaxy view to the marketplace node's position.
        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(gameNode.GalaxyPosition);
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Money changes only mark the panel dirty; the affordability check runs on the next
        // Refresh.
        Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        Dirty = true;
    }
}
