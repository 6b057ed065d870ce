/*
 * Binds one caption item's localized title and tinted icon, sizing the icon from its texture and
 * centring it.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ScanViewCaptionItem : GuiBehaviour
{
	public void Bind(ScanViewCaptionItemGuiElement captionItemGuiElement)
	{
		this.Title.Text = Gui.Localize(captionItemGuiElement.Title);
		Texture2D texture2D = Gui.GetTexture(captionItemGuiElement, Gui.ImageSize.Small, null);
		this.Icon.Image = texture2D;
		// Both sides use the texture width, so the icon is square. A 48-pixel texture becomes 48
		// at upscale 1.5 and 32 at upscale 1.0.
		this.Icon.AgeTransform.Width = texture2D.width * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
		this.Icon.AgeTransform.Height = texture2D.width * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
		this.Icon.AgeTransform.CenterOnParentHorizontally();
		this.Icon.AgeTransform.CenterOnParentVertically();
		this.Icon.TintColor = captionItemGuiElement.Color;
	}

	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Icon;
}
