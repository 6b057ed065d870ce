/*
 * Fleet screen panel that lists the garrisons chosen through GuiGarrisonsHandler, tracks which of
 * their ships are selected, and drives the create, repair, retrofit, scrap and sell buttons.
 * Garrisons enter and leave selectedShipsPerGarrison through the handler's collection-changed
 * event, and ship clicks then edit those per-garrison lists. Every change sets Dirty, so Refresh
 * rebinds the garrison panels and RefreshButtons recomputes each button's state and tooltip. The
 * hero ship's selection lives in FleetHeroPanel and is merged in by GetSelectedShips when asked.
 * Load/Unload pair the event subscriptions, and OnBeginShow/OnEndHide pair the end-turn service
 * and tutorial keys.
 */
#define ENABLE_DIAGNOSTICS
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Object = UnityEngine.Object;
using Input = Cyrotor.Unity.Input.Input;

public partial class ShipsManagementPanel : GuiPanel
{
	public FleetHeroPanel FleetHeroPanel;

	public Transform GarrisonPanelPrefab;

	public AgeTransform GarrisonPanelsTable;

	public AgeControlScrollView GarrisonPanelsScrollView;

	public AgeTransform ActionBanner;

	public AgeControlButton SelectAllButton;

	public AgeControlButton CreateButton;

	public AgeControlButton RepairButton;

	public AgeControlButton RetrofitButton;

	public AgeControlButton ScrapButton;

	public AgeControlButton SellButton;

	public GuiTutorialDisablerTarget ScrapSellButtonDisabler;

	public AgeTransform OtherEmpireBanner;

	public AgePrimitiveLabel OtherEmpireContent;

	/// <summary>
	/// One entry per selected garrison, holding the ships chosen from it. SelectShip and
	/// BindGarrisonPanel index it directly, so a garrison must be added through AddSelectedGarrison
	/// before any of its ships is selected or its panel is bound, or the lookup throws
	/// KeyNotFoundException.
	/// </summary>
	private Dictionary<Garrison, List<Ship>> selectedShipsPerGarrison = new Dictionary<Garrison, List<Ship>>();

	/// <summary>
	/// Anchor for shift-click range selection. It is reset to Zero whenever the garrison set
	/// changes, and clicks on a hero ship leave it unchanged.
	/// </summary>
	private GameEntityGUID lastClickedShipGUID;

	/// <summary>
	/// A non-null key means it has been added to the tutorial service and must be removed in
	/// OnEndHide; clearing it lets the next show add it again.
	/// </summary>
	private string repairTutorialKey;

	private string retrofitTutorialKey;

	private string createTutorialKey;

	private IEndTurnService privateEndTurnService;

	public event EventHandler OnShipCollectionChanged;

	public event EventHandler OnShipSelectionChanged;

	public IGuiGarrisonsHandler GuiGarrisonsHandler
	{
		get;
		set;
	}

	public bool ShowHeroShips { get; set; }

	/// <summary>
	/// The setter unsubscribes from the old service before storing the new one, so the handler is
	/// never attached twice; assigning null in OnEndHide only detaches.
	/// </summary>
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
				this.privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Takes the button and ships as arguments instead of reading panel state. Enable comes from
	/// CanRetrofitShips, and the tooltip is the cost description followed by any failure reasons
	/// that call collected.
	/// </summary>
	public static void RefreshRetrofitButton(AgeControlButton retrofitButton, List<Ship> ships)
	{
		AgeTooltip ageTooltip = retrofitButton.AgeTransform.AgeTooltip;
		List<RetrofitCost> retrofitCosts;
		List<FailureInfo> failureInfos = new List<FailureInfo>();
		((AgeControl)retrofitButton).Enable = DepartmentOfDefense.CanRetrofitShips(Gui.PlayerEmpire, ships, out retrofitCosts, failureInfos);
		string description;
		// A null or empty cost list gets the no-cost text rather than an empty cost string.
		if (retrofitCosts == null || retrofitCosts.Count == 0)
		{
			description = Gui.Localize("%FleetRetrofitNoCostDescription");
		}
		else
		{
			description = Gui.Localize("%FleetRetrofitDescription", Gui.FormatCosts(retrofitCosts.ToArray(), Gui.PlayerEmpire));
		}
		ageTooltip.ReleaseData();
		ageTooltip.Content = Gui.FormatFailureInfos(description, failureInfos);
	}

