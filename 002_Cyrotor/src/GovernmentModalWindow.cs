/*
 * Runs the modal window where the player reviews the empire's government, picks another one and
 * posts an order to swap to it through that government's anarchy phase. Assigning Senate
 * subscribes the window to events from the senate and its empire's treasury, and every handler
 * only sets Dirty so the base window redraws through Refresh. Load must run before the first
 * Refresh, because it prepares the election action definitions and the money and point property
 * wrappers that Refresh uses. Refresh also reads Senate and InspectedEmpire directly, so a senate
 * must be bound through OnPlayerEmpireChanged first. Picking an item stores selectedGovernment and
 * redraws; validating posts OrderSwapGovernment and closes the window.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class GovernmentModalWindow : GuiModalWindow
{
    /// <summary>
    /// Item shown apart from the table: it holds the government in force, or the next government
    /// when the current definition is hidden.
    /// </summary>
    public GovernmentItem ActiveGovernmentItem;

    public AgeTransform AvailableGovernmentsTable;

    public AgeTransform ActiveGovernmentTitle;

    public AgeTransform NextGovernmentTitle;

    public AgeTransform GovernmentSelectionGroup;

    public AgePrimitiveLabel AnarchyTitleLabel;

    public AgeTransform ValidateButton;

    public AgeControlButton ValidateControlButton;

    public AgePrimitiveLabel ValidateTitle;

    public AgeTransform AnarchyDurationGroup;

    public AgePrimitiveLabel AnarchyDurationTitle;

    public AgePrimitiveLabel AnarchyDurationValue;

    public AgePrimitiveLabel EmpireMoneyLabel;

    public AgePrimitiveLabel EmpirePointLabel;

    public AgePrimitiveLabel EmpireHappinessLabel;

    public Transform GovernmentItemPrefab;

    /// <summary>
    /// Localization key used as the validate button's tooltip and as the base text that failure
    /// messages are formatted into.
    /// </summary>
    public static string GovernmentChangeValidateDescription = "%GovernmentChangeValidateDescription";

    /// <summary>
    /// Filled once in Load and handed to every GovernmentItem.Bind; stays null when the database
    /// lookup returns nothing.
    /// </summary>
    private ElectionActionDefinition[] electionActionDefinitions;

    /// <summary>
    /// Rebuilt on every RefreshAvailableGovernments call from the non-hidden definitions, leaving
    /// out the one held by activeGovernment.
    /// </summary>
    private readonly List<GuiGovernment> availableGovernments = new List<GuiGovernment>();

    private Senate privateSenate;

    private GuiGovernment activeGovernment;

    /// <summary>
    /// Cleared each time the window is shown, so every opening needs a new pick before the validate
    /// button can be enabled.
    /// </summary>
    private GuiGovernment selectedGovernment;

    /// <summary>
    /// Static, so it is shared by all instances; Senate.CanChangeGovernment fills it through ref
    /// and Refresh reads only its first entry.
    /// </summary>
    private static List<StaticString> failureFlags = new List<StaticString>();

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;

    private GuiSimulationProperty guiSimPropertyNetEmpireMoney;

    private GuiSimulationProperty guiSimPropertyNetEmpirePoint;

    /// <summary>
    /// Tallest content height across table items, applied to every item so all rows share one
    /// height.
    /// </summary>
    private float tallestItemHeight;

    /// <summary>
    /// Tallest effects panel height, raised by BindAvailableGovernment and applied to every item's
    /// effects panel afterwards.
    /// </summary>
    private float tallestEffectsHeight;

    private IEndTurnService privateEndTurnService;

    public GovernmentModalWindow()
    {
    }

    public Empire InspectedEmpire { get; private set; }

    private Senate Senate
    {
        get
        {
            return this.privateSenate;
        }
        // Detaches every handler from the previous senate and its treasury before the swap, so an
        // old senate cannot keep marking this window dirty; assigning null clears both department
        // references.
        set
        {
            if (this.privateSenate != null)
            {
                this.privateSenate.OnGovernmentChanged -= new EventHandler<GovernmentChangeEventArgs>(this.Senate_OnGovernmentChanged);
                this.privateSenate.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Senate_DescriptorCollectionChanged);
                this.privateSenate.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Senate_Refreshed);
                if (this.departmentOfTheTreasury != null)
                {
                    this.departmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
                    this.departmentOfTheTreasury.ResourceCollectionPassEnded -= new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
                }
                this.departmentOfTheTreasury = null;
                this.departmentOfDomesticAffairs = null;
            }
            this.privateSenate = value;
            if (this.privateSenate != null)
            {
                this.privateSenate.OnGovernmentChanged += new EventHandler<GovernmentChangeEventArgs>(this.Senate_OnGovernmentChanged);
                this.privateSenate.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Senate_DescriptorCollectionChanged);
                this.privateSenate.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Senate_Refreshed);
                // The departments are read from the new senate's empire, so they always match the
                // bound senate.
                this.departmentOfTheTreasury = this.privateSenate.Empire.GetAgency<DepartmentOfTheTreasury>();
                Gui.AssertNotNull(this.departmentOfTheTreasury);
                this.departmentOfDomesticAffairs = this.privateSenate.Empire.GetAgency<DepartmentOfDomesticAffairs>();
                // Treasury events are wired only when the agency exists; the unbind path checks
                // the same condition.
                if (this.departmentOfTheTreasury != null)
                {
                    this.departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
                    this.departmentOfTheTreasury.ResourceCollectionPassEnded += new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
                }
            }
        }
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        // Same swap pattern as Senate: OnBeginShow sets the service and OnEndHide clears it, so
        // client state changes only mark the window dirty while it is open.
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        IDatabase<ElectionActionDefinition> electionActionDefinitionsDatabase = Databases.GetDatabase<ElectionActionDefinition>(false);
        if (electionActionDefinitionsDatabase != null)
        {
            this.electionActionDefinitions = electionActionDefinitionsDatabase.GetValues();
        }
        // Wrappers read later by EmpireBanner to fill the money and point labels in Refresh.
        this.guiSimPropertyNetEmpireMoney = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireMoney);
        this.guiSimPropertyNetEmpirePoint = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireEmpirePoint);
    }

    protected override void Unload()
    {
        this.electionActionDefinitions = null;
        base.Unload();
    }

    /// <summary>
    /// Clears the selection and redraws immediately instead of waiting for Dirty, so the window
    /// never opens showing a stale pick.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.selectedGovernment = null;
        this.RefreshNow();
    }

    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        base.OnEndHide();
    }

    /// <summary>
    /// Redraws labels and tooltips, the active item, the table of other governments, then decides
    /// the validate button's enable state and tooltip in two stages.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        EmpireBanner.RefreshEmpireMoneyLabel(this.guiSimPropertyNetEmpireMoney, this.EmpireMoneyLabel, this.InspectedEmpire, false, false, true);
        EmpireBanner.RefreshEmpirePointLabel(this.guiSimPropertyNetEmpirePoint, this.EmpirePointLabel, this.InspectedEmpire, false);
        this.EmpireHappinessLabel.Text = this.Senate.Empire.GetPropertyValue(SimulationProperties.Empire.Happiness).ToString(0, false, false);
        // The tooltip sits on the label's parent and is driven by a GuiHappiness built for the
        // inspected empire cast to MajorEmpire.
        AgeTooltip ageTooltip = this.EmpireHappinessLabel.AgeTransform.Parent.AgeTooltip;
        GuiHappiness guiHappiness = GuiHappiness.Create<MajorEmpire>(this.InspectedEmpire as MajorEmpire);
        ageTooltip.Class = guiHappiness.TooltipClass;
        ageTooltip.Content = guiHappiness.HappinessTag;
        ageTooltip.Target = guiHappiness;
        ActiveGovernment government = this.Senate.Government;
        if (government.Definition.Tags.Contains(GovernmentDefinition.Tag.Anarchy))
        {
            this.AnarchyTitleLabel.Visible = true;
            // Shows the anarchy name with its remaining turns; with 3 turns left the text becomes
            // the localized title followed by "[deltaValue]3[turnColored]".
            this.AnarchyTitleLabel.Text = string.Format("{0} [deltaValue]{1}[turnColored]", Gui.Localize(Gui.GetTitle(government.Definition.Name)), government.RemainingTurns);
        }
        else
        {
            this.AnarchyTitleLabel.Visible = false;
            this.AnarchyTitleLabel.Text = string.Empty;
        }
        this.RefreshActiveGovernment();
        this.RefreshAvailableGovernments();
        List<FailureInfo> failReasons = new List<FailureInfo>();
        FailureInfo failureInfo = null;
        // General blocks are checked in priority order: gameplay lock, then cooldown, then the
        // technology unlock; only the first match is kept, so failReasons holds at most one entry.
        if (this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.GovernmentGameplayLocked) > 0f)
        {
            failureInfo = new FailureInfo(FailureFlags.GovernmentChangeLocked);
        }
        else if (this.departmentOfDomesticAffairs.Senate.GovernmentChangeCooldown > 0)
        {
            // The cooldown value is passed with the flag so the formatted message can include it.
            failureInfo = new FailureInfo(FailureFlags.GovernmentChangeCooldown, this.departmentOfDomesticAffairs.Senate.GovernmentChangeCooldown);
        }
        else if (!this.departmentOfDomesticAffairs.GovernmentGameplayUnlocked)
        {
            failureInfo = new FailureInfo(FailureFlags.MustHaveTechnology, DepartmentOfDomesticAffairs.TechnologyGovernmentGameplayDescriptorName);
        }
        if (failureInfo != null)
        {
            failReasons.Add(failureInfo);
        }
        // True only when none of the three general checks failed.
        bool noGeneralBlock;
        string validateTooltip = "%ChangeGovernmentButtonDescription";
        if (failureInfo != null)
        {
            noGeneralBlock = false;
            validateTooltip = Gui.FormatFailureInfo(validateTooltip, failureInfo);
        }
        else
        {
            noGeneralBlock = true;
        }
        // Provisional state that also needs the client to be ready; both branches below may
        // overwrite it.
        this.ValidateButton.Enable = (noGeneralBlock && Gui.GuiGameWindowService.IsCurrentClientStateReady());
        this.ValidateButton.AgeTooltip.Content = validateTooltip;
        Gui.FormatButtonHint(this.ValidateControlButton.AgeTransform, failReasons, true);
        // With a selection and no general block, the title shrinks to half height to make room for
        // the anarchy duration row.
        if (noGeneralBlock && this.selectedGovernment != null)
        {
            this.ValidateTitle.AgeTransform.PercentBottom = 50f;
            this.AnarchyDurationGroup.Visible = true;
            // Places the value right after the title: a title 80 wide with an upscale factor of 2
            // gives a margin of 88.
            this.AnarchyDurationValue.AgeTransform.PixelMarginLeft = this.AnarchyDurationTitle.AgeTransform.Width + 4f * AgeUtils.CurrentUpscaleFactor();
            // The duration comes from the anarchy definition of the selected government, which is
            // the one the swap order passes through.
            float turns = this.selectedGovernment.Definition.AnarchyGovernmentDefinition.ComputeDuration(this.Senate, this.selectedGovernment.Definition);
            // Mathf.RoundToInt turns a computed 3.6 turns into 4.
            this.AnarchyDurationValue.Text = string.Format("{0}[turnColored]", Mathf.RoundToInt(turns));
            // Checks the move from the current definition to the selected one; this result
            // replaces the provisional enable state.
            bool canChangeGovernment = Senate.CanChangeGovernment(this.Senate, this.Senate.Government.Definition, this.selectedGovernment.Definition, ref failureFlags);
            if (!canChangeGovernment)
            {
                if (failureFlags != null && failureFlags.Count > 0)
                {
                    // Only the first failure flag is shown, even when several were reported.
                    this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure(GovernmentModalWindow.GovernmentChangeValidateDescription, failureFlags[0], null, null, null);
                }
                else
                {
                    this.ValidateButton.AgeTooltip.Content = GovernmentModalWindow.GovernmentChangeValidateDescription;
                }
            }
            else
            {
                this.ValidateButton.AgeTooltip.Content = GovernmentModalWindow.GovernmentChangeValidateDescription;
            }
            this.ValidateButton.Enable = (canChangeGovernment && Gui.GuiGameWindowService.IsCurrentClientStateReady());
        }
        else
        {
            // No selection, or a general block: the duration row is hidden and the title takes
            // full height.
            this.ValidateTitle.AgeTransform.PercentBottom = 100f;
            this.AnarchyDurationGroup.Visible = false;
            // Without a general block the only remaining reason is an empty selection; with a
            // block, the tooltip formatted earlier is kept.
            if (noGeneralBlock)
            {
                this.ValidateButton.Enable = false;
                this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure(GovernmentModalWindow.GovernmentChangeValidateDescription, FailureFlags.GovernmentSelectionEmpty, null, null, null);
            }
        }
    }

    /// <summary>
    /// While the current definition is hidden, the item shows the next government and the "next"
    /// title replaces the "active" one.
    /// </summary>
    private void RefreshActiveGovernment()
    {
        if (this.Senate.Government.Definition.Hidden)
        {
            this.activeGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(this.Senate.Government.NextGovernmentDefinition.Name);
            this.ActiveGovernmentTitle.Visible = false;
            this.NextGovernmentTitle.Visible = true;
        }
        else
        {
            this.activeGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(this.Senate.Government.Definition.Name);
            this.ActiveGovernmentTitle.Visible = true;
            this.NextGovernmentTitle.Visible = false;
        }
        this.ActiveGovernmentItem.Unbind();
        this.ActiveGovernmentItem.Bind(this.Senate, this.activeGovernment, base.gameObject, this.electionActionDefinitions);
        // Toggle is on only when the selection has the same name as the shown government.
        this.ActiveGovernmentItem.Toggle.State = (this.selectedGovernment != null && StaticString.Compare(this.activeGovernment.Definition.Name, this.selectedGovernment.Definition.Name) == 0);
        // Sizes the item to its content table so the active item grows with its content.
        this.ActiveGovernmentItem.AgeTransform.Height = this.ActiveGovernmentItem.ContentTable.Height;
    }

    /// <summary>
    /// Lists every non-hidden definition except the one shown in the active item, then equalizes
    /// heights across items in two passes.
    /// </summary>
    private void RefreshAvailableGovernments()
    {
        IDatabase<GovernmentDefinition> database = Databases.GetDatabase<GovernmentDefinition>(false);
        this.availableGovernments.Clear();
        foreach (GovernmentDefinition governmentDefinition in database)
        {
            if (!governmentDefinition.Hidden)
            {
                // Reference comparison with activeGovernment's definition, so while the current
                // definition is hidden the next government is the one left out.
                if (governmentDefinition != this.activeGovernment.Definition)
                {
                    this.availableGovernments.Add(Gui.GuiWrapperProviderService.GetGuiGovernment(governmentDefinition.Name));
                }
            }
        }
        // Reset before binding because BindAvailableGovernment only raises it.
        this.tallestEffectsHeight = 0f;
        // Makes the table hold enough children created from the prefab before they are bound.
        this.AvailableGovernmentsTable.ReserveChildren(this.availableGovernments.Count, this.GovernmentItemPrefab, "AvailableGovernmentItem");
        this.AvailableGovernmentsTable.RefreshChildrenIList<GuiGovernment>(this.availableGovernments, new AgeTransform.RefreshTableItem<GuiGovernment>(this.BindAvailableGovernment));
        this.tallestItemHeight = 0f;
        for (int i = 0; i < this.AvailableGovernmentsTable.Children.Count; i++)
        {
            GovernmentItem component = this.AvailableGovernmentsTable.Children[i].GetComponent<GovernmentItem>();
            // Every effects panel gets the tallest height so sections line up, then each item is
            // arranged and its content height measured.
            component.PanelFeatureEffects.AgeTransform.Height = this.tallestEffectsHeight;
            component.ContentTable.ArrangeChildren(false);
            if (component.ContentTable.Height > this.tallestItemHeight)
            {
                this.tallestItemHeight = component.ContentTable.Height;
            }
        }
        // Second pass: with content heights 200 and 240, every item becomes 240 and the selection
        // group becomes 240 plus the table's top margin.
        for (int j = 0; j < this.AvailableGovernmentsTable.Children.Count; j++)
        {
            this.AvailableGovernmentsTable.Children[j].Height = this.tallestItemHeight;
        }
        this.AvailableGovernmentsTable.Height = this.tallestItemHeight;
        this.GovernmentSelectionGroup.Height = this.AvailableGovernmentsTable.Height + this.AvailableGovernmentsTable.PixelMarginTop;
    }

    /// <summary>
    /// Binds one table item to one government, restores its toggle from the current selection and
    /// records the tallest effects panel; items without a GovernmentItem are skipped.
    /// </summary>
    private void BindAvailableGovernment(AgeTransform tableItem, GuiGovernment reference, int index)
    {
        GovernmentItem component = tableItem.GetComponent<GovernmentItem>();
        if (component != null)
        {
            component.Unbind();
            component.Bind(this.Senate, reference, base.gameObject, this.electionActionDefinitions);
            component.Toggle.State = (this.selectedGovernment != null && StaticString.Compare(reference.Definition.Name, this.selectedGovernment.Definition.Name) == 0);
            if (component.PanelFeatureEffects.AgeTransform.Height > this.tallestEffectsHeight)
            {
                this.tallestEffectsHeight = component.PanelFeatureEffects.AgeTransform.Height;
            }
        }
    }

    /// <summary>
    /// Unbinding first releases the old senate's handlers even when the new empire is null, in
    /// which case Senate stays null.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        this.UnbindSenate();
        this.InspectedEmpire = playerEmpire;
        if (this.InspectedEmpire != null)
        {
            DepartmentOfDomesticAffairs inspectedDomesticAffairs = this.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
            Gui.AssertNotNull(inspectedDomesticAffairs);
            this.BindSenate(inspectedDomesticAffairs.Senate);
            // Marks the window dirty rather than redrawing at once.
            this.Dirty = true;
        }
    }

    private void BindSenate(Senate senate)
    {
        this.Senate = senate;
    }

    private void UnbindSenate()
    {
        this.Senate = null;
    }

    /// <summary>
    /// Stores the pick and turns on the toggle of the clicked item only, across the active item and
    /// every table item, then redraws so the validate state follows the new selection.
    /// </summary>
    private void OnGovernmentSelectedCb(GovernmentItem governmentItem)
    {
        this.selectedGovernment = governmentItem.GuiGovernment;
        this.ActiveGovernmentItem.Toggle.State = (this.ActiveGovernmentItem == governmentItem);
        GovernmentItem[] governmentItems = this.AvailableGovernmentsTable.GetComponentsInChildren<GovernmentItem>();
        for (int i = 0; i < governmentItems.Length; i++)
        {
            governmentItems[i].Toggle.State = (governmentItems[i] == governmentItem);
        }
        this.RefreshNow();
    }

    /// <summary>
    /// While a hint is active on the validate button, it activates the hint instead of posting,
    /// closing the window only if a Control key is held. Otherwise it relies on a selection
    /// existing, which Refresh requires before enabling the button.
    /// </summary>
    private void OnValidateCb(GameObject obj = null)
    {
        if (Gui.IsHintActive(this.ValidateControlButton.AgeTransform))
        {
            Gui.ActivateHint(this.ValidateControlButton.AgeTransform);
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                Gui.GuiService.HideWindow(this, false);
            }
        }
        else
        {
            // The order carries the empire index, the selected government's anarchy definition
            // name and the selected government's name, so the swap goes through anarchy first.
            Order value = new OrderSwapGovernment(this.Senate.Empire.Index, this.selectedGovernment.Definition.AnarchyGovernmentDefinition.Name, this.selectedGovernment.Name);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(value);
            Gui.GuiService.HideWindow(this, false);
        }
    }

    private void OnCancelCb(GameObject obj = null)
    {
        Gui.GuiService.HideWindow(this, false);
    }

    /// <summary>
    /// These six handlers act only in god mode. Money: a click adds 100, a double click adds 50000
    /// and a middle click takes 10, all through TryTransferResources.
    /// </summary>
    private void OnClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, 100f);
        }
    }

    private void OnDoubleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, 50000f);
        }
    }

    private void OnMiddleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, -10f);
        }
    }

    /// <summary>
    /// Same pattern for empire points: 100 on a click, 50000 on a double click, minus 10 on a
    /// middle click.
    /// </summary>
    private void OnClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 100f);
        }
    }

    private void OnDoubleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 50000f);
        }
    }

    private void OnMiddleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -10f);
        }
    }

    /// <summary>
    /// Each senate and treasury handler only sets Dirty, leaving the redraw to the base window.
    /// </summary>
    private void Senate_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void Senate_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs collectionChangeEventArgs)
    {
        this.Dirty = true;
    }

    private void Senate_OnGovernmentChanged(object sender, GovernmentChangeEventArgs governmentChangeEventArgs)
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

    /// <summary>
    /// Only these two client states mark the window dirty, so the client readiness part of the
    /// validate button's enable state is checked again.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }
}
