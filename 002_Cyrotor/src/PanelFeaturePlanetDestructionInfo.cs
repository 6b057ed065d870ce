/// <summary>
/// Shows the remaining charge turns of an IPlanetDestructionInfosProvider target; a null or other
/// target fails and hides the panel.
/// </summary>
public class PanelFeaturePlanetDestructionInfo : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IPlanetDestructionInfosProvider planetDestructionInfosProvider = this.target as IPlanetDestructionInfosProvider;
		if (planetDestructionInfosProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IPlanetDestructionInfosProvider.", new object[]
			{
				this.target
			});
			return;
		}
		int remainingChargeTurns = planetDestructionInfosProvider.RemainingChargeTurns;
		// Zero or negative turns hide the panel, and the count is written to the label in either
		// case.
		if (remainingChargeTurns <= 0)
		{
			base.AgeTransform.Visible = false;
		}
		this.ChargeValue.Text = remainingChargeTurns.ToString();
	}

	public AgePrimitiveLabel ChargeValue;
}
