/*
 * Runs a two-tab economy screen (Economy and Marketplace) with an inflation side panel and a trade
 * overview side panel. Load creates the side panels and loads the child panels, and Unload tears
 * them down. OnPlayerEmpireChanged binds the screen to an empire by attaching handlers to that
 * empire's science and commerce departments. The trade overview panel appears only when the empire
 * can have trading companies and the Marketplace tab is not selected; show, tab switch and both
 * department events each check this. Refresh enables the Marketplace tab toggle only when the
 * marketplace is accessible, and otherwise puts the failure reason in its tooltip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EconomyScreen : GuiScreen
{
	/// <summary>
	/// The values double as indices into Tabs and as the radio group selection, so Economy (0) maps
	/// to Tabs[0] and Marketplace (1) to Tabs[1].
	/// </summary>
	public enum TabName
	{
		Economy,
		Marketplace
	}

	public Transform TradeOverviewSidePanelPrefab;

	public Transform InflationSidePanelPrefab;

	public AgeControlToggle ToggleSystems;

	public AgeControlToggle ToggleEconomy;

	public GuiRadioGroup TabsToggleGroup;

	public GuiPanel[] Tabs;

	public AgeTransform MarketplaceTabToggle;

	public EconomyPanel EconomyPanel;

	public MarketplacePanel MarketplacePanel;

	private DepartmentOfScience privateDepartmentOfScience;

	private DepartmentOfCommerce privateDepartmentOfCommerce;

	private InflationSidePanel inflationSidePanel;

	/// <summary>
	/// Holds only the trade overview panel, so it can be passed as a group to ShowSidePanels and
	/// HideSidePanels.
	/// </summary>
	private SidePanel[] tradeRelatedSidePanels;

	private TradeOverviewSidePanel tradeOverviewSidePanel;

	public TabName CurrentTabName { get; set; }

	public Empire InspectedEmpire { get; private set; }

	/// <summary>
	/// The setter moves the TechnologyUnlocked handler from the old department to the new one;
	/// assigning null just detaches it.
	/// </summary>
	private DepartmentOfScience DepartmentOfScience
	{
		get
		{
			return privateDepartmentOfScience;
		}
		set
		{
			if (privateDepartmentOfScience != null)
			{
				privateDepartmentOfScience.TechnologyUnlocked -= DepartmentOfScience_TechnologyUnlocked;
			}
			privateDepartmentOfScience = value;
			if (privateDepartmentOfScience != null)
			{
				privateDepartmentOfScience.TechnologyUnlocked += DepartmentOfScience_TechnologyUnlocked;
			}
		}
	}

	/// <summary>
	/// Same pattern as DepartmentOfScience, for the TradingCompanyCreated handler.
	/// </summary>
	private DepartmentOfCommerce DepartmentOfCommerce
	{
		get
		{
			return privateDepartmentOfCommerce;
		}
		set
		{
			if (privateDepartmentOfCommerce != null)
			{
				privateDepartmentOfCommerce.TradingCompanyCreated -= DepartmentOfCommerce_TradingCompanyCreated;
			}
			privateDepartmentOfCommerce = value;
			if (privateDepartmentOfCommerce != null)
			{
				privateDepartmentOfCommerce.TradingCompanyCreated += DepartmentOfCommerce_TradingCompanyCreated;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		GuiButtonAligner[] buttonAligners = GetComponentsInChildren<GuiButtonAligner>();
		for (int i = 0; i < buttonAligners.Length; i++)
		{
			buttonAligners[i].Align();
		}
		// The side panels exist only after Load, so show, hide, binding and the department
		// handlers all depend on Load having run.
		inflationSidePanel = sidePanelsWindow.AddSidePanel<InflationSidePanel>(InflationSidePanelPrefab);
		tradeOverviewSidePanel = sidePanelsWindow.AddSidePanel<TradeOverviewSidePanel>(TradeOverviewSidePanelPrefab);
		tradeRelatedSidePanels = new SidePanel[1] { tradeOverviewSidePanel };
		TabsToggleGroup.Load();
		EconomyPanel.Load();
		MarketplacePanel.Load();
	}

	protected override void Unload()
	{
		// Tears down in roughly the reverse order of Load.
		EconomyPanel.Unload();
		MarketplacePanel.Unload();
		TabsToggleGroup.Unload();
		sidePanelsWindow.RemoveSidePanel(tradeOverviewSidePanel);
		sidePanelsWindow.RemoveSidePanel(inflationSidePanel);
		inflationSidePanel = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// Each new game starts on the Economy tab.
		CurrentTabName = TabName.Economy;
		EconomyPanel.OnGameCreated();
		MarketplacePanel.OnGameCreated();
	}

	protected override void OnGameReleasing()
	{
		EconomyPanel.OnGameReleasing();
		MarketplacePanel.OnGameReleasing();
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		sidePanelsWindow.ShowSidePanel(inflationSidePanel);
		// InspectedEmpire must already be set here, or this line throws.
		if (InspectedEmpire.CanHaveTradingCompanies && CurrentTabName != TabName.Marketplace)
		{
			sidePanelsWindow.ShowSidePanels(tradeRelatedSidePanels);
		}
		sidePanelsWindow.ShowTransition();
		// Syncs the radio group first; OnSwitchModeCb then hides and reshows the same tab index,
		// which makes the stored tab visible.
		TabsToggleGroup.CurrentSelection = (int)CurrentTabName;
		OnSwitchModeCb((int)CurrentTabName);
		// Marks the screen dirty so Refresh updates the Marketplace toggle.
		base.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		EconomyPanel.Hide();
		MarketplacePanel.Hide();
		sidePanelsWindow.HideSidePanels(tradeRelatedSidePanels);
		sidePanelsWindow.HideSidePanel(inflationSidePanel);
		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		base.Refresh();
		sidePanelsWindow.RefreshVisibleSidePanelsNow();
		List<FailureInfo> failures;
		// When access is refused, failures holds the reasons, and only the first one is used for
		// the tooltip parameter and the button hint.
		if (MarketplacePanel.IsAccessible(InspectedEmpire, out failures))
		{
			MarketplaceTabToggle.Enable = true;
			MarketplaceTabToggle.AgeTooltip.Content = Gui.Localize("%EconomyScreenMarketplaceButtonDescription");
		}
		else
		{
			if (failures.Count > 0)
			{
				MarketplaceTabToggle.AgeTooltip.Content = Gui.FormatFailure("%EconomyScreenMarketplaceButtonDescription", FailureFlags.MustHaveTechnology, failures[0].Parameter);
				Gui.FormatButtonHint(MarketplaceTabToggle, failures[0]);
			}
			else
			{
				MarketplaceTabToggle.AgeTooltip.Content = Gui.FormatFailure("%EconomyScreenMarketplaceButtonDescription", FailureFlags.MustHaveTechnology, null);
			}
			MarketplaceTabToggle.Enable = false;
		}
	}

	private void BindInspectedEmpire()
	{
		// Assigning through the properties attaches the event handlers.
		DepartmentOfScience = InspectedEmpire.GetAgency<DepartmentOfScience>();
		DepartmentOfCommerce = InspectedEmpire.GetAgency<DepartmentOfCommerce>();
		tradeOverviewSidePanel.BindInspectedEmpire(InspectedEmpire);
	}

	private void UnbindInspectedEmpire()
	{
		// Releases in the reverse order of BindInspectedEmpire.
		tradeOverviewSidePanel.UnbindInspectedEmpire();
		DepartmentOfCommerce = null;
		DepartmentOfScience = null;
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// A null playerEmpire leaves the screen unbound and does not mark it dirty.
		if (InspectedEmpire != null)
		{
			UnbindInspectedEmpire();
		}
		InspectedEmpire = playerEmpire;
		if (InspectedEmpire != null)
		{
			BindInspectedEmpire();
			base.Dirty = true;
		}
	}

	private void OnSwitchModeCb(int selection)
	{
		// Hides the old tab before CurrentTabName changes; switching from Economy to Marketplace
		// hides Tabs[0], shows Tabs[1], then hides the trade panel.
		Tabs[(int)CurrentTabName].Hide();
		CurrentTabName = (TabName)selection;
		Tabs[(int)CurrentTabName].Show();
		if (CurrentTabName == TabName.Marketplace)
		{
			sidePanelsWindow.HideSidePanels(tradeRelatedSidePanels);
		}
		else if (!tradeOverviewSidePanel.Visible && InspectedEmpire.CanHaveTradingCompanies)
		{
			sidePanelsWindow.ShowSidePanels(tradeRelatedSidePanels);
		}
		// The notification is sent only when the service is registered.
		global::IPrismGameService prismGameService = global::Cyrotor.Unity.Framework.Services.GetService<global::IPrismGameService>();
		if (prismGameService != null)
		{
			prismGameService.Notify(global::PrismDataType.ScreenOpened, "EconomyScreenTab" + CurrentTabName, null);
		}
	}

	private void OnTabsTableCb(GameObject gameObject = null)
	{
		// In god mode, if the marketplace is inaccessible, this unlocks two technologies on
		// Gui.PlayerEmpire, which need not be InspectedEmpire, and then marks the screen dirty.
		if (GodGalaxyCursor.IsGuiInGodMode() && !MarketplacePanel.IsAccessible(InspectedEmpire, out var _))
		{
			DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
			departmentOfScience.UnlockTechnology("TechnologyDefinitionEconomyAndTrade3", silent: false);
			departmentOfScience.UnlockTechnology("TechnologyDefinitionEconomyAndTrade6", silent: false);
			base.Dirty = true;
		}
	}

	private void OnToggleMarketplaceHintCb(GameObject gameObject = null)
	{
		// Calls ActivateHint only when IsHintActive already reports true for the toggle.
		if (global::Gui.IsHintActive(MarketplaceTabToggle))
		{
			global::Gui.ActivateHint(MarketplaceTabToggle);
		}
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement scienceConstructibleElement)
	{
		// A newly unlocked technology can make CanHaveTradingCompanies true, so the trade panel is
		// revealed while the screen is open on the Economy tab.
		if (base.Visible && !tradeOverviewSidePanel.Visible && InspectedEmpire.CanHaveTradingCompanies && CurrentTabName != TabName.Marketplace)
		{
			sidePanelsWindow.ShowSidePanels(tradeRelatedSidePanels);
		}
	}

	private void DepartmentOfCommerce_TradingCompanyCreated(object sender, TradingCompanyCreatedEventArgs e)
	{
		// Marks the screen dirty even when it is hidden. This show condition does not check
		// CanHaveTradingCompanies.
		base.Dirty = true;
		if (base.Visible && !tradeOverviewSidePanel.Visible && CurrentTabName != TabName.Marketplace)
		{
			sidePanelsWindow.ShowSidePanels(tradeRelatedSidePanels);
		}
	}
}
