/*
 * Fleet action button that starts probe launching. Binding builds a probe-based tooltip model from
 * the fleet, hides the action-point display and shows the probe stock as current and maximum
 * values. A click runs the base click handling and then switches the cursor to a probe-launching
 * cursor that receives the fleet. Any targeting happens through that cursor, not through this
 * button.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class FleetActionButtonInitiateLaunchProbe : FleetActionButton
{
	private static readonly StaticString ReadOnlyTooltipClass = new StaticString("ProbeBasedFleetAction");

	private GuiProbeBasedFleetAction guiEntityAction;

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity,playerEmpire);
		this.guiEntityAction = new GuiLaunchProbeFleetAction(this.EntityActionDefinition as LaunchProbeFleetActionDefinition);
		this.guiEntityAction.RefreshFromFleet(this.Fleet);
		this.fleetActionItem.ActionPointGroup.Visible = false;
		this.fleetActionItem.ExecutionStockGroup.Visible = true;
		// The stock values are read once at bind time; the label changes only on the next bind.
		this.fleetActionItem.SetExecutionLabel(string.Format(Gui.Localize("%ExecutionStockFormat"), this.guiEntityAction.ProbeStock, this.guiEntityAction.MaxProbeStock));
	}

	protected override void OnClickCb(global::UnityEngine.GameObject obj = null)
	{
		base.OnClickCb(obj);
		ICursorService cursorService = Services.GetService<ICursorService>();
		// The fleet is passed as the cursor's argument.
		cursorService.ChangeCursor(typeof(ProbeLaunchingCursor), new object[]
		{
			this.Fleet
		});
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		// Does not call base; it fills in class, target, context and failure-annotated content
		// itself.
		this.AgeTransform.AgeTooltip.Class = FleetActionButtonInitiateLaunchProbe.ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.guiEntityAction;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos);
	}
}
