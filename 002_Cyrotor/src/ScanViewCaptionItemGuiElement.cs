/*
 * Adds no members; it is the type ScanViewCaptionGroupGuiElement reads its caption items into.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class ScanViewCaptionItemGuiElement : ExtendedGuiElement
{
}
