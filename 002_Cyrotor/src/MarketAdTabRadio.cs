/*
 * Shows a tradable section as a tab. Bind stores the section and sets the label and tooltip from
 * its localized title and description.
 */
using Cyrotor.Unity.Gui;

public class MarketAdTabRadio : GuiBehaviour
{
	public TradableSectionGuiElement GuiElement { get; private set; }

	public void Bind(TradableSectionGuiElement guiTradableCategory)
	{
		this.GuiElement = guiTradableCategory;
		this.Label.Text = Gui.Localize(guiTradableCategory.Title);
		this.Tooltip.Content = Gui.Localize(guiTradableCategory.Description);
	}

	public AgePrimitiveLabel Label;

	public AgeTooltip Tooltip;

	public AgeControlToggle Toggle;
}
