/// <summary>
/// Writes the target's MaxPopulation followed by " [Population]" into a label, so 12 becomes "12
/// [Population]". A null target, or one that is not an IMaxPopulationProvider, fails and hides the
/// panel.
/// </summary>
public class PanelFeatureMaxPopulation : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IMaxPopulationProvider maxPopulationProvider = this.target as IMaxPopulationProvider;
		if (maxPopulationProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IMaxPopulationProvider.", new object[]
			{
				this.target
			});
			return;
		}
		this.MaxPopulationLabel.Text = maxPopulationProvider.MaxPopulation.ToString() + " [Population]";
	}

	public AgePrimitiveLabel MaxPopulationLabel;
}