	/// <summary>
	/// Same pattern as the retrofit button: CanRepairShips decides Enable and reports the total
	/// cost through its out value.
	/// </summary>
	public static void RefreshRepairButton(AgeControlButton button, List<Ship> ships)
	{
		AgeTooltip ageTooltip = button.AgeTransform.AgeTooltip;
		List<FailureInfo> failureInfos = new List<FailureInfo>();
		((AgeControl)button).Enable = DepartmentOfDefense.CanRepairShips(Gui.PlayerEmpire, ships, out float repairCost, failureInfos);
		string description;
		// Only a cost of exactly zero selects the no-cost text; any other value is formatted into
		// the description.
		if (repairCost == 0.0)
		{
			description = Gui.Localize("%FleetRepairNoCostDescription");
		}
		else
		{
			description = Gui.Localize("%FleetRepairDescription", Cyrotor.Extensions.FloatExtensions.ToString(repairCost, 0, false, false));
		}
        button.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(description, failureInfos);
	}

	public override void Load()
	{
		// Subscriptions are made after base.Load, and Unload removes the same ones before
		// base.Unload.
		base.Load();
		if (GuiGarrisonsHandler != null)
		{
			GuiGarrisonsHandler.SelectedGarrisonsCollectionChanged += GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged;
		}
		if (FleetHeroPanel != null)
		{
			FleetHeroPanel.OnHeroShipToggled += FleetHeroPanel_OnHeroShipToggled;
			FleetHeroPanel.OnHeroShipRefreshed += FleetHeroPanel_OnShipRefreshed;
		}
	}

	public override void Unload()
	{
		if (FleetHeroPanel != null)
		{
			FleetHeroPanel.OnHeroShipToggled -= FleetHeroPanel_OnHeroShipToggled;
			FleetHeroPanel.OnHeroShipRefreshed -= FleetHeroPanel_OnShipRefreshed;
		}
		if (GuiGarrisonsHandler != null)
		{
			GuiGarrisonsHandler.SelectedGarrisonsCollectionChanged -= GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged;
		}
        RetrofitButton.AgeTransform.AgeTooltip.ReleaseData();
		base.Unload();
	}

