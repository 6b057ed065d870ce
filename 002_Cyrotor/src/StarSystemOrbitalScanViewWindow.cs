/*
 * Declares an orbital scan-view window that adds nothing to GuiLayeredScanViewWindow.
 */
using Cyrotor.Unity.Gui;

public class StarSystemOrbitalScanViewWindow : GuiLayeredScanViewWindow
{
}
