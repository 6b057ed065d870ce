/*
 * Shows the inspected empire's money, manpower and empire points, each with its per-turn change,
 * plus the research at the head of the queue and a buyout button for it. BindInspectedEmpire
 * stores the empire and its departments through property setters that move event subscriptions.
 * Each subscribed event only sets Dirty, and the base panel then calls Refresh. Refresh fills the
 * three resource labels through public static helpers, then redraws the research area, either
 * directly or through the tutorial disabler's callback. Load must run before Refresh, because the
 * tooltip property objects and the technology screen reference are created there.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using StaticString = Cyrotor.StaticString;

/// <summary>
/// Resource labels can carry a GuiValueField component; when they do, values are pushed to it
/// instead of being written as text.
/// </summary>
public class EmpireBanner : GuiPanel
{
    #region member variables
    public AgePrimitiveLabel MoneyLabel;
    public AgePrimitiveLabel ManpowerLabel;
    public AgePrimitiveLabel EmpirePointLabel;
    public AgeTransform ResearchGroup;
    public AgePrimitiveLabel ResearchLabel;
    public AgeModifierSet ResearchBlink;
    public AgeControlButton ResearchButton;
    public BuyoutButton BuyoutButton;
    public GuiTutorialDisablerTarget ResearchGroupDisabler;
    public AgeTransform ResearchTooltipAnchor;

    /// <summary>
    /// Assign only through InspectedEmpire, so that the Refreshed subscription always follows the
    /// current empire.
    /// </summary>
    private Empire privateInspectedEmpire = null;
    private DepartmentOfTheTreasury privateDepartmentOfTheTreasury = null;
    private DepartmentOfEducation privateDepartmentOfEducation = null;
    private DepartmentOfScience privateDepartmentOfScience = null;
    private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs = null;

    private TechnologyScreen technologyScreen = null;
    /// <summary>
    /// Set to true on every InspectedEmpire assignment and cleared at the end of Refresh, so only
    /// the first Refresh after a rebind passes true to the label helpers.
    /// </summary>
    private bool firstRefresh;
    /// <summary>
    /// Both strings are rewritten by LayoutResearchLine on every call; researchString receives the
    /// out result of TruncateStringWithSuffix.
    /// </summary>
    private string turnString = string.Empty;
    private string researchString = string.Empty;
    /// <summary>
    /// Reused list that RefreshBuyout clears on each call; only its first entry decides how the
    /// buyout button looks.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
    /// <summary>
    /// Created in Load; each pairs a per-turn property with its stock property and becomes the
    /// tooltip target for its label.
    /// </summary>
    private GuiSimulationProperty guiSimPropertyNetEmpireMoney;
    private GuiSimulationProperty guiSimPropertyEmpireManpower;
    private GuiSimulationProperty guiSimPropertyNetEmpirePoint;
    #endregion

    #region properties
    /// <summary>
    /// The setter detaches from the old empire before replacing it, so a previously inspected
    /// empire can no longer mark this panel dirty; it resets firstRefresh even when the new value
    /// is null.
    /// </summary>
    public Empire InspectedEmpire
    {
        get
        {
            return this.privateInspectedEmpire;
        }

        private set
        {
            if (this.privateInspectedEmpire != null)
            {
                this.privateInspectedEmpire.Refreshed -= this.InspectedEmpire_Refreshed;
            }
            this.privateInspectedEmpire = value;
            this.firstRefresh = true;
            if (this.privateInspectedEmpire != null)
            {
                this.privateInspectedEmpire.Refreshed += this.InspectedEmpire_Refreshed;
            }
        }
    }

    /// <summary>
    /// The property is a float rounded to the nearest int, so 1.4 counts as unlocked and 1.6
    /// (rounding to 2) does not. It needs a bound empire.
    /// </summary>
    public bool IsEmpirePointBuyoutUnlocked
    {
        get
        {
            return Mathf.RoundToInt(this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpirePointBuyoutActivated)) == 1;
        }
    }

    /// <summary>
    /// Same swap pattern as InspectedEmpire, here for the two treasury events, so rebinding never
    /// leaves handlers on an old department.
    /// </summary>
    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.privateDepartmentOfTheTreasury;
        }

        set
        {
            if (this.privateDepartmentOfTheTreasury != null)
            {
                this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
            this.privateDepartmentOfTheTreasury = value;
            if (this.privateDepartmentOfTheTreasury != null)
            {
                this.privateDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }

    /// <summary>
    /// Swaps the hero collection and hero assignment subscriptions together.
    /// </summary>
    private DepartmentOfEducation DepartmentOfEducation
    {
        get
        {
            return this.privateDepartmentOfEducation;
        }

        set
        {
            if (this.privateDepartmentOfEducation != null)
            {
                this.privateDepartmentOfEducation.ActiveHeroesCollectionChange -= this.DepartmentOfEducation_OnActiveHeroesCollectionChange;
                this.privateDepartmentOfEducation.HeroAssigned -= this.DepartmentOfEducation_OnHeroAssigned;
            }
            this.privateDepartmentOfEducation = value;
            if (this.privateDepartmentOfEducation != null)
            {
                this.privateDepartmentOfEducation.ActiveHeroesCollectionChange += this.DepartmentOfEducation_OnActiveHeroesCollectionChange;
                this.privateDepartmentOfEducation.HeroAssigned += this.DepartmentOfEducation_OnHeroAssigned;
            }
        }
    }

    /// <summary>
    /// Only the research queue change is watched; it drives the research line and the buyout
    /// button.
    /// </summary>
    private DepartmentOfScience DepartmentOfScience
    {
        get
        {
            return this.privateDepartmentOfScience;
        }

        set
        {
            if (this.privateDepartmentOfScience != null)
            {
                this.privateDepartmentOfScience.ResearchQueueChanged -= this.DepartmentOfScience_ResearchQueueChanged;
            }
            this.privateDepartmentOfScience = value;
            if (this.privateDepartmentOfScience != null)
            {
                this.privateDepartmentOfScience.ResearchQueueChanged += this.DepartmentOfScience_ResearchQueueChanged;
            }
        }
    }

    /// <summary>
    /// A pact collection change only marks the panel dirty.
    /// </summary>
    private DepartmentOfForeignAffairs DepartmentOfForeignAffairs
    {
        get
        {
            return this.privateDepartmentOfForeignAffairs;
        }

        set
        {
            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged -= this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
            }
            this.privateDepartmentOfForeignAffairs = value;
            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged += this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
            }
        }
    }
    #endregion

    #region static methods
    /// <summary>
    /// Public and static so other panels can reuse it. With a GuiValueField, stock and net go to
    /// the component. Otherwise text is built as "stock [net]". For example, a bank account of 120
    /// with a net of -150 gives 120 + (-150) = -30, which is below zero, so the text turns red.
    /// </summary>
    public static void RefreshEmpireMoneyLabel(GuiSimulationProperty guiSimProperty, AgePrimitiveLabel label, Empire inspectedEmpire, bool showSymbol, bool firstRefresh, bool showNet = true)
    {
        float bankAccount = inspectedEmpire.GetPropertyValue(SimulationProperties.Empire.BankAccount);
        float netEmpireMoney = inspectedEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
        GuiValueField valueDisplay = label.GetComponent<GuiValueField>();

        if (valueDisplay != null)
        {
            // firstRefresh selects the value field's static mode, so the first values after a
            // rebind use it.
            valueDisplay.SetStaticMode(firstRefresh);
            valueDisplay.SetValueAndDelta(bankAccount, netEmpireMoney);
        }
        else
        {
            // The two amounts differ only in the last formatting flag, which is set for the net
            // value alone.
            string stockText = Gui.FormatAmount(bankAccount, false, true, false);
            string netText = Gui.FormatAmount(netEmpireMoney, false, true, true);

            if (showNet)
            {
                label.Text = string.Format("{0} [{1}]", stockText, netText);
            }
            else
            {
                label.Text = stockText;
            }

            // The colour marks a stock that would fall below zero after one more turn at the
            // current net rate.
            if (bankAccount + netEmpireMoney < 0f)
            {
                label.Text = Gui.ColorizeText(label.Text, Gui.ColorFrom255Based(231, 60, 60, 255)); ;
            }

            // The symbol is prefixed after colouring, so it stays outside the coloured text.
            if (showSymbol)
            {
                label.Text = string.Format("{0} {1}", Gui.GetSymbolString(DepartmentOfTheTreasury.Resources.EmpireMoney, true, false), label.Text);
            }
        }

        // The parent's tooltip takes precedence, so a label inside a group shares the group's
        // tooltip.
        AgeTooltip tooltip = label.AgeTransform.Parent.AgeTooltip;
        if (tooltip == null)
        {
            tooltip = label.AgeTransform.AgeTooltip; // standalone display
        }

        if (tooltip != null)
        {
            // The tooltip reads the paired stock and net properties from the empire's simulation
            // object.
            tooltip.Class = guiSimProperty.TooltipClass;
            tooltip.Target = guiSimProperty;
            tooltip.Context = inspectedEmpire.SimulationObject;
        }        
    }

    /// <summary>
    /// Unlike money, the net is derived here as production minus upkeep. For example, production 40
    /// and upkeep 55 give a net of -15; with a stock of 10 the sum is -5, so the text turns red.
    /// </summary>
    public static void RefreshEmpireManpowerLabel(GuiSimulationProperty guiSimProperty, AgePrimitiveLabel label, Empire inspectedEmpire, bool showSymbol, bool firstRefresh, bool showNet = true)
    {
        float manpowerStock = inspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        float manpower = inspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireManpower);
        float manpowerUpkeep = inspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerUpkeep);
        float netManpower = manpower - manpowerUpkeep;

        GuiValueField valueDisplay = label.GetComponent<GuiValueField>();

        if (valueDisplay != null)
        {
            valueDisplay.SetStaticMode(firstRefresh);
            valueDisplay.SetValueAndDelta(manpowerStock, netManpower);
        }
        else
        {
            string stockText = Gui.FormatAmount(manpowerStock, false, true, false);
            string netText = Gui.FormatAmount(netManpower, false, true, true);

            if (showNet)
            {
                label.Text = string.Format("{0} [{1}]", stockText, netText);
            }
            else
            {
                label.Text = stockText;
            }

            if (manpowerStock + netManpower < 0f)
            {
                label.Text = Gui.ColorizeText(label.Text, Gui.ColorFrom255Based(231, 60, 60, 255)); ;
            }

            if (showSymbol)
            {
                label.Text = string.Format("{0} {1}", Gui.GetSymbolString(DepartmentOfTheTreasury.Resources.EmpireManpower, true, false), label.Text);
            }
        }

        AgeTooltip tooltip = label.AgeTransform.Parent.AgeTooltip;
        if (tooltip == null)
        {
            tooltip = label.AgeTransform.AgeTooltip; // standalone display
        }

        if (tooltip != null)
        {
            tooltip.Class = guiSimProperty.TooltipClass;
            tooltip.Target = guiSimProperty;
            tooltip.Context = inspectedEmpire.SimulationObject;
        }
    }

    /// <summary>
    /// Has no symbol or showNet options, so the text path always shows the bracketed net.
    /// </summary>
    public static void RefreshEmpirePointLabel(GuiSimulationProperty guiSimProperty, AgePrimitiveLabel label, Empire inspectedEmpire, bool firstRefresh)
    {
        float influenceStock = inspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock);
        float netInfluence = inspectedEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireEmpirePoint);

        GuiValueField valueDisplay = label.GetComponent<GuiValueField>();

        if (valueDisplay != null)
        {
            valueDisplay.SetStaticMode(firstRefresh);
            valueDisplay.SetValueAndDelta(influenceStock, netInfluence);
        }
        else
        {
            string stockText = Gui.FormatAmount(influenceStock, false, true, false);
            string netText = Gui.FormatAmount(netInfluence, false, true, true);
            label.Text = string.Format("{0} [{1}]", stockText, netText);

            if (influenceStock + netInfluence < 0f)
            {
                label.Text = Gui.ColorizeText(label.Text, Gui.ColorFrom255Based(231, 60, 60, 255)); ;
            }
        }

        AgeTooltip tooltip = label.AgeTransform.Parent.AgeTooltip;
        if (tooltip == null)
        {
            tooltip = label.AgeTransform.AgeTooltip; // standalone display
        }

        if (tooltip != null)
        {
            tooltip.Class = guiSimProperty.TooltipClass;
            tooltip.Target = guiSimProperty;
            tooltip.Context = inspectedEmpire.SimulationObject;
        }
    }
    #endregion

    #region public methods
    /// <summary>
    /// The empire must not be null, because its agencies are read right away. Rebinding without
    /// unbinding first is allowed, since every setter drops its old subscriptions.
    /// </summary>
    public void BindInspectedEmpire(Empire inspectedEmpire)
    {
        this.InspectedEmpire = inspectedEmpire;
        this.DepartmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
        this.DepartmentOfEducation = this.InspectedEmpire.GetAgency<DepartmentOfEducation>();
        this.DepartmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();
        this.DepartmentOfForeignAffairs = this.InspectedEmpire.GetAgency<DepartmentOfForeignAffairs>();

        // The OnRefresh callback is set only while the disabler is uninitialized, and Register
        // runs only once. While a disabler exists, Refresh routes the research area through it.
        if (this.ResearchGroupDisabler != null)
        {
            if (!this.ResearchGroupDisabler.Initialized)
            {
                this.ResearchGroupDisabler.OnRefresh = ResearchGroupDisabler_OnRefresh;
            }
            if (!this.ResearchGroupDisabler.IsRegistered)
            {
                this.ResearchGroupDisabler.Register();
            }
        }
        // Forces a redraw even if no subscribed event fires.
        this.Dirty = true;
    }

    /// <summary>
    /// Departments are cleared before the empire. After this, Refresh returns early and the labels
    /// keep their last values.
    /// </summary>
    public void UnbindInspectedEmpire()
    {
        this.DepartmentOfTheTreasury = null;
        this.DepartmentOfEducation = null;
        this.DepartmentOfScience = null;
        this.DepartmentOfForeignAffairs = null;
        this.InspectedEmpire = null;
    }

    /// <summary>
    /// Creates the tooltip property objects used by Refresh. After a value field finishes
    /// animating, it lays out the label's parent again so siblings follow the new width.
    /// </summary>
    public override void Load()
    {
        base.Load();

        this.guiSimPropertyNetEmpireMoney = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireMoney);
        this.guiSimPropertyNetEmpireMoney.StockProperty = SimulationProperties.Empire.BankAccount;

        this.guiSimPropertyEmpireManpower = new GuiSimulationProperty(SimulationProperties.Empire.EmpireManpower);
        this.guiSimPropertyEmpireManpower.StockProperty = SimulationProperties.Empire.EmpireManpowerStock;

        this.guiSimPropertyNetEmpirePoint = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireEmpirePoint);
        this.guiSimPropertyNetEmpirePoint.StockProperty = SimulationProperties.Empire.EmpireEmpirePointStock;

        GuiValueField valueFieldComponent = this.MoneyLabel.GetComponent<GuiValueField>();
        if (valueFieldComponent != null)
        {
            valueFieldComponent.OnAnimationCompleted += ArrangeMoneyLabel;
        }

        valueFieldComponent = this.ManpowerLabel.GetComponent<GuiValueField>();
        if (valueFieldComponent != null)
        {
            valueFieldComponent.OnAnimationCompleted += ArrangeManpowerLabel;
        }

        valueFieldComponent = this.EmpirePointLabel.GetComponent<GuiValueField>();
        if (valueFieldComponent != null)
        {
            valueFieldComponent.OnAnimationCompleted += this.ArrangeEmpirePointLabel;
        }

        // The research area and the research click handler both rely on this window's
        // accessibility state.
        this.technologyScreen = Gui.GuiService.GetWindow<TechnologyScreen>(true);
    }

    /// <summary>
    /// Releases the parent tooltips' data and removes the animation handlers that Load added.
    /// </summary>
    public override void Unload()
    {
        base.Unload();

        this.MoneyLabel.AgeTransform.Parent.AgeTooltip.ReleaseData();
        this.ManpowerLabel.AgeTransform.Parent.AgeTooltip.ReleaseData();
        this.EmpirePointLabel.AgeTransform.Parent.AgeTooltip.ReleaseData();

        GuiValueField valueFieldComponent = this.MoneyLabel.GetComponent<GuiValueField>();
        if (valueFieldComponent != null)
        {
            valueFieldComponent.OnAnimationCompleted -= ArrangeMoneyLabel;
        }

        valueFieldComponent = this.ManpowerLabel.GetComponent<GuiValueField>();
        if (valueFieldComponent != null)
        {
            valueFieldComponent.OnAnimationCompleted -= ArrangeManpowerLabel;
        }

        valueFieldComponent = this.EmpirePointLabel.GetComponent<GuiValueField>();
        if (valueFieldComponent != null)
        {
            valueFieldComponent.OnAnimationCompleted -= this.ArrangeEmpirePointLabel;
        }

        this.guiSimPropertyNetEmpireMoney = null;
        this.guiSimPropertyNetEmpirePoint = null;

        this.technologyScreen = null;
    }

    /// <summary>
    /// Labels first, then research. firstRefresh is cleared only after all three labels have used
    /// it.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        // With nothing bound, the panel keeps whatever it last showed.
        if (this.InspectedEmpire == null)
        {
            return;
        }

        EmpireBanner.RefreshEmpireMoneyLabel(this.guiSimPropertyNetEmpireMoney, this.MoneyLabel, this.InspectedEmpire, false, this.firstRefresh);
        EmpireBanner.RefreshEmpireManpowerLabel(this.guiSimPropertyEmpireManpower, this.ManpowerLabel, this.InspectedEmpire, false, this.firstRefresh);
        EmpireBanner.RefreshEmpirePointLabel(this.guiSimPropertyNetEmpirePoint, this.EmpirePointLabel, this.InspectedEmpire, this.firstRefresh);

        // With a disabler present, its refresh is expected to reach RefreshResearchArea through
        // the callback set in BindInspectedEmpire.
        if (this.ResearchGroupDisabler != null)
        {
            this.ResearchGroupDisabler.Refresh();
        }
        else
        {
            RefreshResearchArea();
        }

        this.firstRefresh = false;
    }

    /// <summary>
    /// Handlers hooked in Load to each value field's OnAnimationCompleted.
    /// </summary>
    private void ArrangeMoneyLabel()
    {
        this.MoneyLabel.AgeTransform.Parent.ArrangeChildren();
    }

    private void ArrangeManpowerLabel()
    {
        this.ManpowerLabel.AgeTransform.Parent.ArrangeChildren();
    }

    private void ArrangeEmpirePointLabel()
    {
        this.EmpirePointLabel.AgeTransform.Parent.ArrangeChildren();
    }

    /// <summary>
    /// Peeks the head of the research queue. A queued item fills the label, tooltip and buyout
    /// button. An empty queue shows a placeholder, may make the label blink, and hides the buyout
    /// button.
    /// </summary>
    private void RefreshResearchArea()
    {
        DepartmentOfScience departmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();
        Construction currentTechnology = departmentOfScience.ResearchQueue.Peek();

        AgeTooltip tooltip = this.ResearchLabel.AgeTransform.AgeTooltip;
        // Old tooltip data is released first. If no GUI wrapper is found below, the tooltip stays
        // empty and the label text is left unchanged.
        tooltip.ReleaseData();

        if (currentTechnology != null)
        {
            TechnologyDefinition technologyDefinition = currentTechnology.ConstructibleElement as TechnologyDefinition;
            // The head of the research queue is expected to be a technology.
            Gui.AssertNotNull(technologyDefinition);

            GuiTechnology2 guiWrapper = Gui.GuiWrapperProviderService.GetGuiTechnology2(technologyDefinition.Name, false);
            if (guiWrapper != null)
            {
                int turn = departmentOfScience.GetTechnologyRemainingTurn(technologyDefinition);
                tooltip.Class = guiWrapper.TooltipClass;
                tooltip.Content = guiWrapper.Title;
                tooltip.Target = guiWrapper;
                tooltip.Context = this.DepartmentOfScience.Empire;
                tooltip.Anchor = this.ResearchTooltipAnchor != null ? this.ResearchTooltipAnchor : null;
                tooltip.AnchorMode = AgeTooltipAnchorMode.LowerLeft;
                // Stops the first blink modifier from auto-triggering while research is queued.
                if (this.ResearchBlink.ModifierItems != null && this.ResearchBlink.ModifierItems.Length > 0)
                {
                    this.ResearchBlink.ModifierItems[0].AutoTrigger = false;
                }
                this.ResearchLabel.AgeTransform.Alpha = 1f;
                // Buyout is refreshed before extents are computed, because the button's visibility
                // feeds the margin set at the end.
                this.RefreshBuyout(this.BuyoutButton, currentTechnology);
                this.ResearchLabel.AgeTransform.ComputeExtents();

                this.LayoutResearchLine(guiWrapper.Title, turn);
            }
        }
        else
        {
            this.ResearchLabel.AgeTransform.AgeTooltip.ReleaseData();
            if (this.ResearchBlink.ModifierItems != null && this.ResearchBlink.ModifierItems.Length > 0)
            {
                // Blinking, and later the button, are allowed only when the technology screen can
                // be opened.
                this.ResearchBlink.ModifierItems[0].AutoTrigger = this.technologyScreen.IsAccessible;
            }
            this.BuyoutButton.AgeTransform.Visible = false;
            this.ResearchLabel.AgeTransform.ComputeExtents();
            this.ResearchLabel.Text = "%NoResearchQueued";

            this.ResearchButton.Enable = this.technologyScreen.IsAccessible;
            // A missing home system replaces the placeholder and tooltip with a specific failure
            // message anchored to the whole banner.
            if (!this.technologyScreen.IsAccessible && this.technologyScreen.InaccessibilityFailureInfo.Flag == FailureFlags.NoHomeSystem)
            {
                this.ResearchLabel.Text = "%NoHomeSystem";
                tooltip.Class = "Simple";
                tooltip.Content = Gui.FormatFailureInfo(string.Empty, new FailureInfo(FailureFlags.NoHomeSystemForAction));
                tooltip.Anchor = this.AgeTransform;
                tooltip.AnchorMode = AgeTooltipAnchorMode.AutomaticX;
            }
        }

        // Reserves room for the buyout button only when it is both visible and enabled. For
        // example, an enabled button 48 wide gives a margin of 48, and a disabled one gives 0.
        this.ResearchGroup.PixelMarginRight = this.BuyoutButton.AgeTransform.Visible && this.BuyoutButton.AgeTransform.Enable ? this.BuyoutButton.AgeTransform.Width : 0f;
    }

    /// <summary>
    /// A count from 0 to int.MaxValue - 1 is shown as a number, for example 3 becomes "
    /// 3[turnColored]". Negative counts and int.MaxValue use the infinite marker. The title is then
    /// shortened to fit the label while the suffix is kept.
    /// </summary>
    private void LayoutResearchLine(string technologyTitle, int turns)
    {
        if (turns >= 0 && turns < int.MaxValue)
        {
            this.turnString = string.Format(" {0}[turnColored]", turns);
        }
        else
        {
            this.turnString = " [infinite][turnColored]";
        }

        AgeUtils.TruncateStringWithSuffix(technologyTitle, this.turnString, this.ResearchLabel, out this.researchString);
        this.ResearchLabel.Text = this.researchString;
    }

    /// <summary>
    /// The resource name is built by prefixing "Empire" to the button's resource, then checked with
    /// the treasury. The first failure flag picks the button state: hidden, or disabled with "x",
    /// "-" or the cost.
    /// </summary>
    private void RefreshBuyout(BuyoutButton buyoutButton, Construction currentTechnology)
    {
        this.failureInfos.Clear();
        float buyoutCost;
        string resourceName = "Empire" + buyoutButton.Resource.ToString();
        DepartmentOfTheTreasury departmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
        bool canBuyout = departmentOfTheTreasury.CanBuyoutTechnology(currentTechnology, resourceName, out buyoutCost, this.failureInfos);

        if (!canBuyout)
        {
            // A refusal is expected to come with at least one reason.
            Gui.Assert(this.failureInfos.Count > 0);
            // For this flag the button is hidden and the method returns before the layout steps at
            // the end.
            if (this.failureInfos[0].Flag == FailureFlags.BuyoutIncompatibleAffinity)
            {
                buyoutButton.AgeTransform.Visible = false;
                return;
            }

            buyoutButton.AgeTransform.Visible = true;
            buyoutButton.AgeTransform.Enable = false;

            // Only an empire point buyout gets the failure reasons written into its tooltip.
            if (resourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
            {
                buyoutButton.Tooltip.Content = Gui.FormatFailureInfos("%TechnologyEmpirePointBuyoutDescription", this.failureInfos);
            }

            // Flags not listed in this chain leave the cost text as it was.
            if (this.failureInfos[0].Flag == FailureFlags.BuyoutForbiddenOnThisConstruction || this.failureInfos[0].Flag == FailureFlags.ConstructionWillBeCancelled || this.failureInfos[0].Flag == FailureFlags.ConstructionIsTurnBased)
            {
                buyoutButton.CostLabel.Text = "x";
            }
            else if (this.failureInfos[0].Flag == FailureFlags.ConstructionAlreadyBoughtOut || this.failureInfos[0].Flag == FailureFlags.ConstructionWillBeFinishedNextTurn)
            {
                buyoutButton.CostLabel.Text = "-";
            }
            else if (this.failureInfos[0].Flag == FailureFlags.CannotAffordTechnologyEmpirePointBuyout)
            {
                // The cost is rounded up, so 12.2 shows as 13.
                buyoutButton.CostLabel.Text = Gui.FormatAmount(Mathf.Ceil(buyoutCost), true, false, false);
            }
        }
        else
        {
            buyoutButton.AgeTransform.Visible = true;
            buyoutButton.AgeTransform.Enable = true;
            buyoutButton.CostLabel.Text = Gui.FormatAmount(Mathf.Ceil(buyoutCost), true, false, false);
            if (resourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
            {
                buyoutButton.Tooltip.Content = "%TechnologyEmpirePointBuyoutDescription";
            }
        }

        // Extents are computed after the text changes, so the button's width, which sets the
        // research group margin, matches the text.
        buyoutButton.CostLabel.AgeTransform.ComputeExtents();
        buyoutButton.AgeTransform.ArrangeChildren(false);
        buyoutButton.AgeTransform.ComputeExtents();
    }

    /// <summary>
    /// God mode only: adds 100 money, or removes 100 while LeftControl is held, through an order
    /// posted by the empire's client.
    /// </summary>
    private void OnClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int sign = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;// For some reason, LeftShift and RightShift are not working.
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, 100f * sign);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// God mode only: transfers 49900 money, negative while LeftControl is held.
    /// </summary>
    private void OnDoubleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int sign = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;// For some reason, LeftShift and RightShift are not working.
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, 49900f * sign);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// God mode only: always removes 10 money, with no modifier key.
    /// </summary>
    private void OnMiddleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, -10f);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Manpower version of the single-click transfer of 100.
    /// </summary>
    private void OnClickManpowerCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int sign = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;// For some reason, LeftShift and RightShift are not working.
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireManpower, 100f * sign);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Manpower version of the 49900 transfer.
    /// </summary>
    private void OnDoubleClickManpowerCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int sign = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;// For some reason, LeftShift and RightShift are not working.
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireManpower, 49900f * sign);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Removes 10 manpower in god mode.
    /// </summary>
    private void OnMiddleClickManpowerCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireManpower, -10f);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Empire point version of the single-click transfer of 100.
    /// </summary>
    private void OnClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int sign = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;// For some reason, LeftShift and RightShift are not working.
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 100f * sign);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Empire point version of the 49900 transfer.
    /// </summary>
    private void OnDoubleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int sign = Input.GetKey(KeyCode.LeftControl) ? -1 : 1;// For some reason, LeftShift and RightShift are not working.
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 49900f * sign);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Removes 10 empire points in god mode.
    /// </summary>
    private void OnMiddleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(this.InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -10f);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Does nothing if Load has not run or the screen is inaccessible.
    /// </summary>
    private void OnClickResearchCb(GameObject obj = null)
    {
        if (this.technologyScreen != null && this.technologyScreen.IsAccessible)
        {
            Gui.GuiService.ShowWindow<TechnologyScreen>(false);
        }
    }

    /// <summary>
    /// Exits unless the unlock property rounds to exactly 1.
    /// </summary>
    private void OnEmpirePointBuyoutCb(GameObject obj = null)
    {
        if (!this.IsEmpirePointBuyoutUnlocked)
        {
            return;
        }

        this.OnExecuteBuyout(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint);
    }

    /// <summary>
    /// Checks the buyout again, then posts the order for the active player's empire and passes the
    /// technology's GUI wrapper to the technology screen through SendMessage. Refresh runs whether
    /// or not the buyout was allowed.
    /// </summary>
    private void OnExecuteBuyout(StaticString resourceName)
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
        float cost = 0f;
        // Uses the bound science department, so an empire must be bound.
        Construction currentTechnology = this.DepartmentOfScience.ResearchQueue.Peek();

        if (departmentOfTheTreasury.CanBuyoutTechnology(currentTechnology, resourceName, out cost))
        {
            PlayerController activePlayerController = Gui.GetActivePlayerController();
            Order order = new OrderBuyoutTechnology(activePlayerController.Empire.Index, currentTechnology.GUID, resourceName, false);
            activePlayerController.PostOrder(order);
            Gui.GuiService.GetWindow<TechnologyScreen>(true).SendMessage("OnBuyout", Gui.GuiWrapperProviderService.GetGuiTechnology2(currentTechnology.ConstructibleElement.Name, false));
        }

        this.Refresh();
    }

    /// <summary>
    /// This handler and the ones below only set Dirty, so several events in one frame lead to a
    /// single redraw.
    /// </summary>
    private void DepartmentOfForeignAffairs_FactionPactCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfScience_ResearchQueueChanged(object sender, ConstructionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfEducation_OnActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfEducation_OnHeroAssigned(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void InspectedEmpire_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Hands the research group to the tutorial disabler with no tooltip, makes it visible and
    /// enabled, then redraws the research area.
    /// </summary>
    private void ResearchGroupDisabler_OnRefresh(out AgeTransform button, out AgeTooltip tooltip)
    {
        button = this.ResearchGroup;
        tooltip = null;

        button.Visible = true;
        button.Enable = true;
        this.RefreshResearchArea();
    }
    #endregion
}
