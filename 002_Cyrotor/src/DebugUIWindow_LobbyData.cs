/*
 * Shows a debug window that lists a Steam lobby's key/value metadata next to the session's custom
 * lobby data. Initialize subscribes to session changes and adopts any current session. The Session
 * setter moves the LobbyDataChange subscription, so each lobby data change triggers Refresh.
 * Refresh re-reads every key/value pair from Steam matchmaking into the lobbyData cache.
 * RenderWindowBody draws that cache, then enumerates LobbyDataController live, with buttons to
 * refresh, reprocess or ask the controller to fix the API data.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

public class DebugUIWindow_LobbyData : DebugUIWindow_Draggable
{
    private bool initialized;
    private ISessionService sessionService;
    private Session session;
    private Vector2 scrollPosition;
    /// <summary>
    /// Snapshot of the Steam lobby data, filled only by Refresh; Steam's string keys are stored as
    /// StaticString, and for duplicate keys the first one wins.
    /// </summary>
    private readonly Dictionary<StaticString, object> lobbyData = new Dictionary<StaticString, object>();
    
    #region Accessors

    private Session Session
    {
        get { return session; }
        set
        {
            if (session != null)
            {
                // The handler is removed from the outgoing session so a released session no longer
                // triggers Refresh on this window.
                this.session.LobbyDataChange -= this.Session_LobbyDataChange;
            }

            this.session = value;

            if (session != null)
            {
                this.session.LobbyDataChange += this.Session_LobbyDataChange;
            }
        }
    }

    #endregion Accessors

    #region DebugUIWindow_Data impl

    /// <summary>
    /// Attempt to build the context.
    /// </summary>
    /// <returns>True if the context was built, false otherwise.</returns>
    public override bool BuildContext()
    {
        if (!base.BuildContext()) return false;

        // Initialize runs until it succeeds once, which keeps the SessionChange subscription from
        // being added more than once.
        if (!this.initialized)
        {
            this.initialized = this.Initialize();
            if (!this.initialized) return false;
        }

		return true;
    }

    #endregion DebugUIWindow_Data impl

    #region DebugUIWindow impl

    protected override void Awake()
    {
		base.Awake();
        this.size = new Vector2(350f, 500f);
	}

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;

        // Steam is checked first, so without it neither the Steam data nor the custom data is
        // drawn.
        if (!SteamAPI.IsSteamRunning)
        {
            GUILayout.Label("<color=red>Steam is not running.</color>");
            return;
        }
        if (this.session == null)
        {
            GUILayout.Label("<color=yellow>Session is null.</color>");
        }
        else
        {
            // A pinned window gets a gray background around the data so it stays readable over the
            // scene.
            if (this.IsPinned)
            {
                GUILayout.BeginVertical(DebugUIController.ContentSkin.GetStyle("GrayBackground"));
            }
            this.DrawLobbyData();

            if (this.IsPinned)
            {
                GUILayout.EndVertical();
            }
        }

        GUI.skin = null;
    }

    private void DrawLobbyData()
    {
        this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition);
        GUILayout.BeginHorizontal();
        // The buttons map to Refresh ("r"), Reprocess ("R") and TryFix ("F").
        if (GUILayout.Button("r", GUILayout.Width(25.0f)))
        {
            this.Refresh();
        }

        if (GUILayout.Button("R", GUILayout.Width(25.0f)))
        {
            this.Reprocess();
        }

        if (GUILayout.Button("F", GUILayout.Width(25.0f)))
        {
            this.TryFix();
        }

        // The count comes from the cache, which stays empty after a session is created until a
        // LobbyDataChange event or an "r" press fills it.
        GUILayout.Label(string.Format("Steam Lobby Data ({0})", this.lobbyData.Count), "DarkBox");
        GUILayout.EndHorizontal();
        foreach (var kvp in this.lobbyData)
        {
            this.DrawKeyValuePair(kvp.Key, kvp.Value);
        }

        GUILayout.BeginHorizontal();
        // The custom data is read straight from the controller on every frame, so unlike the Steam
        // section it needs no refresh.
        GUILayout.Label(string.Format("Custom Lobby Data ({0})", this.session.LobbyDataController.Count), "DarkBox");
        GUILayout.EndHorizontal();
        foreach (var kvp in this.session.LobbyDataController)
        {
            this.DrawKeyValuePair(kvp.Key, kvp.Value);
        }
        GUILayout.EndScrollView();
    }
    
    #endregion DebugUIWindow impl

    #region Misc

    private void DrawKeyValuePair(StaticString key, object value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label((string)key, GUILayout.Width(195f));
        GUILayout.Label(value.ToString(), GUILayout.Width(145f));
        GUILayout.EndHorizontal();
    }

    #endregion Misc

    #region Session Event Handling

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <returns>True if Initialized, false otherwise</returns>
    private bool Initialize()
    {
        this.sessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();
        if (this.sessionService == null) return false;
        // Subscribes to the service field directly rather than through a setter; the initialized
        // flag makes this happen only once.
        this.sessionService.SessionChange += new EventHandler<SessionChangeEventArgs>(this.ISessionService_SessionChange);

        // Adopts a session that already exists, because SessionChange only reports later changes.
        if (this.sessionService.Session != null)
        {
            this.Session = (Session)this.sessionService.Session;
        }

        return true;
    }

    /// <summary>
    /// Handles SessionChange events.
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">SessionChange's Event Arguments</param>
    private void ISessionService_SessionChange(object sender, SessionChangeEventArgs e)
    {
        // Actions other than the three handled here leave the session and the cache as they are.
        switch (e.Action)
        {
            // new session
            case SessionChangeAction.SessionCreation:
            {
                // The as-cast yields null for other session types, and the setter then subscribes
                // to nothing.
                this.Session = e.Session as Session;
                this.lobbyData.Clear();
                break;
            }

            // dispose
            case SessionChangeAction.SessionRelease:
            case SessionChangeAction.Disposal:
            {
                this.Session = null;
                this.lobbyData.Clear();
                break;
            }
        }
    }

    /// <summary>
    /// Handles the LobbyDataChange Event of the Session
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">LobbyDataChange's Event Arguments</param>
    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        this.Refresh();
    }

    /// <summary>
    /// Refresh the Steam lobby data we're currently viewing
    /// </summary>
    private void Refresh()
    {
        this.lobbyData.Clear();
        // Without a lobby the cache is left empty rather than querying Steam with a nil ID.
        if (this.session.SteamIDLobby == SteamID.Nil) return;
        // Pairs are read by index from 0 up to the count that Steam reports for this lobby.
        int lobbyDataCount = SteamAPI.SteamMatchMaking.GetLobbyDataCount(this.session.SteamIDLobby);
        for (int i = 0; i < lobbyDataCount; i++)
        {
            string key;
            string value;
            SteamAPI.SteamMatchMaking.GetLobbyDataByIndex(this.session.SteamIDLobby, i, out key, out value);
            // A key repeated by Steam keeps its first value, which avoids the exception
            // Dictionary.Add throws on duplicates.
            if (!this.lobbyData.ContainsKey(key))
            {
                this.lobbyData.Add(key, value);
            }
        }
    }

    private void TryFix()
    {
        // Delegates to the session's controller; the results appear in the custom data section on
        // the next frame.
        this.Session.LobbyDataController.TryFixApiLobbyData();
    }

    private void Reprocess()
    {
        this.Session.LobbyDataController.Reprocess();
    }

    #endregion Session Event Handling
}