	/// <summary>
	/// Builds a new list on each call by concatenating the per-garrison lists in dictionary order,
	/// so callers may add to it freely. Example: two garrisons with 2 and 1 selected ships plus a
	/// selected hero give 4 ships with withHero true and 3 with the default false. The hero ship is
	/// always last.
	/// </summary>
	public List<Ship> GetSelectedShips(bool withHero = false)
	{
		List<Ship> selectedShips = new List<Ship>();
		foreach (KeyValuePair<Garrison, List<Ship>> item in selectedShipsPerGarrison)
		{
			selectedShips.AddRange(item.Value);
		}
		if (withHero && FleetHeroPanel != null && FleetHeroPanel.IsHeroShipSelected)
		{
			selectedShips.Add(FleetHeroPanel.HeroGuiShip.Ship);
		}
		return selectedShips;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Assigning the property subscribes to client state changes for as long as the panel is
		// shown.
		EndTurnService = Services.GetService<IEndTurnService>();
		if (ScrapSellButtonDisabler != null)
		{
			if (!ScrapSellButtonDisabler.Initialized)
			{
				// Hooks the callback only once, so the disabler's Refresh reaches
				// ScrapSellButtonDisabler_OnRefresh, which updates the scrap and sell buttons.
				ScrapSellButtonDisabler.OnRefreshManual = ScrapSellButtonDisabler_OnRefresh;
			}
			if (!ScrapSellButtonDisabler.IsRegistered)
			{
				ScrapSellButtonDisabler.Register();
			}
		}
		RefreshNow();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// The repair branch asserts the service exists, while the retrofit and create branches
		// skip RemoveKey when it is missing; all three clear their field either way.
		if (!string.IsNullOrEmpty(repairTutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			tutorialManagementService.RemoveKey(repairTutorialKey);
			repairTutorialKey = null;
		}
		if (!string.IsNullOrEmpty(retrofitTutorialKey))
		{
			ITutorialManagementService retrofitService = Services.GetService<ITutorialManagementService>();
			if (retrofitService != null)
			{
				retrofitService.RemoveKey(retrofitTutorialKey);
			}
			retrofitTutorialKey = null;
		}
		if (!string.IsNullOrEmpty(createTutorialKey))
		{
			ITutorialManagementService createService = Services.GetService<ITutorialManagementService>();
			if (createService != null)
			{
				createService.RemoveKey(createTutorialKey);
			}
			createTutorialKey = null;
		}
		EndTurnService = null;
	}

	/// <summary>
	/// Rebuilds the garrison list from scratch. Every panel is unbound, then one child per selected
	/// garrison is reserved and bound through BindGarrisonPanel, then the children are arranged and
	/// the scroll view is told its content moved.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		UnbindGarrisonPanels();
		List<Garrison> selectedGarrisons = GuiGarrisonsHandler.SelectedGarrisons;
		base.AgeTransform.ComputeExtents();
		GarrisonPanelsScrollView.AgeTransform.ComputeExtents();
		GarrisonPanelsScrollView.Viewport.ComputeExtents();
		GarrisonPanelsTable.ComputeExtents();
		// Reserving first guarantees RefreshChildrenIList has one child available per garrison.
		GarrisonPanelsTable.ReserveChildren(selectedGarrisons.Count, GarrisonPanelPrefab, "GarrisonPanel");
		GarrisonPanelsTable.RefreshChildrenIList(selectedGarrisons, BindGarrisonPanel);
		GarrisonPanelsTable.ArrangeChildren();
		GarrisonPanelsScrollView.OnPositionRecomputed();
		// Panels stay non-interactive until the client state is ready;
		// EndTurnService_GameClientStateChange marks the panel dirty so this is re-evaluated.
		GarrisonPanelsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		if (OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new EventArgs());
		}
		// Only the first selected garrison decides whose ships are shown. If it is foreign, that
		// garrison's DisplayedEmpire is used.
		Empire empire = Gui.PlayerEmpire;
		if (selectedGarrisons.Count > 0 && selectedGarrisons[0].Empire != Gui.PlayerEmpire)
		{
			empire = selectedGarrisons[0].DisplayedEmpire;
		}
		if (OtherEmpireBanner != null)
		{
			// The foreign banner and the action banner are mutually exclusive, since one tests
			// inequality and the other equality against the same empire.
			OtherEmpireBanner.Visible = (Gui.PlayerEmpire != empire);
			if (OtherEmpireBanner.Visible)
			{
				int shipCount = 0;
				for (int i = 0; i < selectedGarrisons.Count; i++)
				{
					shipCount += selectedGarrisons[i].ShipsCount;
				}
				string key = null;
				string descriptionKey = null;
				string leaderAndFaction = Gui.GuiWrapperProviderService.GetGuiEmpire(empire).GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
				// Ship counts are summed over every selected garrison. For example 1 + 2 = 3 picks
				// the plural keys, while 0 or 1 picks the single ones.
				if (shipCount > 1)
				{
					key = "%FleetsScreenOtherEmpireShipsContentFormatPlural";
					descriptionKey = "%FleetsScreenOtherEmpireShipsContentDescriptionPlural";
				}
				else
				{
					key = "%FleetsScreenOtherEmpireShipsContentFormatSingle";
					descriptionKey = "%FleetsScreenOtherEmpireShipsContentDescriptionSingle";
				}
				// When garrisons are present, the leader text is recomputed from their GUIDs and
				// replaces the generic value from above.
				if (selectedGarrisons != null && selectedGarrisons.Count > 0)
				{
					GameEntityGUID[] garrisonGuids = new GameEntityGUID[selectedGarrisons.Count];
					for (int j = 0; j < selectedGarrisons.Count; j++)
					{
						garrisonGuids[j] = selectedGarrisons[j].GUID;
					}
					leaderAndFaction = Gui.GuiWrapperProviderService.GetGuiEmpire(empire).GetLeaderAndFaction(garrisonGuids, Gui.PlayerEmpire, false, true);
				}
				else
				{
					leaderAndFaction = Gui.GuiWrapperProviderService.GetGuiEmpire(empire).GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
				}
				OtherEmpireContent.Text = Gui.Localize(key, shipCount, leaderAndFaction);
				OtherEmpireBanner.AgeTooltip.Content = descriptionKey;
			}
		}
		// Action buttons are only for the player's own ships, so they are refreshed only when the
		// banner is visible.
		ActionBanner.Visible = (Gui.PlayerEmpire == empire);
		if (ActionBanner.Visible)
		{
			RefreshButtons();
		}
	}

	/// <summary>
	/// Repair and retrofit are evaluated with the hero ship included, while create passes the hero
	/// separately. A tutorial key is added the first time a button becomes enabled and stays until
	/// OnEndHide, even if the button is later disabled.
	/// </summary>
	protected void RefreshButtons()
	{
		RefreshSelectAllButton();
		RefreshCreateButton();
		RefreshRepairButton(RepairButton, GetSelectedShips(true));
		RefreshRetrofitButton(RetrofitButton, GetSelectedShips(true));
		if (((AgeControl)RepairButton).Enable && string.IsNullOrEmpty(repairTutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			repairTutorialKey = $"{GetType()}_RepairButton";
			tutorialManagementService.AddKey(repairTutorialKey);
		}
		if (((AgeControl)RetrofitButton).Enable && string.IsNullOrEmpty(retrofitTutorialKey))
		{
			ITutorialManagementService retrofitService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(retrofitService);
			retrofitTutorialKey = $"{GetType()}_RetrofitButton";
			retrofitService.AddKey(retrofitTutorialKey);
		}
		// With a disabler, the scrap and sell refresh goes through its callback so the tutorial
		// target can apply its process afterward. Without one, the buttons are refreshed directly.
		if (ScrapSellButtonDisabler != null)
		{
			ScrapSellButtonDisabler.Refresh();
		}
		else
		{
			RefreshScrapSellButtons();
		}
		ActionBanner.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	/// <summary>
	/// Both tooltips get their default text first. Then exactly one of scrap or sell is made
	/// visible, depending on CanSellShips for the player empire, and only that one is fully
	/// refreshed, overwriting its default text.
	/// </summary>
	private void RefreshScrapSellButtons()
	{
        SellButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetSellDescription");
        ScrapButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetScrapDescription");
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Gui.AssertNotNull(tradingManagementService);
		if (tradingManagementService.CanSellShips(Gui.PlayerEmpire, null))
		{
			ScrapButton.Visible = false;
			SellButton.Visible = true;
			RefreshSellButton();
		}
		else
		{
			ScrapButton.Visible = true;
			SellButton.Visible = false;
			RefreshScrapButton();
		}
	}

	/// <summary>
	/// Ship items that lack a GuiShip or belong to another empire are disabled and shown
	/// unselected. The player's own items mirror whether their ship is in this garrison's selected
	/// list.
	/// </summary>
	private void BindGarrisonPanel(AgeTransform tableItem, Garrison garrison, int index)
	{
		GarrisonPanel component = tableItem.GetComponent<GarrisonPanel>();
		if (component != null)
		{
			component.AgeTransform.ComputeExtents();
			component.ShowHeroShip = ShowHeroShips;
			component.Bind(garrison, base.gameObject);
			component.Show();
			List<Ship> selectedGarrisonShips = selectedShipsPerGarrison[garrison];
			foreach (ShipItem child in component.ShipTable.GetChildren<ShipItem>())
			{
				child.AgeTransform.Enable = (child.GuiShip != null && child.GuiShip.Empire == Gui.PlayerEmpire);
				child.SelectionToggle.State = ((child.GuiShip == null || child.GuiShip.Empire != Gui.PlayerEmpire) ? false : selectedGarrisonShips.Contains(child.GuiShip.Ship));
			}
		}
	}

	private void UnbindGarrisonPanels()
	{
		foreach (GarrisonPanel child in GarrisonPanelsTable.GetChildren<GarrisonPanel>())
		{
			child.Unbind();
			child.Hide(instant: true);
		}
	}

	/// <summary>
	/// The ContainsKey guard keeps the subscription to one per garrison even if the garrison is
	/// added again. All of its ships are then selected, so a newly added garrison starts fully
	/// selected.
	/// </summary>
	private void AddSelectedGarrison(Garrison garrison)
	{
		if (!selectedShipsPerGarrison.ContainsKey(garrison))
		{
			selectedShipsPerGarrison.Add(garrison, new List<Ship>());
			garrison.OnShipCollectionChanged += Garrison_OnShipCollectionChanged;
		}
		for (int i = 0; i < garrison.Ships.Count; i++)
		{
			SelectShip(garrison.Ships[i], select: true);
		}
		base.Dirty = true;
	}

	private void RemoveSelectedGarrison(Garrison garrison)
	{
		// Ships are deselected while the dictionary entry still exists, because SelectShip indexes
		// it. A null Ships list skips this step.
		if (garrison.Ships != null)
		{
			for (int i = 0; i < garrison.Ships.Count; i++)
			{
				SelectShip(garrison.Ships[i], select: false);
			}
		}
		if (selectedShipsPerGarrison.ContainsKey(garrison))
		{
			garrison.OnShipCollectionChanged -= Garrison_OnShipCollectionChanged;
			selectedShipsPerGarrison.Remove(garrison);
		}
		// Unbinds only the first panel showing this garrison and stops there.
		foreach (GarrisonPanel child in GarrisonPanelsTable.GetChildren<GarrisonPanel>())
		{
			if (child.GuiGarrison != null && child.GuiGarrison.Garrison == garrison)
			{
				child.Unbind();
				child.Dirty = false;
				break;
			}
		}
		base.Dirty = true;
	}

	/// <summary>
	/// Selecting never adds a duplicate, and deselecting a ship that is not in the list leaves it
	/// unchanged. The event fires on every call, so bulk callers raise it once per ship.
	/// </summary>
	private void SelectShip(Ship ship, bool select)
	{
		if (select)
		{
			if (!selectedShipsPerGarrison[ship.Garrison].Contains(ship))
			{
				selectedShipsPerGarrison[ship.Garrison].Add(ship);
			}
		}
		else
		{
			selectedShipsPerGarrison[ship.Garrison].Remove(ship);
		}
		if (OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new EventArgs());
		}
		base.Dirty = true;
	}

	/// <summary>
	/// Walks the handler's SelectedGarrisons rather than the dictionary keys. The hero ship follows
	/// the same select flag, and the event fires once more at the end.
	/// </summary>
	private void SelectAllShips(bool select)
	{
		List<Garrison> selectedGarrisons = GuiGarrisonsHandler.SelectedGarrisons;
		for (int i = 0; i < selectedGarrisons.Count; i++)
		{
			for (int j = 0; j < selectedGarrisons[i].Ships.Count; j++)
			{
				SelectShip(selectedGarrisons[i].Ships[j], select);
			}
		}
		if (FleetHeroPanel != null)
		{
			FleetHeroPanel.SelectHeroShip(select);
		}
		if (OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new EventArgs());
		}
		base.Dirty = true;
	}

	/// <summary>
	/// Clears every garrison's list, then selects only the given ship. For a regular ship the hero
	/// is also deselected. For a hero ship no regular ship stays selected, and the hero's state is
	/// left to FleetHeroPanel.
	/// </summary>
	private void SelectShipRadioMode(Ship ship)
	{
		foreach (KeyValuePair<Garrison, List<Ship>> item in selectedShipsPerGarrison)
		{
			item.Value.Clear();
		}
		if (!(ship is HeroShip))
		{
			selectedShipsPerGarrison[ship.Garrison].Add(ship);
			if (FleetHeroPanel != null)
			{
				FleetHeroPanel.SelectHeroShip(select: false);
			}
		}
		if (OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new EventArgs());
		}
		base.Dirty = true;
	}

	/// <summary>
	/// Enabled when something is left to select: an unselected hero, or any garrison with fewer
	/// selected ships than it holds. For example, 2 of 3 selected enables it. It is disabled when
	/// everything is selected or nothing is shown.
	/// </summary>
	private void RefreshSelectAllButton()
	{
		if (FleetHeroPanel != null && FleetHeroPanel.HasHeroShip && !FleetHeroPanel.IsHeroShipSelected)
		{
			SelectAllButton.Enable = true;
			return;
		}
		foreach (KeyValuePair<Garrison, List<Ship>> item in selectedShipsPerGarrison)
		{
			if (item.Key.Ships != null && item.Value.Count < item.Key.Ships.Count)
			{
				SelectAllButton.Enable = true;
				return;
			}
		}
		SelectAllButton.Enable = false;
	}

	private void RefreshCreateButton()
	{
		List<Ship> selectedShips = GetSelectedShips();
		// The hero is passed separately because GetSelectedShips is called here without it.
		Hero hero = (FleetHeroPanel != null && FleetHeroPanel.IsHeroShipSelected) ? FleetHeroPanel.GuiHero.Hero : null;
		if (DepartmentOfDefense.CanCreateFleet(selectedShips, hero, out FailureInfo failureReason))
		{
			CreateButton.Enable = true;
            CreateButton.AgeTransform.AgeTooltip.Content = "%FleetCreateFromShipsDescription";
		}
		else
		{
			CreateButton.Enable = false;
            CreateButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%FleetCreateFromShipsDescription", failureReason);
		}
		bool hasHangarSelection = false;
		foreach (KeyValuePair<Garrison, List<Ship>> item in selectedShipsPerGarrison)
		{
			if (item.Key is Hangar)
			{
				hasHangarSelection = true;
				break;
			}
		}
		// Unlike the repair and retrofit keys, the create key is removed again once no hangar is
		// in the selection or the button is hidden or disabled.
		if (hasHangarSelection && CreateButton.Visible && CreateButton.Enable)
		{
			if (string.IsNullOrEmpty(createTutorialKey))
			{
				ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
				Gui.AssertNotNull(tutorialManagementService);
				createTutorialKey = $"{GetType()}_CreateFleetButton";
				tutorialManagementService.AddKey(createTutorialKey);
			}
		}
		else if (!string.IsNullOrEmpty(createTutorialKey))
		{
			ITutorialManagementService removalService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(removalService);
			removalService.RemoveKey(createTutorialKey);
			createTutorialKey = null;
		}
	}

	private void RefreshRepairButton()
	{
	}

	private void RefreshScrapButton()
	{
		// The scrap value is summed over all selected ships, the hero included, before any check.
		// A failure tooltip therefore still shows the total, inserted by string.Format into the
		// formatted failure text.
		List<Ship> selectedShips = GetSelectedShips(withHero: true);
		float scrapValue = 0f;
		for (int i = 0; i < selectedShips.Count; i++)
		{
			scrapValue += DepartmentOfTheTreasury.GetScrapValue(Gui.PlayerEmpire, selectedShips[i]);
		}
		for (int j = 0; j < selectedShips.Count; j++)
		{
			// The first ship that cannot be scrapped disables the button and ends the method, so
			// the remaining ships are not checked.
			if (!DepartmentOfDefense.CanScrapShip(selectedShips[j], out FailureInfo failureReason))
			{
				((AgeControl)ScrapButton).Enable = false;
                ScrapButton.AgeTransform.AgeTooltip.Content = string.Format(Gui.FormatFailureInfo("%FleetScrapDescription", failureReason), Cyrotor.Extensions.FloatExtensions.ToString(scrapValue, 0, false, false));
				return;
			}
		}
		// An empty selection passes the loop trivially, so it is handled here as a NoShipsSelected
		// failure with a zero value.
		if (selectedShips.Count > 0)
		{
			((AgeControl)ScrapButton).Enable = true;
            ScrapButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetScrapDescription", Cyrotor.Extensions.FloatExtensions.ToString(scrapValue, 0, false, false));
		}
		else
		{
			((AgeControl)ScrapButton).Enable = false;
            ScrapButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%FleetScrapDescription", Cyrotor.Extensions.FloatExtensions.ToString(scrapValue, 0, false, false)), (string)FailureFlags.NoShipsSelected);
		}
	}

	private void RefreshSellButton()
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Gui.AssertNotNull(tradingManagementService);
		List<Ship> selectedShips = GetSelectedShips();
		float selloutPrice = 0f;
		// Each ship's tradable value is converted to a sellout price in EmpireMoney for the player
		// empire, and the prices are summed.
		for (int i = 0; i < selectedShips.Count; i++)
		{
			float tradableShipValue = tradingManagementService.GetTradableShipValue(selectedShips[i]);
			selloutPrice += tradingManagementService.GetTradablePrice(TradableTransactionType.Sellout, DepartmentOfTheTreasury.Resources.EmpireMoney, Gui.PlayerEmpire, tradableShipValue);
		}
		for (int j = 0; j < selectedShips.Count; j++)
		{
			if (!DepartmentOfDefense.CanScrapShip(selectedShips[j], out FailureInfo failureReason))
			{
				((AgeControl)SellButton).Enable = false;
                SellButton.AgeTransform.AgeTooltip.Content = string.Format(Gui.FormatFailureInfo("%FleetSellDescription", failureReason), Cyrotor.Extensions.FloatExtensions.ToString(selloutPrice, 0, false, false));
				return;
			}
		}
		if (selectedShips.Count > 0)
		{
			((AgeControl)SellButton).Enable = true;
            SellButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetSellDescription", Cyrotor.Extensions.FloatExtensions.ToString(selloutPrice, 0, false, false));
		}
		else
		{
			((AgeControl)SellButton).Enable = false;
            SellButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%FleetSellDescription", Cyrotor.Extensions.FloatExtensions.ToString(selloutPrice, 0, false, false)), (string)FailureFlags.NoShipsSelected);
		}
	}

	/// <summary>
	/// Ignored while a drag is in progress. Shift selects a range, Ctrl applies the item's toggle
	/// state to its ship, and a plain click selects only that ship.
	/// </summary>
	private void OnToggleShipItem(ShipItem shipItem)
	{
		if (GuiGarrisonsHandler.IsDragInProgress())
		{
			return;
		}
		if (Input.IsShiftKeyDown())
		{
			// With no valid anchor, the range starts open, so every ship from the first one up to
			// the clicked ship is selected.
			bool inRange = !lastClickedShipGUID.IsValid;
			// Ranges follow dictionary key order and each garrison's ship order. Ships outside the
			// range are deselected. Example with ships A, B, C, D, anchor B, click D: A is
			// deselected, B opens the range, C is selected, and D is selected and closes it,
			// giving B, C, D.
			foreach (Garrison key in selectedShipsPerGarrison.Keys)
			{
				for (int i = 0; i < key.Ships.Count; i++)
				{
					Ship ship = key.Ships[i];
					bool justStarted = false;
					if (!inRange && (ship.GUID == lastClickedShipGUID || ship == shipItem.GuiShip.Ship))
					{
						inRange = true;
						// justStarted stops the ship that opened the range from closing it in the
						// same step.
						justStarted = true;
					}
					SelectShip(ship, inRange);
					if (!justStarted && inRange && (ship.GUID == lastClickedShipGUID || ship == shipItem.GuiShip.Ship))
					{
						inRange = false;
					}
				}
			}
			// Returns without moving the anchor, so repeated shift-clicks keep extending from the
			// same ship.
			return;
		}
		if (Input.IsControlKeyDown())
		{
			SelectShip(shipItem.GuiShip.Ship, shipItem.SelectionToggle.State);
		}
		else
		{
			SelectShipRadioMode(shipItem.GuiShip.Ship);
		}
		if (!(shipItem.GuiShip.Ship is HeroShip))
		{
			// Hero ships are not in selectedShipsPerGarrison, so they never become the range
			// anchor.
			lastClickedShipGUID = shipItem.GuiShip.Ship.GUID;
		}
	}

	private void OnDragStarted(ShipItem shipItemDragInitiator)
	{
		foreach (GarrisonPanel child in GarrisonPanelsTable.GetChildren<GarrisonPanel>())
		{
			foreach (ShipItem shipItem in child.ShipTable.GetChildren<ShipItem>())
			{
				if (shipItem.SelectionToggle.State)
				{
					// Selected items are dimmed while dragged; OnDragCompleted restores alpha 1 on
					// the items that are still selected.
					shipItem.AgeTransform.Alpha = 0.5f;
				}
			}
		}
		if (GuiGarrisonsHandler != null)
		{
			GuiGarrisonsHandler.OnDragStarted(shipItemDragInitiator);
		}
	}

	private void OnDragCompleted(ShipItem shipItemDragInitiator)
	{
		foreach (GarrisonPanel child in GarrisonPanelsTable.GetChildren<GarrisonPanel>())
		{
			foreach (ShipItem shipItem in child.ShipTable.GetChildren<ShipItem>())
			{
				if (shipItem.SelectionToggle.State)
				{
					shipItem.AgeTransform.Alpha = 1f;
				}
			}
		}
		if (GuiGarrisonsHandler != null)
		{
			GuiGarrisonsHandler.OnDragCompleted();
		}
		// After a drag the whole selection, hero included, is cleared.
		SelectAllShips(select: false);
		base.Dirty = true;
	}

	private void OnSelectAllCb(GameObject obj = null)
	{
		SelectAllShips(select: true);
	}

	private void OnCreateCb(GameObject obj = null)
	{
		List<Ship> selectedShips = GetSelectedShips();
		Hero hero = (FleetHeroPanel != null && FleetHeroPanel.IsHeroShipSelected) ? FleetHeroPanel.GuiHero.Hero : null;
		FailureInfo failureReason;
		// The check is repeated at click time, so the handler is called only if it still passes.
		if (DepartmentOfDefense.CanCreateFleet(selectedShips, hero, out failureReason))
		{
			GuiGarrisonsHandler.CreateFleet(selectedShips, hero);
		}
	}

	private void OnRepairCb(GameObject obj = null)
	{
		List<Ship> selectedShips = GetSelectedShips();
		if (FleetHeroPanel != null && FleetHeroPanel.IsHeroShipSelected)
		{
			selectedShips.Add(FleetHeroPanel.HeroGuiShip.Ship);
		}
		// The repair order carries ship GUIDs, and its completion callback refreshes the buttons.
		GameEntityGUID[] shipGuids = new GameEntityGUID[selectedShips.Count];
		for (int i = 0; i < shipGuids.Length; i++)
		{
			shipGuids[i] = selectedShips[i].GUID;
		}
		OrderRepairShips order = new OrderRepairShips(Gui.PlayerEmpire.Index, shipGuids);
		Ticket ticket;
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, OnOrderProcessed);
	}

	private void OnRetrofitCb(GameObject obj = null)
	{
		List<Ship> ships = GetSelectedShips();
		OrderRetrofitShips order = new OrderRetrofitShips(Gui.PlayerEmpire.Index, ships);
		Ticket ticket;
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, OnOrderProcessed);
	}

	/// <summary>
	/// Buttons are recomputed only while they are shown, that is, when the selection belongs to the
	/// player.
	/// </summary>
	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (ActionBanner.Visible)
		{
			RefreshButtons();
		}
	}

	private void OnScrapCb(GameObject obj = null)
	{
		// Scrap and sell only ask for confirmation here; the action runs in the matching
		// confirmation callback.
		Gui.GuiService.ShowMessage("%ShipsManagementScrapConfirmDescription", MessageBoxType.IMPORTANT, OnScrapConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
	}

	private void OnSellCb(GameObject obj = null)
	{
		Gui.GuiService.ShowMessage("%ShipsManagementSellConfirmDescription", MessageBoxType.IMPORTANT, OnSellConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
	}

	private void OnScrapConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			// Ships that fail CanScrapShip are dropped and the rest proceed, and the handler is
			// not called when none remain. The hero ship is not included.
			List<Ship> selectedShips = GetSelectedShips();
			List<Ship> shipsToScrap = new List<Ship>();
			for (int i = 0; i < selectedShips.Count; i++)
			{
				if (DepartmentOfDefense.CanScrapShip(selectedShips[i], out FailureInfo _))
				{
					shipsToScrap.Add(selectedShips[i]);
				}
			}
			if (shipsToScrap.Count > 0)
			{
				GuiGarrisonsHandler.ScrapShips(shipsToScrap);
			}
		}
	}

	private void OnSellConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			// Same filtering as scrap, but the remaining ships are sold through the handler.
			List<Ship> selectedShips = GetSelectedShips();
			List<Ship> shipsToSell = new List<Ship>();
			for (int i = 0; i < selectedShips.Count; i++)
			{
				if (DepartmentOfDefense.CanScrapShip(selectedShips[i], out FailureInfo _))
				{
					shipsToSell.Add(selectedShips[i]);
				}
			}
			if (shipsToSell.Count > 0)
			{
				GuiGarrisonsHandler.SellShips(shipsToSell);
			}
		}
	}

	private void GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Elements that are not garrisons are ignored. Add and Remove update the selection, and
		// any other action only marks the panel dirty.
		Garrison garrison = e.Element as Garrison;
		if (garrison == null)
		{
			return;
		}
		if (e.Action == CollectionChangeAction.Add)
		{
			AddSelectedGarrison(garrison);
		}
		else if (e.Action == CollectionChangeAction.Remove)
		{
			RemoveSelectedGarrison(garrison);
		}
		else
		{
			Gui.LogError("What should we do here?");
			base.Dirty = true;
		}
		// The anchor is reset on every garrison change, since the set of ships that range
		// selection walks has changed.
		lastClickedShipGUID = GameEntityGUID.Zero;
	}

	private void Garrison_OnShipCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// A ship that leaves a garrison is dropped from that garrison's selection. Ships added to
		// a garrison are not selected automatically, but every change raises
		// OnShipCollectionChanged and dirties the panel.
		if (e.Action == CollectionChangeAction.Remove)
		{
			Garrison garrison = sender as Garrison;
			Ship item = e.Element as Ship;
			if (garrison != null && item != null && selectedShipsPerGarrison.ContainsKey(garrison))
			{
				selectedShipsPerGarrison[garrison].Remove(item);
			}
		}
		if (OnShipCollectionChanged != null)
		{
			this.OnShipCollectionChanged(this, new EventArgs());
		}
		base.Dirty = true;
	}

	private void Ship_Refreshed(object sender)
	{
		base.Dirty = true;
	}

	private void FleetHeroPanel_OnShipRefreshed()
	{
		this.Ship_Refreshed(null);
	}

	private void FleetHeroPanel_OnHeroShipToggled(ShipItem item)
	{
		if (GuiGarrisonsHandler.IsDragInProgress())
		{
			return;
		}
		// A plain click that leaves the hero selected switches to radio mode and clears all
		// regular ships. With Ctrl or Shift, or on deselection, the other ships stay as they are.
		if (FleetHeroPanel != null && FleetHeroPanel.IsHeroShipSelected && !Input.IsControlKeyDown() && !Input.IsShiftKeyDown())
		{
			SelectShipRadioMode(FleetHeroPanel.HeroGuiShip.Ship);
		}
		base.Dirty = true;
	}

	private void ScrapSellButtonDisabler_OnRefresh(IGuiTutorialDisablerTarget target)
	{
		RefreshScrapSellButtons();
		// The target is applied after the refresh, so RefreshScrapSellButtons does not overwrite
		// what it sets on the buttons.
		target.ApplyTargetProcess(ScrapButton.AgeTransform, ScrapButton.AgeTransform.AgeTooltip);
		target.ApplyTargetProcess(SellButton.AgeTransform, SellButton.AgeTransform.AgeTooltip);
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only entering the main turn state or the finished-and-locked state triggers a refresh,
		// which re-evaluates IsCurrentClientStateReady for the table and the action banner.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			base.Dirty = true;
		}
	}
}
