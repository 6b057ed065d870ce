/// <summary>
/// Shows a political trait's localized title. Bind gives the tooltip a fresh trait wrapper as its
/// target, with empty content, and Unbind releases the tooltip data.
/// </summary>
public class PsychoTraitItem : GuiBehaviour
{
	public AgePrimitiveLabel TitleLabel;

	public AgeTooltip Tooltip;

	public void Bind(PopulationPoliticalTraitDefinition psychoTraitDefinition)
	{
		this.TitleLabel.Text = Gui.GetTitle(psychoTraitDefinition.Name);
		GuiPopulationPoliticalTrait guiPopulationPoliticalTrait = new GuiPopulationPoliticalTrait(psychoTraitDefinition);
		this.Tooltip.Class = guiPopulationPoliticalTrait.TooltipClass;
		this.Tooltip.Content = string.Empty;
		this.Tooltip.Target = guiPopulationPoliticalTrait;
	}

	public void Unbind()
	{
		this.Tooltip.ReleaseData();
	}
}
