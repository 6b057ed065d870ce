/*
 * Colonize button variant that also shows remaining turns. It inherits the colonize focus check,
 * node-selecting click and over-colonization tooltip. Binding adds a duration display and icon
 * from its own GUI model. The tooltip keeps the inherited content but swaps in its own class and
 * target.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class FleetActionButtonSuperColonize : FleetActionButtonColonize
{
	public static readonly StaticString ReadOnlyTooltipClass = new StaticString("SuperColonizeFleetAction");

	private GuiSuperColonizeFleetAction guiEntityAction;

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		this.guiEntityAction = new GuiSuperColonizeFleetAction(this.EntityActionDefinition as SuperColonizeFleetActionDefinition);
		this.guiEntityAction.RefreshFromFleet(this.Fleet);
		// The duration group shows only when at least one turn remains. Example: 3 turns shows
		// "3[turn]", and 0 hides the group.
		this.fleetActionItem.DurationGroup.Visible = (this.guiEntityAction.RemainingTurns > 0);
		this.fleetActionItem.IconImage.Image = Gui.GetTexture(this.EntityActionDefinition.Name, Gui.ImageSize.Small, null);
		string str = string.Format("{0}{1}", this.guiEntityAction.RemainingTurns, "[turn]");
		this.fleetActionItem.SetDurationLabel(str, "%SuperColonizeFleetActionDurationDescription");
	}

	protected override void RefreshTooltip()
	{
		// Runs first so the inherited content, including any over-colonization warning, stays;
		// only the class and target are replaced below.
		base.RefreshTooltip();
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		this.AgeTransform.AgeTooltip.Class = FleetActionButtonSuperColonize.ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.guiEntityAction;
	}
}
