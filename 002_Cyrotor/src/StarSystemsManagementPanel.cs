/*
 * Lists the inspected empire's colonized star systems in a table and, depending on which cell of a
 * row is clicked, opens one matching view: planet cards in actions or population mode, the
 * constructible and queue panels together, the hangar, or a hero selection or inspection window.
 * Load creates the three child panels from prefabs under their containers, and Unload tears
 * everything down in the reverse order. OnPlayerEmpireChanged binds the empire's
 * DepartmentOfTheInterior, whose collection changes mark the table for refresh, and Refresh
 * rebuilds one line per non-null system while keeping the stored selection. Selecting the hangar
 * puts a single hangar into the garrison lists and raises SelectedGarrisonsCollectionChanged,
 * while the ship handler calls post transfer, scrap or sell orders through the active player
 * controller.
 */
#define ENABLE_DIAGNOSTICS

#region Usings
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
#endregion

/// <summary>
/// This GuiPanel displays the star systems and hangars for each star system.
/// </summary>
public class StarSystemsManagementPanel : GuiPanel, IGuiGarrisonsHandler
{
	// === Class Fields ===

	public GuiTable GuiTable;

	/// <summary>
	/// Instantiated once by Load under ConstructiblePanelContainer; the resulting panel is shown
	/// together with the queue panel when a queue cell is clicked.
	/// </summary>
	public Transform StarSystemConstructiblePanelPrefab;

	/// <summary>
	/// Instantiated once by Load under QueuePanelContainer.
	/// </summary>
	public Transform StarSystemQueuePanelPrefab;

	/// <summary>
	/// Instantiated once by Load; this panel is assigned as its garrisons handler before it is
	/// loaded.
	/// </summary>
	public Transform StarSystemHangarPanelPrefab;

	/// <summary>
	/// Assigned in the scene rather than built from a prefab; OnLineSelection sets its Mode to
	/// Actions or Population before binding it to a system.
	/// </summary>
	public StarSystemPlanetCardsPanel StarSystemPlanetCardsPanel;

	/// <summary>
	/// Parents of the instantiated child panels; Unload destroys all their children after the
	/// panels themselves are unloaded.
	/// </summary>
	public AgeTransform ConstructiblePanelContainer;

	public AgeTransform QueuePanelContainer;

	public AgeTransform HangarPanelContainer;

	// --- Instance Fields ---

	private GameEntityGUID selectedColonizedStarSystemGuid = GameEntityGUID.Zero;

	/// <summary>
	/// Child panels that live as long as the loaded panel; every selection change hides all three
	/// before the clicked cell decides which one to show again.
	/// </summary>
	private StarSystemConstructiblePanel starSystemConstructiblePanel;
	private StarSystemQueuePanel starSystemQueuePanel;
	private StarSystemHangarPanel starSystemHangarPanel;

	/// <summary>
	/// Set by BindInspectedEmpire and nulled by UnbindInspectedEmpire; OnBeginShow hides the panel
	/// while it is null.
	/// </summary>
	private ReadOnlyCollection<ColonizedStarSystem> colonizedStarSystems;

	/// <summary>
	/// Table definition looked up by name in Load and bound to GuiTable; Unload clears it after
	/// unbinding the table.
	/// </summary>
	private TableGuiElement tableGuiElement;

	/// <summary>
	/// Kept so UnbindInspectedEmpire can detach the same handler that BindInspectedEmpire attached.
	/// </summary>
	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// Runtime type of the last clicked table cell; OnLineSelection dispatches on it, and it
	/// returns to null whenever the selection is cleared or the panel finishes hiding.
	/// </summary>
	private System.Type selectedCellType;

	// === Events ===

	public event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

	// === Properties ===

	/// <summary>
	/// Gets the Garrisons that are in the system's orbit.
	/// </summary>
	public List<Garrison> Garrisons { get; private set; }

	/// <summary>
	/// Gets the Garrisons that are selected.
	/// </summary>
	public List<Garrison> SelectedGarrisons { get; private set; }

	/// <summary>
	/// Gets the Empire which information is being inspected
	/// </summary>
	public Empire InspectedEmpire { get; private set; }

	// === Methods ===

