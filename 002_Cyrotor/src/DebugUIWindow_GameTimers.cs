/*
 * Shows a debug window comparing the server and client game timers. BuildContext finds the current
 * session through the session service and caches its GameServer and GameClient. Each GUI pass then
 * draws four sections in a fixed order: server global, client global, server end-turn and client
 * end-turn. A section is skipped when its side was not captured. Server sections check Enabled,
 * while client sections treat a non-positive Duration as having no data. End-turn sections show
 * the seconds left against Session.Time, clamped at zero.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

public class DebugUIWindow_GameTimers : DebugUIWindow_Draggable
{
    private GameServer gameServer;
    private GameClient gameClient;

    /// <summary>
    /// Constructor
    /// </summary>
    public DebugUIWindow_GameTimers()
    {
    }

    #region DebugUIWindow_Data impl

    /// <summary>
    /// Attempt to build the context.
    /// </summary>
    /// <returns>True if the context was built, false otherwise.</returns>
    public override bool BuildContext()
    {
        if (!base.BuildContext()) return false;
        var sessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();
        if (sessionService == null) return false;
        if (sessionService.Session == null) return false;
        var session = sessionService.Session as Session;
        // Only the client is required here; a null GameServer still passes and leaves gameServer
        // null, so the two server sections draw nothing.
        if (session == null || session.GameClient == null) return false;
        // Direct casts throw InvalidCastException if the session exposes other implementations,
        // unlike the as-cast used for the session itself.
        this.gameServer = (GameServer)session.GameServer;
        this.gameClient = (GameClient)session.GameClient;
        return true;
    }

    #endregion DebugUIWindow_Data impl

    #region DebugUIWindow impl

    /// <summary>
    /// Awake call from Unity
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(200f, 400f);
    }

    /// <summary>
    /// Render the window contents.
    /// </summary>
    protected override void RenderWindowBody()
    {
        // The content skin applies only to this body; setting GUI.skin to null afterwards returns
        // Unity to its default skin for later GUI code.
        GUI.skin = DebugUIController.ContentSkin;
        this.DrawServerGlobalTimer();
        this.DrawClientGlobalTimer();
        this.DrawServerEndTurnTimer();
        this.DrawClientEndTurnTimer();
        GUI.skin = null;
    }

    #endregion DebugUIWindow impl

    #region Modes

    private void DrawServerGlobalTimer()
    {
        if (this.gameServer == null) return;
        var timer = this.gameServer.GlobalGameTimer;

        GUILayout.Box("SERVER.GLOBAL", "darkbox");
        if (!timer.Enabled)
        {
            GUILayout.Label("Disabled.");
            return;
        }

        // For example, ElapsedTime 12.345 with Duration 60 renders "12.35/60 >", and "||" replaces
        // ">" while the timer is paused.
        GUILayout.Label(string.Format("{0:0.00}/{1:0} {2}", timer.ElapsedTime, timer.Duration, timer.Paused ? "||" : ">"), "h1");
        // The "#.00" format drops the leading zero, so a Progress of 0.5 shows ".50" and 0 shows
        // ".00".
        GUILayout.Label(string.Format("Progress: {0:#.00}", timer.Progress));
    }

    private void DrawClientGlobalTimer()
    {
        if (this.gameClient == null) return;
        var timer = this.gameClient.GlobalGameTimer;

        GUILayout.Box("CLIENT.GLOBAL", "darkbox");
        if (timer.Duration <= 0)
        {
            GUILayout.Label("No data.");
            return;
        }

        GUILayout.Label(string.Format("{0:0.00}/{1:0} {2}", timer.ElapsedTime, timer.Duration, timer.Paused ? "||" : ">"), "h1");
    }

    private void DrawServerEndTurnTimer()
    {
        if (this.gameServer == null) return;
        var timer = this.gameServer.EndTurnGameTimer;

        GUILayout.Box("SERVER.END_TURN", "darkbox");
        if (!timer.Enabled)
        {
            GUILayout.Label("Disabled.");
            return;
        }

        var endTime = timer.EndTurnTime;
        // For example, EndTurnTime 105.0 at Session.Time 100.25 leaves 4.75; once the end time has
        // passed, the clamp shows 0 instead of a negative value.
        var timeLeft = endTime - Session.Time;
        timeLeft = timeLeft < 0 ? 0 : timeLeft;

        GUILayout.Label(string.Format("{0:0.00}", timeLeft), "h1");
    }

    private void DrawClientEndTurnTimer()
    {
        if (this.gameClient == null) return;
        var timer = this.gameClient.EndTurnTimer;

        GUILayout.Box("CLIENT.END_TURN", "darkbox");
        if (timer.Duration <= 0)
        {
            GUILayout.Label("No data.");
            return;
        }

        var endTime = timer.EndTime;
        var timeLeft = endTime - Session.Time;
        timeLeft = timeLeft < 0 ? 0 : timeLeft;

        // The client timer's type decides whether the "[OVT]" tag is added; the remaining time is
        // computed the same way in both cases.
        if (timer.TimerType == GameTimerType.Overtime)
        {
            GUILayout.Label(string.Format("{0:0.00} [OVT]", timeLeft), "h1");
        }
        else
        {
            GUILayout.Label(string.Format("{0:0.00}", timeLeft), "h1");
        }
    }

    #endregion
}
