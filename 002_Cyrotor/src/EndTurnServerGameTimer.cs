/*
 * Enforces per-turn time limits on the server. At each turn begin it reads the timer settings from
 * lobby data and computes one shared deadline, which runs as a coroutine. When that deadline
 * expires, every authenticated client still in the main turn state is told to move to the finished
 * state. Run must be called every frame: it drives that coroutine, starts a shorter last-player
 * countdown, and drives the per-player overtime coroutines. Overtime is banked in each player's
 * lobby slot, and the client state change handler adjusts it whenever a player finishes.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class EndTurnServerGameTimer : ServerGameTimer
{
    /// <summary>
    /// Settings copied from lobby data by GetTimerValuesFromLobbyData at Initialize and again at
    /// every turn begin, then normalised so that dependent flags are off whenever their parent
    /// setting is off.
    /// </summary>
    bool endTurnTimerEnabled;
    bool allPlayerTimerEnabled;
    double allPlayerTimerBaseDuration;
    double allPlayerTimerPerEraDuration;
    double allPlayerTimerPerSystemDuration;
    bool lastPlayerTimerEnabled;
    double lastPlayerTimerDuration;
    bool overtimeModeEnabled;
    double maxOvertime;

    /// <summary>
    /// Per-turn runtime state. endTurnTimerEnd is an absolute Session.Time deadline and stays 0
    /// until a timer coroutine starts this turn; checkLastPlayer lets the last-player countdown
    /// start at most once per turn.
    /// </summary>
    bool runEndTurnTimers;
    double endTurnTimerEnd;
    bool checkLastPlayer;
    bool lastPlayerTimerRunning;
    Coroutine endTurnTimerCoroutine;

    /// <summary>
    /// Keyed by the connection dictionary key, which the state change handler looks up via the
    /// remote SteamID cast to ulong. Setting an entry to null marks that player's overtime as
    /// settled, so Run no longer drives it.
    /// </summary>
    Dictionary<ulong, Coroutine> overtimeCoroutines = new Dictionary<ulong, Coroutine>();

    ILobbySlotProvider lobbySlotProvider;

    public EndTurnServerGameTimer(GameServer gameServer) : base(gameServer)
    {
    }

    /// <summary>
    /// True only when the master switch is on and at least one of the two timers is on;
    /// GetTimerValuesFromLobbyData already clears both sub-flags whenever the master switch is off.
    /// </summary>
    public bool Enabled
    {
        get
        {
            return endTurnTimerEnabled && (allPlayerTimerEnabled || lastPlayerTimerEnabled);
        }
    }

    public double EndTurnTime
    {
        get
        {
            return endTurnTimerEnd;
        }
    }

    /// <summary>
    /// Subscribes to client state changes, which drive overtime accounting; Release removes the
    /// same handler.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        lobbySlotProvider = GameServer.Session;
        GameServer.OnGameClientStateChange += GameServer_OnGameClientStateChange;

        GetTimerValuesFromLobbyData();
    }

    public override void Release()
    {
        if (GameServer != null)
            GameServer.OnGameClientStateChange -= GameServer_OnGameClientStateChange;
        lobbySlotProvider = null;
        base.Release();
    }

    public override void Run()
    {
        base.Run();

        // run all timer coroutines, but don't touch runEndTurnTimers
        // so overtime still counts after GameServerState_Turn_End
        if (overtimeModeEnabled)
        {
            foreach (var kvp in overtimeCoroutines)
            {
                if (kvp.Value != null && !kvp.Value.IsFinished)
                    kvp.Value.Run();
            }
        }

        if (!runEndTurnTimers)
        {
            return;
        }

        // Starts the last-player countdown once, when exactly one connected player is still in the
        // main state and all the others are finished. Example: 4 connected, 1 main, 3 finished
        // starts it; 1 main, 2 finished and 1 in another state does not.
        if (checkLastPlayer)
        {
            double lpTime = lastPlayerTimerDuration;
            if (lpTime > 0)
            {
                int totalPlayers = 0;
                int numPlayersInMainState = 0;
                int numPlayersInFinishedState = 0;
                // Disconnected connections are left out of the total, so they neither block nor
                // trigger the last-player condition.
                for (int c = 0; c < GameServer.GameClientConnections.Values.Count; c++)
                {
                    GameClientConnection connection = GameServer.GameClientConnections.Values.ElementAt(c);
                    if (connection.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
                        continue;
                    totalPlayers++;

                    var type = Type.GetType(connection.GameClientState);
                    if (type == typeof(GameClientState_Turn_Main))
                    {
                        numPlayersInMainState++;
                    }
                    else if (type == typeof(GameClientState_Turn_Finished))
                    {
                        numPlayersInFinishedState++;
                    }
                }

                if (numPlayersInMainState == 1 && numPlayersInFinishedState > 0 && (numPlayersInMainState + numPlayersInFinishedState) == totalPlayers)
                {
                    // Override last player timer if it'd cause them to go past the 'finished' state
                    if (endTurnTimerEnd > 0)
                    {
                        // Example: a last-player duration of 30 with the common deadline 10
                        // seconds away gives 10, so the last player never gets more time than the
                        // common deadline allows.
                        lpTime = Math.Min(lpTime, endTurnTimerEnd - Session.Time);
                    }

                    // Replaces any running common timer coroutine, which is then no longer driven.
                    // RunEndTurnTimerAsync moves endTurnTimerEnd to the new deadline and
                    // broadcasts it.
                    endTurnTimerCoroutine = Coroutine.StartCoroutine(RunEndTurnTimerAsync(lpTime, GameTimerType.LastPlayer));
                    lastPlayerTimerRunning = true;
                    checkLastPlayer = false;
                }
            }
        }

        // Only reached while runEndTurnTimers is true, so after OnTurnEnd a pending end-turn
        // coroutine stops advancing.
        if (endTurnTimerCoroutine != null)
        {
            endTurnTimerCoroutine.Run();
        }
    }

    protected override void OnTurnBegin()
    {
        base.OnTurnBegin();

        // Settings are re-read every turn, so lobby changes take effect at the next turn begin.
        GetTimerValuesFromLobbyData();

        if (!endTurnTimerEnabled)
        {
            // A zero duration with GameTimerType.None is broadcast so that clients clear any
            // displayed timer.
            Message message = new GameServerUpdateEndTurnTimerMessage(Session.Time, 0, GameTimerType.None);
            GameServer.SendMessageToClients(ref message);
            return;
        }

        // Resets the per-turn state; the last-player check is armed only if that timer is enabled.
        runEndTurnTimers = true;
        checkLastPlayer = lastPlayerTimerEnabled;
        endTurnTimerEnd = 0;
        endTurnTimerCoroutine = null;
        if (allPlayerTimerEnabled)
        {
            // calculate duration
            double duration = allPlayerTimerBaseDuration;

            // determine max tech level
            int techLevel = 1;
            foreach (var empire in GameServer.Game.EnumerableMajorEmpires)
            {
                var doScience = empire.GetAgency<DepartmentOfScience>();
                GameServer.AssertNotNull(doScience);

                if (doScience.TechnologyTotalStageUnlocked > techLevel)
                    techLevel = doScience.TechnologyTotalStageUnlocked;
            }
            // Duration is base + (highest tech stage − 1) × per-era + (most colonized systems − 1)
            // × per-system. Example: base 60, per-era 10, per-system 5, stage 3, 4 systems gives
            // 60 + 20 + 15 = 95.
            duration += ((double)techLevel - 1) * allPlayerTimerPerEraDuration;

            // determine max number of systems
            int numSystems = 0;
            foreach (var empire in GameServer.Game.EnumerableMajorEmpires)
            {
                var doInterior = empire.GetAgency<DepartmentOfTheInterior>();
                GameServer.AssertNotNull(doInterior);

                if (doInterior.ColonizedStarSystems.Count > numSystems)
                    numSystems = doInterior.ColonizedStarSystems.Count;
            }
            // numSystems starts at 0, so if no empire has a colonized system, one per-system
            // amount is subtracted.
            duration += ((double)numSystems - 1) * allPlayerTimerPerSystemDuration;

            // A non-positive result starts no common timer, and endTurnTimerEnd stays 0 for the
            // turn.
            if (duration > 0)
            {
                endTurnTimerCoroutine = Coroutine.StartCoroutine(RunEndTurnTimerAsync(duration, GameTimerType.Common));
            }
        }
    }

    protected override void OnTurnEnd()
    {
        base.OnTurnEnd();

        if (!endTurnTimerEnabled)
        {
            return;
        }

        // Stops the end-turn and last-player logic in Run, but overtime coroutines keep running
        // after this.
        runEndTurnTimers = false;

        // Only the last-player timer is cleared and announced as None here; a common timer
        // coroutine reference is left in place.
        if (lastPlayerTimerRunning)
        {
            lastPlayerTimerRunning = false;
            endTurnTimerCoroutine = null;

            Message message = new GameServerUpdateEndTurnTimerMessage(Session.Time, 0, GameTimerType.None);
            GameServer.SendMessageToClients(ref message);
        }
    }

    void GetTimerValuesFromLobbyData()
    {
        endTurnTimerEnabled = GameServer.Session.GetLobbyData<bool>(LobbyData.GameSettings.EndTurnTimer, false);
        allPlayerTimerEnabled = GameServer.Session.GetLobbyData<bool>(LobbyData.GameSettings.AllPlayerTimer, false);
        allPlayerTimerBaseDuration = GameServer.Session.GetLobbyData<double>(LobbyData.GameSettings.EndTurnTimerDuration, 0);
        allPlayerTimerPerEraDuration = GameServer.Session.GetLobbyData<double>(LobbyData.GameSettings.EndTurnTimerEraAdditionalDuration, 0);
        allPlayerTimerPerSystemDuration = GameServer.Session.GetLobbyData<double>(LobbyData.GameSettings.EndTurnTimerSystemAdditionalDuration, 0);
        lastPlayerTimerEnabled = GameServer.Session.GetLobbyData<bool>(LobbyData.GameSettings.LastPlayerTimer, false);
        lastPlayerTimerDuration = GameServer.Session.GetLobbyData<double>(LobbyData.GameSettings.EndTurnTimerLastPlayerDuration, 0);

        overtimeModeEnabled = GameServer.Session.GetLobbyData<bool>(LobbyData.GameSettings.OvertimeMode, false);
        maxOvertime = GameServer.Session.GetLobbyData<double>(LobbyData.GameSettings.MaxOvertime, 0);

        // After this block, overtime stays enabled only when the master switch and the all-player
        // timer are both on and the last-player timer is off.
        if (!endTurnTimerEnabled)
        {
            allPlayerTimerEnabled = false;
            lastPlayerTimerEnabled = false;
            overtimeModeEnabled = false;
        }
        else if (allPlayerTimerEnabled)
        {
            if (lastPlayerTimerEnabled)
            {
                // disable overtime if both timers are active... otherwise overtime will
                // start accruing for a long time after the last player has finished.
                overtimeModeEnabled = false;
            }
        }
        else
        {
            overtimeModeEnabled = false;
        }
    }

    IEnumerator RunEndTurnTimerAsync(double duration, GameTimerType gameTimerType)
    {
        // The deadline is set before waiting, so the last-player clamp and the overtime handler
        // both measure against this value.
        endTurnTimerEnd = Session.Time + duration;
        Message updateMessage = new GameServerUpdateEndTurnTimerMessage(endTurnTimerEnd, duration, gameTimerType);
        GameServer.SendMessageToClients(ref updateMessage);

        // Seconds are narrowed to float for the wait, while the deadline sent to clients keeps
        // double precision.
        yield return Coroutine.WaitForSeconds((float)duration);

        foreach (var kvp in GameServer.GameClientConnections)
        {
            // Only authenticated clients that are still in the main state are affected; a client
            // whose state type cannot be resolved is logged and skipped.
            if (kvp.Value.GameClientConnectionState != GameClientConnectionState.AuthenticatedToServer)
                continue;

            Type type;
            try
            {
                type = Type.GetType(kvp.Value.GameClientState);
            }
            catch (Exception e)
            {
                Game.LogException(e);
                continue;
            }
            
            if (type == typeof(GameClientState_Turn_Main))
            {
                bool cutoffPlayer = true;
                if (overtimeModeEnabled)
                {
                    var slot = GetLobbySlot(kvp.Value.SteamIDRemote);
                    if (slot != null && slot.OvertimeGameTimer > 0)
                    {
                        cutoffPlayer = false;
                        GameServer.Log("[ETT] 0x{0:x8} has {1:0.00} seconds overtime, deferring turn end.", kvp.Value.SteamIDRemote.AccountID, slot.OvertimeGameTimer);
                    }

                    // In overtime mode, every main-state player gets an overtime coroutine, even
                    // with nothing banked. Zero banked time gives a zero-length wait, after which
                    // RunOvertimeAsync cuts the player off.
                    var coroutine = Coroutine.StartCoroutine(RunOvertimeAsync(kvp.Value.SteamIDRemote, slot != null ? slot.OvertimeGameTimer : 0));
                    if (overtimeCoroutines.ContainsKey(kvp.Key))
                        overtimeCoroutines[kvp.Key] = coroutine;
                    else
                        overtimeCoroutines.Add(kvp.Key, coroutine);
                }

                // Without overtime mode, or with no banked overtime, the player is ordered
                // straight to the finished state.
                if (cutoffPlayer)
                {
                    Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Finished));
                    GameServer.SendMessage(ref message, kvp.Value.SteamIDRemote);

                    GameServer.Log("[ETT] 0x{0:x8} is forced to end their turn now!.", kvp.Value.SteamIDRemote.AccountID);
                }
            }
        }
    }

    IEnumerator RunOvertimeAsync(SteamID steamIDUser, double duration)
    {
        // The overtime deadline is sent only to this player.
        double endTime = Session.Time + duration;
        Message updateMessage = new GameServerUpdateEndTurnTimerMessage(endTime, duration, GameTimerType.Overtime);
        GameServer.SendMessage(ref updateMessage, steamIDUser);

        yield return Coroutine.WaitForSeconds((float)duration);

        // After the wait, the player's connection is found by SteamID. If it is still in the main
        // state, the player is forced to finish and their bank is set to 0. If it is in any other
        // state, the search stops without changes.
        foreach (var kvp in GameServer.GameClientConnections)
        {
            if (kvp.Value.SteamIDRemote != steamIDUser)
                continue;

            Type type;
            try
            {
                type = Type.GetType(kvp.Value.GameClientState);
            }
            catch (Exception e)
            {
                Game.LogException(e);
                continue;
            }

            if (type == typeof(GameClientState_Turn_Main))
            {
                Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Finished));
                GameServer.SendMessage(ref message, kvp.Value.SteamIDRemote);

                GameServer.Log("[ETT] 0x{0:x8} has no more overtime, ending their turn now!.", kvp.Value.SteamIDRemote.AccountID);

                var slot = GetLobbySlot(kvp.Value.SteamIDRemote);
                if (slot != null)
                {
                    // just in case
                    slot.OvertimeGameTimer = 0;
                    GameServer.Session.ReplicateLobbySlot(slot);
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// An invalid SteamID means a local game, so the first human slot stands in. The result is
    /// asserted non-null, yet callers still check it for null.
    /// </summary>
    LobbySlot GetLobbySlot(SteamID steamIDUser)
    {
        LobbySlot slot = null;
        if (steamIDUser.IsValid)
        {
            slot = lobbySlotProvider.GetBySteamID(steamIDUser);
        }
        else
        {
            // local game... just get any human slot
            for (int i = 0; i < lobbySlotProvider.Count; i++)
            {
                if (lobbySlotProvider[i].IsHuman)
                {
                    slot = lobbySlotProvider[i];
                    break;
                }
            }
        }

        GameServer.AssertNotNull(slot);
        return slot;
    }

    private void GameServer_OnGameClientStateChange(object sender, ServerGameClientStateChangeEventArgs e)
    {
        // The handler only handles overtime; it reacts solely to authenticated clients that have
        // just entered the finished state.
        if (!overtimeModeEnabled)
            return;

        Type type;
        try
        {
            type = Type.GetType(e.GameClientConnection.GameClientState);
        }
        catch (Exception exc)
        {
            Game.LogException(exc);
            return;
        }

        if (e.GameClientConnection.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer && type == typeof(GameClientState_Turn_Finished))
        {
            // if endTurnTimerEnd is in the past, overtime should've already run out
            if (overtimeCoroutines.ContainsKey((ulong)e.GameClientConnection.SteamIDRemote) && overtimeCoroutines[(ulong)e.GameClientConnection.SteamIDRemote] != null && !overtimeCoroutines[(ulong)e.GameClientConnection.SteamIDRemote].IsFinished)
            {
                // this player has overtime... take it away based on how long since we hit the endTurnTimer
                // the coroutine should have handled the no overtime case already
                double deltaTime = Session.Time - endTurnTimerEnd;
                if (deltaTime > 0)
                {
                    var lobbySlot = GetLobbySlot(e.GameClientConnection.SteamIDRemote);
                    if (lobbySlot != null)
                    {
                        lobbySlot.OvertimeGameTimer -= deltaTime;

                        if (lobbySlot.OvertimeGameTimer < 0)
                            lobbySlot.OvertimeGameTimer = 0;
                        GameServer.Session.ReplicateLobbySlot(lobbySlot);
                        Game.Log("[ETT] 0x{0:x8} loses {1:0.00} seconds overtime for a total of {2:0.00} seconds.", e.GameClientConnection.SteamIDRemote.AccountID, deltaTime, lobbySlot.OvertimeGameTimer);
                    }
                }
                // Clearing the entry stops Run from driving that coroutine, so the player is not
                // cut off again.
                overtimeCoroutines[(ulong)e.GameClientConnection.SteamIDRemote] = null;
            }
            else if (endTurnTimerEnd > Session.Time)
            {
                // If endTurnTimerEnd is in the future, add up to maxOvertime
                double deltaTime = endTurnTimerEnd - Session.Time;
                if (deltaTime > 0)
                {
                    var lobbySlot = GetLobbySlot(e.GameClientConnection.SteamIDRemote);
                    if (lobbySlot != null && lobbySlot.OvertimeGameTimer < maxOvertime)
                    {
                        lobbySlot.OvertimeGameTimer += deltaTime;
                        if (lobbySlot.OvertimeGameTimer > maxOvertime)
                            lobbySlot.OvertimeGameTimer = maxOvertime;
                        GameServer.Session.ReplicateLobbySlot(lobbySlot);
                        Game.Log("[ETT] 0x{0:x8} gains {1:0.00} seconds overtime for a total of {2:0.00} seconds.", e.GameClientConnection.SteamIDRemote.AccountID, deltaTime, lobbySlot.OvertimeGameTimer);
                    }
                }
            }
        }
    }
}