	public override void Load()
	{
		base.Load();

		// The table layout is fetched by name and checked with Gui.AssertNotNull before GuiTable
		// is bound to it.
		this.tableGuiElement = Gui.GetGuiElement(new StaticString("SystemListTable")) as TableGuiElement;
		Gui.AssertNotNull(this.tableGuiElement);
		this.GuiTable.Bind(this.gameObject, this.tableGuiElement);

		this.StarSystemPlanetCardsPanel.Load();

		// Each child panel is instantiated under its container, loaded, and then has its expand
		// button's transform disabled.
		this.starSystemConstructiblePanel = this.ConstructiblePanelContainer.InstantiateChild<StarSystemConstructiblePanel>(this.StarSystemConstructiblePanelPrefab, "StarSystemListConstructiblePanel");
		this.starSystemConstructiblePanel.Load();
		this.starSystemConstructiblePanel.ExpandButton.AgeTransform.Enable = false;

		this.starSystemQueuePanel = this.QueuePanelContainer.InstantiateChild<StarSystemQueuePanel>(this.StarSystemQueuePanelPrefab, "StarSystemListQueuePanel");
		this.starSystemQueuePanel.Load();
		this.starSystemQueuePanel.ExpandButton.AgeTransform.Enable = false;

		this.starSystemHangarPanel = this.HangarPanelContainer.InstantiateChild<StarSystemHangarPanel>(this.StarSystemHangarPanelPrefab, "StarSystemListHangarPanel");
		// Assigned before Load so that this panel already acts as the hangar panel's
		// IGuiGarrisonsHandler when it loads.
		this.starSystemHangarPanel.GuiGarrisonsHandler = this;
		this.starSystemHangarPanel.Load();
		this.starSystemHangarPanel.ExpandButton.AgeTransform.Enable = false;
	}

	/// <summary>
	/// Runs in the reverse order of Load: child panels are unbound and unloaded first, then the
	/// container children are destroyed, then the table is unbound, and base.Unload runs last.
	/// </summary>
	public override void Unload()
	{
		this.starSystemHangarPanel.Unload();
		this.starSystemQueuePanel.Unbind();
		this.starSystemQueuePanel.Unload();
		this.starSystemConstructiblePanel.Unbind();
		this.starSystemConstructiblePanel.Unload();
		this.StarSystemPlanetCardsPanel.Unbind();
		this.StarSystemPlanetCardsPanel.Unload();
		this.HangarPanelContainer.DestroyAllChildren();
		this.QueuePanelContainer.DestroyAllChildren();
		this.ConstructiblePanelContainer.DestroyAllChildren();
		this.GuiTable.Unbind();
		this.tableGuiElement = null;

		base.Unload();
	}

	/// <summary>
	/// The garrison editing members of IGuiGarrisonsHandler each throw NotSupportedException; the
	/// hangar garrison changes only through SelectHangarGarrison and UnselectHangarGarrison.
	/// </summary>
	public void AddGarrison(Garrison garrison)
	{
		throw new System.NotSupportedException();
	}
	public void RemoveGarrison(Garrison garrison)
	{
		throw new System.NotSupportedException();
	}
	public void SelectGarrison(Garrison garrison)
	{
		throw new System.NotSupportedException();
	}
	public void UnselectGarrison(Garrison garrison)
	{
		throw new System.NotSupportedException();
	}
	public void SelectGarrisonRadioMode(Garrison garrison)
	{
		throw new System.NotSupportedException();
	}


	#region IGuiShipCollectionHandler

	/// <summary>
	/// Forwards a null hero, so the resulting order carries GameEntityGUID.Zero in the hero slot.
	/// </summary>
	public void CreateFleet(List<Ship> ships)
	{
		this.CreateFleet(ships, null);
	}

