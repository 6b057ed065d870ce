/*
 * Fleet action button for an expedition that draws on a probe stock. Binding builds a probe-based
 * tooltip model from the fleet, hides the action-point display and shows the stock count instead.
 * The action is unavailable while the game window has a star system node focused. A click selects
 * the fleet's star system node in the galaxy view and then refreshes the control.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class FleetActionButtonExpedition : FleetActionButton
{
	private static readonly StaticString ReadOnlyTooltipClass = new StaticString("ProbeBasedFleetAction");

	private GuiProbeBasedFleetAction guiEntityAction;

	private Cyrotor.WeakReference<IGuiGameWindowService> gameWindowService;

	/// <summary>
	/// Resolved lazily through a weak reference. A null lookup is retried on the next access, and
	/// the property returns null meanwhile.
	/// </summary>
	private IGuiGameWindowService GameWindowService
	{
		get
		{
			if (this.gameWindowService == null)
			{
				this.gameWindowService = Services.GetServiceWeakRef<IGuiGameWindowService>();
			}
			return (this.gameWindowService != null) ? this.gameWindowService.Target : null;
		}
	}

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity,playerEmpire);
		this.guiEntityAction = new GuiExpeditionFleetAction((ExpeditionFleetActionDefinition)this.EntityActionDefinition);
		this.guiEntityAction.RefreshFromFleet(this.Fleet);
		this.fleetActionItem.ActionPointGroup.Visible = false;
		this.fleetActionItem.ExecutionStockGroup.Visible = true;
		// The localized format receives the current stock and then the maximum, both read at bind
		// time, for example 2 and 5.
		this.fleetActionItem.SetExecutionLabel(string.Format(Gui.Localize("%ExecutionStockFormat"), this.guiEntityAction.ProbeStock, this.guiEntityAction.MaxProbeStock));
	}

	protected override bool CanBeExecuted()
	{
		if (!base.CanBeExecuted())
		{
			return false;
		}
		// A focused star system node in the game window blocks the action even after the base
		// checks pass.
		if (this.GameWindowService != null && this.GameWindowService.FocusedStarSystemNode != null)
		{
			return false;
		}
		return true;
	}

	protected override void OnClickCb(global::UnityEngine.GameObject obj = null)
	{
		StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		IViewService viewService = Services.GetService<IViewService>();
		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		Gui.AssertNotNull(galaxyView);
		Gui.AssertNotNull(viewService);
		Gui.AssertNotNull(viewService.CurrentView);
		Gui.PlaySound(2487123267u);
		galaxyView.SelectGameNode(starSystemNode);
		// Refresh runs through the tutorial disabler when one exists and otherwise straight
		// through DoRefresh, so the enabled state and tooltip follow the new selection.
		base.Refresh();
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		this.AgeTransform.AgeTooltip.Class = FleetActionButtonExpedition.ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.guiEntityAction;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos);
	}
}
