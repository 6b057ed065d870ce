/*
 * Shows a GUI element's title and small icon, plus its localized description when a tooltip is
 * assigned. Bind asserts that the element is non-null and keeps the client for subclasses. Unbind
 * drops both references.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlaceholderTermLine : GuiBehaviour
{

	public GuiElement GuiElement { get; private set; }

	public virtual void Bind(GameObject client, GuiElement guiElement)
	{
		this.client = client;
		this.GuiElement = guiElement;
		Gui.AssertNotNull(this.GuiElement);
		this.NameLabel.Text = this.GuiElement.Title;
		this.TypeIcon.Image = Gui.GetTexture(this.GuiElement, Gui.ImageSize.Small, null);
		if (this.Tooltip != null)
		{
			this.Tooltip.Content = Gui.Localize(this.GuiElement.Description);
		}
	}

	public void Unbind()
	{
		this.GuiElement = null;
		this.client = null;
	}

	public AgePrimitiveImage TypeIcon;

	public AgePrimitiveLabel NameLabel;

	public AgeTooltip Tooltip;

	protected GameObject client;
}