	/// <summary>
	/// Posts one OrderTransferShips for all given ships to the node position of the system on the
	/// selected line; nothing is posted when no line is selected or its data is not a
	/// GuiColonizedStarSystem.
	/// </summary>
	public void CreateFleet(List<Ship> ships, Hero hero)
	{
		if (this.GuiTable.SelectedLine != null)
		{
			GuiColonizedStarSystem guiColonizedStarSystem = this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem;

			if (guiColonizedStarSystem != null)
			{
				List<GameEntityGUID> guids = ships.Select((Ship ship) => ship.GUID).ToList();
				PlayerController playerController = Gui.GetActivePlayerController();

				Order order = new OrderTransferShips(playerController.Empire.Index, guids, hero != null ? hero.GUID : GameEntityGUID.Zero, guiColonizedStarSystem.ColonizedStarSystem.NodePosition);
				playerController.PostOrder(order);
			}
		}
	}

	/// <summary>
	/// All listed ships go into a single OrderScrapShips; an empty list posts nothing.
	/// </summary>
	public void ScrapShips(List<Ship> ships)
	{
		GameEntityGUID[] guids = ships.Select((Ship ship) => ship.GUID).ToArray();

		if (guids.Length > 0)
		{
			PlayerController playerController = Gui.GetActivePlayerController();
			Order order = new OrderScrapShips(playerController.Empire.Index, guids, true, false);
			playerController.PostOrder(order);
		}
	}

	/// <summary>
	/// Selling needs a non-empty list and CanSellShips to return true for the player's empire; the
	/// whole list is then sold with one order.
	/// </summary>
	public void SellShips(List<Ship> ships)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();

