/*
 * Declares a GUI window that adds nothing to GuiWindow.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class BlackCurtainWindow : GuiWindow
{
}
