/*
 * Shows and edits the supervisor policy of a colonized star system through a drop list. Bind
 * records the interactive flag, subscribes to the end-turn service and builds three parallel
 * lists: names, icons and descriptions. In all three, index 0 is the empty "none" entry. Refresh
 * selects the system's current supervisor by its index in itemNames. Picking an entry posts an
 * OrderSetSystemSupervisor carrying the name at that index. When the order is processed, the
 * owning GuiPanel is marked dirty. Game-state changes and system refreshes both lead back to
 * Refresh, which also decides whether the drop list can be used.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;

public class GuiTableCellSystemPolicy : GuiTableCell
{
    #region Privates

    private GuiColonizedStarSystem privateGuiColonizedStarSystem;
    /// <summary>
    /// Index i in this list names the drop-list entry i. Entry 0 is StaticString.Empty and stands
    /// for no supervisor.
    /// </summary>
    private List<StaticString> itemNames = new List<StaticString>();
    private List<Texture2D> itemIcons = new List<Texture2D>();
    private List<string> itemDescriptions = new List<string>();
	/// <summary>
	/// Stored from Bind, because the base Bind call always receives false.
	/// </summary>
	private bool interactive;
	private IEndTurnService privateEndTurnService;

    #endregion

    #region Exposed members

    public AgeControlDropList PolicyDroplist;

    public GuiColonizedStarSystem GuiColonizedStarSystem
    {
        get
        {
            return this.privateGuiColonizedStarSystem;
        }
        private set
        {
            if (this.privateGuiColonizedStarSystem != null)
            {
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
            }
            this.privateGuiColonizedStarSystem = value;
            if (this.privateGuiColonizedStarSystem != null)
            {
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
            }
        }
    }

	/// <summary>
	/// Swapping the service moves the GameClientStateChange subscription. Unbind sets it to null to
	/// detach.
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

    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        base.Bind(columnInfo, data, false);
		this.interactive = interactive;
		this.EndTurnService = Services.GetService<IEndTurnService>();
        if (this.property != null)
        {
            this.GuiColonizedStarSystem = data as GuiColonizedStarSystem;
            // The items are built after the system is set, so itemNames is ready before any
            // Refresh looks up the supervisor in it.
            this.SetDroplistItems();
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        if (this.GuiColonizedStarSystem != null)
        {
			// The drop list is enabled only when all three hold: the cell is interactive, the
			// system is a full colony rather than an outpost, and the client state reports ready.
			this.PolicyDroplist.AgeTransform.Enable = this.interactive && this.GuiColonizedStarSystem.ColonizedStarSystem.State == StarSystemState.Colony && Gui.GuiGameWindowService.IsCurrentClientStateReady();
			// A supervisor whose name is not among the listed entries falls back to entry 0, the
			// none entry.
			if (this.GuiColonizedStarSystem.ColonizedStarSystem.Supervisor != null && this.itemNames.Contains(this.GuiColonizedStarSystem.ColonizedStarSystem.Supervisor.Definition.Name))
            {
                this.PolicyDroplist.SelectedItem = this.itemNames.IndexOf(this.GuiColonizedStarSystem.ColonizedStarSystem.Supervisor.Definition.Name);
            }
            else
            {
                this.PolicyDroplist.SelectedItem = 0;
            }
        }
    }

    public override void Unbind()
    {
		this.EndTurnService = null;
        this.GuiColonizedStarSystem = null;
        base.Unbind();
    }

    /// <summary>
    /// Rebuilds itemNames in the same order as SetDroplistItems, minus icons and descriptions, and
    /// uses the supervisor's index as the sort key. With entries [none, A, B] and supervisor B,
    /// Comparable is 2. A system with no supervisor sorts as 0. Data that is not a
    /// GuiColonizedStarSystem leaves Comparable unchanged.
    /// </summary>
    public override void SetComparable(object data)
    {
        GuiColonizedStarSystem guiColonizedStarSystem = data as GuiColonizedStarSystem;

        this.itemNames.Clear();
        this.itemNames.Add(StaticString.Empty);

        IDatabase<SystemSupervisorDefinition> database = Databases.GetDatabase<SystemSupervisorDefinition>();
        foreach (SystemSupervisorDefinition systemSupervisorDefinition in database.GetValues())
        {
            // Definitions without a GUI element are skipped here exactly as in SetDroplistItems,
            // so the indices match the drop list.
            GuiElement element = Gui.GetGuiElement(systemSupervisorDefinition.Name);
            if (element != null)
            {
                this.itemNames.Add(systemSupervisorDefinition.Name);
            }
        }

        if (guiColonizedStarSystem != null)
        {
            if (guiColonizedStarSystem.ColonizedStarSystem.Supervisor != null)
            {
                this.Comparable = this.itemNames.IndexOf(guiColonizedStarSystem.ColonizedStarSystem.Supervisor.Definition.Name);
            }
            else
            {
                this.Comparable = 0;
            }
        }
    }

    /// <summary>
    /// The three lists are cleared and refilled together, so they stay the same length and the drop
    /// list's icons and tooltips line up with itemNames.
    /// </summary>
    private void SetDroplistItems()
    {
        this.itemNames.Clear();
        this.itemIcons.Clear();
        this.itemDescriptions.Clear();

        // The none entry takes its icon and tooltip from the element named "SystemSupervisorNone",
        // but its name stays empty.
        GuiElement noItemElement = Gui.GetGuiElement("SystemSupervisorNone");
        this.itemNames.Add(StaticString.Empty);
        this.itemIcons.Add(Gui.GetTexture(noItemElement, Gui.ImageSize.Small));
        this.itemDescriptions.Add(noItemElement.Description);

        IDatabase<SystemSupervisorDefinition> database = Databases.GetDatabase<SystemSupervisorDefinition>();
        foreach (SystemSupervisorDefinition systemSupervisorDefinition in database.GetValues())
        {
            GuiElement element = Gui.GetGuiElement(systemSupervisorDefinition.Name);
            if (element != null)
            {
                this.itemNames.Add(systemSupervisorDefinition.Name);
                this.itemIcons.Add(Gui.GetTexture(element, Gui.ImageSize.Small));
                this.itemDescriptions.Add(element.Description);
            }
        }

        this.PolicyDroplist.SetIcons(this.itemIcons);
        this.PolicyDroplist.SetTooltips(this.itemDescriptions);
    }

    private void ColonizedStarSystem_Refreshed(object sender)
    {
        if (!base.Shown)
        {
            return;
        }

        this.Refresh();
    }

	/// <summary>
	/// Choosing entry 0 posts an empty supervisor name with the order.
	/// </summary>
	private void OnEntrySelectedCb(GameObject obj)
	{
		if (this.GuiColonizedStarSystem != null)
		{
			int selectedIndex = this.PolicyDroplist.SelectedItem;
			StaticString selectedEntry = this.itemNames[selectedIndex];
			Order order = new OrderSetSystemSupervisor(Gui.PlayerEmpire.Index, this.GuiColonizedStarSystem.GUID, selectedEntry);

			Ticket ticket = null;
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, this.OnEntrySelectedCbOrderComplete);
		}
	}

	/// <summary>
	/// Only a Processed result marks the panel dirty. Other results leave the panel as it is.
	/// </summary>
	private void OnEntrySelectedCbOrderComplete(object sender, TicketRaisedEventArgs args)
	{
		if (args.Result == PostOrderResponse.Processed && this.MotherClient != null)
		{
			GuiPanel guiPanel = this.MotherClient.GetComponent<GuiPanel>();
			if (guiPanel != null)
			{
				guiPanel.Dirty = true;
			}
		}
	}

	#endregion

	/// <summary>
	/// Refreshes on entering these two client states, so the drop list's enabled state follows
	/// IsCurrentClientStateReady.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Refresh();
		}
	}
}
