/// <summary>
/// Wraps an expedition fleet action for display; after the base probe-based refresh, it recomputes
/// the movement point cost for the fleet using the expedition definition's movement cost rule.
/// </summary>
public class GuiExpeditionFleetAction : GuiProbeBasedFleetAction
{
	public GuiExpeditionFleetAction(ExpeditionFleetActionDefinition definition) : base(definition)
	{
	}

	public override void RefreshFromFleet(Fleet fleet)
	{
		base.RefreshFromFleet(fleet);
		ExpeditionFleetActionDefinition expeditionFleetActionDefinition = this.EntityActionDefinition as ExpeditionFleetActionDefinition;
		this.MovementPointCost = expeditionFleetActionDefinition.MovementCost.GetMovementCost(fleet, this.EntityActionDefinition);
	}
}
