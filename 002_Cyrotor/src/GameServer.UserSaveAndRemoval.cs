    /*
     * Manages a user's time on the game server: saving the game on a user's demand, removing
     * users, and reacting to Steam callbacks for P2P sessions, server connection loss and auth
     * ticket validation. Per-user handlers look up the GameClientConnection keyed by the 64-bit
     * Steam ID in GameClientConnections and change its GameClientConnectionState.
     * RemoveUserFromServer is the shared exit path, and the state a caller sets just before
     * calling it decides whether the Steam auth session is ended. AI execution mode changes are
     * broadcast to all clients, and a victory marks the lobby as ended.
     */
    using Cyrotor.Unity.Game;
    using Cyrotor;
    using Cyrotor.AI;
    using Cyrotor.AI.Common;
    using Cyrotor.Interop.Steamworks;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Game.Orders;
    using Cyrotor.Unity.Gui;
    using Cyrotor.Unity.Localization;
    using Cyrotor.Unity.Messaging;
    using Cyrotor.Unity.Networking;
    using Cyrotor.Unity.Runtime;
    using Cyrotor.Unity.Session;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Steam;
    using Cyrotor.Unity.View;
    using Cyrotor.Xml;
    using Cyrotor.Xml.Serialization;
    using ICSharpCode.SharpZipLib.BZip2;
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
    {
        /// <summary>
        /// Coroutine that saves to a per-user temporary file, e.g. TempSave-&lt;user id&gt;.sav,
        /// and waits frame by frame for the success callback. On success the requesting user
        /// receives a download response built from the serialization service's GameSaveDescriptor.
        /// On a reported exception that user receives a failure message instead.
        /// </summary>
        private IEnumerator SaveGameOnUserDemandAsync(string title, SteamID steamIDUser)
        {
            IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();

            bool saveDone = false;

            Exception exceptionRaised = null;

            string tmpFile = string.Format("{0}-{1}{2}", "TempSave", steamIDUser, ".sav");

            gameSerializationService.SaveGame(title, tmpFile, GameSaveOptions.SaveInTempFolder, delegate { saveDone = true; }, delegate(Exception e) { exceptionRaised = e; });

            // If SaveGame finishes synchronously, the loop is skipped and the response goes out at
            // once. The error check runs only after a yield, so an error reported synchronously is
            // handled one frame later.
            while (saveDone == false)
            {
                yield return null;
                if (exceptionRaised != null)
                {
                    global::Game.LogError("An exception was raised when saving a game.");
                    global::Game.LogException(exceptionRaised);
                    Gui.GuiService.ShowErrorMessageWithG2GButton(Gui.Localize("%WarningSaveTestFailedDescription") + "\n\n\n" + exceptionRaised.Message, true);
                    // Clears the GUI saving flag and notifies only the requesting user before
                    // ending the coroutine without a response.
                    Gui.GuiGameWindowService.IsSaving = false;
                    Message failureMessage = new GameServerDownloadGameFailureMessage();
                    SendMessage(ref failureMessage, steamIDUser);
                    yield break;
                }
            }

            Message response = new GameServerDownloadGameResponseMessage(gameSerializationService.GameSaveDescriptor, GameClientDownloadGameMessage.SaveType.OnUserRequest, title);
            SendMessage(ref response, steamIDUser);
            Diagnostics.Log("[Net] Download Game Request from {0} has been responded to (queued-mode).", steamIDUser);
        }

        /// <summary>
        /// Overload for raw 64-bit IDs; wraps the value in a SteamID.
        /// </summary>
        private void RemoveUserFromServer(ulong steamIDUser, GameDisconnectionReason reason = GameDisconnectionReason.Default)
        {
            RemoveUserFromServer(new SteamID(steamIDUser), reason);
        }

        /// <summary>
        /// Ends the auth session when one is held, closes P2P, marks the connection disconnected
        /// and, once the game is initialized, announces the departure. The entry stays in
        /// GameClientConnections; only its state and flags change.
        /// </summary>
        private void RemoveUserFromServer(SteamID steamIDUser, GameDisconnectionReason reason = GameDisconnectionReason.Default)
        {
            GameClientConnection gcc;

            if (GameClientConnections.TryGetValue((ulong)steamIDUser, out gcc) == false)
            {
                GameServer.LogWarning("Cannot remove user 0x{0:x} from server. It has no connection.", steamIDUser);
                return;
            }

            // A user who is already disconnected returns silently, so a second removal for the
            // same user does nothing.
            if (gcc.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
            {
                return;
            }

            GameServer.Log("Removing user 0x{0:x} from server (reason={1})...", steamIDUser, reason);

            // Only these two states end the auth session. P2PSessionConnectFail sets
            // ConnectionToServerHasFailed and reaches this step; the auth handler's
            // ConnectedToServer and AuthenticationHasFailed states skip it.
            if (gcc.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer ||
                gcc.GameClientConnectionState == GameClientConnectionState.ConnectionToServerHasFailed)
            {
                Log("[Auth] Ending auth session for user 0x{0:x}...", steamIDUser);
                SteamAPI.SteamGameServer.EndAuthSession((ulong)steamIDUser);
            }

            Log("Closing P2P session for user 0x{0:x}...", steamIDUser);
            this.steamNetworkingProxy.CloseP2PSessionWithUser(steamIDUser);

            // The state is set before the broadcast, so any later call for this user stops at the
            // check above.
            gcc.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;

            // The XOR clears the bit only because the check guarantees it is set. Without the
            // check it would toggle the bit on.
            if ((gcc.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) == GameClientConnectionFlags.PendingConnection)
            {
                gcc.GameClientConnectionFlags ^= GameClientConnectionFlags.PendingConnection;
            }

            // The player-left notice needs an initialized game. The chat line also needs a player
            // with this Steam ID and a live chat service.
            if (this.Game != null && this.Game.HasBeenInitialized == true)
            {
                Message message = new GameServerPlayerUpdateMessage(steamIDUser, typeof(GameClientState_DisconnectedFromServer).AssemblyQualifiedName,
                    GameServerPlayerUpdateMessage.PlayerAction.Left);
                this.SendMessageToClients(ref message);
                Player player = this.playerRepositoryService.Target.GetPlayerBySteamID(steamIDUser);

                if (player != null && this.chatClientService.IsAlive)
                {
                    string bodyText = Gui.Localize("%PlayerLeftChatMessage", player.LocalizedName);
                    this.chatClientService.Target.PostMessage(new ChatMessage(bodyText, ChatMessageOption.TypeSystem));
                }
            }

            Log("User 0x{0:x} removed from server.", steamIDUser, reason);
        }

        /// <summary>
        /// Accepts every incoming P2P session request, using the remote ID from the callback.
        /// </summary>
        void ISteamServersService_P2PSessionRequest(object sender, Cyrotor.Unity.Steam.P2PSessionRequestEventArgs e)
        {
            Log("Accepting P2P session request from 0x{0:x}.", e.Message.m_steamIDRemote);

            SteamAPI.SteamGameServerNetworking.AcceptP2PSessionWithUser(e.Message.m_steamIDRemote);
        }

        /// <summary>
        /// Unknown or already disconnected users are ignored. The failed state is set before
        /// removal so that RemoveUserFromServer also ends the auth session.
        /// </summary>
        void ISteamServersService_P2PSessionConnectFail(object sender, Cyrotor.Unity.Steam.P2PSessionConnectFailEventArgs e)
        {
            LogWarning("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", e.Message.m_steamIDRemote, e.Message.m_eP2PSessionError);

            GameClientConnection gcc;

            if (GameClientConnections.TryGetValue(e.Message.m_steamIDRemote, out gcc) == false)
            {
                LogWarning("GameClient 0x{0:x} has no connection.", e.Message.m_steamIDRemote);
                return;
            }
            if (gcc.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
                return;

            gcc.GameClientConnectionState = GameClientConnectionState.ConnectionToServerHasFailed;

            RemoveUserFromServer(e.Message.m_steamIDRemote, GameDisconnectionReason.P2PFailure);
        }

        /// <summary>
        /// Losing the Steam servers drops everything: the session's game client is disconnected
        /// first, with the Steam result code, and then the server disconnects itself.
        /// </summary>
        void ISteamServersService_SteamServerConnectFailure(object sender, Cyrotor.Unity.Steam.SteamServerConnectFailureEventArgs e)
        {
            Log("ISteamServersService_SteamSererConnectFailure 0x{0:x4}", (int)e.Message.m_eResult);

            ((GameClient)(this.Session.GameClient)).Disconnect(GameDisconnectionReason.SteamServerFailure, (int)e.Message.m_eResult);

            Disconnect();
        }

        /// <summary>
        /// Maps Steam's ticket verdict onto the connection state, then replies to that user with
        /// the verdict and the session's server ID. A user with no connection entry gets no reply.
        /// </summary>
        void ISteamServersService_ValidateAuthTicketResponse(object sender, Cyrotor.Unity.Steam.ValidateAuthTicketResponseEventArgs e)
        {
            GameClientConnection gcc;

            if (GameClientConnections.TryGetValue(e.Message.m_SteamID, out gcc) == false)
            {
                LogError("[Auth] GameClient 0x{0:x16} has no connection.", e.Message.m_SteamID);
                return;
            }

            switch (e.Message.m_eAuthSessionResponse)
            {
                case EAuthSessionResponse.OK:
                    Log("[Auth] ValidateAuthTicketResponse OK for member 0x{1:x16}", (int)e.Message.m_eAuthSessionResponse, e.Message.m_SteamID);
                    gcc.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
                    break;

                // A canceled ticket counts as the client leaving. The reset to ConnectedToServer
                // makes the removal skip EndAuthSession.
                case EAuthSessionResponse.AuthTicketCanceled:
                    Log("[Auth] ValidateAuthTicketResponse Canceled for member 0x{1:x16}", (int)e.Message.m_eAuthSessionResponse, e.Message.m_SteamID);
                    gcc.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
                    RemoveUserFromServer(e.Message.m_SteamID, GameDisconnectionReason.ClientLeft);
                    break;

                // Each listed failure removes the user with reason AuthFailure.
                // AuthenticationHasFailed is not a state for which the removal ends the auth
                // session.
                case EAuthSessionResponse.UserNotConnectedToSteam:
                case EAuthSessionResponse.NoLicenseOrExpired:
                case EAuthSessionResponse.VACBanned:
                case EAuthSessionResponse.LoggedInElseWhere:
                case EAuthSessionResponse.VACCheckTimedOut:
                case EAuthSessionResponse.AuthTicketInvalidAlreadyUsed:
                case EAuthSessionResponse.AuthTicketInvalid:
                    Log("[Auth] ValidateAuthTicketResponse Error 0x{0:x4} for member 0x{1:x16}", (int)e.Message.m_eAuthSessionResponse, e.Message.m_SteamID);
                    gcc.GameClientConnectionState = GameClientConnectionState.AuthenticationHasFailed;
                    RemoveUserFromServer(e.Message.m_SteamID, GameDisconnectionReason.AuthFailure);
                    break;

                // Any other value throws, so no reply is sent for it.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The reply goes out for OK, canceled and failed verdicts alike. In the last two cases
            // it follows the user's removal above.
            Message message = new GameServerAuthTicketResponseMessage(this.Session.SteamIDServer, e.Message.m_eAuthSessionResponse);
            this.SendMessage(ref message, new SteamID(e.Message.m_SteamID));
        }

        void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
        {
        }

        /// <summary>
        /// Broadcasts each AI mode change to all clients as the empire index and the new mode.
        /// </summary>
        void AIService_AIPlayerExecutionModeChanged(object sender, AIPlayerExecutionModeChangedEventArgs e)
        {
            Message message = new GameServerAIExecutionModeMessage(e.PlayerEmpireIndex, e.NewExecutionMode);
            this.SendMessageToClients(ref message);
        }

        /// <summary>
        /// Marks the lobby as ended when a victory condition is raised, provided a session exists.
        /// </summary>
        void IVictoryManagementService_VictoryConditionRaised(object sender, VictoryConditionRaisedEventArgs e)
        {
            if (this.Session != null)
            {
                this.Session.SetLobbyData(LobbyData.GameHasEnded, true);
            }
        }

        /// <summary>
        /// Value type that keeps a message and its IgnorePendingConnection flag together.
        /// </summary>
        private struct QueuedMessageToClients
        {
            public QueuedMessageToClients(Message message, bool ignorePendingConnection)
            {
                this.Message = message;
                this.IgnorePendingConnection = ignorePendingConnection;
            }

            public Message Message;

            public bool IgnorePendingConnection;
        }
    }
