/*
 * Debug window that lists Steam matchmaking lobbies and lets the user join one. BuildContext looks
 * up the matchmaking service once and caches it. The "R" button clears the list and sends a
 * worldwide lobby request. The Steam callback then fills the list and puts the window back in
 * Idle. While Refreshing, the toolbar shows a label and the table is hidden. Clicking ">" on a row
 * posts a runtime state change to the lobby state, carrying that lobby's ID.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using UnityEngine;

public class DebugUIWindow_LobbyList : DebugUIWindow_Draggable
{
    /// <summary>
    /// Refreshing is entered only in RequestLobbyList and left only in the lobby-list callback;
    /// while it holds, the table and its refresh button are not drawn, so the UI cannot start a
    /// second request.
    /// </summary>
    private enum State
    {
        Idle,
        Refreshing,
    }

    /// <summary>
    /// Set once Initialize succeeds, so later BuildContext calls skip the service lookup; while the
    /// service is missing it stays false and the lookup is retried.
    /// </summary>
    private bool initialized;
    private State state;
    private ISteamMatchMakingService MatchMakingService { get; set; }
    /// <summary>
    /// Handle of the pending lobby-list request; zero when none is pending, and reset to zero by
    /// the callback.
    /// </summary>
    private ulong steamAPICall;
    private Vector2 scroll;
    /// <summary>
    /// Filled only by the lobby-list callback and emptied by the refresh button before each new
    /// request.
    /// </summary>
    private readonly List<LobbyInfo> lobbyInfoList = new List<LobbyInfo>();
    
    public override bool BuildContext()
    {
        if(!base.BuildContext())
            return false;

        if(!this.initialized)
        {
            this.initialized = Initialize();

            if(!this.initialized)
                return false;
        }
        
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        size = new Vector2(600, 300);
    }

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;

        // Without a running Steam client, only the red notice is drawn.
        if(!SteamAPI.IsSteamRunning)
        {
            GUILayout.Label("<color=red>Steam is not running.</color>");
            return;
        }

        DrawToolbar();

        scroll = GUILayout.BeginScrollView(scroll);
        GUILayout.BeginVertical();
        
        // Rows are drawn only in Idle, so during a refresh the scroll area stays empty.
        if (state == State.Idle)
        {
            DrawLobbyTitle();

            for (int i = 0; i < lobbyInfoList.Count; i++)
                DrawLobby(lobbyInfoList[i]);
        }

        GUILayout.EndVertical();
        GUILayout.EndScrollView();

        GUI.skin = null;
    }

    private void DrawToolbar()
    {
        GUILayout.BeginHorizontal();

        // Refreshing greys out controls in this row; GUI.enabled is set back to true before the
        // row closes so the rest of the window stays interactive.
        switch(state)
        {
            case State.Idle:
                GUI.enabled = true;
                break;

            case State.Refreshing:
                GUILayout.Label("Refreshing...");
                GUI.enabled = false;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        GUILayout.FlexibleSpace();

        GUI.enabled = true;
        GUILayout.EndHorizontal();
    }

    private void DrawLobbyTitle()
    {
        GUILayout.BeginHorizontal();

        // The list is cleared first, so the callback's results replace the old rows instead of
        // appending to them.
        if(GUILayout.Button("R", GUILayout.Width(25)))
        {
            lobbyInfoList.Clear();

            RequestLobbyList();
        }

        GUILayout.Label("Name", "DarkBox", GUILayout.ExpandWidth(true));
        GUILayout.Label("Mode", "DarkBox", GUILayout.Width(80));
        GUILayout.Label("Players", "DarkBox", GUILayout.Width(75));
        GUILayout.Label("Owner", "DarkBox", GUILayout.Width(120));
        GUILayout.Label("Version", "DarkBox", GUILayout.Width(75));

        GUILayout.EndHorizontal();
    }

    private void DrawLobby(LobbyInfo lobbyInfo)
    {
        GUILayout.BeginHorizontal();

        if(GUILayout.Button(">", GUILayout.Width(25)))
            OpenLobbyAndWatchSessionOpening(lobbyInfo.SteamIDLobby);

        // Mode is followed by five flag letters (saved, launching, in progress, migrating, ended),
        // with '-' for each false flag; a saved game in progress shows "<mode> S-P--".
        string sessionModeStr = string.Format("{0} {1}{2}{3}{4}{5}", lobbyInfo.SessionMode, lobbyInfo.IsSavedGame ? "S" : "-", lobbyInfo.Launching ? "L" : "-", lobbyInfo.GameInProgress ? "P" : "-", lobbyInfo.GameIsMigrating ? "M" : "-", lobbyInfo.GameHasEnded ? "E" : "-");
        
        GUILayout.Label(lobbyInfo.Name, GUILayout.ExpandWidth(true));
        GUILayout.Label(sessionModeStr, "centered", GUILayout.Width(80));
        GUILayout.Label(string.Format("{0}/{1}", lobbyInfo.CurrentPlayerCount, lobbyInfo.SlotCount), "centered", GUILayout.Width(75));
        // The owner's persona name is looked up from the 64-bit owner ID on every redraw.
        GUILayout.Label(SteamAPI.SteamFriends.GetFriendPersonaName(new SteamID(lobbyInfo.SteamIDOwner)), GUILayout.Width(120));
        GUILayout.Label(lobbyInfo.Version.ToString("{0}.{1}.{2}"), "centered", GUILayout.Width(75));

        GUILayout.EndHorizontal();
    }

    private void RequestLobbyList()
    {
        if(this.MatchMakingService == null || this.MatchMakingService.SteamMatchMaking == null)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.FlagMultiplayer, "Steam matchmaking is null; make sure your Steam client is running...");
            return;
        }

        state = State.Refreshing;

        // Steamworks applies filters added before RequestLobbyList to that next request, so they
        // must be set here first; int.MaxValue is the fallback when the registry has no count.
        this.MatchMakingService.SteamMatchMaking.AddRequestLobbyListResultCountFilter(Runtime.Registry.GetValue("Steam/LobbyListResultCount", int.MaxValue));
        this.MatchMakingService.SteamMatchMaking.AddRequestLobbyListDistanceFilter(SteamMatchMaking.ELobbyDistanceFilter.Worldwide);

        this.steamAPICall = this.MatchMakingService.SteamMatchMaking.RequestLobbyList();

        // A zero handle means Steam did not accept the request, so the handler is subscribed and
        // registered only for a non-zero handle.
        if(this.steamAPICall != 0)
        {
            this.MatchMakingService.SteamMatchMakingRequestLobbyList += this.SteamMatchMaking_CallbackRequestLobbyList;
            this.MatchMakingService.RegisterRequestLobbyListCallback(this.steamAPICall);
        }
        else
        {
            Diagnostics.LogWarning(Diagnostics.Flags.FlagMultiplayer, "Failed to request the list of lobbies.");
        }
    }

    /// <summary>
    /// Walks indices 0 to m_nLobbiesMatching-1, skips invalid IDs, and wraps each valid one in a
    /// LobbyInfo. It then unsubscribes itself so each request fires it once, clears the handle and
    /// returns to Idle.
    /// </summary>
    private void SteamMatchMaking_CallbackRequestLobbyList(object sender, SteamMatchMakingRequestLobbyListEventArgs e)
    {
        Diagnostics.Log(Diagnostics.Flags.FlagMultiplayer, "Request Lobby List : " + e.Message.m_nLobbiesMatching + " result(s).");

        for (int i = 0; i < e.Message.m_nLobbiesMatching; i++)
        {
            SteamID steamIDLobby = MatchMakingService.SteamMatchMaking.GetLobbyByIndex(i);

            if (steamIDLobby.IsValid)
                lobbyInfoList.Add(new LobbyInfo(MatchMakingService, steamIDLobby));
        }
        
        this.MatchMakingService.SteamMatchMakingRequestLobbyList -= SteamMatchMaking_CallbackRequestLobbyList;

        this.steamAPICall = 0;
        
        state = State.Idle;
    }

    private bool Initialize()
    {
        // Fails while the matchmaking service is not registered, which keeps BuildContext
        // returning false.
        MatchMakingService = Services.GetService<ISteamMatchMakingService>();

        if (MatchMakingService == null)
            return false;

        return true;
    }

    private void OpenLobbyAndWatchSessionOpening(SteamID steamIDLobby)
    {
        // With multiplayer disabled in preferences, the click does nothing.
        if(!Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer)
            return;

        ISessionService sessionService = Services.GetService<ISessionService>();
        Gui.AssertNotNull(sessionService);

        IRuntimeService runtimeService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeService>();
        Gui.Assert(runtimeService != null);

        /* Open the lobby */
        runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), steamIDLobby, false);
    }
}
