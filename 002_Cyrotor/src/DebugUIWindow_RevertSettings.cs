/*
 * A one-shot debug action: when shown it hides debug windows, deletes every PlayerPrefs entry,
 * reopens the view-layers window at the top right, 160 pixels from the screen's right edge, and
 * then hides itself.
 */
using UnityEngine;
using Cyrotor;

using Cyrotor;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;


using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.IO;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

using System.Runtime.CompilerServices;

public class DebugUIWindow_RevertSettings : DebugUIWindow
{
    protected override void OnShow()
    {
        base.OnShow();

        DebugUIController.WindowManager.HideWindow<DebugUIWindow>();
        // Every key is removed, not just debug ones.
        PlayerPrefs.DeleteAll();
        DebugUIController.WindowManager.ShowWindow<DebugUIWindow_ViewLayers>(new Vector2((Screen.width - 160), 0), true);
        Setvisible(false);
    }
}