		if (ships.Count > 0 && tradingManagementService.CanSellShips(Gui.PlayerEmpire))
		{
			GameEntityGUID[] guids = ships.Select((Ship ship) => ship.GUID).ToArray();

			if (guids.Length > 0)
			{
				PlayerController playerController = Gui.GetActivePlayerController();
				Order orderSelloutTradableShips = new OrderSelloutTradableShips(playerController.Empire.Index, guids);
				playerController.PostOrder(orderSelloutTradableShips);
			}
		}
	}

	/// <summary>
	/// Ship drag and drop is not handled here: both drag callbacks do nothing and IsDragInProgress
	/// always returns false.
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

	#endregion

	/// <summary>
	/// Called when the game object is awaken.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// Both lists are allocated once; deselection clears them and never replaces either
		// list.
		this.Garrisons = new List<Garrison>();
		this.SelectedGarrisons = new List<Garrison>();
	}

	/// <summary>
	/// Called just before the instance becomes visible.
	/// </summary>
	/// <param name="instant">true if the the showing has to be done immediatly.</param>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		// With no empire bound, the panel hides itself instantly; the steps below still execute
		// afterwards.
		if (this.colonizedStarSystems == null)
		{
			this.Hide(true);
		}

		// Show the table.
		this.GuiTable.BeginShow();

		// Refresh
		this.Dirty = true;

		// The child windows are hidden initially.
		this.StarSystemPlanetCardsPanel.Hide(true);
		this.starSystemHangarPanel.Hide(true);
		this.starSystemQueuePanel.Hide(true);
		this.starSystemConstructiblePanel.Hide(true);

		// Tutorial management.
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		// The key is the panel's full type name; OnEndHide removes the same key, so each show adds
		// it and each completed hide takes it away.
		tutorialManagementService.AddKey(new StaticString(this.GetType().ToString()));
	}

	/// <summary>
	/// Called just before the instance become hidden.
	/// </summary>
	/// <param name="instant">true if the the hiding has to be done immediatly.</param>
	protected override void OnBeginHide(bool instant)
	{
		// Only the table starts hiding here; the child panels are closed in OnEndHide once the
		// hide completes.
		base.OnBeginHide(instant);

		// Hide the table.
		this.GuiTable.BeginHide();
	}

	/// <summary>
	/// Called just before the instance completly disable.
	/// </summary>
	protected override void OnEndHide()
	{
		// End the hide.
		this.GuiTable.EndHide();

		// Always hide the planet card panel at the end of the hiding.
		this.StarSystemPlanetCardsPanel.Hide();
		// The planet cards, constructible and queue panels are hidden and unbound; the hangar is
		// hidden and its garrison released through UnselectHangarGarrison, which raises the Remove
		// notification.
		this.StarSystemPlanetCardsPanel.Unbind();
		{
			this.starSystemConstructiblePanel.Hide();
			this.starSystemConstructiblePanel.Unbind();
		}
		{
			this.starSystemQueuePanel.Hide();
			this.starSystemQueuePanel.Unbind();
		}
		{
			this.starSystemHangarPanel.Hide();
			this.UnselectHangarGarrison();
		}

		// With the stored GUID cleared, the next Refresh passes no selected object to the table.
		this.selectedColonizedStarSystemGuid = GameEntityGUID.Zero;
		this.selectedCellType = null;

		// Tutorial management.
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		tutorialManagementService.RemoveKey(new StaticString(this.GetType().ToString()));

		base.OnEndHide();
	}

	/// <summary>
	/// Refresh the current instance.
	/// </summary>
	protected override void Refresh()
	{
		// Builds a new GuiColonizedStarSystem wrapper for each non-null system, in collection
		// order, and passes them to the table with an empty particle list; the wrapper whose GUID
		// matches the stored selection becomes the selected object. Example: systems A, null and B
		// with B stored give two lines with B selected; if B has been removed, nothing is
		// selected.
		base.Refresh();

		var lineObjectList = new List<object>();

		var particleObjectList = new List<object>();
		object selectedObject = null;

		// Retrieve all the colonized star system
		foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystems)
		{
			if (colonizedStarSystem != null)
			{
				var guiColonizedStarSystem = new GuiColonizedStarSystem(colonizedStarSystem);
				lineObjectList.Add(guiColonizedStarSystem);

				if (guiColonizedStarSystem.GUID == this.selectedColonizedStarSystemGuid)
				{
					selectedObject = guiColonizedStarSystem;
				}
			}
		}

		// Refresh the table.
		this.GuiTable.Refresh(lineObjectList, particleObjectList, selectedObject);
	}

	/// <summary>
	/// Unbinds the previous empire, binds the new one and marks the panel dirty when it is not
	/// null, then calls OnLineSelection(null), which hides every child panel and clears the stored
	/// selection.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire empire)
	{
		if (this.InspectedEmpire != null)
		{
			this.UnbindInspectedEmpire();
		}

		this.InspectedEmpire = empire;

		if (this.InspectedEmpire != null)
		{
			this.BindInspectedEmpire();
			this.Dirty = true;
		}

		this.OnLineSelection(null);
	}

	/// <summary>
	/// Caches the department and its colonized system list, then subscribes to its collection
	/// changes; UnbindInspectedEmpire reverses all three steps.
	/// </summary>
	private void BindInspectedEmpire()
	{
		this.departmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		this.colonizedStarSystems = this.departmentOfTheInterior.ColonizedStarSystems;
		this.departmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_StarSystemsCollectionChanged;
	}

	private void UnbindInspectedEmpire()
	{
		this.departmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_StarSystemsCollectionChanged;

		this.colonizedStarSystems = null;
		this.departmentOfTheInterior = null;
	}

	/// <summary>
	/// Hides every child panel and clears the stored selection first, then records the GUID and
	/// clicked cell type from the line, and finally opens at most one view chosen by the cell type.
	/// A null line, or a click on any other kind of cell, leaves everything hidden.
	/// </summary>
	private void OnLineSelection(GuiTableLine line)
	{
		// Always hide
		this.StarSystemPlanetCardsPanel.Hide();
		this.StarSystemPlanetCardsPanel.Unbind();
		this.starSystemConstructiblePanel.Hide();
		this.starSystemConstructiblePanel.Unbind();
		this.starSystemQueuePanel.Hide();
		this.starSystemQueuePanel.Unbind();
		// The hangar is only hidden here; its garrison stays in the lists until the next
		// SelectHangarGarrison or OnEndHide releases it.
		this.starSystemHangarPanel.Hide();
		this.selectedColonizedStarSystemGuid = GameEntityGUID.Zero;
		this.selectedCellType = null;


		if (line != null)
		{
			var guiColonizedStarSystem = line.Data as GuiColonizedStarSystem;

			if (guiColonizedStarSystem != null)
			{
				// A GUID is recorded only for system lines, but the cell type is recorded for any
				// clicked cell; the branches below read the system from GuiTable.SelectedLine
				// rather than from the line argument.
				this.selectedColonizedStarSystemGuid = guiColonizedStarSystem.GUID;
			}

			if (line.ClickedCell != null)
			{
				this.selectedCellType = line.ClickedCell.GetType();
			}
		}

		if (this.selectedCellType != null)
		{
			// Types are compared for equality, so a subclass of one of these cell types matches no
			// branch.
			if (this.selectedCellType == typeof(GuiTableCellSystemStatus))
			{
				this.ShowStarSystemPlanetCardsPanelWithActions();
			}
			else if (this.selectedCellType == typeof(GuiTableCellSystemPopulation))
			{
				this.ShowStarSystemPlanetCardsPanelWithPopulation();
			}
			else if (this.selectedCellType == typeof(GuiTableCellSystemQueue))
			{
				this.ShowStarSystemQueuePanel();
			}
			else if (this.selectedCellType == typeof(GuiTableCellSystemHangar))
			{
				this.ShowStarSystemHangarPanel();
			}
			else if (this.selectedCellType == typeof(GuiTableCellAssignedHero))
			{
				var guiColonizedStarSystem = this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem;
				var hero = guiColonizedStarSystem.AssignedHero;

				// A system without a hero opens the selection window, which assigns one; a system
				// with a hero opens inspection of that hero.
				if (hero == null)
				{
					this.ShowHeroSelectionModalWindow(guiColonizedStarSystem);
				}
				else
				{
					this.ShowHeroInspectionModalWindow(hero);
				}
			}
		}
	}

	/// <summary>
	/// The two planet card views differ only in the Mode set before Bind; RefreshNow redraws right
	/// after Show.
	/// </summary>
	private void ShowStarSystemPlanetCardsPanelWithActions()
	{
		var guiColonizedStarSystem = this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem;

		this.StarSystemPlanetCardsPanel.Mode = PlanetCard.DisplayMode.Actions;
		this.StarSystemPlanetCardsPanel.Bind(guiColonizedStarSystem.ColonizedStarSystem);
		this.StarSystemPlanetCardsPanel.Show();
		this.StarSystemPlanetCardsPanel.RefreshNow();
	}

	private void ShowStarSystemPlanetCardsPanelWithPopulation()
	{
		var guiColonizedStarSystem = this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem;

		this.StarSystemPlanetCardsPanel.Mode = PlanetCard.DisplayMode.Population;
		this.StarSystemPlanetCardsPanel.Bind(guiColonizedStarSystem.ColonizedStarSystem);
		this.StarSystemPlanetCardsPanel.Show();
		this.StarSystemPlanetCardsPanel.RefreshNow();
	}

	/// <summary>
	/// The queue view binds two panels to the same system, the constructible list and the
	/// production queue.
	/// </summary>
	private void ShowStarSystemQueuePanel()
	{
		var guiColonizedStarSystem = this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem;

		this.starSystemConstructiblePanel.Bind(guiColonizedStarSystem.ColonizedStarSystem);
		this.starSystemConstructiblePanel.Show();
		this.starSystemConstructiblePanel.RefreshNow();

		this.starSystemQueuePanel.Bind(guiColonizedStarSystem.ColonizedStarSystem);
		this.starSystemQueuePanel.Show();
		this.starSystemQueuePanel.RefreshNow();
	}

	/// <summary>
	/// Instead of a Bind call, the system's hangar is placed in Garrisons and SelectedGarrisons and
	/// announced through SelectedGarrisonsCollectionChanged before the hangar panel is shown.
	/// </summary>
	private void ShowStarSystemHangarPanel()
	{
		var guiColonizedStarSystem = this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem;
		this.SelectHangarGarrison(guiColonizedStarSystem.ColonizedStarSystem);
		this.starSystemHangarPanel.Show();
		this.starSystemHangarPanel.RefreshNow();
	}

	/// <summary>
	/// The window receives OnConfirmHeroAssignment as its callback and the system as the assignment
	/// target.
	/// </summary>
	private void ShowHeroSelectionModalWindow(GuiColonizedStarSystem guiColonizedStarSystem)
	{
		var window = Gui.GuiService.GetWindow<HeroSelectionModalWindow>(true);
		window.Delegate = this.OnConfirmHeroAssignment;
		window.Assignation = guiColonizedStarSystem.ColonizedStarSystem;
		Gui.GuiService.ShowWindow(window);
	}

	private void ShowHeroInspectionModalWindow(Hero hero)
	{
		var window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
		window.Bind(hero);
		Gui.GuiService.ShowWindow(window);
	}

	/// <summary>
	/// Releases any previous hangar first, so both lists hold at most one entry; when the owning
	/// empire has a DepartmentOfDefense, its hangar for this system is added to both lists and an
	/// Add notification follows.
	/// </summary>
	private void SelectHangarGarrison(ColonizedStarSystem colonizedStarSystem)
	{
		this.UnselectHangarGarrison();

		DepartmentOfDefense departmentOfDefense = colonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();

		if (departmentOfDefense != null)
		{
			Hangar hangar = departmentOfDefense.GetHangar<ColonizedStarSystem>(colonizedStarSystem);

			// Setup the garrison.
			this.Garrisons.Add(hangar);
			this.SelectedGarrisons.Add(hangar);
			this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Add, hangar);
		}
	}

	/// <summary>
	/// Acts only when exactly one garrison is selected, which is the state SelectHangarGarrison
	/// leaves; both lists are already empty by the time listeners receive the Remove notification.
	/// </summary>
	private void UnselectHangarGarrison()
	{
		if (this.SelectedGarrisons.Count == 1)
		{
			var hangar = this.SelectedGarrisons[0];
			this.Garrisons.Clear();
			this.SelectedGarrisons.Clear();
			this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Remove, hangar);
		}
	}

	/// <summary>
	/// Handles the callback that the confirms the assignment.
	/// </summary>
	/// <param name="hero">The hero selected.</param>
	private void OnConfirmHeroAssignment(Hero hero)
	{
		// Posts OrderAssignHero under the hero's own empire index, targeting the system on the
		// selected line, with OnAssignmentOrderProcessed as the ticket callback; nothing is posted
		// when no system line is selected.
		if (this.GuiTable.SelectedLine != null)
		{
			var guiColonizedStarSystem = this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem;

			if (guiColonizedStarSystem != null)
			{
				var orderAssignHero = new OrderAssignHero(hero.Empire.Index, hero, guiColonizedStarSystem.ColonizedStarSystem, false);

				Ticket ticket;
				Gui.GetActivePlayerController().PostOrder(orderAssignHero, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnAssignmentOrderProcessed));
			}
		}
	}

	/// <summary>
	/// Refreshes each existing line component under the table after the assignment ticket is
	/// raised; the set of lines itself is not rebuilt.
	/// </summary>
	private void OnAssignmentOrderProcessed(object sender, System.EventArgs args)
	{
		for (int index = 0; index < this.GuiTable.LinesTable.Children.Count; index++)
		{
			this.GuiTable.LinesTable.Children[index].GetComponent<GuiTableLine>().Refresh();
		}
	}

	/// <summary>
	/// The system is taken from the table's selected line rather than from the argument; the
	/// management view is requested for its node before EconomyScreen is hidden.
	/// </summary>
	private void OnLineDoubleClick(GuiTableLine line)
	{
		if (this.GuiTable.SelectedLine != null && this.GuiTable.SelectedLine.Data is GuiColonizedStarSystem)
		{
			Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel((this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem).ColonizedStarSystem.Node.GUID);
			Gui.GuiService.HideWindow<EconomyScreen>(false);
		}
	}

	private void DepartmentOfTheInterior_StarSystemsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Changes are skipped while the panel is hidden, because OnBeginShow sets Dirty on the
		// next show; a removal refreshes at once, while additions and other changes wait for the
		// next refresh.
		if (this.Shown)
		{
			if (e.Action == CollectionChangeAction.Remove)
			{
				this.RefreshNow();
			}
			else
			{
				this.Dirty = true;
			}
		}
	}

	/// <summary>
	/// this method gets called when the selected garrisons collection changes
	/// </summary>
	private void OnSelectedGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
	{
		// The event is raised only when a listener is attached, with this panel as its sender.
		if (this.SelectedGarrisonsCollectionChanged != null)
		{
			this.SelectedGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
		}
	}
}
