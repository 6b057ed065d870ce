/*
 * Drives the military screen, which shows the inspected empire's non-automated fleets in a table,
 * the ships of the selected fleet, the ship designs that empire can edit, and an overview panel
 * for a selected ship or design. OnPlayerEmpireChanged binds the screen to an empire through the
 * department property setters, which hook the defense, treasury and science events. Load and
 * Unload create and release the child panels. OnBeginShow and OnEndHide subscribe and unsubscribe
 * the panel events and the end-turn service for the visible period. Most game events only set
 * Dirty, and Refresh rebuilds the table and buttons. Fleet actions are sent as orders through the
 * active player controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Implements the behaviour of the military screen.
/// </summary>
public partial class MilitaryScreen : GuiScreen, IGuiGarrisonsHandler, IGameplayLockedScreen
{
    #region Prefab Properties

    /// <summary>
    /// Prefab that Load instantiates as a side panel. Unload removes that panel again.
    /// </summary>
    public Transform MilitaryManPowerSidePanelPrefab;
    /// <summary>
    /// Prefab for the second side panel. Load, Unload and the show and hide methods handle it the
    /// same way as the manpower panel.
    /// </summary>
    public Transform MilitaryPlayCardDeckSidePanelPrefab;

    #endregion

    #region StaticString Fields

    /// <summary>
    /// Localization key for the disband button tooltip. RefreshFleetButtons uses it as is when
    /// disbanding is allowed, and formats it with a FailureInfo when it is not.
    /// </summary>
    public static StaticString DisbandButtonDescription = "%MilitaryDisbandFleetDescription";
    public static StaticString FailureNoFleetSelected = "NoFleetSelected";

    #endregion

    #region Serialized Fields

    /// <summary>
    /// Table of fleet rows. Load binds it to the "FleetListTable" GUI element, and Refresh fills it
    /// with one GuiGarrison per listed fleet.
    /// </summary>
    public GuiTable FleetsTable;
    /// <summary>
    /// Lists the ships of the selected fleet. This screen is set as its garrisons handler, and its
    /// selection drives the design overview panel.
    /// </summary>
    public MilitaryShipsListPanel ShipsListPanel;
    public ShipDesignsListPanel ShipDesignsPanel;
    /// <summary>
    /// Shared overview panel. The last change to either the ship selection or the design selection
    /// decides what it shows.
    /// </summary>
    public ShipDesignOverviewPanel ShipDesignOverviewPanel;

    public AgeControlButton RenameFleetButton;
    public AgeControlButton RetrofitFleetButton;
    public AgeControlButton DisbandFleetButton;
    /// <summary>
    /// The three button groups below are enabled or disabled together in Refresh, depending on
    /// whether the client state is ready.
    /// </summary>
    public AgeTransform FleetButtonsGroup;
    public AgeTransform ShipButtonsGroup;
    public AgeTransform ShipDesignButtonsGroup;

    /// <summary>
    /// Character limit passed to the rename prompt in OnRenameFleetCb.
    /// </summary>
    public const int MaxChars = 32;

    #endregion

    #region Private Fields

    /// <summary>
    /// Created in Load and removed and nulled in Unload, so these are only valid while the screen
    /// is loaded.
    /// </summary>
    private MilitaryManPowerSidePanel militaryManPowerSidePanel;
    private MilitaryPlayCardDeckSidePanel militaryPlayCardDeckSidePanel;

    /// <summary>
    /// Taken from the defense department in OnBeginShow and set to null in OnEndHide. Refresh reads
    /// it, so a refresh is only valid while the screen is shown.
    /// </summary>
    private ReadOnlyCollection<Fleet> fleets;
    private TableGuiElement tableGuiElement;

    #endregion

    #region Events

    /// <summary>
    /// Raised through OnSelectedGarrisonsCollectionChanged with Add or Remove and the affected
    /// fleet as the element.
    /// </summary>
    public event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MilitaryScreen"/> class.
    /// </summary>
    public MilitaryScreen()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the <see cref="Empire"/> currently inspected.
    /// </summary>
    public Empire InspectedEmpire { get; private set; }

    /// <summary>
    /// Gets the <see cref="Fleet"/> currently selected, can be null if none is selected.
    /// </summary>
    public Fleet SelectedFleet { get; private set; }

    /// <summary>
    /// Editable ship designs of the inspected empire, rebuilt by BuildListOfGuiShipDesigns. It is
    /// null outside Load and Unload.
    /// </summary>
    public List<GuiShipDesign> GuiShipDesigns { get; private set; }

    /// <summary>
    /// Gets the military <see cref="Garrison"/> currently visible in the list.
    /// </summary>
    public List<Garrison> Garrisons { get; private set; }

    /// <summary>
    /// Holds at most one fleet: OnLineSelection clears the list before adding the newly selected
    /// fleet.
    /// </summary>
    public List<Garrison> SelectedGarrisons { get; private set; }

    /// <summary>
    /// Part of the gameplay lock: the screen is reachable only once the defense department reports
    /// the military screen as unlocked. It needs a bound empire.
    /// </summary>
    public bool IsAccessible
    {
        get { return this.DepartmentOfDefense.MilitaryScreenGameplayUnlocked; }
    }

    public FailureInfo InaccessibilityFailureInfo
    {
        // Returned when the screen is locked. It points to the unlock descriptor named by the
        // defense department.
        get { return new FailureInfo(FailureFlags.MissingMilitaryTech, DepartmentOfDefense.MilitaryGameplayUnlockDescriptorName); }
    }

    private DepartmentOfDefense DepartmentOfDefense
    {
        get { return this.privateDepartmentOfDefense; }
        // The setter detaches the handlers from the previous department before attaching them to
        // the new one. Reassigning never subscribes twice, and assigning null simply detaches.
        set
        {
            if (this.privateDepartmentOfDefense != null)
            {
                this.privateDepartmentOfDefense.FleetsCollectionChange -= this.DepartmentOfDefense_FleetsCollectionChange;
                this.privateDepartmentOfDefense.ShipDesignsCollectionChange -= this.DepartmentOfDefense_ShipDesignsCollectionChange;
                this.privateDepartmentOfDefense.ShipsRetrofitted -= this.DepartmentOfDefense_ShipsRetrofitted;
            }
            this.privateDepartmentOfDefense = value;
            if (this.privateDepartmentOfDefense != null)
            {
                this.privateDepartmentOfDefense.FleetsCollectionChange += this.DepartmentOfDefense_FleetsCollectionChange;
                this.privateDepartmentOfDefense.ShipDesignsCollectionChange += this.DepartmentOfDefense_ShipDesignsCollectionChange;
                this.privateDepartmentOfDefense.ShipsRetrofitted += this.DepartmentOfDefense_ShipsRetrofitted;
            }
        }
    }
    private DepartmentOfDefense privateDepartmentOfDefense;

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get { return this.privateDepartmentOfTheTreasury; }
        // Same detach-then-attach pattern as DepartmentOfDefense, for the two treasury events that
        // only set Dirty.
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
    private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

    private DepartmentOfScience DepartmentOfScience
    {
        get { return this.privateDepartmentOfScience; }
        // Same detach-then-attach pattern, for technology unlocks.
        set
        {
            if (this.privateDepartmentOfScience != null)
            {
                this.privateDepartmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            }
            this.privateDepartmentOfScience = value;
            if (this.privateDepartmentOfScience != null)
            {
                this.privateDepartmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
            }
        }
    }
    private DepartmentOfScience privateDepartmentOfScience;

    private IEndTurnService EndTurnService
    {
        get { return this.privateEndTurnService; }
        // Set in OnBeginShow and cleared in OnEndHide, so client state changes mark the screen
        // dirty only while it is visible.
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
    private IEndTurnService privateEndTurnService;

    #endregion

    #region Methods

    /// <summary>
    /// The fleets list is rebuilt from the department at each refresh and its selection goes through
    /// the table (OnLineSelection), so the handler's garrison calls change nothing here.
    /// </summary>
    public void AddGarrison(Garrison garrison)
    {
    }

    /// <summary>
    /// Like AddGarrison, this handler call has no effect on this screen.
    /// </summary>
    public void RemoveGarrison(Garrison garrison)
    {
    }

    public void SelectGarrison(Garrison garrison)
    {
    }

    public void UnselectGarrison(Garrison garrison)
    {
    }

    public void SelectGarrisonRadioMode(Garrison garrison)
    {
    }

    /// <summary>
    /// Intentionally empty, like the other handler members. The overload without a hero forwards
    /// here with a null hero.
    /// </summary>
    public void CreateFleet(List<Ship> ships, Hero hero)
    {
    }

    public void CreateFleet(List<Ship> ships)
    {
        this.CreateFleet(ships, null);
    }

    /// <summary>
    /// Collects the ship GUIDs and posts one scrap order for the active player's empire. An empty
    /// list posts nothing.
    /// </summary>
    public void ScrapShips(List<Ship> ships)
    {
        var GUIDs = (from ship in ships select ship.GUID).ToArray();
        if (GUIDs.Length > 0)
        {
            var activePlayerController = Gui.GetActivePlayerController();
            // The two boolean arguments are passed as the order expects and are not read elsewhere
            // in this screen.
            Order order = new OrderScrapShips(activePlayerController.Empire.Index, GUIDs, true, false);
            activePlayerController.PostOrder(order);
        }
    }

    public void SellShips(List<Ship> ships)
    {
        // Returns early when there are no ships or when the trading service reports that the
        // player empire cannot sell ships. Otherwise it posts one sellout order with all the
        // GUIDs.
        var tradingManagementService = Services.GetService<ITradingManagementService>();
        if (ships.Count <= 0 || !tradingManagementService.CanSellShips(Gui.PlayerEmpire, null))
        {
            return;
        }

        var GUIDs = (from ship in ships select ship.GUID).ToArray();
        if (GUIDs.Length > 0)
        {
            var activePlayerController = Gui.GetActivePlayerController();
            Order order = new OrderSelloutTradableShips(activePlayerController.Empire.Index, GUIDs);
            activePlayerController.PostOrder(order);
        }
    }

    /// <summary>
    /// Drag support is not used here: both drag callbacks are empty, and IsDragInProgress always
    /// returns false.
    /// </summary>
    public void OnDragStarted(ShipItem shipItemDragInitiator)
    {
    }

    public void OnDragCompleted()
    {
    }

    public bool IsDragInProgress()
    {
        return false;
    }

    /// <summary>
    /// Loads the GUI content.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        // The side panels are added right after the base load and before the one-frame yield, so
        // they exist before anything else in Load uses the window.
        this.militaryManPowerSidePanel = this.sidePanelsWindow.AddSidePanel<MilitaryManPowerSidePanel>(this.MilitaryManPowerSidePanelPrefab);
        this.militaryPlayCardDeckSidePanel = this.sidePanelsWindow.AddSidePanel<MilitaryPlayCardDeckSidePanel>(this.MilitaryPlayCardDeckSidePanelPrefab);
        yield return null;

        this.Garrisons = new List<Garrison>();
        this.SelectedGarrisons = new List<Garrison>();

        // Gui.AssertNotNull checks the lookup, since the table binding below depends on this
        // element.
        this.tableGuiElement = Gui.GetGuiElement("FleetListTable") as TableGuiElement;
        Gui.AssertNotNull(this.tableGuiElement);

        this.FleetsTable.Bind(this.gameObject, this.tableGuiElement, true, true, false, false);

        // The ships panel must know its handler before its own Load runs.
        this.ShipsListPanel.GuiGarrisonsHandler = this;
        this.ShipsListPanel.Load();
        this.ShipsListPanel.Hide(true);

        // The design list is created here, before any show, because BuildListOfGuiShipDesigns
        // clears and refills it in place.
        this.GuiShipDesigns = new List<GuiShipDesign>();
        this.ShipDesignsPanel.Load();
        this.ShipDesignsPanel.Hide(true);

        this.ShipDesignOverviewPanel.Load();
        this.ShipDesignOverviewPanel.Hide(true);

        // Button aligners are aligned once after loading, and again in OnBeginShow once the panels
        // are visible.
        var aligners = this.GetComponentsInChildren<GuiButtonAligner>();
        for (int index = 0; index < aligners.Length; index++)
        {
            aligners[index].Align();
        }

    }

    /// <summary>
    /// Unloads the GUI content.
    /// </summary>
    protected override void Unload()
    {
        // Releases everything in about the reverse order of Load. The garrison lists are cleared
        // before being set to null.
        this.FleetsTable.Unbind();
        this.tableGuiElement = null;
        this.ShipsListPanel.Unload();
        this.GuiShipDesigns = null;
        this.ShipDesignsPanel.Unload();
        this.ShipDesignOverviewPanel.Unload();

        this.sidePanelsWindow.RemoveSidePanel(this.militaryManPowerSidePanel);
        this.sidePanelsWindow.RemoveSidePanel(this.militaryPlayCardDeckSidePanel);
        this.militaryManPowerSidePanel = null;
        this.militaryPlayCardDeckSidePanel = null;

        this.Garrisons.Clear();
        this.Garrisons = null;
        this.SelectedGarrisons.Clear();
        this.SelectedGarrisons = null;
        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        // Runs after the base game-created step, so the overview panel is set up only once the
        // screen's own game setup has finished.
        yield return this.ShipDesignOverviewPanel.OnGameCreated();
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();
        this.ShipDesignOverviewPanel.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Requires a bound empire: privateDepartmentOfDefense is read directly, so
        // OnPlayerEmpireChanged must have provided an empire before the first show.
        this.fleets = this.privateDepartmentOfDefense.Fleets;

        this.FleetsTable.BeginShow();

        // bind events
        this.ShipsListPanel.OnShipSelectionChanged += this.ShipsListPanel_OnShipSelectionChanged;

        // The design list is rebuilt, and the design selection cleared, before the selection
        // handler is attached.
        this.BuildListOfGuiShipDesigns();
        this.ShipDesignsPanel.SelectedGuiShipDesign = null;
        this.ShipDesignsPanel.OnShipDesignSelectionChanged += this.ShipDesignsPanel_OnShipDesignSelectionChanged;
        this.ShipDesignsPanel.Show();
        
        var aligners = this.GetComponentsInChildren<GuiButtonAligner>();
        for (int index = 0; index < aligners.Length; index++)
        {
            aligners[index].Align();
        }

        this.sidePanelsWindow.ShowSidePanel(this.militaryManPowerSidePanel);
        this.sidePanelsWindow.ShowSidePanel(this.militaryPlayCardDeckSidePanel);
        this.sidePanelsWindow.ShowTransition();
        
        // Assigning through the property attaches the client-state handler. Dirty then requests a
        // refresh for the newly shown content.
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.Dirty = true;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        this.FleetsTable.BeginHide();

        this.sidePanelsWindow.HideSidePanel(this.militaryManPowerSidePanel);
        this.sidePanelsWindow.HideSidePanel(this.militaryPlayCardDeckSidePanel);
    }

    protected override void OnEndHide()
    {
        // Releasing the service first stops state-change events from marking a hidden screen
        // dirty.
        this.EndTurnService = null;

        // unbind events
        this.FleetsTable.EndHide();
        this.fleets = null;
        this.SelectedFleet = null;

        // Because selection keeps at most one fleet, this releases the current selection and tells
        // listeners it was removed before the panels are hidden.
        if (this.SelectedGarrisons.Count == 1)
        {
            var garrison = this.SelectedGarrisons[0];
            this.SelectedGarrisons.Clear();
            this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Remove, garrison);
        }

        this.ShipsListPanel.OnShipSelectionChanged -= this.ShipsListPanel_OnShipSelectionChanged;
        this.ShipsListPanel.Hide();

        this.ShipDesignsPanel.OnShipDesignSelectionChanged -= this.ShipDesignsPanel_OnShipDesignSelectionChanged;
        this.ShipDesignsPanel.Hide();

        // Dirty is cleared before hiding and unbinding, so the overview panel has no pending
        // refresh while it has no design.
        this.ShipDesignOverviewPanel.Dirty = false;
        this.ShipDesignOverviewPanel.Hide();
        this.ShipDesignOverviewPanel.Unbind();
        
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Garrisons and the table rows are rebuilt together from the current fleets, so the two
        // stay in the same order and cover the same non-automated fleets.
        this.Garrisons.Clear();

        // The table takes plain objects, so each fleet is wrapped in a GuiGarrison.
        // OnLineSelection later takes the Fleet back out of the line data.
        var anonymize = new List<object>();
        foreach (var fleet in this.fleets)
        {
            // Automated fleets are skipped.
            if (fleet.IsAutomated)
            {
                continue;
            }

            var guiGarrison = new GuiGarrison(fleet);
            anonymize.Add(guiGarrison);
            this.Garrisons.Add(fleet);
        }

        this.FleetsTable.Refresh(anonymize, null);

        this.RefreshFleetButtons();

        // The child panels are only flagged here. The overview panel is flagged only while shown,
        // so a hidden overview does not refresh.
        this.ShipsListPanel.Dirty = true;
        this.ShipDesignsPanel.Dirty = true;
        if (this.ShipDesignOverviewPanel.Shown)
        {
            this.ShipDesignOverviewPanel.Dirty = true;
        }

        this.sidePanelsWindow.RefreshVisibleSidePanelsNow();

        // When the client state is not ready, for example while a turn is ending, all three button
        // groups are disabled together.
        var isInVisibleScreenEnabledState = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        this.FleetButtonsGroup.Enable = isInVisibleScreenEnabledState;
        this.ShipButtonsGroup.Enable = isInVisibleScreenEnabledState;
        this.ShipDesignButtonsGroup.Enable = isInVisibleScreenEnabledState;
    }

    private void BindInspectedEmpire()
    {
        // These assignments go through the property setters, so binding an empire also subscribes
        // this screen to that empire's department events.
        this.DepartmentOfDefense = this.InspectedEmpire.GetAgency<DepartmentOfDefense>();
        this.DepartmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
        this.DepartmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();

        this.ShipDesignsPanel.Bind(this.InspectedEmpire, this);

        this.militaryManPowerSidePanel.Bind(this.InspectedEmpire);
        this.militaryPlayCardDeckSidePanel.Bind(this.InspectedEmpire);
    }

    /// <summary>
    /// Unbinds in the reverse order of BindInspectedEmpire. Setting the departments to null
    /// detaches every department handler.
    /// </summary>
    private void UnbindInspectedEmpire()
    {
        this.militaryPlayCardDeckSidePanel.Unbind();
        this.militaryManPowerSidePanel.Unbind();
        this.ShipDesignsPanel.Unbind();

        this.DepartmentOfDefense = null;
        this.DepartmentOfTheTreasury = null;
        this.DepartmentOfScience = null;
    }

    /// <summary>
    /// Unbinds the previous empire before switching. A null empire leaves the screen unbound and
    /// does not set Dirty.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        if (this.InspectedEmpire != null)
        {
            this.UnbindInspectedEmpire();
        }

        this.InspectedEmpire = playerEmpire;
        if (this.InspectedEmpire != null)
        {
            this.BindInspectedEmpire();
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Keeps only the designs the inspected empire can edit. Ship is set to null so each entry
    /// stands for a bare design. The list is then sorted with the default comparer of
    /// GuiShipDesign.
    /// </summary>
    private void BuildListOfGuiShipDesigns()
    {
        this.GuiShipDesigns.Clear();

        for (int i = 0; i < this.DepartmentOfDefense.AvailableShipDesigns.Count; i++)
        {
            ShipDesign shipDesign = this.DepartmentOfDefense.AvailableShipDesigns[i];
            if (!shipDesign.CanBeEditedBy(this.InspectedEmpire))
            {
                continue;
            }

            var guiShipDesign = new GuiShipDesign(shipDesign);
            guiShipDesign.Ship = null;

            this.GuiShipDesigns.Add(guiShipDesign);
        }

        this.GuiShipDesigns.Sort();
    }

    /// <summary>
    /// Rename is enabled only when a fleet is selected. Retrofit is refreshed against the fleet's
    /// ships, or an empty list when there is no selection.
    /// </summary>
    private void RefreshFleetButtons()
    {
        this.RenameFleetButton.Enable = this.SelectedFleet != null;

        if (this.SelectedFleet != null)
        {
            ShipsManagementPanel.RefreshRetrofitButton(this.RetrofitFleetButton, this.SelectedFleet.Ships);
        }
        else
        {
            ShipsManagementPanel.RefreshRetrofitButton(this.RetrofitFleetButton, new List<Ship>());
        }

        FailureInfo failureInfo;
        // Disband has three outcomes: allowed, with the plain tooltip; refused by the department,
        // with that failure in the tooltip; or no fleet or no department, with a NoFleetSelected
        // failure.
        if (this.SelectedFleet != null && this.privateDepartmentOfDefense != null)
        {
            if (this.privateDepartmentOfDefense.CanDisbandFleet(this.SelectedFleet, out failureInfo))
            {
                this.DisbandFleetButton.Enable = true;
                this.DisbandFleetButton.AgeTransform.AgeTooltip.Content = MilitaryScreen.DisbandButtonDescription;
            }
            else
            {
                this.DisbandFleetButton.Enable = false;
                this.DisbandFleetButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(MilitaryScreen.DisbandButtonDescription, failureInfo);
            }
        }
        else
        {
            this.DisbandFleetButton.Enable = false;
            failureInfo = new FailureInfo(FailureFlags.NoFleetSelected);
            this.DisbandFleetButton.AgeTransform.AgeTooltip.Content =  Gui.FormatFailureInfo(MilitaryScreen.DisbandButtonDescription, failureInfo);
        }
    }

    /// <summary>
    /// Tells listeners that the old fleet was removed before the new one is added, so they never
    /// see two fleets selected at once.
    /// </summary>
    private void OnLineSelection(GuiTableLine line)
    {
        if (this.SelectedFleet != null)
        {
            this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Remove, this.SelectedFleet);
        }

        // The line data is the GuiGarrison built in Refresh, which carries the fleet.
        this.SelectedFleet = (line.Data as GuiGarrison).Fleet;
        this.RefreshFleetButtons();

        this.SelectedGarrisons.Clear();
        this.SelectedGarrisons.Add(this.SelectedFleet);
        this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Add, this.SelectedFleet);

        this.ShipsListPanel.Show();
    }

    /// <summary>
    /// Works on the fleet already set by the preceding selection. It looks for the fleet in a
    /// visible docking slot first, then among the visible galaxy fleets. The cursor is moved only
    /// if both a target and a galaxy fleet were found, but the galaxy view request is made either
    /// way.
    /// </summary>
    private void OnLineDoubleClick(GuiTableLine line)
    {
        if (this.SelectedFleet != null)
        {
            CursorTarget cursorTarget = null;
            GalaxyFleet galaxyFleet = null;

            var visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService>();
            if (visibleDockingSlotRepositoryService != null)
            {
                DockingSlotCursorTarget dockingSlot = visibleDockingSlotRepositoryService.GetDockingSlotWithFleet(this.SelectedFleet);
                if (dockingSlot != null)
                {
                    cursorTarget = dockingSlot;
                    for (int i = 0; i < dockingSlot.GalaxyFleets.Count; i++)
                    {
                        if (dockingSlot.GalaxyFleets[i].Fleet == this.SelectedFleet)
                        {
                            galaxyFleet = dockingSlot.GalaxyFleets[i];
                            break;
                        }
                    }
                }
            }

            // Runs if the docking slot lookup gave no slot, or gave a slot that does not contain
            // this fleet.
            if ((cursorTarget == null) || (galaxyFleet == null))
            {
                var visibleGalaxyFleetRepositoryService = Services.GetService<IVisibleGalaxyFleetRepositoryService>();
                if (visibleGalaxyFleetRepositoryService != null)
                {
                    for (int i = 0; i < visibleGalaxyFleetRepositoryService.GalaxyFleets.Count; i++)
                    {
                        if (visibleGalaxyFleetRepositoryService.GalaxyFleets[i].Fleet == this.SelectedFleet)
                        {
                            galaxyFleet = visibleGalaxyFleetRepositoryService.GalaxyFleets[i];
                            cursorTarget = galaxyFleet.CursorTarget;
                            break;
                        }
                    }
                }
            }

            if ((galaxyFleet != null) && (cursorTarget != null))
            {
                var cursorService = Services.GetService<ICursorService>();
                Gui.AssertNotNull(cursorService);
                cursorService.Select(cursorTarget);
                cursorService.ChangeCursor(typeof(GalaxyGarrisonCursor), galaxyFleet);
            }

            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.SelectedFleet);
        }
    }

    private void OnRenameFleetCb()
    {
        if (this.SelectedFleet != null)
        {
            // The prompt text and initial value use the fleet's localized name.
            // OnFleetRenameInputChanged checks each edit, and OnFleetRenameInputValidated posts
            // the order.
            Gui.GuiService.RequestNewName(Gui.Localize("%MilitaryRenameFleetInputDescription", this.SelectedFleet.LocalizedName), this.SelectedFleet.LocalizedName, MilitaryScreen.MaxChars, this.OnFleetRenameInputChanged, this.OnFleetRenameInputValidated);
        }
    }

    private void OnRetrofitFleetCb()
    {
        // Posts one retrofit order covering every ship of the selected fleet, through the player
        // empire's client controller.
        List<Ship> ships = this.SelectedFleet.Ships;
        Order order = new OrderRetrofitShips(Gui.PlayerEmpire.Index, ships);
        Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
    }

    private void OnDisbandFleetCb()
    {
        Gui.AssertNotNull(this.SelectedFleet);
        // Disbanding is two steps: this confirmation box, then OnDisbandFleetConfirmation, which
        // does the work only on Ok.
        Gui.GuiService.ShowMessage(Gui.Localize("%MilitaryConfirmDisbandFleetDescription", Gui.Localize(this.SelectedFleet.LocalizedName)), MessageBoxType.IMPORTANT, this.OnDisbandFleetConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
    }

    private void OnDisbandFleetConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            var guids = (from ship in this.SelectedFleet.Ships select ship.GUID).ToArray();
            if (guids.Length > 0)
            {
                PlayerController activePlayerController = Gui.GetActivePlayerController();
                Order order = new OrderDisbandShips(activePlayerController.Empire.Index, guids);
                Ticket ticket;
                // The whole screen is disabled until OnOrderComplete re-enables it. If the fleet
                // had no ships, nothing is posted and the screen stays enabled.
                activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);

                this.AgeTransform.Enable = false;
            }

            // The selection is dropped right away on Ok, without waiting for the order, so the
            // ships panel hides and listeners get a Remove event.
            this.SelectedGarrisons.Clear();
            this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Remove, this.SelectedFleet);
            this.SelectedFleet = null;
            this.FleetsTable.SelectedLine = null;
            this.ShipsListPanel.Hide();
        }
    }

    /// <summary>
    /// Shared by the disband and rename orders. It re-enables the screen and requests a refresh so
    /// the table shows the result.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.AgeTransform.Enable = true;
        this.Dirty = true;
    }

    /// <summary>
    /// The order of checks matters. An unchanged name reports "RenameIdentical" before the
    /// duplicate check, which would otherwise match the fleet's own name. For example, renaming
    /// "Alpha" to "Beta" while another fleet is named "Beta" gives "RenameAlreadyUsed".
    /// </summary>
    private bool OnFleetRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }

        if (previousName == newName)
        {
            failureDescription = "RenameIdentical";
            return false;
        }

        // Compares against every fleet of the department, including automated fleets that the
        // table does not list.
        var fleets = this.privateDepartmentOfDefense.Fleets;
        foreach (Fleet fleet in fleets)
        {
            if (newName == fleet.LocalizedName)
            {
                failureDescription = "RenameAlreadyUsed";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Renames the fleet selected when the prompt was validated. OnOrderComplete refreshes the
    /// screen afterwards.
    /// </summary>
    private void OnFleetRenameInputValidated(string newName)
    {
        var activePlayerController = Gui.GetActivePlayerController();
        var order = new OrderRenameFleet(activePlayerController.Empire.Index, this.SelectedFleet, newName);
        Ticket ticket;
        activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
    }

    private void ShipsListPanel_OnShipSelectionChanged(object sender, EventArgs e)
    {
        // Only a single selected ship binds the overview, to a design built from that ship. No
        // ship, or several ships, hides the overview if it is shown.
        List<Ship> selectedShips = this.ShipsListPanel.GetSelectedShips(false);
        if (selectedShips.Count == 1)
        {
            this.ShipDesignOverviewPanel.Unbind();
            this.ShipDesignOverviewPanel.BindShipDesign(new GuiShipDesign(selectedShips[0]), true);
            this.ShipDesignOverviewPanel.Show();
            this.ShipDesignOverviewPanel.Dirty = true;
        }
        else if (this.ShipDesignOverviewPanel.Shown)
        {
            this.ShipDesignOverviewPanel.Dirty = false;
            this.ShipDesignOverviewPanel.Hide();
            this.ShipDesignOverviewPanel.Unbind();
        }
    }
    
    private void DepartmentOfDefense_ShipsRetrofitted(object sender, EventArgs e)
    {
        // Runs the ship-selection logic again, so the overview is rebuilt from the retrofitted
        // ship's current state.
        ShipsListPanel_OnShipSelectionChanged(sender, e);
    }

    /// <summary>
    /// Same show-or-hide pattern as the ship selection handler, driven by the selected design
    /// instead.
    /// </summary>
    private void ShipDesignsPanel_OnShipDesignSelectionChanged(object sender, EventArgs e)
    {
        if (this.ShipDesignsPanel.SelectedGuiShipDesign != null)
        {
            this.ShipDesignOverviewPanel.Unbind();
            this.ShipDesignOverviewPanel.BindShipDesign(this.ShipDesignsPanel.SelectedGuiShipDesign, true);
            this.ShipDesignOverviewPanel.Show();
            this.ShipDesignOverviewPanel.Dirty = true;
        }
        else if (this.ShipDesignOverviewPanel.Shown)
        {
            this.ShipDesignOverviewPanel.Dirty = false;
            this.ShipDesignOverviewPanel.Hide();
            this.ShipDesignOverviewPanel.Unbind();
        }
    }

    private void DepartmentOfDefense_FleetsCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        // When the selected fleet is removed from the department, the selection and fleet buttons
        // are cleared before the refresh. Other removals only set Dirty.
        if (e.Action == CollectionChangeAction.Remove)
        {
            var garrison = e.Element as Garrison;
            if (garrison != null && this.SelectedGarrisons.Contains(garrison))
            {
                this.SelectedFleet = null;
                this.RefreshFleetButtons();
                this.SelectedGarrisons.Clear();
            }
        }

        this.Dirty = true;
    }

    private void DepartmentOfDefense_ShipDesignsCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        // Sends "OnToggleShipDesignItem" with a null argument to the ShipDesignItem components
        // under the designs panel, then rebuilds the design list.
        this.ShipDesignsPanel.gameObject.SendMessageNullable<ShipDesignItem>("OnToggleShipDesignItem", null);
        this.BuildListOfGuiShipDesigns();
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

    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement scienceConstructibleElement)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Does nothing when there are no subscribers.
    /// </summary>
    private void OnSelectedGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (SelectedGarrisonsCollectionChanged != null)
        {
            SelectedGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the main-turn and finished-and-locked states set Dirty. Refresh then re-reads the
        // client state to enable or disable the button groups.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    #endregion
}
