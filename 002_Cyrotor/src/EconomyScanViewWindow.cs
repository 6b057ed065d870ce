/*
 * A layered scan view window with no behaviour of its own beyond its base class.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;

public class EconomyScanViewWindow : GuiLayeredScanViewWindow
{
}
