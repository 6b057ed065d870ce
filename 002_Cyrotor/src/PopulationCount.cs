/*
 * Shows one population count from a ground battle report, with the affinity symbol and a tooltip
 * bound to the population definition. Clicking opens the population modal window. Unbind releases
 * the tooltip data.
 */
using UnityEngine;

public class PopulationCount : GuiBehaviour
{
	public AgePrimitiveImage Background;

	public AgePrimitiveImage Symbol;

	public AgePrimitiveLabel Count;

	public AgeTooltip Tooltip;

	public void Bind(GroundBattleBattleReportPopulationCount populationCount)
	{
		this.Count.Text = populationCount.Count.ToString();
		// The count label's tooltip is positioned with Offset mode relative to this whole element
		// rather than to the label.
		this.Count.AgeTransform.AgeTooltip.Anchor = base.AgeTransform;
		this.Count.AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.Offset;
		GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationCount.Affinity);
		this.Symbol.Image = guiPopulationDefinition.GetImage(Gui.ImageSize.Small);
		this.Tooltip.Target = guiPopulationDefinition;
		this.Tooltip.AnchorMode = AgeTooltipAnchorMode.RightCenter;
		this.Tooltip.Class = guiPopulationDefinition.TooltipClass;
		this.Tooltip.Content = guiPopulationDefinition.Name;
		// The tooltip's context is the empire population simulation object of the definition.
		this.Tooltip.Context = guiPopulationDefinition.EmpirePopulationSimulationObject;
	}

	public void Unbind()
	{
		this.Tooltip.ReleaseData();
	}

	private void OnClickCb(GameObject sender = null)
	{
		Gui.GuiService.ShowWindow<PopulationModalWindow>(false);
	}
}
