/*
 * Fills a notification row for a cancelled law. It shows the law's icon and title and its politics
 * title, and sets a read-only "Law" tooltip that targets the law's wrapper, with the player's
 * senate as context.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class LawCancelledNotificationLine : GuiBehaviour
{
	private static readonly StaticString ReadOnlyLawTooltipClass = "Law";

	public AgePrimitiveImage LawIcon;
	public AgePrimitiveLabel LawName;
	public AgePrimitiveLabel PoliticsName;
	public AgeTooltip Tooltip;

	public LawDefinition LawDefinition { get; private set; }

	public void Bind(LawDefinition lawDefinition)
	{
		this.LawDefinition = lawDefinition;
		Senate senate = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
		// The senate is asserted because it becomes the tooltip's context below.
		Gui.AssertNotNull(senate);
		this.LawIcon.Image = Gui.GetTexture(lawDefinition.Name, "Small", null);
		this.LawName.Text = Gui.GetTitle(lawDefinition.Name);
		this.PoliticsName.Text = Gui.GetTitle(lawDefinition.Politics.Name);
		this.Tooltip.Class = LawCancelledNotificationLine.ReadOnlyLawTooltipClass;
		this.Tooltip.Content = lawDefinition.Name;
		this.Tooltip.Target = Gui.GuiWrapperProviderService.GetGuiLaw(lawDefinition.Name);
		this.Tooltip.Context = senate;
	}
}
