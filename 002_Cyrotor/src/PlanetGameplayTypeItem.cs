/*
 * Shows a planet gameplay type with its icon, title and description from the matching GUI element.
 * An optional header uses the element's alternate title when it has one, and a common title
 * otherwise.
 */
using Cyrotor.Unity.Gui;

public class PlanetGameplayTypeItem : GuiIconAndTitle
{
	public AgePrimitiveLabel Header;

	public void Bind(string planetGameplayTypeName, GuiValueController valueController = null)
	{
		base.Bind(valueController);
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(planetGameplayTypeName);
		// The icon and header are optional, unlike the title and tooltip, which are always
		// written.
		if (this.Icon != null)
		{
			this.Icon.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
		}
		this.Title.Text = extendedGuiElement.Title;
		this.Tooltip.Content = extendedGuiElement.Description;
		if (this.Header != null)
		{
			if (!string.IsNullOrEmpty(extendedGuiElement.AltTitle))
			{
				this.Header.Text = Gui.Localize(extendedGuiElement.AltTitle);
				return;
			}
			this.Header.Text = Gui.Localize("%PlanetScreenPlanetGameplayTypeTitle");
		}
	}

	public override void Unbind()
	{
		this.Tooltip.ReleaseData();
		base.Unbind();
	}
}
