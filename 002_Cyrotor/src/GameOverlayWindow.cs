/*
 * Runs the in-game heads-up overlay: empire and control banners, a strategic resources banner, a
 * top title, a user-instruction caption, and five panels that appear only when the inspected
 * empire qualifies for them. Load subscribes to screen-visibility changes, loads and hides the
 * sub-panels, waits for the cursor service, and looks up the star system, planet and side-panel
 * windows. OnPlayerEmpireChanged binds every panel to the new empire. Screen, cursor, pirate-mark
 * and treasury events either rerun the visibility checks or set Dirty. Refresh then marks the
 * panels dirty and redoes the layout. Refresh and UpdateTopTitle rely on references that exist
 * only between Load and Unload.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Internal;

public class GameOverlayWindow : GuiWindow
{
	/// <summary>
	/// Refresh fits this group to its last visible child and uses its Bottom as the side-panels
	/// table's top margin, so side panels start just below the banners.
	/// </summary>
	public AgeTransform TopLeftBannersGroup;

	public ControlBanner ControlBanner;

	public EmpireBanner EmpireBanner;

	public ResourcesPanel StrategicsBanner;

	/// <summary>
	/// Rearranged at the end of each Refresh, after the panels inside it may have changed
	/// visibility.
	/// </summary>
	public AgeTransform TertiaryGroup;

	public LifeforceStatusPanel LifeforceStatusPanel;

	public GeneManagementShortcutPanel GeneManagementShortcutPanel;

	public TimeBubbleStockPanel TimeBubbleStockPanel;

	public GoldenAgePanel GoldenAgePanel;

	public PirateMarkInventoryPanel PirateMarkPanel;

	public TopTitlePanel TopTitlePanel;

	public DownloadDumpsOverlayPanel DownloadDumpsOverlayPanel;

	/// <summary>
	/// Visibility comes only from UpdateUserInstructionVisibility, while Refresh picks the caption
	/// text from the current cursor type.
	/// </summary>
	public AgeTransform UserIntructionGroup;

	public AgePrimitiveLabel UserIntructionCaption;

	public GameOverlayTooltipPanel GameOverlayTooltipPanel;

	/// <summary>
	/// These three window references are looked up at the end of Load and nulled in Unload.
	/// UpdateTopTitle and Refresh dereference them without checks.
	/// </summary>
	private SidePanelsWindow sidePanelsWindow;

	private StarSystemScreen starSystemScreen;

	private PlanetScreen planetScreen;

	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	private Cyrotor.WeakReference<ICursorService> privateCursorService;

	private IPiratesManagementService privatePirateService;

	/// <summary>
	/// Changed only through OnPlayerEmpireChanged. While it is null, every conditional panel is
	/// hidden and nothing is bound.
	/// </summary>
	public Empire InspectedEmpire
	{
		get;
		private set;
	}

	/// <summary>
	/// The setter detaches the handler from the old treasury before attaching it to the new one.
	/// Rebinding never stacks handlers, and assigning null just unsubscribes.
	/// </summary>
	public DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.privateDepartmentOfTheTreasury;
		}
		set
		{
			if (this.privateDepartmentOfTheTreasury != null)
			{
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.InspectedDepartmentOfTheTreasury_ResourcePropertyChange);
			}
			this.privateDepartmentOfTheTreasury = value;
			if (this.privateDepartmentOfTheTreasury != null)
			{
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.InspectedDepartmentOfTheTreasury_ResourcePropertyChange);
			}
		}
	}

	/// <summary>
	/// Same detach-then-attach pattern as the treasury. If the weak target is already gone, no
	/// unsubscribe is possible and none is attempted.
	/// </summary>
	private Cyrotor.WeakReference<ICursorService> CursorService
	{
		get
		{
			return this.privateCursorService;
		}
		set
		{
			if (this.privateCursorService != null && this.privateCursorService.Target != null)
			{
				this.privateCursorService.Target.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
			}
			this.privateCursorService = value;
			if (this.privateCursorService != null && this.privateCursorService.Target != null)
			{
				this.privateCursorService.Target.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
			}
		}
	}

	/// <summary>
	/// Detach-then-attach like the other service properties. It is set in OnGameCreated and cleared
	/// in OnGameReleasing.
	/// </summary>
	private IPiratesManagementService PirateService
	{
		get
		{
			return this.privatePirateService;
		}
		set
		{
			if (this.privatePirateService != null)
			{
				this.privatePirateService.MarksByEmpireCollectionChanged -= new CollectionChangeEventHandler(this.PirateService_MarksByEmpireCollectionChanged);
			}
			this.privatePirateService = value;
			if (this.privatePirateService != null)
			{
				this.privatePirateService.MarksByEmpireCollectionChanged += new CollectionChangeEventHandler(this.PirateService_MarksByEmpireCollectionChanged);
			}
		}
	}

	public GameOverlayWindow()
	{
	}

	/// <summary>
	/// Checks run in priority order: an explicit visible screen wins, then the star system screen,
	/// then the planet screen, then the galaxy view. For example, a null visibleScreen, a galaxy
	/// view level present and the planet screen shown with a planet gives the planet title.
	/// </summary>
	public void UpdateTopTitle(GuiScreen visibleScreen)
	{
		if (visibleScreen != null)
		{
			this.TopTitlePanel.Setup(visibleScreen.WindowGuiElement.Title, visibleScreen.gameObject, null);
			this.TopTitlePanel.Show();
			return;
		}
		// Without a galaxy view level there is nothing to title, so the panel hides even if the
		// sub-screens report Shown.
		if (Gui.GuiGameWindowService.CurrentGalaxyViewLevel == null)
		{
			this.TopTitlePanel.Hide();
			return;
		}
		if (this.starSystemScreen.Shown)
		{
			if (this.starSystemScreen.ColonizedStarSystem == null)
			{
				this.TopTitlePanel.Hide();
				return;
			}
			// Only colonies get the star system title with this window passed as the
			// third argument; every other state gets the outpost title without it.
			if (this.starSystemScreen.ColonizedStarSystem.State == StarSystemState.Colony)
			{
				this.TopTitlePanel.Setup("%GameOverlayStarSystemViewTitle", this.starSystemScreen.gameObject, base.gameObject);
			}
			else
			{
				this.TopTitlePanel.Setup("%GameOverlayOutpostViewTitle", this.starSystemScreen.gameObject, null);
			}
		}
		else if (this.planetScreen.Shown)
		{
			if (this.planetScreen.Planet == null)
			{
				this.TopTitlePanel.Hide();
				return;
			}
			this.TopTitlePanel.Setup("%GameOverlayPlanetViewTitle", this.planetScreen.gameObject, base.gameObject);
		}
		else
		{
			this.TopTitlePanel.Setup("%GameOverlayGalaxyViewTitle", null, base.gameObject);
		}
		this.TopTitlePanel.Show();
	}

	public void UpdateUserInstructionVisibility(bool state)
	{
		this.UserIntructionGroup.Visible = state;
	}

	/// <summary>
	/// The handler is attached after base.Load and removed near the end of Unload. The sub-panels
	/// are loaded before being hidden so that OnBeginShow can show them later.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		Gui.GuiGameWindowService.ScreenVisibilityChanged += new EventHandler(this.GuiGameWindowService_ScreenVisibilityChanged);
		this.TopTitlePanel.Load();
		this.ControlBanner.Load();
		this.LifeforceStatusPanel.Load();
		this.TimeBubbleStockPanel.Load();
		this.GoldenAgePanel.Load();
		this.PirateMarkPanel.Load();
		this.GameOverlayTooltipPanel.Load();
		this.EmpireBanner.Load();
		this.ControlBanner.Hide(true);
		this.EmpireBanner.Hide(true);
		this.StrategicsBanner.Hide(true);
		this.LifeforceStatusPanel.Hide(true);
		this.TimeBubbleStockPanel.Hide(true);
		this.GoldenAgePanel.Hide(true);
		this.PirateMarkPanel.Hide(true);
		// Load does not finish until the cursor service exists. The callback goes through the
		// CursorService setter, which subscribes to cursor changes.
		yield return Gui.WaitForServiceThenAssignWeakRef<ICursorService>(delegate(Cyrotor.WeakReference<ICursorService> serviceWeakRef)
		{
			this.CursorService = serviceWeakRef;
		});
		this.starSystemScreen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
		this.planetScreen = Gui.GuiService.GetWindow<PlanetScreen>(true);
		this.sidePanelsWindow = Gui.GuiService.GetWindow<SidePanelsWindow>(true);
	}

	/// <summary>
	/// The references are cleared and the cursor handler detached before the panels unload.
	/// base.Unload runs last.
	/// </summary>
	protected override void Unload()
	{
		this.starSystemScreen = null;
		this.planetScreen = null;
		this.sidePanelsWindow = null;
		this.CursorService = null;
		this.GameOverlayTooltipPanel.Unload();
		this.LifeforceStatusPanel.Unload();
		this.ControlBanner.Unload();
		this.TopTitlePanel.Unload();
		this.TimeBubbleStockPanel.Unload();
		this.GoldenAgePanel.Unload();
		this.PirateMarkPanel.Unload();
		this.EmpireBanner.Unload();
		Gui.GuiGameWindowService.ScreenVisibilityChanged -= new EventHandler(this.GuiGameWindowService_ScreenVisibilityChanged);
		base.Unload();
	}

	/// <summary>
	/// Waits for the pirate service after the game exists. Assigning it through the property
	/// subscribes to mark collection changes.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssign<IPiratesManagementService>(delegate(IPiratesManagementService piratesManagementService)
		{
			this.PirateService = piratesManagementService;
		});
	}

	protected override void OnGameReleasing()
	{
		this.PirateService = null;
		base.OnGameReleasing();
	}

	/// <summary>
	/// The banners are shown unconditionally. The optional panels go through their visibility
	/// checks because they depend on the inspected empire and on screen state.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.ControlBanner.Show();
		this.EmpireBanner.Show();
		this.StrategicsBanner.Show();
		this.TopTitlePanel.Show();
		this.UpdateLifeforceStatusPanelVisibility();
		this.UpdateGeneManagementShortcutPanelVisibility();
		this.UpdateTimeBubblePanelVisibility();
		this.UpdateGoldenAgeVisiblity();
		this.UpdatePirateMarkInventoryVisiblity();
		this.GameOverlayTooltipPanel.OnParentShow();
		// Setting Dirty schedules a Refresh so that the layout and caption match the freshly shown
		// panels.
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		this.TopTitlePanel.Hide();
		this.ControlBanner.Hide();
		this.EmpireBanner.Hide();
		this.StrategicsBanner.Hide();
		this.TimeBubbleStockPanel.Hide();
		this.GoldenAgePanel.Hide();
		this.PirateMarkPanel.Hide();
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.GameOverlayTooltipPanel.OnParentHide();
	}

	/// <summary>
	/// The banners are always marked dirty. The optional panels are marked only when shown, which
	/// avoids refreshing hidden ones.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.ControlBanner.Dirty = true;
		this.EmpireBanner.Dirty = true;
		this.StrategicsBanner.Dirty = true;
		if (this.LifeforceStatusPanel.Shown)
		{
			this.LifeforceStatusPanel.Dirty = true;
		}
		if (this.GeneManagementShortcutPanel.Shown)
		{
			this.GeneManagementShortcutPanel.Dirty = true;
		}
		if (this.TimeBubbleStockPanel.Shown)
		{
			this.TimeBubbleStockPanel.Dirty = true;
		}
		if (this.GoldenAgePanel.Shown)
		{
			this.GoldenAgePanel.Dirty = true;
		}
		if (this.PirateMarkPanel.Shown)
		{
			this.PirateMarkPanel.Dirty = true;
		}
		// Order matters: arrange first, then fit the group, then read its Bottom. Reading Bottom
		// earlier would give the side panels a stale margin.
		this.TertiaryGroup.ArrangeChildren(false);
		this.TopLeftBannersGroup.FitToLastVisibleChildVertically();
		this.sidePanelsWindow.SidePanelsTable.PixelMarginTop = this.TopLeftBannersGroup.Bottom;
		// If the cursor matches none of these types, the caption keeps its previous text.
		if (this.CursorService.Target.CurrentCursor is ProbeLaunchingCursor)
		{
			this.UserIntructionCaption.Text = "%UserIntructionCaptionProbeLaunchingTitle";
		}
		else if (this.CursorService.Target.CurrentCursor is TimeBubbleCursor)
		{
			this.UserIntructionCaption.Text = "%UserIntructionCaptionTimeBubbleTitle";
		}
		else if (this.CursorService.Target.CurrentCursor is CoordinationRequestCursor)
		{
			this.UserIntructionCaption.Text = "%CoordinationToolsUserIntructionCaptionCoordinationRequestTitle";
		}
		else if (this.CursorService.Target.CurrentCursor is PirateMarkCursor)
		{
			this.UserIntructionCaption.Text = "%UserIntructionCaptionPirateMarkTitle";
		}
	}

	/// <summary>
	/// The treasury property is assigned before StrategicsBanner.Bind because the banner receives
	/// that same treasury. The visibility checks run last, once the bindings exist.
	/// </summary>
	private void BindPlayerEmpire()
	{
		this.EmpireBanner.BindInspectedEmpire(this.InspectedEmpire);
		this.ControlBanner.BindInspectedEmpire(this.InspectedEmpire);
		this.DepartmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
		this.StrategicsBanner.Bind(this.InspectedEmpire, this.DepartmentOfTheTreasury);
		this.GeneManagementShortcutPanel.Bind(this.InspectedEmpire);
		this.TimeBubbleStockPanel.Bind(this.InspectedEmpire);
		this.GoldenAgePanel.BindPlayerEmpire(this.InspectedEmpire);
		this.PirateMarkPanel.Bind(this.InspectedEmpire);
		this.UpdateLifeforceStatusPanelVisibility();
		this.UpdateGeneManagementShortcutPanelVisibility();
		this.UpdateTimeBubblePanelVisibility();
		this.UpdateGoldenAgeVisiblity();
		this.UpdatePirateMarkInventoryVisiblity();
	}

	/// <summary>
	/// Nulling the treasury first detaches its resource handler before the panels are unbound.
	/// </summary>
	private void UnbindPlayerEmpire()
	{
		this.DepartmentOfTheTreasury = null;
		this.EmpireBanner.UnbindInspectedEmpire();
		this.ControlBanner.UnbindInspectedEmpire();
		this.StrategicsBanner.Unbind();
		this.GeneManagementShortcutPanel.Unbind();
		this.TimeBubbleStockPanel.Unbind();
		this.GoldenAgePanel.UnbindPlayerEmpire();
		this.PirateMarkPanel.Unbind();
	}

	/// <summary>
	/// A null empire hides the panel with the true argument. Otherwise it is hidden when the window
	/// service is unavailable, when any screen is visible, or when the faction's affinity is not
	/// Vampirilis.
	/// </summary>
	private void UpdateLifeforceStatusPanelVisibility()
	{
		if (this.InspectedEmpire == null)
		{
			this.LifeforceStatusPanel.Hide(true);
			return;
		}
		if (!Gui.GuiGameWindowServiceAvailable || Gui.GuiGameWindowService.IsAnyScreenVisible || this.InspectedEmpire.Faction.Affinity.Name != FactionTrait.AffinityGameplayVampirilis)
		{
			this.LifeforceStatusPanel.Hide();
			return;
		}
		this.LifeforceStatusPanel.Show();
	}

	/// <summary>
	/// Same rule as the lifeforce panel, except the deciding test is a non-null interior department
	/// that reports gene hunting.
	/// </summary>
	private void UpdateGeneManagementShortcutPanelVisibility()
	{
		if (this.InspectedEmpire == null)
		{
			this.GeneManagementShortcutPanel.Hide(true);
			return;
		}
		DepartmentOfTheInterior departmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		if (!Gui.GuiGameWindowServiceAvailable || Gui.GuiGameWindowService.IsAnyScreenVisible || departmentOfTheInterior == null || !departmentOfTheInterior.IsGeneHunter())
		{
			this.GeneManagementShortcutPanel.Hide();
			return;
		}
		this.GeneManagementShortcutPanel.Show();
	}

	/// <summary>
	/// Same rule, gated on the interior department allowing time bubble manipulation.
	/// </summary>
	private void UpdateTimeBubblePanelVisibility()
	{
		if (this.InspectedEmpire == null)
		{
			this.TimeBubbleStockPanel.Hide(true);
			return;
		}
		DepartmentOfTheInterior departmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		if (!Gui.GuiGameWindowServiceAvailable || Gui.GuiGameWindowService.IsAnyScreenVisible || departmentOfTheInterior == null || !departmentOfTheInterior.CanManipulateTimeBubble())
		{
			this.TimeBubbleStockPanel.Hide();
			return;
		}
		this.TimeBubbleStockPanel.Show();
	}

	/// <summary>
	/// Same rule, gated on the interior department having a super colonizer.
	/// </summary>
	private void UpdateGoldenAgeVisiblity()
	{
		if (this.InspectedEmpire == null)
		{
			this.GoldenAgePanel.Hide(true);
			return;
		}
		DepartmentOfTheInterior departmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		if (!Gui.GuiGameWindowServiceAvailable || Gui.GuiGameWindowService.IsAnyScreenVisible || departmentOfTheInterior == null || !departmentOfTheInterior.HasSuperColonizer)
		{
			this.GoldenAgePanel.Hide();
			return;
		}
		this.GoldenAgePanel.Show();
	}

	/// <summary>
	/// The panel shows when the stock property is above zero or an active mark exists. For example,
	/// stock 0 with no active mark hides it, and stock 0 with an active mark shows it.
	/// </summary>
	private void UpdatePirateMarkInventoryVisiblity()
	{
		if (this.InspectedEmpire == null)
		{
			this.PirateMarkPanel.Hide(true);
			return;
		}
		// Fetched from Services on each call rather than read from the PirateService property.
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		if (!Gui.GuiGameWindowServiceAvailable || Gui.GuiGameWindowService.IsAnyScreenVisible || (this.InspectedEmpire.GetPropertyValue(PirateMarkInventoryPanel.PirateMarksStockPropertyName) <= 0f && piratesManagementService.GetActivePirateMark(this.InspectedEmpire.Index) == null))
		{
			this.PirateMarkPanel.Hide();
			return;
		}
		this.PirateMarkPanel.Show();
	}

	/// <summary>
	/// The old empire is unbound before the field changes. A null argument leaves everything
	/// unbound with no refresh requested.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (this.InspectedEmpire != null)
		{
			this.UnbindPlayerEmpire();
		}
		this.InspectedEmpire = playerEmpire;
		if (this.InspectedEmpire != null)
		{
			this.BindPlayerEmpire();
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Ignores the sender and toggles the scan view through the window service.
	/// </summary>
	private void OnTitleScanCb(GameObject sender = null)
	{
		Gui.GuiGameWindowService.ToggleScanView();
	}

	/// <summary>
	/// Cursor changes only request a Refresh, which updates the instruction caption.
	/// </summary>
	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void PirateService_MarksByEmpireCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Ignored while this window is hidden, because OnBeginShow reruns the same checks when it is
	/// shown.
	/// </summary>
	private void GuiGameWindowService_ScreenVisibilityChanged(object sender, EventArgs e)
	{
		if (!base.Shown)
		{
			return;
		}
		this.UpdateLifeforceStatusPanelVisibility();
		this.UpdateGeneManagementShortcutPanelVisibility();
		this.UpdateTimeBubblePanelVisibility();
		this.UpdateGoldenAgeVisiblity();
		this.UpdatePirateMarkInventoryVisiblity();
		this.Dirty = true;
	}

	/// <summary>
	/// Reacts only to the pirate-marks stock property, and only while shown. Dirty is set only if
	/// the check leaves the pirate panel visible.
	/// </summary>
	private void InspectedDepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (e.ResourcePropertyName == PirateMarkInventoryPanel.PirateMarksStockPropertyName && base.Shown)
		{
			this.UpdatePirateMarkInventoryVisiblity();
			if (this.PirateMarkPanel.Shown)
			{
				this.Dirty = true;
			}
		}
	}
}
