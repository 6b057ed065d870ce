/*
 * A recipe slot GUI element whose Level is read from an integer attribute.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

public class RecipeSlotGuiElement : GuiElement
{
	[XmlAttribute(AttributeName = "Level")]
	public int Level { get; set; }
}
