/*
 * Lists the garrisons held by FleetsScreen as fleet lines and keeps each line's selection toggle
 * matched to the screen's selected garrisons. It shows one of two banners: an action banner with
 * select-all, create or merge, and disband buttons, or a banner naming the other empire that owns
 * the listed fleets. Showing the panel subscribes to the end-turn service and refreshes at once.
 * Hiding it unsubscribes and unbinds every line. Each Refresh records the garrisons bound to the
 * current lines in previousGarrisons before rebinding, so that FleetLine.Bind and Unbind can tell
 * whether a garrison was already on screen. Drag callbacks disable lines that cannot receive the
 * dragged ships and report which line is under the cursor.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

public class FleetsManagementPanel : GuiPanel
{
	private IEndTurnService privateEndTurnService;
	/// <summary>
	/// Garrisons bound to the table's lines when the last Refresh began, sized by the visible child
	/// count. Slots for unbound lines stay null. BindFleetLine and UnbindFleetLines both check
	/// membership in this array.
	/// </summary>
	private Garrison[] previousGarrisons;

	public Transform FleetLinePrefab;

	public AgeTransform FleetLinesTable;

	public AgeControlScrollView FleetLinesScrollView;

	public AgeTransform ActionBanner;

	public AgeControlButton SelectAllButton;

	public AgeControlButton CreateButton;

	public AgeControlButton MergeButton;

	public AgeControlButton DisbandButton;

	public AgeTransform OtherEmpireBanner;

	public AgePrimitiveLabel OtherEmpireContent;

	/// <summary>
	/// The setter moves the GameClientStateChange subscription from the old service to the new one.
	/// Assigning null therefore only unsubscribes, which is how OnEndHide detaches.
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
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	private FleetsScreen fleetsScreen;

	public override void Load()
	{
		// The screen fetched here is read by Refresh, every button refresh and every callback, so
		// Load must run before the panel is shown.
		this.fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(true);
	}

	public override void Unload()
	{
		this.fleetsScreen = null;
	}

	public void OnShipsDragStarted(List<Ship> draggedShips, Hero hero)
	{
		this.DisableFleetsLinesUnavailableForTransfer(draggedShips, hero);
	}

	public void OnShipsDragCompleted()
	{
		this.EnableAllFleetsLines();
	}

	/// <summary>
	/// Walks only visible lines, so hidden pooled lines never match. It returns the garrison of the
	/// first bound line whose global rectangle contains the cursor, or null when the cursor is over
	/// no bound line.
	/// </summary>
	public Garrison GetDragDestinationGarrison()
	{
		foreach (FleetLine item in from x in this.FleetLinesTable.GetChildren<FleetLine>(true)
			where x.AgeTransform.Visible
			select x)
		{
			if (item.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor) && item.GuiGarrison != null)
			{
				return item.GuiGarrison.Garrison;
			}
		}
		return null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Subscribing before RefreshNow lets later client state changes mark the panel dirty.
		// OnEndHide undoes this by assigning null.
		this.EndTurnService = Services.GetService<IEndTurnService>();
		this.RefreshNow();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.EndTurnService = null;
		this.UnbindFleetLines();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// This snapshot must come before UnbindFleetLines and the rebind, so that it holds the
		// garrisons shown by the previous pass.
		this.previousGarrisons = new Garrison[this.FleetLinesTable.GetVisibleChildrenCount()];
		int lineIndex = 0;
		foreach (FleetLine item in this.FleetLinesTable.GetChildren<FleetLine>(true))
		{
			if (item != null && item.GuiGarrison != null && item.GuiGarrison.Garrison != null)
			{
				this.previousGarrisons[lineIndex] = item.GuiGarrison.Garrison;
			}
			lineIndex++;
		}
		this.UnbindFleetLines();
		// ReserveChildren provides a line per garrison from FleetLinePrefab. RefreshChildrenIList
		// then calls BindFleetLine with each line and its garrison.
		this.FleetLinesTable.ReserveChildren(this.fleetsScreen.Garrisons.Count, this.FleetLinePrefab, "FleetLine");
		this.FleetLinesTable.RefreshChildrenIList(this.fleetsScreen.Garrisons, BindFleetLine);
		this.FleetLinesTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		Empire empire = Gui.PlayerEmpire;
		// Destroyed fleets are skipped. variousEmpires is set whenever a non-player empire is
		// followed by a different one, e.g. fleets of empires X then Y. The text then reads
		// "various empires" instead of one leader.
		bool variousEmpires = false;
		// Worked trace: empire starts as the player's. For a player fleet, then X, then Y, no
		// comparison runs at the player fleet. At X the running empire is still the player's, so
		// again nothing is compared. At Y the running empire is X, which differs, so
		// variousEmpires becomes true. If every garrison is destroyed, empire stays the player's.
		for (int i = 0; i < this.fleetsScreen.Garrisons.Count; i++)
		{
			Garrison garrison = this.fleetsScreen.Garrisons[i];
			Fleet fleet = garrison as Fleet;
			if (fleet != null && fleet.Destroyed)
			{
				continue;
			}
			Empire garrisonEmpire = ((garrison.Empire == Gui.PlayerEmpire) ? garrison.Empire : garrison.DisplayedEmpire);
			if (empire != Gui.PlayerEmpire)
			{
				variousEmpires |= !(empire == garrisonEmpire);
			}
			empire = garrisonEmpire;
		}
		// The decision rests on the empire of the last non-destroyed garrison, left in empire by
		// the loop. Debug full control keeps the action banner. Exactly one of the two banners is
		// visible.
		this.OtherEmpireBanner.Visible = Gui.PlayerEmpire != empire && !Gui.GuiService.DebugFullControlEnabled;
		this.ActionBanner.Visible = !this.OtherEmpireBanner.Visible;
		if (this.OtherEmpireBanner.Visible)
		{
			// The GUIDs include destroyed fleets, because this loop does not skip them the way the
			// loop above does.
			GameEntityGUID[] garrisonGuids = new GameEntityGUID[this.fleetsScreen.Garrisons.Count];
			for (int j = 0; j < this.fleetsScreen.Garrisons.Count; j++)
			{
				garrisonGuids[j] = this.fleetsScreen.Garrisons[j].GUID;
			}
			// The count used here also includes destroyed fleets. For example, 2 garrisons picks
			// the plural key, and 1 picks the singular key.
			if (this.fleetsScreen.Garrisons.Count > 1)
			{
				this.OtherEmpireContent.Text = Gui.Localize("%FleetsScreenOtherEmpireFleetsContentFormatPlural", this.fleetsScreen.Garrisons.Count, variousEmpires ? Gui.Localize("%VariousEmpiresTitle") : Gui.GuiWrapperProviderService.GetGuiEmpire(empire).GetLeaderAndFaction(garrisonGuids, Gui.PlayerEmpire, false, true));
				this.OtherEmpireBanner.AgeTooltip.Content = "%FleetsScreenOtherEmpireFleetsContentDescriptionPlural";
			}
			else
			{
				this.OtherEmpireContent.Text = Gui.Localize("%FleetsScreenOtherEmpireFleetsContentFormatSingle", this.fleetsScreen.Garrisons.Count, variousEmpires ? Gui.Localize("%VariousEmpiresTitle") : Gui.GuiWrapperProviderService.GetGuiEmpire(empire).GetLeaderAndFaction(garrisonGuids, Gui.PlayerEmpire, false, true));
				this.OtherEmpireBanner.AgeTooltip.Content = "%FleetsScreenOtherEmpireFleetsContentDescriptionSingle";
			}
		}
		if (this.ActionBanner.Visible)
		{
			// Buttons are only re-evaluated while they can be seen. When the other-empire banner
			// shows, they keep their previous state.
			this.RefreshButtons();
		}
	}

	private void RefreshButtons()
	{
		this.RefreshSelectAllButton();
		this.RefreshCreateAndMergeButtons();
		this.RefreshDisbandButton();
		// Create and Merge swap visibility, so the banner must be rearranged after both refreshes.
		this.ActionBanner.ArrangeChildren(false);
		this.ActionBanner.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	private void BindFleetLine(AgeTransform tableItem, Garrison garrison, int index = -1)
	{
		FleetLine component = tableItem.GetComponent<FleetLine>();
		if (component != null && garrison != null)
		{
			// Tells Bind whether this garrison had a line before the refresh. The toggle is then
			// set from the screen's selection, not from the line's own state.
			bool isPreviousGarrison = this.previousGarrisons.Contains(garrison);
			component.Bind(garrison, base.gameObject, isPreviousGarrison);
			component.SelectionToggle.State = this.fleetsScreen.SelectedGarrisons.Contains(garrison);
		}
	}

	private void UnbindFleetLines()
	{
		foreach (FleetLine item in this.FleetLinesTable.GetChildren<FleetLine>(true))
		{
			if (item != null && item.GuiGarrison != null && item.GuiGarrison.Garrison != null)
			{
				bool isPreviousGarrison = this.previousGarrisons.Contains(item.GuiGarrison.Garrison);
				item.Unbind(isPreviousGarrison);
				item.SelectionToggle.State = false;
			}
		}
	}

	private void RefreshSelectAllButton()
	{
		// Ownership is judged from the first garrison only.
		bool ownsGarrisons = this.fleetsScreen.Garrisons.Count > 0 && this.fleetsScreen.Garrisons[0].Empire == Gui.PlayerEmpire;
		// Select-all is enabled only for the player's own garrisons, and only while at least one
		// of them is unselected.
		this.SelectAllButton.Enable = ownsGarrisons && this.fleetsScreen.SelectedGarrisons.Count < this.fleetsScreen.Garrisons.Count;
	}

	private void RefreshCreateAndMergeButtons()
	{
		bool ownsGarrisons = this.fleetsScreen.Garrisons.Count > 0 && this.fleetsScreen.Garrisons[0].Empire == Gui.PlayerEmpire;
		// Cases: one selected Hangar shows Create. One selected non-Hangar shows a disabled Merge
		// with NeedTwoFleetsSelected. Zero or two or more selected show Merge, which is then
		// checked for ownership and for CanMergeSelectedGarrisons. The tooltip always carries the
		// failure reason when a button is disabled.
		this.CreateButton.Visible = this.fleetsScreen.SelectedGarrisons.Count == 1 && this.fleetsScreen.SelectedGarrisons[0] is Hangar;
		this.MergeButton.Visible = !this.CreateButton.Visible;
		if (this.CreateButton.Visible)
		{
			if (!ownsGarrisons)
			{
				this.CreateButton.Enable = false;
				FailureInfo message = new FailureInfo(FailureFlags.FleetsArentYours);
				this.CreateButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%FleetCreateFromHangarDescription", message);
				return;
			}
			FailureInfo createFailure;
			if (!this.fleetsScreen.CanCreateFleetFromSelectedShips(out createFailure))
			{
				this.CreateButton.Enable = false;
				this.CreateButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%FleetCreateFromHangarDescription", createFailure);
			}
			else
			{
				this.CreateButton.Enable = true;
				this.CreateButton.AgeTransform.AgeTooltip.Content = "%FleetCreateFromHangarDescription";
			}
		}
		else if (this.fleetsScreen.SelectedGarrisons.Count == 1)
		{
			this.MergeButton.Enable = false;
			this.MergeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%FleetMergeDescription", FailureFlags.NeedTwoFleetsSelected);
		}
		else
		{
			if (!ownsGarrisons)
			{
				this.MergeButton.Enable = false;
				FailureInfo notOwnedFailure = new FailureInfo(FailureFlags.FleetsArentYours);
				this.MergeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%FleetMergeDescription", notOwnedFailure);
				return;
			}
			FailureInfo mergeFailure;
			if (!this.fleetsScreen.CanMergeSelectedGarrisons(out mergeFailure))
			{
				this.MergeButton.Enable = false;
				this.MergeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%FleetMergeDescription", mergeFailure);
			}
			else
			{
				this.MergeButton.Enable = true;
				this.MergeButton.AgeTransform.AgeTooltip.Content = "%FleetMergeDescription";
			}
		}
	}

	private void RefreshDisbandButton()
	{
		FailureInfo message;
		// Unlike select-all and merge, disband does no ownership check here. It relies only on
		// CanDisbandSelectedGarrisons.
		if (!this.fleetsScreen.CanDisbandSelectedGarrisons(out message))
		{
			this.DisbandButton.Enable = false;
			this.DisbandButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%FleetDisbandDescription", message);
		}
		else
		{
			this.DisbandButton.AgeTransform.AgeTooltip.Content = "%FleetDisbandDescription";
			this.DisbandButton.Enable = true;
		}
	}

	/// <summary>
	/// Each bound line is enabled only if CanTransferShips accepts the dragged ships and hero into
	/// its garrison. The failure message is discarded. Unbound lines keep their state, and
	/// EnableAllFleetsLines later re-enables every line.
	/// </summary>
	private void DisableFleetsLinesUnavailableForTransfer(List<Ship> draggedShips, Hero hero)
	{
		foreach (FleetLine item in this.FleetLinesTable.GetChildren<FleetLine>(true))
		{
			FailureInfo message;
			if (item.GuiGarrison == null)
			{
				continue;
			}
			item.AgeTransform.Enable = DepartmentOfDefense.CanTransferShips(item.GuiGarrison.Garrison, draggedShips, hero, out message);
		}
	}

	private void EnableAllFleetsLines()
	{
		foreach (FleetLine item in this.FleetLinesTable.GetChildren<FleetLine>(true))
		{
			item.AgeTransform.Enable = true;
		}
	}

	private void OnToggleFleetLine(FleetLine fleetLine)
	{
		Garrison garrison = fleetLine.GuiGarrison.Garrison;
		// With Ctrl or Shift, toggling adds or removes one garrison. Unchecking the only selected
		// garrison is refused by forcing its toggle back on, so this path never empties the
		// selection. Without a modifier, selection switches to this garrison alone.
		if (Input.IsControlKeyDown() || Input.IsShiftKeyDown())
		{
			if (fleetLine.SelectionToggle.State)
			{
				this.fleetsScreen.SelectGarrison(garrison);
			}
			else if (this.fleetsScreen.SelectedGarrisons.Count == 1 && this.fleetsScreen.SelectedGarrisons[0] == garrison)
			{
				fleetLine.SelectionToggle.State = true;
			}
			else
			{
				this.fleetsScreen.UnselectGarrison(garrison);
			}
		}
		else
		{
			this.fleetsScreen.SelectGarrisonRadioMode(garrison);
		}
	}

	private void OnSelectAllCb(GameObject obj = null)
	{
		this.fleetsScreen.SelectAllFleets();
	}

	private void OnCreateCb(GameObject obj = null)
	{
		this.fleetsScreen.CreateFleetFromSelectedShips();
	}

	private void OnMergeCb(GameObject obj = null)
	{
		this.fleetsScreen.MergeSelectedFleets();
	}

	private void OnDisbandCb(GameObject obj = null)
	{
		this.fleetsScreen.DisbandSelectedFleets();
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Entering either of these turn states marks the panel dirty. The next Refresh then
		// re-reads IsCurrentClientStateReady for the table and the buttons.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			base.Dirty = true;
		}
	}
}
