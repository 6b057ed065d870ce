/*
 * Declares a trade scan-view window that adds nothing to GuiLayeredScanViewWindow.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class TradeScanViewWindow : GuiLayeredScanViewWindow
{
}
