/*
 * Shows a row of planet circles for the bound system's node, each marked as owned. Awake collects
 * the PlanetCircleItem children once. Bind binds every item to the node by index and lays the
 * table out centred. Refresh redraws one item per planet. The node's colonization-changed and
 * Refreshed events both trigger Refresh, and Unbind releases the items and those subscriptions.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiTableCellSystemStatus : GuiTableCellText
{
	#region Privates

	/// <summary>
	/// Filled once in Awake from the children of PlanetCirclesTable. Bind, Refresh and Unbind all
	/// depend on it.
	/// </summary>
	private PlanetCircleItem[] planetCircleItems;
	private GuiColonizedStarSystem privateGuiColonizedStarSystem;

	#endregion

	#region Exposed members

	public AgeTransform PlanetCirclesTable;
	public AgeControlButton SelectionButton;

	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get
		{
			return this.privateGuiColonizedStarSystem;
		}
		private set
		{
			// The whole chain down to the node is checked before detaching, because both events
			// live on the node rather than on the system.
			if (this.privateGuiColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.OnColonizationChanged -= StarSystemNode_OnColonizationChanged;
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.Refreshed -= StarSystemNode_Refreshed;
			}

			this.privateGuiColonizedStarSystem = value;

			if (this.privateGuiColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.OnColonizationChanged += StarSystemNode_OnColonizationChanged;
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.Refreshed += StarSystemNode_Refreshed;
			}
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);
		this.GuiColonizedStarSystem = this.data as GuiColonizedStarSystem;

		// Every item is bound with its index, even when the node has fewer planets than there are
		// items.
		for (int i = 0; i < this.planetCircleItems.Length; i++)
		{
			this.planetCircleItems[i].Bind(this.GuiColonizedStarSystem.ColonizedStarSystem.Node, i);
		}

		// With StrictVisibility set, the arrangement and horizontal centring that follow act on
		// the laid-out children.
		this.PlanetCirclesTable.StrictVisibility = true;
		this.PlanetCirclesTable.ArrangeChildren(false);
		this.PlanetCirclesTable.CenterOnParentHorizontally();

		this.SelectionButton.Visible = interactive;
	}

	public override void Unbind()
	{
		for (int i = 0; i < this.planetCircleItems.Length; i++)
		{
			this.planetCircleItems[i].Unbind();
		}

		this.GuiColonizedStarSystem = null;
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		// Only the first Planets.Count items are redrawn, so the item array must hold at least as
		// many entries as the node has planets.
		for (int i = this.GuiColonizedStarSystem.ColonizedStarSystem.Node.Planets.Count, j = 0; j < i; j++)
		{
			this.planetCircleItems[j].Refresh(EntityExploration.State.Owned);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.planetCircleItems = this.PlanetCirclesTable.GetComponentsInChildren<PlanetCircleItem>();
	}

	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		this.Refresh();
	}

	private void StarSystemNode_Refreshed(object sender)
	{
		this.Refresh();
	}
	#endregion
}
