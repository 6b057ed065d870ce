/*
 * Base for scan view windows: holds caption groups read from XML. FindGroup returns the first
 * group with a given name, and FindItem then searches that group's items.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Xml.Serialization;

public class ScanViewWindowGuiElement : GuiElement
{
	[XmlElement(ElementName = "ScanViewCaptionGroupGuiElement", Type = typeof(ScanViewCaptionGroupGuiElement))]
	public ScanViewCaptionGroupGuiElement[] ScanViewCaptionGroupGuiElements { get; set; }

	/// <summary>
	/// Returns null when the array is null or no group's Name matches.
	/// </summary>
	public ScanViewCaptionGroupGuiElement FindGroup(StaticString name)
	{
		if (this.ScanViewCaptionGroupGuiElements != null)
		{
			for (int i = 0; i < this.ScanViewCaptionGroupGuiElements.Length; i++)
			{
				if (this.ScanViewCaptionGroupGuiElements[i].Name == name)
				{
					return this.ScanViewCaptionGroupGuiElements[i];
				}
			}
		}
		return null;
	}
}
