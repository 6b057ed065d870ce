/*
 * Runs a two-tab empire screen (systems list and victory) with two empire side panels that are
 * shown and hidden together. OnPlayerEmpireChanged rebinds both side panels and sets
 * InspectedEmpire, whose setter moves the Refreshed handler to the new empire. The handler defers
 * a redraw, and Refresh then marks only the active tab's panel dirty, or closes the window when no
 * major empire is inspected.
 */
using System.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EmpireScreen : GuiScreen
{
	/// <summary>
	/// The values double as indices into Tabs and as the radio group selection, so SystemsList (0)
	/// maps to Tabs[0] and Victory (1) to Tabs[1].
	/// </summary>
	public enum TabName
	{
		SystemsList,
		Victory
	}

	public Transform EmpireDescriptionSidePanelPrefab;

	public Transform EmpireStatusSidePanelPrefab;

	public AgeControlToggle ToggleSystems;

	public AgeControlToggle ToggleVictory;

	public GuiRadioGroup TabsToggleGroup;

	public GuiPanel[] Tabs;

	public StarSystemsManagementPanel StarSystemsManagementPanel;

	public VictoryAndPerformancePanel VictoryAndPerformancePanel;

	private EmpireDescriptionSidePanel empireDescriptionSidePanel;

	private EmpireStatusSidePanel happinessSidePanel;

	private SidePanel[] empireRelatedSidePanels;

	private MajorEmpire privateInspectedEmpire;

	public readonly int MaxVictoryCount = 6;

	public TabName CurrentTabName { get; set; }

	/// <summary>
	/// The setter detaches Empire_Refreshed from the previous empire before attaching it to the new
	/// one; assigning null leaves no subscription.
	/// </summary>
	public MajorEmpire InspectedEmpire
	{
		get
		{
			return privateInspectedEmpire;
		}
		private set
		{
			if (privateInspectedEmpire != null)
			{
                privateInspectedEmpire.Refreshed -= Empire_Refreshed;
			}
			privateInspectedEmpire = value;
			if (privateInspectedEmpire != null)
			{
                privateInspectedEmpire.Refreshed += Empire_Refreshed;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		empireDescriptionSidePanel = sidePanelsWindow.AddSidePanel<EmpireDescriptionSidePanel>(EmpireDescriptionSidePanelPrefab);
		happinessSidePanel = sidePanelsWindow.AddSidePanel<EmpireStatusSidePanel>(EmpireStatusSidePanelPrefab);
		// Groups both panels so show and hide handle them in one call.
		empireRelatedSidePanels = new SidePanel[2] { empireDescriptionSidePanel, happinessSidePanel };
		TabsToggleGroup.Load();
		StarSystemsManagementPanel.Load();
		VictoryAndPerformancePanel.Load();
	}

	protected override void Unload()
	{
		VictoryAndPerformancePanel.Unload();
		StarSystemsManagementPanel.Unload();
		TabsToggleGroup.Unload();
		// Removal is skipped when there is no side panel window, but the fields are still cleared.
		if (sidePanelsWindow != null)
		{
			sidePanelsWindow.RemoveSidePanel(empireDescriptionSidePanel);
			sidePanelsWindow.RemoveSidePanel(happinessSidePanel);
		}
		happinessSidePanel = null;
		empireDescriptionSidePanel = null;
		empireRelatedSidePanels = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// Each new game starts on the systems list tab.
		CurrentTabName = TabName.SystemsList;
		VictoryAndPerformancePanel.OnGameCreated();
	}

	protected override void OnGameReleasing()
	{
		VictoryAndPerformancePanel.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		sidePanelsWindow.ShowSidePanels(empireRelatedSidePanels);
		sidePanelsWindow.ShowTransition();
		// Shows the stored tab before syncing the radio group. RefreshNow then refreshes at once
		// instead of waiting for Dirty.
		OnSwitchModeCb((int)CurrentTabName);
		TabsToggleGroup.CurrentSelection = (int)CurrentTabName;
		RefreshNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		StarSystemsManagementPanel.Hide();
		VictoryAndPerformancePanel.Hide();
		sidePanelsWindow.HideSidePanels(empireRelatedSidePanels);
		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		// With no major empire inspected, the screen closes itself and refreshes nothing.
		if (InspectedEmpire == null)
		{
            Gui.GuiService.HideWindow(this, true);
			return;
		}
		base.Refresh();
		sidePanelsWindow.RefreshVisibleSidePanelsNow();
		// Only the visible tab's panel is marked dirty.
		if (CurrentTabName == TabName.SystemsList)
		{
			StarSystemsManagementPanel.Dirty = true;
		}
		else if (CurrentTabName == TabName.Victory)
		{
			VictoryAndPerformancePanel.Dirty = true;
		}
	}

	private void OnSwitchModeCb(int selection)
	{
		// Hides the old tab before CurrentTabName changes, then shows the newly selected one.
		Tabs[(int)CurrentTabName].Hide();
		CurrentTabName = (TabName)selection;
		Tabs[(int)CurrentTabName].Show();
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// Both panels are unbound on every call. A non-major empire becomes null through the as
		// cast, so the panels stay unbound.
		empireDescriptionSidePanel.Unbind();
		happinessSidePanel.Unbind();
		InspectedEmpire = playerEmpire as MajorEmpire;
		if (InspectedEmpire != null)
		{
			empireDescriptionSidePanel.Bind(InspectedEmpire);
			happinessSidePanel.Bind(InspectedEmpire);
			base.Dirty = true;
		}
	}

	private void Empire_Refreshed(object sender)
	{
		// Each Refreshed event from the inspected empire goes through DeferredDirty instead of
		// setting Dirty directly.
		DeferredDirty();
	}
}
