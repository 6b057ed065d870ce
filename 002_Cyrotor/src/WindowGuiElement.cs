/*
 * Adds nothing to ExtendedGuiElement; VictoryScreenGuiElement derives from it.
 */
using Cyrotor.Unity.Gui;

public class WindowGuiElement : ExtendedGuiElement
{
}
