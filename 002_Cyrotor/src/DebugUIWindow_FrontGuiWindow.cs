/*
 * A debug window that shows the type name of the front-most visible GUI window. It asks the GUI
 * service while skipping a fixed set of overlay window types and the "LabelRenderer" stack. The
 * exclusion lists are built once in Awake, and the lookup runs again every frame whenever the GUI
 * service is available.
 */
using System;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DebugUIWindow_FrontGuiWindow : DebugUIWindow_Draggable
{
    private Type[] ignoredTypes;

    private string[] ignoredStacks;

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(300f, 44f);
        this.ignoredTypes = new Type[]
        {
            typeof(GuiTooltipWindow),
            typeof(TutorialWindow),
            typeof(InGameChatWindow),
            typeof(DragDropWindow),
            typeof(DebugUIGlobalButtonWindow),
            typeof(NotificationItemsWindow),
            typeof(PinnedQuestWindow),
            typeof(GameOverlayWindow),
            typeof(EndTurnWindow),
            typeof(SidePanelsWindow)
        };
        this.ignoredStacks = new string[]
        {
            "LabelRenderer"
        };
    }

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;
        if (Gui.GuiServiceAvailable)
        {
            Cyrotor.Unity.Gui.GuiWindow firstVisibleGuiWindowFromFront = Gui.GuiService.GetFirstVisibleGuiWindowFromFront(this.ignoredTypes, this.ignoredStacks);
            // The button only displays the type name; its click branch is empty.
            if (firstVisibleGuiWindowFromFront != null && firstVisibleGuiWindowFromFront && GUILayout.Button(firstVisibleGuiWindowFromFront.GetType().ToString(), new GUILayoutOption[0]))
            {
            }
        }

        GUI.skin = null;
    }
}
