/*
 * Groups the caption items of a scan view, read as repeated ScanViewCaptionItemGuiElement
 * elements, and finds one by name.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Xml.Serialization;

public class ScanViewCaptionGroupGuiElement : GuiElement
{
	[XmlElement(ElementName = "ScanViewCaptionItemGuiElement", Type = typeof(ScanViewCaptionItemGuiElement))]
	public ScanViewCaptionItemGuiElement[] ScanViewCaptionItemGuiElements { get; set; }

	/// <summary>
	/// Searches in order, comparing each item's Name with ==; the first match wins. Returns null
	/// when the array is null or nothing matches.
	/// </summary>
	public ScanViewCaptionItemGuiElement FindItem(StaticString name)
	{
		if (this.ScanViewCaptionItemGuiElements != null)
		{
			for (int i = 0; i < this.ScanViewCaptionItemGuiElements.Length; i++)
			{
				if (this.ScanViewCaptionItemGuiElements[i].Name == name)
				{
					return this.ScanViewCaptionItemGuiElements[i];
				}
			}
		}
		return null;
	}
}
