/*
 * Debug window that prints every lobby slot of the current session as indented JSON, one label per
 * slot. BuildContext keeps a weak reference to the session service and succeeds only while both
 * the service and its session exist. Each redraw then casts the session to ILobbySlotProvider and
 * enumerates it.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using UnityEngine;

public class DebugUIWindow_LobbySlots : DebugUIWindow_Draggable
{
    private WeakReference<ISessionService> sessionService;

    private Vector2 scrollPosition;

    public override bool BuildContext()
    {
        if (!base.BuildContext())
            return false;

        this.sessionService = Services.GetServiceWeakRef<ISessionService>();
        if (this.sessionService == null || this.sessionService.Target == null)
            return false;
        if (this.sessionService.Target.Session == null)
            return false;

        return true;
    }

    protected override void Awake()
    {
        size = new Vector2(300, 600);
    }

    protected override void RenderWindowBody()
    {
        ILobbySlotProvider lobbySlotProvider = (ILobbySlotProvider)this.sessionService.Target.Session;
        GUI.skin = DebugUIController.ContentSkin; 
        // Pinned windows get a gray background group; it is closed under the same check after the
        // scroll view ends, so the layout calls stay balanced.
        if (IsPinned)
            GUILayout.BeginVertical("GrayBackground");
        this.scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        foreach (LobbySlot lobbySlot in lobbySlotProvider)
        {
            RenderLobbySlot(lobbySlot);
        }
        GUILayout.EndScrollView();
        if (IsPinned)
            GUILayout.EndVertical();
        GUI.skin = null;
    }

    private void RenderLobbySlot(LobbySlot lobbySlot)
    {
        string indentedJsonForDebugUI = lobbySlot.GetIndentedJsonForDebugUI();
        GUILayout.Label(indentedJsonForDebugUI);
    }
}
