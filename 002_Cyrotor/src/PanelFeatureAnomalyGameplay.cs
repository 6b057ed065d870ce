/// <summary>
/// Shows the gameplay description of the target's subcategory, and a tech requirement message for
/// the active player's own colonized planet. The panel hides when the subcategory is empty. The
/// failure label starts hidden and shows only if the target is an IRequiredTechProvider, the
/// context is a Planet whose colonized planet belongs to the active player's empire, and the
/// requirement text is non-empty.
/// </summary>
public class PanelFeatureAnomalyGameplay : GuiPanelFeature
{
	public AgePrimitiveLabel GameplayLabel;

	public AgePrimitiveLabel FailureLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IGuiCategoryProvider guiCategoryProvider = this.target as IGuiCategoryProvider;
		if (guiCategoryProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGuiCategoryProvider.", new object[]
			{
				this.target
			});
			return;
		}
		if (string.IsNullOrEmpty(guiCategoryProvider.SubCategory))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.GameplayLabel.Text = Gui.GetDescription(guiCategoryProvider.SubCategory);
		IRequiredTechProvider requiredTechProvider = this.target as IRequiredTechProvider;
		this.FailureLabel.Visible = false;
		if (requiredTechProvider != null)
		{
			Planet planet = this.context as Planet;
			if (planet != null && planet.ColonizedPlanet != null)
			{
				PlayerController activePlayerController = Gui.GetActivePlayerController();
				if (planet.ColonizedPlanet.Empire == activePlayerController.Empire)
				{
					this.FailureLabel.Text = requiredTechProvider.GetTechRequirement(planet.ColonizedPlanet);
					this.FailureLabel.Visible = !string.IsNullOrEmpty(this.FailureLabel.Text);
				}
			}
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
