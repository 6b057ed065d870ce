/*
 * Shows one marketplace effect as a label. The element's localized title, prefixed with its symbol
 * when it has one, is inserted into the effect text, and the item takes the label's width.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class MarketplaceEventItem : GuiBehaviour
{
	public void Bind(StaticString elementName, StaticString effectName)
	{
		GuiElement guiElement = Gui.GetGuiElement(elementName);
		string value = Gui.Localize(guiElement.Title);
		ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
		if (extendedGuiElement != null)
		{
			string symbolString = Gui.GetSymbolString(extendedGuiElement, true);
			if (!string.IsNullOrEmpty(symbolString))
			{
				value = symbolString + value;
			}
		}
		this.Label.Text = Gui.Localize(effectName, value);
		base.AgeTransform.Width = this.Label.AgeTransform.Width;
	}

	public void Unbind()
	{
		this.Label.Text = string.Empty;
	}

	public AgePrimitiveLabel Label;
}
