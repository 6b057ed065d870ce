/*
 * Lists the military screen's ship designs as a table of items and tracks one selected design. The
 * selected design drives the edit, delete and auto-upgrade buttons. Load must fetch the modal
 * window and Bind must set the military screen before Refresh runs, since Refresh reads that
 * screen's design list and the create and edit callbacks use the window. Create and edit open that
 * window; delete asks for confirmation and then posts an order; auto-upgrade calls the design
 * directly. Tutorial events report create, edit and delete clicks.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using System;
using UnityEngine;

public class ShipDesignsListPanel : GuiPanel
{
	public Transform ShipDesignItemPrefab;

	public AgeControlScrollView ShipDesignScrollview;

	public AgeTransform ShipDesignItemsTable;

	public AgeControlButton CreateShipDesignButton;

	public AgeControlButton EditShipDesignButton;

	public AgeControlButton DeleteShipDesignButton;

	public AgeControlButton AutoUpgradeShipDesignButton;

	public AgeTransform CreateShipCircle;

	private MilitaryScreen militaryScreen;

	private ShipDesignModalWindow shipDesignModalWindow;

	private DepartmentOfDefense departmentOfDefense;

	private GuiShipDesign privateSelectedGuiShipDesign;

	public Empire InspectedEmpire
	{
		get;
		private set;
	}

	public GuiShipDesign SelectedGuiShipDesign
	{
		get
		{
			return privateSelectedGuiShipDesign;
		}
		set
		{
			// Compares references, so assigning the already selected design raises no event and
			// leaves the buttons as they are.
			if (privateSelectedGuiShipDesign != value)
			{
				privateSelectedGuiShipDesign = value;
				OnShipDesignSelectionChanged?.Invoke(this, new EventArgs());
				RefreshButtons();
			}
		}
	}

	public event EventHandler OnShipDesignSelectionChanged;

	public override void Load()
	{
		base.Load();
		shipDesignModalWindow = Gui.GuiService.GetWindow<ShipDesignModalWindow>(true);
	}

	public override void Unload()
	{
		shipDesignModalWindow = null;
		base.Unload();
	}

	public void Bind(Empire empire, MilitaryScreen militaryScreen)
	{
		InspectedEmpire = empire;
		departmentOfDefense = InspectedEmpire.GetAgency<DepartmentOfDefense>();
		Gui.AssertNotNull(departmentOfDefense);
		this.militaryScreen = militaryScreen;
	}

	public void Unbind()
	{
		militaryScreen = null;
		departmentOfDefense = null;
		InspectedEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Items are unbound before the table is resized and rebound, so an item reused for another
		// design does not keep its earlier binding.
		UnbindAllShipDesigns();
		// Reserves exactly as many children as there are designs; each is then bound by
		// RefreshShipDesignItem with its list index.
		ShipDesignItemsTable.ReserveChildren(militaryScreen.GuiShipDesigns.Count, ShipDesignItemPrefab, "ShipDesignItem");
		ShipDesignItemsTable.RefreshChildrenIList<GuiShipDesign>(militaryScreen.GuiShipDesigns, RefreshShipDesignItem);
		RefreshButtons();
	}

	private void UnbindAllShipDesigns()
	{
		foreach (AgeTransform child in ShipDesignItemsTable.Children)
		{
			ShipDesignItem component = child.GetComponent<ShipDesignItem>();
			if (null != component)
			{
				component.Unbind();
			}
		}
	}

	private void RefreshShipDesignItem(AgeTransform tableItem, GuiShipDesign guiShipDesign, int index)
	{
		ShipDesignItem component = tableItem.GetComponent<ShipDesignItem>();
		if (component != null)
		{
			// The last argument marks the item selected only when it holds the very same
			// GuiShipDesign object as the selection.
			component.Bind(guiShipDesign, InspectedEmpire, base.gameObject, guiShipDesign == SelectedGuiShipDesign);
		}
	}

	private void RefreshButtons()
	{
		// With no selection all three buttons are disabled. Edit needs an editable design. Delete
		// and auto-upgrade are never enabled for the mothership design, and auto-upgrade also
		// needs CanAutoUpgradeShipDesign.
		EditShipDesignButton.Enable = (SelectedGuiShipDesign != null && SelectedGuiShipDesign.ShipDesign.Editable);
		DeleteShipDesignButton.Enable = (SelectedGuiShipDesign != null && !SelectedGuiShipDesign.ShipDesign.IsMothershipDesign);
		AutoUpgradeShipDesignButton.Enable = (SelectedGuiShipDesign != null && !SelectedGuiShipDesign.ShipDesign.IsMothershipDesign && SelectedGuiShipDesign.ShipDesign.CanAutoUpgradeShipDesign());
	}

	private void OnToggleShipDesignItem(ShipDesignItem shipDesignItem = null)
	{
		// A toggle turned on makes its design the selection; turning it off, or calling with null,
		// clears the selection.
		if (shipDesignItem != null && shipDesignItem.SelectionToggle.State)
		{
			SelectedGuiShipDesign = shipDesignItem.GuiShipDesign;
		}
		else
		{
			SelectedGuiShipDesign = null;
		}
		// Every other item's toggle is set to whether it holds the new selection, so turning one
		// item on turns the others off. The clicked item is skipped so its own toggle is not
		// written back.
		foreach (ShipDesignItem child in ShipDesignItemsTable.GetChildren<ShipDesignItem>(true))
		{
			if (child != shipDesignItem)
			{
				child.SelectionToggle.State = (child.GuiShipDesign == SelectedGuiShipDesign);
			}
		}
	}

	private void OnCreateShipDesignCb(GameObject obj = null)
	{
		// While the window is open, further clicks are ignored so it is not rebound mid-use.
		// Binding null opens it on a new design.
		if (!shipDesignModalWindow.Shown)
		{
			shipDesignModalWindow.Bind(null, true);
			Gui.GuiService.ShowWindow(shipDesignModalWindow, false);
			IEventService eventService = Services.GetService<IEventService>();
			Gui.AssertNotNull(eventService);
			eventService.Notify(new EventTutorial_SimpleActionExecuted(Gui.PlayerEmpire, "MilitaryScreenClickCreate"));
		}
	}

	private void OnEditShipDesignCb(GameObject obj = null)
	{
		if (!shipDesignModalWindow.Shown)
		{
			shipDesignModalWindow.Bind(SelectedGuiShipDesign, true);
			Gui.GuiService.ShowWindow(shipDesignModalWindow, false);
			IEventService eventService = Services.GetService<IEventService>();
			Gui.AssertNotNull(eventService);
			eventService.Notify(new EventTutorial_SimpleActionExecuted(Gui.PlayerEmpire, "MilitaryScreenClickEdit"));
		}
	}

	private void OnDeleteShipDesignCb(GameObject obj = null)
	{
		// Reads the selection without a check; the delete button is enabled only when one exists.
		// Nothing is deleted here, only in the confirmation callback.
		Gui.GuiService.ShowMessage(Gui.Localize("%MilitaryConfirmDeleteShipDesignDescription", Gui.Localize(SelectedGuiShipDesign.ShipDesign.LocalizedName)), MessageBoxType.IMPORTANT, OnDeleteShipDesignConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	private void OnAutoUpgradeShipDesignCb(GameObject obj = null)
	{
		// Upgrades only when the selection, its design and the design's Ship are all set.
		if (SelectedGuiShipDesign != null && SelectedGuiShipDesign.ShipDesign != null && SelectedGuiShipDesign.ShipDesign.Ship != null)
		{
			SelectedGuiShipDesign.ShipDesign.AutoUpgradeShipDesign(Gui.GetActivePlayerController(), true);
		}
	}

	private void OnDeleteShipDesignConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		// Any result but Ok does nothing. On Ok, deletion goes through an order posted with the
		// active player's empire index, not by removing the design here.
		if (e.Result == MessageBoxResult.Ok)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderDeleteShipDesign order = new OrderDeleteShipDesign(activePlayerController.Empire.Index, SelectedGuiShipDesign.ShipDesign);
			activePlayerController.PostOrder(order);
			IEventService eventService = Services.GetService<IEventService>();
			Gui.AssertNotNull(eventService);
			eventService.Notify(new EventTutorial_SimpleActionExecuted(Gui.PlayerEmpire, "MilitaryScreenClickDelete"));
		}
	}
}
