/*
 * Runs a modal ship design editor by hosting a ShipDesignEditionPanel, which is created in Load
 * and destroyed in Unload. Callers bind a design, or a ship and its design, and the window
 * forwards it to the panel. On each refresh the panel decides the title suffix and which buttons
 * are usable. While shown, the window hides the military screen's design overview and listens to
 * end-turn state changes. When it hides, it unbinds the panel and restores that overview. Create
 * and apply orders close the window once their ticket is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#pragma warning disable 414, 618, 649

public class ShipDesignModalWindow : GuiModalWindow
{
	public static readonly StaticString ReadOnlyLocalization = (StaticString)"%ShipDesignReadOnlyMode";

	public Transform ShipDesignEditionPanelPrefab;
	public AgePrimitiveLabel TitleShipDesignName;
	public AgeControlButton AutoDesignButton;
	public AgeControlButton ResetDesignButton;
	public AgeControlButton ApplyDesignButton;
	public AgeControlButton CreateDesignButton;
	public AgeControlButton EditLatestDesignButton;
	public AgePrimitiveLabel ReadOnlyLabel;
	public AgeTransform TooltipAnchor;

	private ShipDesignEditionPanel shipDesignEditionPanel;
	private MilitaryScreen militaryScreen;
	private IEndTurnService endTurnService;
	private GuiShipDesign guiShipDesign;

	/// <summary>
	/// Swapping the service moves the GameClientStateChange subscription with it, so assigning null
	/// in OnEndHide detaches the handler and a later assignment never leaves the old service still
	/// subscribed.
	/// </summary>
	private IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Both right-click and exit are reported as consumed even while the confirmation box is open,
	/// so the input does not also reach other windows.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			// Unsaved edits are not discarded silently: closing waits for OnConfirmLoseChanges to
			// see an Ok result.
			if (this.shipDesignEditionPanel.IsDesignModified)
			{
				Gui.GuiService.ShowMessage("%ShipDesignConfirmLoseChangesDescription", MessageBoxType.INFORMATIVE, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmLoseChanges), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
			}
			else
			{
				Gui.GuiService.HideWindow(this, false);
			}
			return true;
		}
		return false;
	}

	public void Bind(GuiShipDesign guiShipDesign, bool allowChanges = true)
	{
		this.guiShipDesign = guiShipDesign;
		this.shipDesignEditionPanel.BindShipDesign(guiShipDesign, allowChanges);
	}

	/// <summary>
	/// This overload also hands the panel this window's game object along with the ship, which the
	/// design-only overload does not.
	/// </summary>
	public void Bind(GuiShip guiShip, GuiShipDesign guiShipDesign, bool allowChanges = true)
	{
		this.guiShipDesign = guiShipDesign;
		this.shipDesignEditionPanel.BindShipAndShipDesign(base.gameObject, guiShip, guiShipDesign, allowChanges);
	}

	public void Unbind()
	{
		this.shipDesignEditionPanel.Unbind();
		this.guiShipDesign = null;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The panel is moved to first sibling and the container re-sorted, so the window's own
		// controls keep their place after it in the hierarchy.
		this.shipDesignEditionPanel = this.MainContainer.InstantiateChild<ShipDesignEditionPanel>(this.ShipDesignEditionPanelPrefab, "ShipDesignEditionPanel");
		this.shipDesignEditionPanel.transform.SetAsFirstSibling();
		this.MainContainer.SortChildren();
		// The upgrade-cost captions are set before the panel's own Load runs.
		this.shipDesignEditionPanel.UpgradeCostTitle.Text = "%ShipDesignUpgradeShipCostTitle";
		this.shipDesignEditionPanel.UpgradeCostTitle.AgeTransform.AgeTooltip.Content = "%ShipDesignUpgradeShipCostDescription";
		this.shipDesignEditionPanel.Load();
		this.shipDesignEditionPanel.TooltipAnchor = this.TooltipAnchor;
		this.shipDesignEditionPanel.OnDesignModified += this.ShipDesignEditionPanel_DesignModified;
		this.militaryScreen = Gui.GuiService.GetWindow<MilitaryScreen>(true);
	}

	/// <summary>
	/// Teardown runs in reverse of Load: the modified handler is detached before the panel is
	/// unloaded and its game object destroyed.
	/// </summary>
	protected override void Unload()
	{
		this.militaryScreen = null;
		this.shipDesignEditionPanel.OnDesignModified -= this.ShipDesignEditionPanel_DesignModified;
		this.shipDesignEditionPanel.Unload();
		UnityEngine.Object.Destroy(this.shipDesignEditionPanel.gameObject);
		this.shipDesignEditionPanel = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return this.shipDesignEditionPanel.OnGameCreated();
	}

	protected override void OnGameReleasing()
	{
		base.OnGameReleasing();
		this.shipDesignEditionPanel.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		// The military screen's overview is unbound before this window shows, and
		// ShowShipDesignOverviewInMilitaryScreen rebinds it on hide.
		this.HideShipDesignOverviewInMilitaryScreen();
		base.OnBeginShow(instant);
		this.shipDesignEditionPanel.Show(instant);
		// The end-turn service is attached before RefreshNow, so the first refresh and any later
		// turn-state change both reach RefreshButtons.
		this.EndTurnService = Services.GetService<IEndTurnService>();
		this.RefreshNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		// Unbind runs before the panel is hidden, so guiShipDesign is null again once the window
		// closes.
		this.Unbind();
		this.shipDesignEditionPanel.Hide(instant);
		this.ShowShipDesignOverviewInMilitaryScreen();
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.RefreshTitle();
		this.RefreshButtons();
	}

	/// <summary>
	/// For a bound design the title is its Title, with the localized read-only text appended in
	/// parentheses when the panel is in ReadOnly mode, e.g. "Title (read-only text)". With no
	/// design bound the window is in creation mode.
	/// </summary>
	private void RefreshTitle()
	{
		if (this.guiShipDesign != null)
		{
			this.TitleShipDesignName.Text = this.guiShipDesign.Title;
			if (this.shipDesignEditionPanel.CurrentMode == ShipDesignEditionPanel.Mode.ReadOnly)
			{
				AgePrimitiveLabel titleLabel = this.TitleShipDesignName;
				titleLabel.Text = titleLabel.Text + " (" + Gui.Localize((string)ReadOnlyLocalization) + ")";
			}
		}
		else
		{
			this.TitleShipDesignName.Text = "%ShipDesignCreationModeTitle";
		}
	}

	/// <summary>
	/// Each button's availability and explanation come from the panel's matching Verify method, so
	/// this window holds none of those rules itself.
	/// </summary>
	private void RefreshButtons()
	{
		this.shipDesignEditionPanel.VerifyApplyAndExplain(this.ApplyDesignButton);
		this.shipDesignEditionPanel.VerifyResetAndExplain(this.ResetDesignButton);
		this.shipDesignEditionPanel.VerifyAutoAndExplain(this.AutoDesignButton);
		this.shipDesignEditionPanel.VerifyCreateAndExplain(this.CreateDesignButton);
		this.shipDesignEditionPanel.VerifyEditLatestAndExplain(this.EditLatestDesignButton);
		this.shipDesignEditionPanel.VerifyReadOnlyAndExplain(this.ReadOnlyLabel);
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		Gui.GuiService.HideWindow(this, false);
	}

	private void OnConfirmLoseChanges(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			Gui.GuiService.HideWindow(this, false);
		}
	}

	/// <summary>
	/// Posts a creation order for the panel's current design, owned by the player empire's index.
	/// OnShipDesignOrderProcessed closes the window when the ticket is raised.
	/// </summary>
	private void OnCreateDesignCb(GameObject obj = null)
	{
		PlayerController playerController = Gui.GetActivePlayerController();
		OrderCreateShipDesign order = new OrderCreateShipDesign(Gui.PlayerEmpire.Index, this.shipDesignEditionPanel.GuiShipDesign.ShipDesign, true);
		Ticket ticket;
		playerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnShipDesignOrderProcessed));
	}

	private void OnResetDesignCb(GameObject obj = null)
	{
		this.shipDesignEditionPanel.ResetShipDesign();
	}

	private void OnApplyDesignCb(GameObject obj = null)
	{
		this.shipDesignEditionPanel.ApplyShipDesign(new EventHandler<TicketRaisedEventArgs>(this.OnShipDesignOrderProcessed));
	}

	private void OnAutoDesignCb(GameObject obj = null)
	{
		this.shipDesignEditionPanel.AutoDesign();
	}

	/// <summary>
	/// Re-targets the editor to the newest design of the bound design's model. guiShipDesign must
	/// be bound here because its Model is read. The panel is unbound and hidden before the new
	/// wrapper is bound with changes allowed, then shown and refreshed at once.
	/// </summary>
	private void OnEditLastestDesignCb(GameObject obj = null)
	{
		DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
		ShipDesign latestShipDesign = departmentOfDefense.GetLatestShipDesignOfModel(this.guiShipDesign.Model);
		Gui.AssertNotNull(latestShipDesign);
		this.Unbind();
		this.shipDesignEditionPanel.Hide(true);
		this.Bind(new GuiShipDesign(latestShipDesign), true);
		this.shipDesignEditionPanel.Show(true);
		this.RefreshNow();
	}

	private void ShipDesignEditionPanel_DesignModified(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// After an order is processed the window closes, and the fleets screen is marked dirty only
	/// while it is shown.
	/// </summary>
	private void OnShipDesignOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		Gui.GuiService.HideWindow(this, false);
		FleetsScreen fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(true);
		if (fleetsScreen.Shown)
		{
			fleetsScreen.Dirty = true;
		}
	}

	/// <summary>
	/// Acts only when the military screen is shown and has a selected design. The same test guards
	/// the restore below, so it rebinds what was unbound here.
	/// </summary>
	private void HideShipDesignOverviewInMilitaryScreen()
	{
		if (this.militaryScreen.Shown && this.militaryScreen.ShipDesignsPanel.SelectedGuiShipDesign != null)
		{
			this.militaryScreen.ShipDesignOverviewPanel.Hide(true);
			this.militaryScreen.ShipDesignOverviewPanel.Unbind();
		}
	}

	private void ShowShipDesignOverviewInMilitaryScreen()
	{
		if (this.militaryScreen.Shown && this.militaryScreen.ShipDesignsPanel.SelectedGuiShipDesign != null)
		{
			this.militaryScreen.ShipDesignOverviewPanel.BindShipDesign(this.militaryScreen.ShipDesignsPanel.SelectedGuiShipDesign, true);
			this.militaryScreen.ShipDesignOverviewPanel.Show();
			this.militaryScreen.ShipDesignOverviewPanel.Dirty = true;
		}
	}

	/// <summary>
	/// Only these two turn states mark the window dirty, so Refresh re-runs the panel's button
	/// checks as the turn locks or a new main phase begins.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}
}
