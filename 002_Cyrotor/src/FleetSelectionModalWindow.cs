/*
 * Lists the player empire's fleets in a modal table so that one can be picked and handed to the
 * Select callback. Showing the window subscribes to the defense department's fleet-collection
 * changes and to the end-turn service's client-state changes; hiding it removes both. Refresh
 * wraps each fleet in a GuiGarrison row, marks rows that fail CheckValidity as invalid, binds
 * highlight targets and then re-checks the current selection. Choosing a fleet with the validate
 * button or a double-click passes it to Select and hides the window. Load must run before Refresh,
 * because Load creates the lists that Refresh clears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class FleetSelectionModalWindow : GuiModalWindow
{
	public delegate void SelectionDelegate(Fleet fleet);

	/// <summary>
	/// Returning false puts the fleet's row in the invalid list; Refresh ignores the failure info
	/// that comes back.
	/// </summary>
	public delegate bool ValidityTestDelegate(Fleet fleet, out FailureInfo failure);

	public GuiTable GuiTable;

	public AgeControlButton ValidateButton;

	public AgeTooltip ValidateTooltip;

	/// <summary>
	/// Base text of the validate tooltip; failure details are formatted onto it.
	/// </summary>
	public static Cyrotor.StaticString DefaultCaption = "%FleetSelectionValidateDescription";

	public Empire PlayerEmpire;

	private ReadOnlyCollection<Fleet> fleets;

	private TableGuiElement tableGuiElement;

	private DepartmentOfDefense departmentOfDefense;

	private List<object> objectsList;

	/// <summary>
	/// Holds the same GuiGarrison instances that were added to objectsList, never separate ones.
	/// </summary>
	private List<object> invalidObjectsList;

	private IEndTurnService privateEndTurnService;

	public SelectionDelegate Select
	{
		get;
		set;
	}

	public ValidityTestDelegate CheckValidity
	{
		get;
		set;
	}

	/// <summary>
	/// The hero that ProcessSelection tests against the selected fleet with CanHeroBeAssignedTo.
	/// </summary>
	public Hero Hero
	{
		get;
		set;
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return privateEndTurnService;
		}
		// Removes the handler from the old service before it subscribes to the new one, so
		// assigning null detaches it and assigning the same service again does not subscribe
		// twice.
		set
		{
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
			}
			privateEndTurnService = value;
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		tableGuiElement = (Gui.GetGuiElement("FleetListTable") as TableGuiElement);
		Gui.AssertNotNull(tableGuiElement);
		GuiTable.Bind(base.gameObject, tableGuiElement);
		objectsList = new List<object>();
		invalidObjectsList = new List<object>();
	}

	protected override void Unload()
	{
		base.Unload();
		objectsList = null;
		invalidObjectsList = null;
		UnregisterHighlights();
		GuiTable.Unbind();
		tableGuiElement = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		EndTurnService = Services.GetService<IEndTurnService>();
		// PlayerEmpire must be set before the window is shown, because the department is read from
		// it here.
		departmentOfDefense = PlayerEmpire.GetAgency<DepartmentOfDefense>();
		fleets = departmentOfDefense.Fleets;
		departmentOfDefense.FleetsCollectionChange += DepartmentOfDefense_FleetsCollectionChange;
		// When the fleet collection is null, a hide request is made at once.
		if (fleets == null)
		{
			Gui.GuiService.HideWindow(this, true);
		}
		GuiTable.BeginShow();
		Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		GuiTable.BeginHide();
	}

	protected override void OnEndHide()
	{
		EndTurnService = null;
		UnregisterHighlights();
		GuiTable.EndHide();
		fleets = null;
		// The unsubscribe has to come before departmentOfDefense is cleared, because it needs that
		// reference.
		departmentOfDefense.FleetsCollectionChange -= DepartmentOfDefense_FleetsCollectionChange;
		departmentOfDefense = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		objectsList.Clear();
		invalidObjectsList.Clear();
		// Example: with three fleets where CheckValidity rejects the second, objectsList has 3
		// rows and invalidObjectsList has 1. When CheckValidity is null, no row is invalid.
		foreach (Fleet fleet in fleets)
		{
			GuiGarrison item = new GuiGarrison(fleet);
			objectsList.Add(item);
			if (CheckValidity != null)
			{
				FailureInfo failureInfo = null;
				if (!CheckValidity(fleet, out failureInfo))
				{
					invalidObjectsList.Add(item);
				}
			}
		}
		GuiTable.Refresh(objectsList, invalidObjectsList);
		RegisterHighlights();
		// Re-applies the button and tooltip state to whatever line is still selected after the
		// rows are rebuilt.
		ProcessSelection(GuiTable.SelectedLine);
	}

	private void OnPlayerEmpireChanged(Empire empire)
	{
		PlayerEmpire = empire;
		Gui.GuiService.HideWindow(this);
	}

	private void OnLineSelection(GuiTableLine line)
	{
		ProcessSelection(line);
	}

	private void ProcessSelection(GuiTableLine line)
	{
        // The button starts disabled. It is enabled only when the line holds a GuiGarrison with a
        // non-null fleet, the hero can be assigned to it and the client state is ready. When the
        // data is not a GuiGarrison, or its fleet is null, the tooltip keeps its previous text.
        ValidateButton.AgeTransform.Enable = false;
		if (line != null)
		{
			GuiGarrison guiGarrison = line.Data as GuiGarrison;
			if (guiGarrison != null)
			{
				Fleet fleet = guiGarrison.Fleet;
				if (fleet != null)
				{
					FailureInfo failure;
					if (fleet.CanHeroBeAssignedTo(Hero, out failure))
					{
                        ValidateButton.AgeTransform.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
						ValidateTooltip.Content = DefaultCaption;
					}
					else
					{
						ValidateTooltip.Content = Gui.FormatFailureInfo(DefaultCaption, failure);
					}
				}
			}
		}
		else
		{
			ValidateTooltip.Content = Gui.FormatFailure(DefaultCaption, FailureFlags.NoFleetSelected);
		}
	}

	private void OnLineDoubleClick(GuiTableLine line)
	{
		// Uses the table's selected line, not the line argument. Select is called without a null
		// check, so it must be set before the user can validate.
		if (GuiTable.SelectedLine != null && GuiTable.SelectedLine.Data is GuiGarrison)
		{
			Select((GuiTable.SelectedLine.Data as GuiGarrison).Fleet);
			Gui.GuiService.HideWindow(this);
		}
	}

	private void OnValidateCb(GameObject obj = null)
	{
		if (GuiTable.SelectedLine != null && GuiTable.SelectedLine.Data is GuiGarrison)
		{
			Select((GuiTable.SelectedLine.Data as GuiGarrison).Fleet);
			Gui.GuiService.HideWindow(this);
		}
	}

	private void DepartmentOfDefense_FleetsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
	}

	private void RegisterHighlights()
	{
		// Each line whose GuiGarrison has a non-empty localized name gets its highlight target
		// specified by that name.
		GuiTableLine[] guiTableLines = GuiTable.GetComponentsInChildren<GuiTableLine>();
		foreach (GuiTableLine guiTableLine in guiTableLines)
		{
			GuiGarrison guiGarrison = guiTableLine.Data as GuiGarrison;
			if (guiGarrison != null && !string.IsNullOrEmpty(guiGarrison.LocalizedName))
			{
				GuiHighlightBaseTarget component = guiTableLine.GetComponent<GuiHighlightBaseTarget>();
				if (null != component)
				{
					component.Specify(guiGarrison.LocalizedName);
				}
			}
		}
	}

	private void UnregisterHighlights()
	{
		GuiTableLine[] guiTableLines = GuiTable.GetComponentsInChildren<GuiTableLine>();
		foreach (GuiTableLine guiTableLine in guiTableLines)
		{
			// Filters on the line's own HighlightableElementName, not on the garrison data used
			// when registering.
			if (!string.IsNullOrEmpty(guiTableLine.HighlightableElementName))
			{
				GuiHighlightBaseTarget component = guiTableLine.GetComponent<GuiHighlightBaseTarget>();
				if (null != component)
				{
					component.Unregister();
				}
			}
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// The selection, and with it the button's enabled state, is re-checked only when the
		// client enters one of these two turn states.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			ProcessSelection(GuiTable.SelectedLine);
		}
	}
}
