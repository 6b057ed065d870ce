/*
 * Lists the garrisons (fleets and the player's colony hangars) found in the galaxy containers
 * picked by the galaxy cursor, lets the player select among them, and turns merge, disband,
 * transfer, scrap, sell and drag-and-drop actions into orders posted through the active player
 * controller. Cursor selection changes fill selectedGalaxyGarrisonContainers,
 * RebuildListOfGarrisons turns them into Garrisons, and SelectedGarrisons is kept in the same
 * order and mirrored into the selected-garrisons repository service. Game events mostly just set
 * Dirty flags, so the work happens in Refresh, which rebuilds the list when flagged, applies
 * pending selections and lays out the sub-panels, or hides the window when nothing is left. Most
 * order-posting methods disable the window until OnOrderComplete re-enables it, and
 * waitingForGarrisonCreation makes the next fleet added by the defense department become the
 * selection. Load must run before the lists or the static FleetsScreenGuiElement are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;


/// <summary>
/// This <see cref="GuiWindow"/> implements drag controler functionality between <see cref="Fleet"/> and its <code>Ship</code>s.
/// </summary>
public class FleetsScreen : GuiWindow, IGuiGarrisonsHandler, IInputHandler
{
	/// <summary>
	/// Scratch list shared by every call to the static IsFleetValidForEntityAction; each path there
	/// that fills it clears it before returning, so it only ever holds the failure reasons of the
	/// fleet under test.
	/// </summary>
	private static readonly List<FailureInfo> failureInfosCache = new List<FailureInfo>();
	/// <summary>
	/// Fallback candidates recorded by IsFleetValidForEntityAction: fleets that failed without a
	/// discard flag. GetAnyInitiatorFleetForAction uses the first one and clears the list before
	/// each of its returns.
	/// </summary>
	private static readonly List<Fleet> nonDiscardedFleets = new List<Fleet>();

	public FleetActionsPanel FleetActionsPanel;
	public FleetsManagementPanel FleetsManagementPanel;
	public GuiPanel HeroAndShipsPanel;
	public FleetHeroPanel FleetHeroPanel;
	public ShipsManagementPanel ShipsManagementPanel;
	public ShipItemDragged ShipItemDragged;

	/// <summary>
	/// This feild is set to true when we have requested the server for a garrison creation.
	/// </summary>
	private bool waitingForGarrisonCreation;

	/// <summary>
	/// Fleet to select on the next Refresh, set when a fleet created from this screen arrives;
	/// Refresh selects it in radio mode and ends the waiting-for-creation state.
	/// </summary>
	private Garrison garrisonToSelectAtNextRefresh;
	/// <summary>
	/// Garrison to select in radio mode when the window is next shown; SelectIdleFleet stores it
	/// here while the window is hidden and OnBeginShow consumes it.
	/// </summary>
	private Garrison garrisonToSelectAtNextShowing;

	/// <summary>
	/// The two margins and the wide width are captured in Load divided by the upscale factor;
	/// OnApplyHighDefinition rescales the margins, and Refresh picks one margin depending on
	/// whether the hero panel has room.
	/// </summary>
	private float shipsManagementPanelLeftMarginWithHeroVisible;
	private float shipsManagementPanelLeftMarginWithHeroHidden;
	private float heroAndShipsPanelWidthWide;
	/// <summary>
	/// Set by container-collection and fleet-creation events so that the next Refresh rebuilds
	/// Garrisons before laying out panels, instead of rebuilding inside the event handler.
	/// </summary>
	private bool listOfGarrisonsDirty;

	private Cyrotor.WeakReference<ICursorService> privateCursorService;
	private Cyrotor.WeakReference<IGuiSelectedGarrisonsRepositoryService> guiSelectedGarrisonsRepositoryService;
	private GalaxyGarrisonCursor privateCurrentGalaxyGarrisonCursor;
	private DepartmentOfDefense privateDepartmentOfDefense;
	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;
	private DepartmentOfLabour privateDepartmentOfLabour;
	private ITimeBubbleRepositoryService privateTimeBubbleRepositoryService;
	/// <summary>
	/// Containers behind the current cursor selection, each with a collection-changed subscription;
	/// for a player container its linked container is tracked too. RebuildListOfGarrisons reads
	/// garrisons from these in list order.
	/// </summary>
	private List<IGalaxyGarrisonContainer> selectedGalaxyGarrisonContainers = new List<IGalaxyGarrisonContainer>();
	/// <summary>
	/// Garrisons dropped from the selection because a rebuild no longer listed them; the next
	/// rebuild reselects any of them that reappear, and a new cursor selection forgets them.
	/// </summary>
	private List<Garrison> recentlyDeselectedGarrisons = new List<Garrison>();

	public FleetsScreen()
		: base()
	{
	}

	public event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

	// Properties
	public static FleetsScreenGuiElement FleetsScreenGuiElement { get; private set; }

	public List<Garrison> Garrisons { get; private set; }

	public List<Garrison> SelectedGarrisons { get; private set; }

	public DepartmentOfEducation DepartmentOfEducation { get; set; }

	// Properties
	private DepartmentOfDefense DepartmentOfDefense
	{
		get
		{
			return this.privateDepartmentOfDefense;
		}

		// Swapping the department moves the fleets-collection subscription from the old instance
		// to the new one, so only the current department raises refreshes; assigning null only
		// unsubscribes. The other event-carrying properties below follow the same pattern.
		set
		{
			if (this.privateDepartmentOfDefense != null)
			{
				this.privateDepartmentOfDefense.FleetsCollectionChange -= new CollectionChangeEventHandler(this.DepartmentOfDefense_FleetsCollectionChanged);
			}

			this.privateDepartmentOfDefense = value;

			if (this.privateDepartmentOfDefense != null)
			{
				this.privateDepartmentOfDefense.FleetsCollectionChange += new CollectionChangeEventHandler(this.DepartmentOfDefense_FleetsCollectionChanged);
			}
		}
	}

	// Properties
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
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
			}

			this.privateDepartmentOfTheTreasury = value;

			if (this.privateDepartmentOfTheTreasury != null)
			{
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
			}
		}
	}

	// Properties
	private DepartmentOfLabour DepartmentOfLabour
	{
		get
		{
			return this.privateDepartmentOfLabour;
		}

		set
		{
			if (this.privateDepartmentOfLabour != null)
			{
				this.privateDepartmentOfLabour.EntityActionsChanged -= new CollectionChangeEventHandler(this.DepartmentOfLabour_EntityActionsChanged);
			}

			this.privateDepartmentOfLabour = value;

			if (this.privateDepartmentOfLabour != null)
			{
				this.privateDepartmentOfLabour.EntityActionsChanged += new CollectionChangeEventHandler(this.DepartmentOfLabour_EntityActionsChanged);
			}
		}
	}

	// Properties
	private Cyrotor.WeakReference<ICursorService> CursorService
	{
		get
		{
			return this.privateCursorService;
		}
		// The subscription is made on the weak reference's Target and only when both the reference
		// and its target are non-null, so an empty reference is skipped rather than dereferenced.
		set
		{
			if ((this.privateCursorService != null) && (this.privateCursorService.Target != null))
			{
				this.privateCursorService.Target.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
			}

			this.privateCursorService = value;

			if ((this.privateCursorService != null) && (this.privateCursorService.Target != null))
			{
				this.privateCursorService.Target.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
			}
		}
	}

	// Properties
	private Cyrotor.WeakReference<IGuiService> GuiService { get; set; }

	// Properties
	private ITimeBubbleRepositoryService TimeBubbleRepositoryService
	{
		get
		{
			return this.privateTimeBubbleRepositoryService;
		}

		set
		{
			if (this.privateTimeBubbleRepositoryService != null)
			{
				this.privateTimeBubbleRepositoryService.TimeBubblesCollectionChange -= new EventHandler<CollectionChangeEventArgs>(this.ITimeBubbleRepositoryService_TimeBubblesCollectionChange);
			}

			this.privateTimeBubbleRepositoryService = value;

			if (this.privateTimeBubbleRepositoryService != null)
			{
				this.privateTimeBubbleRepositoryService.TimeBubblesCollectionChange += new EventHandler<CollectionChangeEventArgs>(this.ITimeBubbleRepositoryService_TimeBubblesCollectionChange);
			}
		}
	}

	// Properties
	private GalaxyGarrisonCursor CurrentGalaxyGarrisonCursor
	{
		get
		{
			return this.privateCurrentGalaxyGarrisonCursor;
		}
		// Null is assigned whenever the active cursor is not a GalaxyGarrisonCursor; the old
		// cursor then loses its selection and click handlers, so only the garrison cursor in use
		// drives this screen.
		set
		{
			if (this.privateCurrentGalaxyGarrisonCursor != null)
			{
				this.privateCurrentGalaxyGarrisonCursor.SelectionChanged -= new EventHandler<CursorTargetSelectionChangeEventArgs>(this.Cursor_SelectionChanged);
				this.privateCurrentGalaxyGarrisonCursor.Click -= new EventHandler<CursorTargetMouseEventArgs>(this.Cursor_Click);
			}

			this.privateCurrentGalaxyGarrisonCursor = value;

			if (this.privateCurrentGalaxyGarrisonCursor != null)
			{
				this.privateCurrentGalaxyGarrisonCursor.SelectionChanged += new EventHandler<CursorTargetSelectionChangeEventArgs>(this.Cursor_SelectionChanged);
				this.privateCurrentGalaxyGarrisonCursor.Click += new EventHandler<CursorTargetMouseEventArgs>(this.Cursor_Click);
			}
		}
	}

	/// <summary>
	/// Returns the fleets of the player belonging to fleets that are not performing a dangerous action and that are able to move.
	/// </summary>
	public static List<Fleet> GetIdleFleets(Empire empire, ref List<Fleet> fleets)
	{
		DepartmentOfDefense department = empire.GetAgency<DepartmentOfDefense>();
		Gui.AssertNotNull(department);

		// The caller's list is cleared and refilled in place and the same instance is returned, so
		// one buffer can be reused across calls; each fleet is judged by IsFleetIdle.
		fleets.Clear();

		foreach (Fleet fleet in department.EnumerableFleets)
		{
			if (IsFleetIdle(fleet))
			{
				fleets.Add(fleet);
			}
		}

		return fleets;
	}

	/// <summary>
	/// Tells if the fleet is able to move idly.
	/// </summary>
	public static bool IsFleetIdle(Fleet fleet)
	{
		// A busy fleet is never idle. Otherwise it is idle as soon as one action button whose
		// definition is flagged ConsiderForIdleFleets can be executed by it; unflagged buttons are
		// skipped, and no executable flagged button means not idle. Relies on the static
		// FleetsScreenGuiElement assigned in Load.
		if (fleet.IsBusy)
		{
			return false;
		}

		FleetsScreenGuiElement.FleetActionButtonItem[] fleetActionButtons = FleetsScreen.FleetsScreenGuiElement.FleetActionButtons;
		Gui.AssertNotNull(fleetActionButtons);

		for (int fleetActionButtonsIndex = 0; fleetActionButtonsIndex < fleetActionButtons.Length; fleetActionButtonsIndex++)
		{
			EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(fleetActionButtons[fleetActionButtonsIndex].ActionDefinitionName);
			Gui.AssertNotNull(entityActionDefinition);
			if (!entityActionDefinition.ConsiderForIdleFleets)
			{
				continue;
			}

			if (entityActionDefinition.CanBeExecuted(fleet, null))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Finds a fleet that can start the action at the orbit, preferring in order: a selected, not
	/// destroyed fleet passing IsFleetValidForEntityAction; a docked player fleet not already
	/// selected that passes it; the first fleet that failed without a discard flag; any docked
	/// player fleet; otherwise null.
	/// </summary>
	public static Fleet GetAnyInitiatorFleetForAction(EntityActionDefinition entityActionDefinition, GameNode orbit)
	{
		IGuiSelectedGarrisonsRepositoryService guiSelectedGarrisonsRepositoryService = Services.GetService<IGuiSelectedGarrisonsRepositoryService>();
		ReadOnlyCollection<Garrison> garrisons = guiSelectedGarrisonsRepositoryService.Garrisons;
		for (int index = 0; index < garrisons.Count; index++)
		{
			Fleet fleet = garrisons[index] as Fleet;
			if (fleet != null && !fleet.Destroyed)
			{
				if (IsFleetValidForEntityAction(fleet, entityActionDefinition, orbit, nonDiscardedFleets))
				{
					nonDiscardedFleets.Clear();
					return fleet;
				}
			}
		}

		// Docked entities are enumerated as Fleet; selected garrisons were already tested in the
		// first loop and are skipped here so they are not added twice as candidates.
		ReadOnlyCollection<Fleet> dockedFleet = orbit.DockedEntities;
		foreach (Fleet fleet in dockedFleet)
		{
			if (garrisons.Contains(fleet))
			{
				continue;
			}

			if (fleet.Empire == Gui.PlayerEmpire)
			{
				if (IsFleetValidForEntityAction(fleet, entityActionDefinition, orbit, nonDiscardedFleets))
				{
					nonDiscardedFleets.Clear();
					return fleet;
				}
			}
		}

		// Neither loop found a valid fleet, so fall back to the first non-discarded candidate
		// recorded during both loops.
		if (nonDiscardedFleets.Count > 0)
		{
			Fleet fleet = nonDiscardedFleets[0];
			nonDiscardedFleets.Clear();
			return fleet;
		}

		nonDiscardedFleets.Clear();

		// If there is no fleet valid for the set of AbstractFailReasons, return any player fleet.
		// this method is only meant to check in order to pre-test wether or not we should allow the user to click the action.
		// When the action will be executed, we will be able to check using perfectly set of fleet and failr eason.
		foreach (Fleet fleet in dockedFleet)
		{
			if (fleet.Empire == Gui.PlayerEmpire)
			{
				return fleet;
			}
		}

		return null;
	}

	public static bool IsFleetValidForEntityAction(Fleet fleet, EntityActionDefinition entityActionDefinition, GameNode orbit, List<Fleet> nonDiscardedFleets)
	{
		// Null inputs or a fleet at another node return false before any failure reasons are
		// gathered, so such fleets never become fallback candidates.
		if (fleet == null || orbit == null)
		{
			return false;
		}

		if (fleet.NodePosition != orbit.NodePosition)
		{
			return false;
		}

		if (fleet.Empire == Gui.PlayerEmpire)
		{
			// Planet destruction is judged by the fleet's own CanDestroyPlanets instead of the
			// definition's CanBeExecuted, so no failure reasons are collected for that action.
			if (entityActionDefinition is DestroyPlanetFleetActionDefinition)
			{
				if (fleet.CanDestroyPlanets())
				{
					return true;
				}
			}
			else if (entityActionDefinition.CanBeExecuted(fleet, failureInfosCache))
			{
				failureInfosCache.Clear();
				return true;
			}
		}

		// Reached by every non-player fleet and by player fleets that failed; the fleet joins the
		// static candidate list unless its failure reasons carry the discard flag.
		if (!FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, failureInfosCache))		
		{
			FleetsScreen.nonDiscardedFleets.Add(fleet);
		}

		failureInfosCache.Clear();
		return false;
	}

	// Methods
	public bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.Exit)
		{
			// Exit switches back to the plain galaxy cursor and reports the input as consumed.
			this.CursorService.Target.ChangeCursor(typeof(GalaxyCursor), Gui.GetCursor());
			return true;
		}
		else if (inputAction == InputAction.SleepForThisTurn)
		{
			// SleepForThisTurn posts an order only when exactly one garrison is selected in the
			// repository service and it is a fleet; the input is still reported as not consumed.
			ReadOnlyCollection<Garrison> garrisons = this.guiSelectedGarrisonsRepositoryService.Target.Garrisons;
			if (garrisons.Count == 1)
			{
				Fleet fleet = garrisons[0] as Fleet;
				if (fleet != null)
				{
					OrderEntityAction order = new OrderEntityAction(fleet.Empire.Index, SleepForThisTurnFleetAction.ActionDefinitionReference, fleet, null);
					fleet.Empire.PlayerControllers.Client.PostOrder(order);
				}
			}
		}

		return false;
	}

	public void SetupFrameExpanders(bool expand)
	{
		// Forces every child frame expander open or closed; OnBeginShow calls this with the saved
		// ExpandFleetPanels option.
		GuiFrameExpander[] frameExpanders = GetComponentsInChildren<GuiFrameExpander>();
		for (int i = 0; i < frameExpanders.Length; ++i)
		{
			frameExpanders[i].ForceExpansion(expand);
		}
	}

	public bool CanMergeSelectedGarrisons(out FailureInfo failureInfo)
	{
		// Fewer than two selected garrisons means nothing to merge, reported without a failure
		// reason.
		if (this.SelectedGarrisons.Count <= 1)
		{
			failureInfo = null;
			return false;
		}
		// Every selected garrison is checked against the first one's node, and the first failing
		// check returns its reason. Non-hero ships from all fleets are gathered for the final
		// fleet-size check.
		NodePosition nodePosition = this.SelectedGarrisons[0].NodePosition;
		bool hasHeroOnlyFleet = false;
		bool allPrivateering = true;
		bool anyPrivateering = false;
		List<Ship> ships = new List<Ship>();
		for (int index = 0; index < this.SelectedGarrisons.Count; ++index)
		{
			Fleet fleet = this.SelectedGarrisons[index] as Fleet;
			if (fleet == null)
			{
				failureInfo = new FailureInfo(FailureFlags.MustSelectOnlyFleets);
				return false;
			}
			if (fleet.IsInEncounter)
			{
				failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
				return false;
			}
			if (!fleet.Position.IsInOrbit)
			{
				failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
				return false;
			}
			if (fleet.NodePosition != nodePosition)
			{
				failureInfo = new FailureInfo(FailureFlags.FleetsNotInSameOrbit);
				return false;
			}
			if (fleet.IsLocked)
			{
				failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
				return false;
			}
			for (int i = 0; i < fleet.ShipsCount; i++)
			{
				Ship ship = fleet.Ships[i];
				if (!(ship is HeroShip))
				{
					ships.Add(ship);
				}
			}
			// Privateering must be all-or-none: a mix of privateer and non-privateer fleets fails
			// after the loop.
			anyPrivateering |= fleet.IsPrivateering;
			allPrivateering &= fleet.IsPrivateering;
			if (fleet.ShipsCount == 0 && fleet.AssignedHero != null)
			{
				hasHeroOnlyFleet = true;
			}
		}
		if (anyPrivateering && !allPrivateering)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
			return false;
		}
		// Exactly two fleets, one of them hero-only, with ships present merge without further
		// checks; e.g. a hero-only fleet plus a fleet of 3 ships returns true without consulting
		// CanCreateFleet.
		if (this.SelectedGarrisons.Count == 2 && ships.Count > 0 && hasHeroOnlyFleet)
		{
			failureInfo = null;
			return true;
		}
		// Otherwise the merge is allowed only if the combined non-hero ships could form one fleet.
		return DepartmentOfDefense.CanCreateFleet(ships, out failureInfo);
	}

	public bool CanCreateFleetFromSelectedShips(out FailureInfo failureInfo)
	{
		List<Ship> selectedShips = this.ShipsManagementPanel.GetSelectedShips(false);
		// No selected ships gives false with no failure reason; hero ships are left out before
		// asking the defense department whether the rest can form a fleet.
		if (selectedShips.Count == 0)
		{
			failureInfo = null;
			return false;
		}
		List<Ship> ships = new List<Ship>();
		for (int i = 0; i < selectedShips.Count; i++)
		{
			if (!(selectedShips[i] is HeroShip))
			{
				ships.Add(selectedShips[i]);
			}
		}
		return DepartmentOfDefense.CanCreateFleet(ships, out failureInfo);
	}

	public bool CanDisbandSelectedGarrisons(out FailureInfo failureInfo)
	{
		// Every selected garrison must be a fleet that is not destroyed and that the defense
		// department allows to disband; the first failure stops the scan. An empty selection
		// returns true.
		for (int index = 0; index < this.SelectedGarrisons.Count; ++index)
		{
			Fleet fleet = this.SelectedGarrisons[index] as Fleet;
			if (fleet == null)
			{
				failureInfo = new FailureInfo(FailureFlags.MustSelectOnlyFleets);
				return false;
			}
			if (fleet.Destroyed)
			{
				failureInfo = null;
				return false;
			}
			if (!this.DepartmentOfDefense.CanDisbandFleet(fleet, out failureInfo))
			{
				return false;
			}
		}
		failureInfo = null;
		return true;
	}

	public void CreateFleet(List<Ship> ships)
	{
		this.CreateFleet(ships, null);
	}

	public void CreateFleet(List<Ship> ships, Hero hero)
	{
		if (ships == null)
		{
			throw new ArgumentNullException("ships");
		}
		// A new fleet needs ships or a hero; with no ships, the source garrison is taken from the
		// hero's role assignation instead of the first ship.
		if (hero == null && ships.Count == 0)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The ship must contains at least one ship.");
		}
		Garrison garrison = (ships.Count > 0) ? ships[0].Garrison : (hero.Role.Assignation as Garrison);
		if (garrison == null || garrison.NodePosition == NodePosition.Invalid)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The garrison must be valid.");
		}
		List<GameEntityGUID> shipGuids = Enumerable.ToList<GameEntityGUID>(Enumerable.Select<Ship, GameEntityGUID>(ships, (Ship ship) => ship.GUID));
		// The window is disabled and the creation flag raised before posting; OnOrderComplete
		// re-enables the window, and the defense department's Add event uses the flag to select
		// the new fleet.
		base.AgeTransform.Enable = false;
		this.waitingForGarrisonCreation = true;
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		// The order targets the source garrison's node position rather than a garrison GUID; with
		// a hero, the hero GUID is read from the hero panel, otherwise the zero GUID is sent.
		Order order = new OrderTransferShips(activePlayerController.Empire.Index, shipGuids, (hero != null) ? this.FleetHeroPanel.GuiHero.Hero.GUID : GameEntityGUID.Zero, garrison.NodePosition);
		Ticket ticket;
		activePlayerController.PostOrder(order, out ticket, OnOrderComplete);
	}

	public void CreateFleetFromSelectedShips()
	{
		// Only a single selected hangar may spawn a fleet from selected ships; anything else logs
		// an error, and a failing CanCreateFleet returns silently.
		if (this.SelectedGarrisons.Count != 1 || !(this.SelectedGarrisons[0] is Hangar))
		{
			Gui.LogError("There must by only one selected garrison, and it must be the hangar.");
			return;
		}
		FailureInfo failureInfo;
		List<Ship> selectedShips = this.ShipsManagementPanel.GetSelectedShips(false);
		if (DepartmentOfDefense.CanCreateFleet(selectedShips, out failureInfo))
		{
			this.CreateFleet(selectedShips);
		}
	}

	public void MergeSelectedFleets()
	{
		// Non-fleet garrisons are filtered out; at least two fleet GUIDs are needed before the
		// merge order is posted, otherwise nothing happens and the window stays enabled.
		GameEntityGUID[] fleetGuids = Enumerable.ToArray<GameEntityGUID>(Enumerable.Select<Garrison, GameEntityGUID>(Enumerable.Where<Garrison>(this.SelectedGarrisons, (Garrison garrison) => garrison is Fleet), (Garrison garrison) => garrison.GUID));
		if (fleetGuids.Length > 1)
		{
			base.AgeTransform.Enable = false;
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderMergeFleets(activePlayerController.Empire.Index, fleetGuids);
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
		}
	}

	public void DisbandSelectedFleets()
	{
		List<Ship> ships = new List<Ship>();
		FailureInfo failureInfo;
		// Fleets the department does not allow to disband are skipped silently, and the ships of
		// the rest are disbanded in one order; with no ships collected, no order is posted.
		for (int index = 0; index < this.SelectedGarrisons.Count; ++index)
		{
			Fleet fleet = this.SelectedGarrisons[index] as Fleet;
			if (fleet != null && this.DepartmentOfDefense.CanDisbandFleet(fleet, out failureInfo))
			{
				ships.AddRange(fleet.Ships);
			}
		}
		GameEntityGUID[] shipGuids = Enumerable.ToArray<GameEntityGUID>(Enumerable.Select<Ship, GameEntityGUID>(ships, (Ship ship) => ship.GUID));
		if (shipGuids.Length > 0)
		{
			base.AgeTransform.Enable = false;
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderDisbandShips(activePlayerController.Empire.Index, shipGuids);
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
		}

	}

	public void ScrapShips(List<Ship> ships)
	{
		// The window is disabled only when an order is actually posted, so an empty ship list
		// leaves it usable.
		GameEntityGUID[] shipGuids = Enumerable.ToArray<GameEntityGUID>(Enumerable.Select<Ship, GameEntityGUID>(ships, (Ship ship) => ship.GUID));
		if (shipGuids.Length > 0)
		{
			base.AgeTransform.Enable = false;
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderScrapShips(activePlayerController.Empire.Index, shipGuids, true, false);
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
		}
	}

	public void SellShips(List<Ship> ships)
	{
		// Selling is checked against the trading service for the player empire; the order is
		// posted without a completion callback, so the window is not disabled.
		ITradingManagementService tradingManagementService = Cyrotor.Unity.Framework.Services.GetService<ITradingManagementService>();
		if (ships.Count > 0 && tradingManagementService.CanSellShips(Gui.PlayerEmpire, null))
		{
			GameEntityGUID[] shipGuids = Enumerable.ToArray<GameEntityGUID>(Enumerable.Select<Ship, GameEntityGUID>(ships, (Ship ship) => ship.GUID));
			if (shipGuids.Length > 0)
			{
				PlayerController activePlayerController = Gui.GetActivePlayerController();
				Order order = new OrderSelloutTradableShips(activePlayerController.Empire.Index, shipGuids);
				activePlayerController.PostOrder(order);
			}
		}
	}

	public void TransferShips(List<Ship> selectedShips, Hero hero, Garrison destinationGarrison)
	{
		if (destinationGarrison == null)
		{
			throw new ArgumentNullException("destinationGarrison");
		}
		List<GameEntityGUID> shipGuids = Enumerable.ToList<GameEntityGUID>(Enumerable.Select<Ship, GameEntityGUID>(selectedShips, (Ship ship) => ship.GUID));
		// Either a hero or at least one ship must move; the hero form of the order is used only
		// when a hero is given. The destination is named by the garrison's GUID.
		if (hero != null || shipGuids.Count > 0)
		{
			base.AgeTransform.Enable = false;
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = null;
			if (hero != null)
			{
				order = new OrderTransferShips(activePlayerController.Empire.Index, shipGuids, hero.GUID, destinationGarrison.GUID);
			}
			else
			{
				order = new OrderTransferShips(activePlayerController.Empire.Index, shipGuids, destinationGarrison.GUID);
			}
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
		}
	}

	/// <summary>
	/// Adds the specified garrison to the list of <see cref="Garrisons"/>.
	/// </summary>
	/// <param name="garrison">The garrison to add.</param>
	public void AddGarrison(Garrison garrison)
	{
		Gui.AssertNotNull(garrison);

		// Duplicates are refused with a warning. A hangar is inserted at the front once the list
		// has entries, so it leads the list and RefreshGarrisonSelection can skip index 0 to reach
		// the first fleet.
		if (this.Garrisons.Contains(garrison))
		{
			Gui.LogWarning("Trying to add the garrison '{0}' to the FleetsScreen garrison while it is already recorded", garrison.Name);
			return;
		}

		if (this.Garrisons.Count > 0 && garrison is Hangar)
		{
			this.Garrisons.Insert(0, garrison);
		}
		else
		{
			this.Garrisons.Add(garrison);
		}
		// Descriptor and hero changes mark the screen dirty; RemoveGarrison undoes exactly these
		// subscriptions.
		garrison.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Fleet_DescriptorCollectionChanged);
		Fleet fleet = garrison as Fleet;
		if (fleet != null)
		{
			fleet.AssignedHeroChanged += new EventHandler(this.Fleet_AssignedHeroChanged);
		}
	}

	/// <summary>
	/// Removes the specified garrison from the list of <see cref="Garrisons"/>
	/// </summary>
	/// <param name="garrison">The garrison to remove.</param>
	public void RemoveGarrison(Garrison garrison)
	{
		Gui.AssertNotNull(garrison);

		// An unlisted garrison only logs a warning and its subscriptions are left untouched.
		if (!this.Garrisons.Remove(garrison))
		{
			Gui.LogWarning("Trying to remove the garrison '{0}' from the FleetsScreen garrison while it wasn't recorded", garrison.Name);
			return;
		}

		garrison.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Fleet_DescriptorCollectionChanged);
		Fleet fleet = garrison as Fleet;
		if (fleet != null)
		{
			fleet.AssignedHeroChanged -= new EventHandler(this.Fleet_AssignedHeroChanged);
		}
	}

	/// <summary>
	/// Removes all garrisons of the <see cref="Garrisons"/> list.
	/// </summary>
	public void RemoveAllGarrisons()
	{
		// Iterates from the end because RemoveGarrison shrinks the list.
		for (int garrisonIndex = Garrisons.Count - 1; garrisonIndex >= 0; garrisonIndex--)
		{
			RemoveGarrison(Garrisons[garrisonIndex]);
		}
	}

	public void SelectIdleFleet(Fleet fleet)
	{
		// While hidden the fleet is only remembered; OnBeginShow selects it after rebuilding the
		// list so it is present.
		if (this.Shown)
		{
			this.SelectGarrisonRadioMode(fleet);
		}
		else
		{
			this.garrisonToSelectAtNextShowing = fleet;
		}
	}

	/// <summary>
	/// Adds the garrison to the selected garrisons, logging a warning if it was already selected.
	/// </summary>
	/// <param name="garrison">The garrison to select.</param>
	public void SelectGarrison(Garrison garrison)
	{
		// A garrison is added only if not already selected and not a destroyed fleet; both
		// refusals log the same warning.
		if (!this.SelectedGarrisons.Contains(garrison) && (!(garrison is Fleet) || !((Fleet)garrison).Destroyed))
		{
			this.SelectedGarrisons.Add(garrison);
			// Keeps SelectedGarrisons in display order by sorting on each garrison's index in
			// Garrisons; a garrison absent from Garrisons gets index -1 and sorts first.
			this.SelectedGarrisons.Sort((Garrison left, Garrison right) => this.Garrisons.IndexOf(left).CompareTo(this.Garrisons.IndexOf(right)));
			// The repository service is held weakly and is used only while alive; the local list
			// and the change event are updated regardless.
			if ((this.guiSelectedGarrisonsRepositoryService != null) && this.guiSelectedGarrisonsRepositoryService.IsAlive)
			{
				this.guiSelectedGarrisonsRepositoryService.Target.Register(garrison);
			}
			this.OnSelectedFleetsCollectionChanged(CollectionChangeAction.Add, garrison);
		}
		else
		{
			Gui.LogWarning("Trying to select a garrison which was already selected.");
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Ask to the fleet screen to select next fleet created.
	/// </summary>
	public void SelectNextCreatedFleet()
	{
		// Only raises the flag; the next fleet added by the defense department is then selected by
		// DepartmentOfDefense_FleetsCollectionChanged.
		this.waitingForGarrisonCreation = true;
	}

	public IEnumerator SelectFleetWhenViewReady(Fleet fleet)
	{
		IViewService viewService = Services.GetService<IViewService>();
		Gui.AssertNotNull(viewService);

		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		// Yields one frame at a time until the galaxy view reaches the overview level, since the
		// fleet's docking slot is looked up only after that.
		while (!(galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview))
		{
			yield return null;
		}

		IVisibleDockingSlotRepositoryService visibleDockingSlotRepository = Services.GetService<IVisibleDockingSlotRepositoryService>();
		Gui.AssertNotNull(visibleDockingSlotRepository);

		DockingSlotCursorTarget dockingSlotCursorTarget = visibleDockingSlotRepository.GetDockingSlotWithFleet(fleet);
		global::Game.AssertNotNull(dockingSlotCursorTarget);

		ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);

		// Selecting the docking slot through the cursor service drives the cursor selection flow;
		// the fleet is then selected here, or remembered if the window is hidden.
		cursorService.Select(dockingSlotCursorTarget);

		//And select it
		this.SelectIdleFleet(fleet);
	}

	/// <summary>
	/// Removes the garrison from the selected garrisons, logging a warning if it wasn't selected.
	/// </summary>
	/// <param name="garrison">The garrison to unselect.</param>
	public void UnselectGarrison(Garrison garrison)
	{
		if (this.SelectedGarrisons.Remove(garrison))
		{
			if ((this.guiSelectedGarrisonsRepositoryService != null) && this.guiSelectedGarrisonsRepositoryService.IsAlive)
			{
				this.guiSelectedGarrisonsRepositoryService.Target.Unregister(garrison);
			}
			this.OnSelectedFleetsCollectionChanged(CollectionChangeAction.Remove, garrison);
		}
		else
		{
			Gui.LogWarning("Trying to unselect a garrison which wasn't selected.");
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Same method as <see cref="SelectGarrison"/> but unselect fleets which aren't passed in the same time.
	/// </summary>
	/// <param name="garrison">The garrison to select.</param>
	public void SelectGarrisonRadioMode(Garrison garrison)
	{
		// Walks backwards since UnselectGarrison removes entries. If the target was already
		// selected it survives as the only entry, which the assert checks; otherwise the selection
		// is empty and the target is added.
		for (int index = this.SelectedGarrisons.Count - 1; index >= 0; index--)
		{
			Garrison selectedGarrison = this.SelectedGarrisons[index];
			if (selectedGarrison != garrison)
			{
				this.UnselectGarrison(selectedGarrison);
			}
		}

		if (this.SelectedGarrisons.Count == 0)
		{
			this.SelectGarrison(garrison);
		}
		else
		{
			Gui.Assert(this.SelectedGarrisons[0] == garrison);
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Select all fleets the user has added to the mange list.
	/// </summary>
	public void SelectAllFleets()
	{
		// Only fleets are selected; hangars in the list stay unselected.
		this.UnselectAllGarrisons();
		for (int garrisonIndex = 0; garrisonIndex < this.Garrisons.Count; ++garrisonIndex)
		{
			if (this.Garrisons[garrisonIndex] is Fleet)
			{
				this.SelectGarrison(this.Garrisons[garrisonIndex]);
			}
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Unselects all selected garrisons.
	/// </summary>
	public void UnselectAllGarrisons()
	{
		// Backwards, because each UnselectGarrison removes the entry and raises the change event.
		for (int index = this.SelectedGarrisons.Count - 1; index >= 0; --index)
		{
			this.UnselectGarrison(this.SelectedGarrisons[index]);
		}

		this.Dirty = true;
	}

	/// <summary>
	/// Actions to perform when starting dragging.
	/// </summary>
	/// <param name="shipItemDragInitiator">The ship item the drag started from.</param>
	public void OnDragStarted(ShipItem shipItemDragInitiator)
	{
		this.ShipItemDragged.AgeTransform.Visible = true;
		// The dragged item shows the initiating ship and stays visible for the whole drag;
		// IsDragInProgress reads this visibility. The hero is dragged along only when its ship is
		// selected in the hero panel.
		this.ShipItemDragged.Bind(shipItemDragInitiator.GuiShip, null);

		Hero hero = null;
		if (this.FleetHeroPanel.IsHeroShipSelected)
		{
			hero = this.FleetHeroPanel.GuiHero.Hero;
		}
		List<Ship> ships = this.ShipsManagementPanel.GetSelectedShips(false);
		this.FleetsManagementPanel.OnShipsDragStarted(ships, hero);

		// The follow coroutine runs on the dragged item itself and repositions it each frame while
		// it is visible.
		UnityCoroutine.StartCoroutine(this.ShipItemDragged, this.ShipItemDragged.RepositionAtEveryFrameWhileVisible(), Gui.CoroutineExceptionCb);
	}

	/// <summary>
	/// Actions to perform when completing dragging.
	/// </summary>
	public void OnDragCompleted()
	{
		// A drop counts only when the cursor lies inside the fleet lines scroll view. Dropping on
		// a fleet line transfers the selected ships and hero there if allowed; dropping elsewhere
		// in that view tries to create a new fleet. Refused drops do nothing.
		if (this.FleetsManagementPanel.FleetLinesScrollView.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor))
		{
			FailureInfo failureInfo;
			Garrison destinationGarrison = this.FleetsManagementPanel.GetDragDestinationGarrison();
			List<Ship> ships = this.ShipsManagementPanel.GetSelectedShips(false);
			Hero hero = this.FleetHeroPanel.IsHeroShipSelected ? this.FleetHeroPanel.GuiHero.Hero : null;
			if (destinationGarrison != null)
			{
				if (DepartmentOfDefense.CanTransferShips(destinationGarrison, ships, hero, out failureInfo))
				{
					this.TransferShips(ships, hero, destinationGarrison);
				}
			}
			else if (DepartmentOfDefense.CanCreateFleet(ships, hero, out failureInfo))
			{
				this.CreateFleet(ships, hero);
			}
		}

		// The drag visuals are reset in every case, whether or not an order was posted.
		this.FleetsManagementPanel.OnShipsDragCompleted();
		this.ShipItemDragged.AgeTransform.Visible = false;
		this.ShipItemDragged.Unbind();
	}

	/// <summary>
	/// Tells if a drag is in progress in the fleet screen.
	/// </summary>
	/// <returns>True if a drag is in progress.</returns>
	public bool IsDragInProgress()
	{
		return this.ShipItemDragged.AgeTransform.Visible;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();

		// The static element is also read by IsFleetIdle, so that static helper depends on this
		// window having loaded.
		FleetsScreen.FleetsScreenGuiElement = Gui.GetGuiElement(new StaticString("FleetsScreenGuiElement")) as FleetsScreenGuiElement;
		Gui.AssertNotNull(FleetsScreen.FleetsScreenGuiElement);

		// The lists exist only after Load; Unload sets Garrisons back to null.
		Garrisons = new List<Garrison>();
		SelectedGarrisons = new List<Garrison>();

		// hack to fix weird GUI behaviour
		float upscaleFactor = AgeUtils.CurrentUpscaleFactor();
		// Layout values are stored divided by the current upscale factor; Refresh multiplies the
		// width back by the factor when applying it. The hidden-hero margin is the hero panel's
		// own left margin, so the ships panel takes the hero panel's place.
		this.shipsManagementPanelLeftMarginWithHeroVisible = this.ShipsManagementPanel.AgeTransform.PixelMarginLeft / upscaleFactor;
		this.shipsManagementPanelLeftMarginWithHeroHidden = this.FleetHeroPanel.AgeTransform.PixelMarginLeft / upscaleFactor;
		this.heroAndShipsPanelWidthWide = this.HeroAndShipsPanel.AgeTransform.Width / upscaleFactor;

		this.CursorService = Services.GetServiceWeakRef<ICursorService>();
		// Waits until the GUI service exists before loading the sub-panels and attaching to the
		// dock labels window.
		yield return Gui.WaitForServiceThenAssignWeakRef<IGuiService>(service => this.GuiService = service);

		this.FleetActionsPanel.Load();

		this.FleetsManagementPanel.Load();

		// The hero and ships panels receive this screen as their garrisons handler before they
		// load.
		this.FleetHeroPanel.GuiGarrisonsHandler = this;
		this.FleetHeroPanel.Load(this.gameObject);

		this.ShipsManagementPanel.GuiGarrisonsHandler = this;
		this.ShipsManagementPanel.Load();
		this.ShipsManagementPanel.OnShipCollectionChanged += new EventHandler(this.ShipsManagementPanel_OnShipCollectionChanged);
		this.ShipsManagementPanel.OnShipSelectionChanged += new EventHandler(this.ShipsManagementPanel_OnShipSelectionChanged);

		this.ShipItemDragged.AgeTransform.Visible = false;

		if (this.GuiService.IsAlive)
		{
			DockLabelsWindow dockLabelWindow = this.GuiService.Target.GetWindow<DockLabelsWindow>(true);
			dockLabelWindow.DockLabelClicked += new DockLabelsWindow.OnDockLabelClickedDelegate(this.DockLabelsWindow_DockLabelClicked);
		}
	}

	protected override void Unload()
	{
		// Container subscriptions are dropped first, then each panel is unloaded and the handlers
		// added in Load are removed.
		this.ClearSelectedContainers();

		this.FleetActionsPanel.Unload();
		this.FleetsManagementPanel.Unload();
		this.FleetHeroPanel.Unload();

		this.ShipsManagementPanel.OnShipCollectionChanged -= new EventHandler(this.ShipsManagementPanel_OnShipCollectionChanged);
		this.ShipsManagementPanel.OnShipSelectionChanged -= new EventHandler(this.ShipsManagementPanel_OnShipSelectionChanged);
		this.ShipsManagementPanel.Unload();
		
		if (GuiService.IsAlive)
		{
			DockLabelsWindow dockLabelWindow = this.GuiService.Target.GetWindow<DockLabelsWindow>(true);
			dockLabelWindow.DockLabelClicked -= new DockLabelsWindow.OnDockLabelClickedDelegate(this.DockLabelsWindow_DockLabelClicked);
		}

		this.CursorService = null;
		this.GuiService = null;

		this.Garrisons = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		this.ShipItemDragged.AgeTransform.Visible = false;

		// Build list of garrisons
		this.RebuildListOfGarrisons();

		// A garrison remembered by SelectIdleFleet while hidden is selected only after the list is
		// rebuilt, so it can be found and sorted.
		if (this.garrisonToSelectAtNextShowing != null)
		{
			this.SelectGarrisonRadioMode(this.garrisonToSelectAtNextShowing);
			this.garrisonToSelectAtNextShowing = null;
		}

		// Initialize frame expanders state
		IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();
		this.SetupFrameExpanders(guiOptionsService.ExpandFleetPanels);

		this.RefreshNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		// Any drag in progress is cancelled before hiding. Unselecting first unregisters garrisons
		// from the repository service; removing them then drops every per-garrison subscription.
		DragDropWindow dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
		if (dragDropWindow.IsDragDropInProgress)
		{
			dragDropWindow.CancelDragDrop();
		}

		// Unselect all garrisons
		this.UnselectAllGarrisons();

		// Remove all garrisons
		for (int garrisonIndex = this.Garrisons.Count - 1; garrisonIndex >= 0; --garrisonIndex)
		{
			this.RemoveGarrison(this.Garrisons[garrisonIndex]);
		}

		this.FleetActionsPanel.Hide(true);
		this.FleetsManagementPanel.Hide(true);
		this.HeroAndShipsPanel.Hide(true);
		this.FleetHeroPanel.Hide(true);
		this.ShipsManagementPanel.Hide(true);

		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();

		ITradingCompanyRepositoryService tradingCompanyRepositoryService = Cyrotor.Unity.Framework.Services.GetService<ITradingCompanyRepositoryService>();
		if (tradingCompanyRepositoryService != null)
		{
			tradingCompanyRepositoryService.TradingCompanyRepositoryChange += new EventHandler<TradingCompanyRepositoryChangeEventArgs>(this.TradingCompanyRepositoryService_TradingCompanyRepositoryChange);
		}

		// The selected-garrisons repository is held weakly; SelectGarrison and UnselectGarrison
		// check that it is alive before use, and OnGameReleasing clears it.
		this.guiSelectedGarrisonsRepositoryService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IGuiSelectedGarrisonsRepositoryService>(); 

		this.TimeBubbleRepositoryService = Cyrotor.Unity.Framework.Services.GetService<ITimeBubbleRepositoryService>();
	}

	protected override void OnGameReleasing()
	{
		base.OnGameReleasing();
		ITradingCompanyRepositoryService tradingCompanyRepositoryService = Cyrotor.Unity.Framework.Services.GetService<ITradingCompanyRepositoryService>();
		if (tradingCompanyRepositoryService != null)
		{
			tradingCompanyRepositoryService.TradingCompanyRepositoryChange -= new EventHandler<TradingCompanyRepositoryChangeEventArgs>(this.TradingCompanyRepositoryService_TradingCompanyRepositoryChange);
		}
		this.guiSelectedGarrisonsRepositoryService = null;
		this.TimeBubbleRepositoryService = null;
	}

	protected override void Refresh()
	{
		// The flag is cleared before rebuilding, and the rebuild runs before the base refresh so
		// panels see the current list.
		if (this.listOfGarrisonsDirty)
		{
			this.listOfGarrisonsDirty = false;
			this.RebuildListOfGarrisons();
		}

		base.Refresh();

		// A pending fleet from a creation is selected first and ends the waiting state; otherwise
		// the window hides itself when there is nothing to manage: no garrisons, or a single
		// hangar with no ships.
		if (this.garrisonToSelectAtNextRefresh != null)
		{
			this.SelectGarrisonRadioMode(this.garrisonToSelectAtNextRefresh);

			// Do not block fleets creations anymore
			this.waitingForGarrisonCreation = false;

			this.garrisonToSelectAtNextRefresh = null;
		}
		else if (this.Garrisons.Count == 0 || (this.Garrisons.Count == 1 && this.Garrisons[0] is Hangar && this.Garrisons[0].ShipsCount == 0))
		{
			Gui.GuiService.HideWindow(this, false);
			return;
		}

		// Guarantees a default selection before the layout decisions below read it.
		this.RefreshGarrisonSelection();

		// Ownership is judged from the first garrison only. For the player, heroVisible is true
		// whenever any hero is active; for another empire, only when exactly one fleet is selected
		// and it has a hero.
		bool playerEmpire = this.Garrisons.Count > 0 && this.Garrisons[0].Empire == Gui.PlayerEmpire;
		bool multiSelection = this.SelectedGarrisons.Count > 1;
		bool heroVisible = false;
		if (playerEmpire)
		{
			heroVisible = (this.DepartmentOfEducation.ActiveHeroes.Count > 0);
		}
		else if (this.SelectedGarrisons.Count == 1)
		{
			Fleet fleet = this.SelectedGarrisons[0] as Fleet;
			if (fleet != null)
			{
				if (fleet.AssignedHero != null)
				{
					heroVisible = true;
				}
			}
		}

		bool isSelectedHangar = this.SelectedGarrisons.Count == 1 && this.SelectedGarrisons[0] is Hangar;
		bool isSelectedAutomatedFleet = this.SelectedGarrisons.Count == 1 && this.SelectedGarrisons[0] is Fleet && ((Fleet)this.SelectedGarrisons[0]).IsAutomated;
		// Four layouts share the wide width: multi-selection or an automated fleet uses the
		// hidden-hero margin and lists hero ships among the ships; a lone hangar or no visible
		// hero uses the hidden-hero margin without hero ships; otherwise the ships panel shifts to
		// leave room for the hero panel.
		if (multiSelection || isSelectedAutomatedFleet)
		{
			this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = shipsManagementPanelLeftMarginWithHeroHidden;
			this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
			this.ShipsManagementPanel.ShowHeroShips = true;
		}
		else if(isSelectedHangar)
		{
			this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = shipsManagementPanelLeftMarginWithHeroHidden;
			this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
			this.ShipsManagementPanel.ShowHeroShips = false;
		}
		else if (!heroVisible)
		{
			this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = shipsManagementPanelLeftMarginWithHeroHidden;
			this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
			this.ShipsManagementPanel.ShowHeroShips = false;
		}
		else
		{
			this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = shipsManagementPanelLeftMarginWithHeroVisible;
			this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
			this.ShipsManagementPanel.ShowHeroShips = false;
		}

		// The actions panel shows for the player's garrisons or in debug full control, never for
		// an automated fleet; the hero panel shows only for a single non-hangar, non-automated
		// selection with heroVisible.
		this.SetPanelVisibilityAndRefresh(this.FleetActionsPanel, (playerEmpire || Gui.GuiService.DebugFullControlEnabled) && !isSelectedAutomatedFleet);

		this.SetPanelVisibilityAndRefresh(this.FleetsManagementPanel, true);
		this.SetPanelVisibilityAndRefresh(this.HeroAndShipsPanel, true);
		this.SetPanelVisibilityAndRefresh(this.FleetHeroPanel, heroVisible && !multiSelection && !isSelectedHangar && !isSelectedAutomatedFleet);
		this.SetPanelVisibilityAndRefresh(this.ShipsManagementPanel, true);
	}

	/// <summary>
	/// Destroys the list of garrisons and rebuilds it.
	/// </summary>
	private void RebuildListOfGarrisons()
	{
		// Be careful not to change the order of the garrisons in the view with every cursor selection, the selected garrison is chosen from this fleet order.
		this.RemoveAllGarrisons();
		// Garrisons are read container by container in tracked order. Destroyed fleets are
		// skipped, and hangars are kept only when the player owns them, their system is in the
		// Colony state, and they are not already listed.
		Empire playerEmpire = Gui.PlayerEmpire;
		DepartmentOfTheInterior departmentOfTheInterior = playerEmpire.GetAgency<DepartmentOfTheInterior>();
		Gui.AssertNotNull(departmentOfTheInterior);

		for (int containerIndex = 0; containerIndex < this.selectedGalaxyGarrisonContainers.Count; containerIndex++)
		{
			foreach (GalaxyGarrison galaxyGarrison in this.selectedGalaxyGarrisonContainers[containerIndex].GalaxyGarrisons)
			{
				if (galaxyGarrison == null || galaxyGarrison.Garrison == null)
				{
					continue;
				}

				Fleet fleet = galaxyGarrison.Garrison as Fleet;
				if (fleet != null && fleet.Destroyed)
				{
					continue;
				}

				Hangar hangar = galaxyGarrison.Garrison as Hangar;
				if (hangar != null)
				{
					if (hangar.Empire != playerEmpire)
					{
						continue;
					}

					ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.GetStarSystem(hangar.NodePosition, false);
					if (colonizedStarSystem.State != StarSystemState.Colony)
					{
						continue;
					}

					if (this.Garrisons.Contains(hangar))
					{
						continue;
					}
				}
				this.AddGarrison(galaxyGarrison.Garrison);
			}
		}

		// Garrisons that dropped out of the selection in the previous rebuild are restored: the
		// selection is cleared and every listed garrison among them is reselected.
		if (this.recentlyDeselectedGarrisons.Count > 0)
		{
			this.UnselectAllGarrisons();
			for (int garrisonIndex = 0; garrisonIndex < this.Garrisons.Count; garrisonIndex++)
			{
				if (this.recentlyDeselectedGarrisons.Contains(this.Garrisons[garrisonIndex]) && !this.SelectedGarrisons.Contains(this.Garrisons[garrisonIndex]))
				{
					this.SelectGarrison(this.Garrisons[garrisonIndex]);
				}
			}
		}
		this.recentlyDeselectedGarrisons.Clear();

		// Selected garrisons no longer listed are unselected and remembered; e.g. a selected fleet
		// missing from one rebuild and listed again in the next comes back selected.
		for (int garrisonIndex = this.SelectedGarrisons.Count - 1; garrisonIndex >= 0; garrisonIndex--)
		{
			if (!this.Garrisons.Contains(this.SelectedGarrisons[garrisonIndex]))
			{
				this.recentlyDeselectedGarrisons.Add(this.SelectedGarrisons[garrisonIndex]);
				this.UnselectGarrison(this.SelectedGarrisons[garrisonIndex]);
			}
		}
	}

	/// <summary>
	/// Select a garrison.
	/// </summary>
	private void RefreshGarrisonSelection()
	{
		// With nothing selected, the first garrison is picked, or the second when the first is a
		// hangar and more exist, so a fleet is preferred over the leading hangar.
		if (this.SelectedGarrisons.Count == 0 && this.Garrisons.Count > 0)
		{
			if ((this.Garrisons[0]) is Hangar && this.Garrisons.Count > 1)
			{
				this.SelectGarrison(this.Garrisons[1]);
			}
			else
			{
				this.SelectGarrison(this.Garrisons[0]);
			}
		}
	}

	private void SetPanelVisibilityAndRefresh(GuiPanel panel, bool visible)
	{
		// A hidden panel is shown; an already shown one is refreshed immediately instead.
		if (visible)
		{
			if (!panel.Shown)
			{
				panel.Show();
			}
			else
			{
				panel.RefreshNow();
			}
		}
		else
		{
			panel.Hide();
		}
	}

	/// <summary>
	/// Select a garrison in the view.
	/// </summary>
	/// <param name="garrison">Garrison to be selected.</param>
	private void SelectGarrisonInView(Garrison garrison)
	{
		// Only fleets have docking slots; when no visible slot holds the fleet, the view selection
		// is left unchanged.
		Fleet fleet = garrison as Fleet;
		Gui.AssertNotNull(fleet);

		IVisibleDockingSlotRepositoryService visibleDockingSlotRepository = Services.GetService<IVisibleDockingSlotRepositoryService>();
		Gui.AssertNotNull(visibleDockingSlotRepository);

		// Get the docking slot with fleet
		DockingSlotCursorTarget dockingSlotWithFleet = visibleDockingSlotRepository.GetDockingSlotWithFleet(fleet);

		if (dockingSlotWithFleet != null)
		{
			this.CursorService.Target.Select(dockingSlotWithFleet);
		}
	}

	private void ClearSelectedContainers()
	{
		// Each tracked container, linked ones included, loses the handler added in
		// SelectContainers before the list is emptied.
		for (int selectedContainersIndex = 0; selectedContainersIndex < this.selectedGalaxyGarrisonContainers.Count; selectedContainersIndex++)
		{
			this.selectedGalaxyGarrisonContainers[selectedContainersIndex].GalaxyGarrisonsCollectionChanged -= new CollectionChangeEventHandler(this.GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged);
		}
		this.selectedGalaxyGarrisonContainers.Clear();
	}

	private void SelectContainers(Cyrotor.Unity.View.CursorTarget[] targets)
	{
		// Targets that are not garrison containers are ignored. For a player-owned container its
		// linked container is tracked too, so its garrisons join the list; the assert expects each
		// container to be new since ClearSelectedContainers runs first.
		for (int targetIndex = 0; targetIndex < targets.Length; targetIndex++)
		{
			IGalaxyGarrisonContainer galaxyGarrisonContainer = targets[targetIndex] as IGalaxyGarrisonContainer;
			if (galaxyGarrisonContainer != null)
			{
				Game.Assert(!this.selectedGalaxyGarrisonContainers.Contains(galaxyGarrisonContainer));
				galaxyGarrisonContainer.GalaxyGarrisonsCollectionChanged += new CollectionChangeEventHandler(this.GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged);
				this.selectedGalaxyGarrisonContainers.Add(galaxyGarrisonContainer);

				IGalaxyGarrisonContainer linkedContainer = galaxyGarrisonContainer.LinkedContainer;
				if (galaxyGarrisonContainer.Empire == Gui.PlayerEmpire && linkedContainer != null)
				{
					linkedContainer.GalaxyGarrisonsCollectionChanged += new CollectionChangeEventHandler(this.GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged);
					this.selectedGalaxyGarrisonContainers.Add(linkedContainer);
				}
			}
		}
	}

	private void OnCursorTargetsClicked(Cyrotor.Unity.View.CursorTarget[] targets)
	{
		// Clicking again on an already tracked container cycles the selection: find the first
		// selected index, move past the selected run, wrap with modulo, and skip an empty hangar.
		// Example: list [empty Hangar, F1, F2] with F1 selected gives index 2, so F2; clicking
		// again reaches 3, wraps to 0, skips the hangar and selects F1.
		if (this.SelectedGarrisons.Count > 0)
		{
			bool validTargets = false;
			for (int targetIndex = 0; targetIndex < targets.Length && !validTargets; targetIndex++)
			{
				IGalaxyGarrisonContainer galaxyGarrisonContainer = targets[targetIndex] as IGalaxyGarrisonContainer;
				if (galaxyGarrisonContainer != null && this.selectedGalaxyGarrisonContainers.Contains(galaxyGarrisonContainer))
				{
					validTargets = true;
					break;
				}
			}

			if (validTargets)
			{
				int garrisonIndex = 0;
				for (; garrisonIndex < this.Garrisons.Count; garrisonIndex++)
				{
					if (this.SelectedGarrisons.Contains(this.Garrisons[garrisonIndex]))
					{
						break;
					}
				}
				for (; garrisonIndex < this.Garrisons.Count; garrisonIndex++)
				{
					if (!this.SelectedGarrisons.Contains(this.Garrisons[garrisonIndex]))
					{
						break;
					}
				}
				garrisonIndex = garrisonIndex % this.Garrisons.Count;

				if (this.Garrisons[garrisonIndex] is Hangar && this.Garrisons[garrisonIndex].ShipsIncludingHeroCount == 0)
				{
					garrisonIndex++;
					garrisonIndex = garrisonIndex % this.Garrisons.Count;
				}

				this.UnselectAllGarrisons();
				this.SelectGarrison(this.Garrisons[garrisonIndex]);
			}
		}
	}

	private void OnPlayerEmpireChanged(Empire empire)
	{
		// Clearing first detaches every handler from the old empire's departments before attaching
		// to the new ones; a shown window is hidden and shown again so its list is rebuilt for the
		// new empire.
		this.DepartmentOfDefense = null;
		this.DepartmentOfEducation = null;
		this.DepartmentOfTheTreasury = null;
		this.DepartmentOfLabour = null;

		if (empire != null)
		{
			this.DepartmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			this.DepartmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
			this.DepartmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			this.DepartmentOfLabour = empire.GetAgency<DepartmentOfLabour>();

			if (this.Shown)
			{
				Gui.GuiService.HideWindow(this, true);
				Gui.GuiService.ShowWindow(this, true);
			}
		}
	}

	private void OnSelectedFleetsCollectionChanged(CollectionChangeAction changeAction, object element)
	{
		if (this.SelectedGarrisonsCollectionChanged != null)
		{
			this.SelectedGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Scales the stored margins in place and rounds them to whole pixels; the wide width is
		// not rescaled here.
		this.shipsManagementPanelLeftMarginWithHeroVisible = Mathf.Round(scale * this.shipsManagementPanelLeftMarginWithHeroVisible);
		this.shipsManagementPanelLeftMarginWithHeroHidden = Mathf.Round(scale * this.shipsManagementPanelLeftMarginWithHeroHidden);
	}

	private void OnExpandCb(GameObject obj = null)
	{
		// Toggles every child expander and flips the saved option, so the next OnBeginShow
		// restores the same state.
		GuiFrameExpander[] frameExpanders = this.GetComponentsInChildren<GuiFrameExpander>();
		for (int i = 0; i < frameExpanders.Length; ++i)
		{
			frameExpanders[i].ToggleExpansion();
		}

		IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();
		guiOptionsService.ExpandFleetPanels = !guiOptionsService.ExpandFleetPanels;
	}

	// Event handles

	/// <summary>
	/// Callback when garrisons within this fleet changed.
	/// </summary>
	private void Fleet_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Any descriptor change on a listed garrison requests a full redraw of the screen.
		this.Dirty = true;
	}

	private void Fleet_AssignedHeroChanged(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Callback when fleets has been added to, removed to or changed in the game client.
	/// </summary>
	private void DepartmentOfDefense_FleetsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
			// An Add while a creation is pending drops the flag and makes the new fleet the
			// selection; an Add with no creation pending is ignored. In the overview the fleet is
			// selected in the view only when at most one garrison was listed, then queued for the
			// next refresh with a rebuild; otherwise a coroutine waits for the overview and
			// selects it.
			case CollectionChangeAction.Add:
				// Check if we are waitinf for a garrison creation
				if (this.waitingForGarrisonCreation)
				{
					this.waitingForGarrisonCreation = false;

					// Select newly created fleet
					Fleet newFleet = e.Element as Fleet;
					if (newFleet != null)
					{
						IViewService viewService = Services.GetService<IViewService>();
						Gui.AssertNotNull(viewService);

						//Select fleet in view if it's visible (and not busy)
						GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
						if (galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview)
						{
							//Select garrison if there weren't more than one fleet before
							if (this.Garrisons.Count <= 1)
							{
								this.SelectGarrisonInView(newFleet);
							}

							//Update screen
							this.listOfGarrisonsDirty = true;
							this.garrisonToSelectAtNextRefresh = newFleet;
							this.Dirty = true;

						}
						else
						{
							//Change view then select garrison
							UnityCoroutine.StartCoroutine(this, this.SelectFleetWhenViewReady(newFleet), null);
						}
					}
				}
				break;

			// Removals and refreshes only request a redraw, without rebuilding the garrison list.
			case CollectionChangeAction.Refresh:
			case CollectionChangeAction.Remove:
				this.Dirty = true;
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Callback when resource amount managed by the treasury changed.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		// Single resource changes mark only the actions panel dirty, while the end of a resource
		// collection pass marks the whole screen.
		this.FleetActionsPanel.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Callback when the list of entity actions changed.
	/// </summary>
	private void DepartmentOfLabour_EntityActionsChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.FleetActionsPanel.Dirty = true;
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		// The cast yields null for any other cursor type, which detaches the old garrison cursor's
		// handlers through the property setter.
		this.CurrentGalaxyGarrisonCursor = e.CurrentCursor as GalaxyGarrisonCursor;

		this.Dirty = true;
	}

	/// <summary>
	/// Callback when the current cusor's selection changed.
	/// </summary>
	private void Cursor_SelectionChanged(object sender, CursorTargetSelectionChangeEventArgs e)
	{
		// The new cursor selection replaces the tracked containers and forgets garrisons awaiting
		// restoration. With no targets actually selected, all the cursor's targets are used. A
		// shown window rebuilds and picks a default selection at once; a hidden one rebuilds in
		// OnBeginShow.
		this.ClearSelectedContainers();
		this.recentlyDeselectedGarrisons.Clear();
		if (e.SelectedCursorTargets.Count == 0)
		{
			this.SelectContainers(e.CursorTargets);
		}
		else
		{
			this.SelectContainers(e.SelectedCursorTargets.ToArray());

		}

		if (this.Shown)
		{
			this.RebuildListOfGarrisons();
			this.RefreshGarrisonSelection();
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Callback when the current cusor is clicked.
	/// </summary>
	private void Cursor_Click(object sender, CursorTargetMouseEventArgs e)
	{
		this.OnCursorTargetsClicked(e.CursorTargets);
	}

	private void DockLabelsWindow_DockLabelClicked(DockLabel dockLabel)
	{
		if (dockLabel != null)
		{
			// A dock label click is treated like a click on its docking slot, so it cycles the
			// selection the same way.
			this.OnCursorTargetsClicked(new Cyrotor.Unity.View.CursorTarget[] { dockLabel.DockingSlot });
		}
	}

	/// <summary>
	/// Callback when one of the garrison within a galaxy garrison container changed.
	/// </summary>
	private void GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// The rebuild is deferred to Refresh, which may run many container changes into one
		// rebuild.
		this.listOfGarrisonsDirty = true;
		this.Dirty = true;
	}

	/// <summary>
	/// Callback when one of the order transfert / merge fleet complete.
	/// </summary>
	private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		// Any response other than Processed cancels a pending fleet creation, so a later fleet is
		// not auto-selected. The window is re-enabled whatever the result.
		if (this.waitingForGarrisonCreation && e.Result != PostOrderResponse.Processed)
		{
			this.waitingForGarrisonCreation = false;
		}
		base.AgeTransform.Enable = true;

		this.Dirty = true;
	}

	private void Ship_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void ShipsManagementPanel_OnShipCollectionChanged(object sender, EventArgs e)
	{
		// Ship list changes mark the actions panel dirty, while ship selection changes mark the
		// fleets management panel.
		this.FleetActionsPanel.Dirty = true;
	}

	private void ShipsManagementPanel_OnShipSelectionChanged(object sender, EventArgs e)
	{
		this.FleetsManagementPanel.Dirty = true;
	}

	private void ITimeBubbleRepositoryService_TimeBubblesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.FleetActionsPanel.Dirty = true;
	}

	private void TradingCompanyRepositoryService_TradingCompanyRepositoryChange(object sender, TradingCompanyRepositoryChangeEventArgs e)
	{
		this.FleetActionsPanel.Dirty = true;
	}
}
