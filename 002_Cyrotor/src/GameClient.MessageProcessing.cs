/*
 * Handles the messages the server sends to this game client and applies each one to local state.
 * ProcessMessage switches on the numeric message ID, casts the message to its concrete type and
 * then updates the connection state, queues orders, raises order tickets, changes the state
 * machine, writes downloaded saves, sends diagnostic dumps, tracks players joining and leaving,
 * sets AI control or updates timers. ProcessOrder is a coroutine that runs one order, then
 * acknowledges it to the server by serial and raises its ticket as processed.
 * IsPathInsideDirectory keeps a downloaded save from being written outside its target directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using ICSharpCode.SharpZipLib.BZip2;
using UnityEngine;

/// <summary>
///     Represents the client in the client-server architecture.
/// </summary>
public partial class GameClient : GameInterface, IGameClient
{
    /// <summary>
    /// Each case casts the message with `as` to the type its ID implies. IDs with no case fall
    /// through the switch and are ignored. The message is taken by ref but is never reassigned
    /// here.
    /// </summary>
    protected override void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
    {
        switch ((int) message.ID)
        {
            case (int) GameServerMessageID.InitiateConnectionResponse:
                Log("Got initiate connection response from server.");
                // The connection state moves to ConnectedToServer as soon as this ID arrives,
                // before the message type is checked.
                GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
                var initiateConnectionResponse = message as GameServerInitiateConnectionResponseMessage;
                if (initiateConnectionResponse != null)
                {
                }
                break;

            case (int) GameServerMessageID.AuthTicketResponse:
            {
                var authTicketResponse = message as GameServerAuthTicketResponseMessage;
                Assert(authTicketResponse != null, "[Auth] Invalid message type. Expected GameServerAuthTicketResponseMessage.");
                // A response carrying another server's ID is logged and dropped, and the
                // connection state is left as it was. The log prints 0 for this game when the
                // session has no server ID yet.
                if (authTicketResponse.SteamIDServer != Session.SteamIDServer)
                {
                    LogWarning("[Auth] Received a AuthTicketResponse from another game (myGame=0x{0:x}, otherGame=0x{1:x}). Ignoring...", Session.SteamIDServer != null ? (ulong) Session.SteamIDServer : 0UL, authTicketResponse.SteamIDServer);
                    break;
                }
                switch (authTicketResponse.Response)
                {
                    case EAuthSessionResponse.EAuthSessionResponseOK:
                        Log("[Auth] Received an auth ticket response from server, we're good to go :)");
                        // Only the OK response raises the state to AuthenticatedToServer. Each
                        // listed failure code disconnects with AuthFailure, and any other value
                        // throws.
                        GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
                        break;
                    case EAuthSessionResponse.EAuthSessionResponseUserNotConnectedToSteam:
                    case EAuthSessionResponse.EAuthSessionResponseNoLicenseOrExpired:
                    case EAuthSessionResponse.EAuthSessionResponseVACBanned:
                    case EAuthSessionResponse.EAuthSessionResponseLoggedInElseWhere:
                    case EAuthSessionResponse.EAuthSessionResponseVACCheckTimedOut:
                    case EAuthSessionResponse.EAuthSessionResponseAuthTicketCanceled:
                    case EAuthSessionResponse.EAuthSessionResponseAuthTicketInvalidAlreadyUsed:
                    case EAuthSessionResponse.EAuthSessionResponseAuthTicketInvalid:
                        Diagnostics.LogWarning("[Auth]  Received an auth ticket response from server. It's a failure (error: 0x{0:x4}).",
                            (int) authTicketResponse.Response);
                        this.Disconnect(GameDisconnectionReason.AuthFailure);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;
            }
            case (int) GameServerMessageID.PostOrder:
            {
                var postOrderMessage = message as GameServerPostOrderMessage;
                var order = postOrderMessage.Order;
                global::Game.AssertNotNull(order);
                // Orders pushed by the server are only queued here and are not run while the
                // message is being handled.
                orderQueue.Enqueue(order);
                break;
            }
            case (int) GameServerMessageID.PostOrderResponse:
            {
                var postOrderResponseMessage = message as GameServerPostOrderResponseMessage;
                // This reports the server's verdict on an order this client posted. ProcessOrder
                // raises the same ticket again with Processed once the order has run locally.
                OnTicketRaised(postOrderResponseMessage.Order.TicketNumber, postOrderResponseMessage.Response,
                    postOrderResponseMessage.Order);
                break;
            }
            case (int) GameServerMessageID.PostStateChange:
            {
                var postStateChangeMessage = message as GameServerPostStateChangeMessage;
                try
                {
                    // The type is compared with the current state by simple Name only, so a change
                    // is posted only when the names differ. Two types with the same name in
                    // different namespaces count as the same state.
                    var type = Type.GetType(postStateChangeMessage.AssemblyQualifiedName);
                    if (type.Name != FiniteStateMachine.CurrentState.GetType().Name)
                    {
                        PostStateChange(type);
                    }
                }
                catch
                {
                    throw;
                }
                break;
            }
            case (int) GameServerMessageID.DownloadGameResponse:
                // A hosting client ignores the download response. The early return has the same
                // effect as break because nothing follows the switch.
                if (Session.IsHosting)
                {
                    return;
                }

                var gameSerializationService = Services.GetService<IGameSerializationService>();
                if (gameSerializationService != null)
                {
                    Log("Download game message has been acknowledged by server.");

                    var gameServerDownloadGameResponseMessage = message as GameServerDownloadGameResponseMessage;
                    if (gameServerDownloadGameResponseMessage != null)
                    {
                        if (gameServerDownloadGameResponseMessage.Binary != null)
                        {
                            Log("Download game message has been responded to by server.");

                            var directoryName = string.Empty;
                            var fileName = string.Empty;
                            var extension = string.Empty;

                            var localizationService = Services.GetService<ILocalizationService>();

                            // Each save type picks a directory and a base file name. Every branch
                            // uses the ".sav" extension.
                            switch (gameServerDownloadGameResponseMessage.RequestedSaveType)
                            {
                                case GameClientDownloadGameMessage.SaveType.InitialGameState:
                                    directoryName = Cyrotor.Unity.Framework.Application.TempDirectory;
                                    fileName = "%DownloadSaveFileName";
                                    extension = ".sav";
                                    break;
                                case GameClientDownloadGameMessage.SaveType.LastAutoSave:
                                    directoryName = EndlessSpace2Application.CurrentGameSaveDirectory;
                                    fileName = "AutoSave";
                                    extension = ".sav";
                                    // ProcessIncremental returns a version index that is appended
                                    // after a space. An index of 3, for example, gives the name
                                    // "AutoSave 3".
                                    var versionIndex = gameSerializationService.ProcessIncremental(directoryName, fileName);
                                    fileName = string.Format("{0} {1}", fileName, versionIndex);
                                    break;
                                case GameClientDownloadGameMessage.SaveType.OnUserRequest:
                                    directoryName = EndlessSpace2Application.CurrentGameSaveDirectory;
                                    fileName = gameServerDownloadGameResponseMessage.Title;
                                    extension = ".sav";
                                    break;
                                case GameClientDownloadGameMessage.SaveType.Victory:
                                    directoryName = EndlessSpace2Application.CurrentGameSaveDirectory;
                                    fileName = gameServerDownloadGameResponseMessage.Title;
                                    extension = ".sav";
                                    // A title starting with "%" is treated as a localization key.
                                    // string.Format then fills {0} with the current turn, so "Game
                                    // ended at turn {0}" at turn 42 becomes "Game ended at turn
                                    // 42". The fallback text has no {0}, so formatting leaves it
                                    // unchanged.
                                    if (localizationService != null && fileName.StartsWith("%"))
                                    {
                                        fileName = localizationService.Localize(fileName, "Game ended at turn $Turn");
                                    }
                                    fileName = string.Format(fileName, Game.Turn.ToString());
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }

                            // Any name that still starts with "%" after the branch above, such as
                            // the InitialGameState key, is localized with "QuickSave" as its
                            // fallback.
                            if (localizationService != null && fileName.StartsWith("%"))
                            {
                                fileName = localizationService.Localize(fileName, "QuickSave");
                            }
                            // The extension is appended after Combine. A title containing
                            // separators or ".." can produce a path outside directoryName, and in
                            // that case nothing is written.
                            var path = System.IO.Path.Combine(directoryName, fileName) + extension;
                            if (!IsPathInsideDirectory(path, directoryName))
                            {
                                LogWarning("Game save path '{0}' does not lie within '{1}'. Ignoring...", path, directoryName);
                                break;
                            }
                            // WriteAllBytes overwrites any existing file with the same name. The
                            // descriptor is then read back from the written file and becomes the
                            // service's current save.
                            File.WriteAllBytes(path, gameServerDownloadGameResponseMessage.Binary);
                            Log("Game saved @ '{0}'", path);

                            var gameSaveDescriptor = gameSerializationService.RetrieveGameSaveDescriptor(path);
                            gameSerializationService.GameSaveDescriptor = gameSaveDescriptor;
                        }
                    }
                }
                break;
            case (int) GameServerMessageID.DownloadGameFailure:
                Network.LogError("DownloadGameFailure");
                break;
            case (int) GameServerMessageID.DownloadDumpRequest:
                var dumpRequestMessage = message as GameServerDownloadDumpRequestMessage;
                if (dumpRequestMessage != null)
                {
                    // The requested turn and tag are passed on. The dump file itself is chosen
                    // inside SendDumpFileToServer.
                    SendDumpFileToServer(dumpRequestMessage.Turn, dumpRequestMessage.Tag);
                }
                break;
            case (int) GameServerMessageID.PlayerUpdate:
                var gameServerUpdateMessage = message as GameServerPlayerUpdateMessage;
                if (gameServerUpdateMessage != null)
                {
                    // This variable holds an empire index, with -1 meaning unknown. It is taken
                    // from the player repository once the game is initialized, otherwise from the
                    // lobby slot index, and progress is recorded only for a non-negative index.
                    var turn = -1;
                    if (Game != null && Game.HasBeenInitialized)
                    {
                        ProcessPlayerUpdateMessage(gameServerUpdateMessage);
                        var player = PlayerRepository.Target.GetPlayerBySteamID(gameServerUpdateMessage.SteamIDUser);
                        turn = player != null ? player.Empire.Index : -1;
                    }
                    if (turn == -1)
                    {
                        var slot = Session.GetBySteamID(gameServerUpdateMessage.SteamIDUser);
                        if (slot != null)
                        {
                            turn = slot.Index;
                            Log("Empire index unset. Retrieved #{0} from lobby slot.", turn);
                        }
                        else
                        {
                            LogWarning("Empire index unset. Could not be retrieved from lobbySlot.");
                        }
                    }

                    if (turn >= 0)
                    {
                        // Only the type name part of the assembly-qualified state name is passed
                        // to the progress tracker.
                        Diagnostics.MultiplayerProgress.SetProgress( gameServerUpdateMessage.SteamIDUser, turn, gameServerUpdateMessage.AssemblyQualifiedName.TypeNameFromAssemblyQualifiedName());
                    }
                }
                break;
            case (int) GameServerMessageID.AIExecutionMode:
                var executionModeMessage = message as GameServerAIExecutionModeMessage;
                AssertNotNull(executionModeMessage);

                var playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
                if (playerRepositoryService == null)
                {
                    LogWarning(
                        "Could not process AIExecutionMode message. Client has no IPlayerRepositoryService (probably joining a game in progress).");
                    break;
                }

                // Main gives the empire to AI control, and Background or Disabled take it away.
                // Any other mode leaves the flag unchanged, but game modifiers are still refreshed
                // for every major empire.
                var aiPlayer = playerRepositoryService.GetPlayerByEmpireIndex(executionModeMessage.EmpireIndex);
                if (aiPlayer != null)
                {
                    aiPlayer.AiExecutionMode = executionModeMessage.AIExecutionMode;
                    var majorEmpire = aiPlayer.Empire as MajorEmpire;
                    if (majorEmpire != null)
                    {
                        switch (aiPlayer.AiExecutionMode)
                        {
                            case Cyrotor.AI.Common.AIPlayerExecutionMode.Main:
                                majorEmpire.IsControlledByAI = true;
                                break;
                            case Cyrotor.AI.Common.AIPlayerExecutionMode.Background:
                            case Cyrotor.AI.Common.AIPlayerExecutionMode.Disabled:
                                majorEmpire.IsControlledByAI = false;
                                break;
                        }
                        majorEmpire.UpdateGameModifiers(Game);
                    }
                }
                break;
            case (int) GameServerMessageID.UpdateGlobalTimer:
                var globalTimerMessage = message as GameServerUpdateGlobalTimerMessage;
                AssertNotNull(globalTimerMessage);

                GlobalGameTimer.ProcessUpdateMessage(globalTimerMessage);
                break;
            case (int) GameServerMessageID.UpdateEndTurnTimer:
                var endTurnTimerMessage = message as GameServerUpdateEndTurnTimerMessage;
                AssertNotNull(endTurnTimerMessage);

                // The end-turn service is told the new time only when it is referenced and still
                // alive, which keeps the client's end-turn time in step with the server.
                EndTurnTimer.ProcessUpdateMessage(endTurnTimerMessage);
                //// client/server synchronization
                if (this.endTurnService != null && this.endTurnService.Target != null)
                {
                    this.endTurnService.Target.ChangeEndTurnTime(this.EndTurnTimer);
                }
                break;
        }
    }

    /// <summary>
    /// Raises the connection-state event for subscribers. Nothing happens when no handler is
    /// attached.
    /// </summary>
    protected virtual void OnGameClientConnectionStateChange(GameClientConnectionStateChangeEventArgs e)
    {

        if (GameClientConnectionStateChange != null)
        {
            GameClientConnectionStateChange(this, e);
        }
    }

    protected override void Session_SessionChange(object sender, SessionChangeEventArgs e)
    {
        // The base handler runs first, and only an Owner change is acted on here.
        base.Session_SessionChange(sender, e);

        switch (e.Action)
        {
            case SessionChangeAction.Owner:
                Log("Owner changed, server is dead in the water, disconnecting...");
                // The lobby flag decides the disconnection reason, GameHasEnded when the game is
                // over and HostLeft otherwise.
                if (Session.GetLobbyData<bool>(LobbyData.GameHasEnded))
                {
                    Log("... but the game has ended.");
                    this.Disconnect(GameDisconnectionReason.GameHasEnded);
                }
                else
                {
                    this.Disconnect(GameDisconnectionReason.HostLeft, 256);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A coroutine. Orders are recorded in ordersHistory only outside single-player sessions. A
    /// global::Order runs through the empire at its EmpireIndex, and any other order runs through
    /// the processor registered for its exact runtime type. Yielding the nested enumerator lets the
    /// order finish before the acknowledgement is sent.
    /// </summary>
    private IEnumerator ProcessOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        if (Session.SessionMode != SessionMode.Single)
        {
            ordersHistory.Add(order);
        }

        if (order is global::Order)
        {
            var   empire = Game.Empires[((global::Order) order).EmpireIndex];
            yield return empire.ProcessOrder(order);
        }
        else
        {
            OrderProcessorInfo processor;
            if (orderProcessorInfoByType.TryGetValue(order.GetType(), out processor))
            {
                yield return processor.Process(order);
            }
        }
        // This point is reached even when no processor matched, so an unhandled order is still
        // acknowledged by serial and raised as Processed.
        Message aknowledge = new GameClientPostOrderResponseMessage(order.Serial);
        this.SendMessageToServer(ref aknowledge);

        this.OnTicketRaised(order.TicketNumber, PostOrderResponse.Processed, order);
    }

    /// <summary>
    /// Both paths are made absolute before comparing. A separator is added to the root so that
    /// "C:\Saves" does not match "C:\SavesOld\a.sav". An empty directory means the current
    /// directory, and letter case is ignored.
    /// </summary>
    private static bool IsPathInsideDirectory(string path, string directory)
    {
        var root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
        if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
        {
            root += System.IO.Path.DirectorySeparatorChar;
        }
        var fullPath = System.IO.Path.GetFullPath(path);
        return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    private bool CanExecuteEndTurn()
    {
        // End turn is possible only when a game exists and the state machine is in
        // GameClientState_Turn_Main.
        return Game != null && FiniteStateMachine.CurrentState is GameClientState_Turn_Main;
    }

    /// <summary>
    /// Reads the end-turn dump, compresses it with BZip2 and sends it to the server. Any exception,
    /// including a missing dump, is logged, and a failure message is sent instead, so the server
    /// always gets one reply per request.
    /// </summary>
    private void SendDumpFileToServer(int turn, string tag)
    {
        try
        {
            var gameDiagnosticsService = Services.GetService<IGameDiagnosticsService>();
            Network.Assert(gameDiagnosticsService != null);

            // The dump is looked up by the current game turn padded to three digits followed by
            // the dump's name, so turn 7 gives "007" then "TurnEnded".
            var dumpEndTurnFile = gameDiagnosticsService.RetrieveDumpPath(string.Format("{0:D3}{1}", this.Game.Turn, "TurnEnded"));
            if (string.IsNullOrEmpty(dumpEndTurnFile))
            {
                // Should not happen
                throw new FileNotFoundException();
            }

            var name = System.IO.Path.GetFileName(dumpEndTurnFile);

            var rawBytes = File.ReadAllBytes(dumpEndTurnFile);
            var memoryStream = new MemoryStream();
            // Closing the BZip2 stream completes the compressed data before ToArray reads it.
            // MemoryStream still allows ToArray after it has been closed.
            var stream = new BZip2OutputStream(memoryStream);
            stream.Write(rawBytes, 0, rawBytes.Length);
            stream.Flush();
            stream.Close();

            // The uncompressed length is sent alongside the compressed bytes, which gives the
            // receiver the original size.
            Message message = new GameClientDownloadDumpResponseMessage(name, rawBytes.LongLength, memoryStream.ToArray());
            memoryStream.Close();

            this.SendMessageToServer(ref message);
        }
        catch (Exception ex)
        {
            Network.LogError("Exception raised while sending dump to server: {0}\n{1}.", ex.Message, ex.StackTrace);

            Message message = new GameClientDownloadDumpFailureMessage();

            this.SendMessageToServer(ref message);
        }
    }

    private void ProcessPlayerUpdateMessage(GameServerPlayerUpdateMessage message)
    {
        // Requires a live player repository. ProcessMessage calls this only after the game has
        // been initialized.
        Assert(this.PlayerRepository.IsAlive);
        var playerRepositoryService = this.PlayerRepository.Target;

        switch (message.Action)
        {
            case GameServerPlayerUpdateMessage.PlayerAction.StateUpdate:
                var player = playerRepositoryService.GetPlayerBySteamID(message.SteamIDUser);
                if (player != null)
                {
                    // Only the text before the first comma, which is the type name, is stored as
                    // the client state. The display name changes only when a non-empty name is
                    // sent, and observers are then notified.
                    player.GameClientState = message.AssemblyQualifiedName.Split(new char[] { ',' })[0];
                    if (!string.IsNullOrEmpty(message.Name))
                    {
                        player.LocalizedName = message.Name;
                    }
                    playerRepositoryService.NotifyChange(PlayerRepositoryChangeAction.Change, player);
                }
                break;
            case GameServerPlayerUpdateMessage.PlayerAction.Left:
                var leavingPlayer = playerRepositoryService.GetPlayerBySteamID(message.SteamIDUser);
                if (leavingPlayer != null)
                {
                    // A leaving player's major empire passes to a headless AI player that keeps
                    // the same team. The new player is Local when this client also runs the game
                    // server and Remote otherwise.
                    MajorEmpire majorEmpire = leavingPlayer.Empire as MajorEmpire;
                    if (majorEmpire != null)
                    {
                        majorEmpire.UnbindPlayer(leavingPlayer);
                        majorEmpire.IsControlledByAI = true;
                        majorEmpire.BindPlayer(new Player(majorEmpire)
                        {
                            Type           = PlayerType.Headless,
                            Location       = this.Session.GameServer != null ? PlayerLocation.Local : PlayerLocation.Remote,
                            LocalizedName  = Gui.Localize("%AIPlayerName"),
                            TeamIndex      = leavingPlayer.TeamIndex,
                        });
                    }
                }
                break;
            case GameServerPlayerUpdateMessage.PlayerAction.Joined:
                // player gets informed that player has joined the server if he is the player who joined
                if (message.SteamIDUser == this.SteamIDUser)
                {
                    return;
                }
                var joinedEmpire = this.Game.Empires[message.EmpireIndex] as MajorEmpire;
                AssertNotNull(joinedEmpire);
                if (playerRepositoryService.GetPlayerBySteamID(message.SteamIDUser) != null)
                {
                    Log("[Net] Player 0x{0:x8} is already registered in this game. This warning can be ignored.", message.SteamIDUser.AccountID);
                }

                // The name is taken from the message first, then from the lobby when Steam is
                // running, and otherwise stays as the default localization key.
                string playerName = "%DefaultPlayerName";
                if (!string.IsNullOrEmpty(message.Name))
                {
                    playerName = message.Name;
                }
                else if (SteamAPI.IsSteamRunning)
                {
                    playerName = LobbySlot.FindUsername(this.Session, message.SteamIDUser);
                }
                
                // The previous player is kept so the new graphical remote player inherits its team
                // index.
                Player previousPlayer = joinedEmpire.Player;
                joinedEmpire.UnbindPlayer(joinedEmpire.Player);

                Player joinedPlayer = new Player(joinedEmpire)
                {
                                      Type           = PlayerType.Graphical,
                                      Location       = PlayerLocation.Remote,
                                      LocalizedName  = playerName,
                                      SteamID        = message.SteamIDUser,
                                      TeamIndex      = previousPlayer.TeamIndex,
                };
                joinedEmpire.BindPlayer(joinedPlayer);
                break;
            case GameServerPlayerUpdateMessage.PlayerAction.None:
                // An unset action is only logged, while unknown action values throw.
                Diagnostics.LogError("[GameClient] ProcessPlayerUpdateMessage: PlayerAction is unset.");
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void EndTurnService_EndTurnValidated(object sender, EventArgs e)
    {
        // Once end turn is validated, the client posts a move to GameClientState_Turn_Finished.
        this.PostStateChange(typeof(GameClientState_Turn_Finished));
    }
}
