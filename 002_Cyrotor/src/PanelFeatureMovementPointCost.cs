/*
 * Shows the target's movement point cost with one decimal inside the localized cost format. A null
 * target fails and hides the panel, while a target of the wrong type only logs an error and
 * returns, leaving the label as it was.
 */
using Cyrotor.Extensions;

public class PanelFeatureMovementPointCost : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IMovementPointCostProvider movementPointCostProvider = this.target as IMovementPointCostProvider;
		if (movementPointCostProvider == null)
		{
			Gui.LogError(base.GetType() + ": Target '{0}' is not a IMovementPointCostProvider.", new object[]
			{
				this.target
			});
			return;
		}
		this.MovementPointCost.Text = string.Format(Gui.Localize("%MovementPointCostFormat"), movementPointCostProvider.MovementPointCost.ToString(1, false, false));
	}

	public AgePrimitiveLabel MovementPointCost;
}
