/*
 * Declares an alliance GUI datatable element that adds nothing to the base GuiElement.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class AllianceGuiElement : GuiElement
{
}
