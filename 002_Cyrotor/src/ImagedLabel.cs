/*
 * Shows a label with an optional icon. It is bound either from a GUI element, using its small
 * texture and localized title, or from plain text, which clears the icon.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ImagedLabel : GuiBehaviour
{
	public ImagedLabel()
	{
	}

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Description;

	public void Bind(GuiElement guiElmt)
	{
		if (null != this.Icon)
		{
			this.Icon.Image = Gui.GetTexture(guiElmt, Gui.ImageSize.Small, null);
		}

		this.Description.Text = Gui.Localize(guiElmt.Title);
	}

	public void Bind(string desc)
	{
		if (null != this.Icon)
		{
			this.Icon.Image = null;
		}

		this.Description.Text = desc;
	}
}
