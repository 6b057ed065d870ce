/*
 * Broadcasts server messages to connected clients, drives order policies for outgoing post-order
 * messages, and manages the Steam game server's lifetime. OnSteamGameServerCreated must run before
 * any broadcast, because it creates the MessageBox and both SendMessageToClients overloads do
 * nothing while it is null. For message ID 1101, the policy is resolved from the type name of the
 * state machine's current state, and the policy can send, log, drop, queue or fail the message.
 * Disconnect sends the leave message before removing remote users and shutting Steam down.
 * GameService_GameChange and Update hook lobby and victory events to the game lifecycle and
 * advance save coroutines and timers each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    public EndTurnServerGameTimer EndTurnGameTimer
    {
        get;
        set;
    }

    public GlobalServerGameTimer GlobalGameTimer
    {
        get;
        set;
    }

    /// <summary>
    /// True while any client order is still queued or a single order is being processed.
    /// PendingOrders must be assigned before this is read.
    /// </summary>
    public bool HasPendingOrders
    {
        get
        {
            if (this.PendingOrders.Count > 0)
            {
                return true;
            }
            return this.PendingOrder != null;
        }
    }

    /// <summary>
    /// Both Public and Protected sessions count as public. Every other session mode returns false.
    /// </summary>
    public bool IsPublic
    {
        get
        {
            return (base.Session.SessionMode == SessionMode.Public ? true : base.Session.SessionMode == SessionMode.Protected);
        }
    }

    public bool GameInProgress
    {
        get
        {
            return this.gameInProgress;
        }
        set
        {
            // The setter also writes the flag into the session's lobby data so the lobby reflects
            // it. The getter reads only the local field.
            this.gameInProgress = value;
            base.Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.GameInProgress, value);
        }
    }

    /// <summary>
    /// Keyed by the user's SteamID as a ulong, which is why Disconnect can compare keys with
    /// base.SteamIDUser.
    /// </summary>
    public Dictionary<ulong, GameClientConnection> GameClientConnections
    {
        get;
        private set;
    }

    private Queue<GameClientPostOrderMessage> PendingOrders
    {
        get;
        set;
    }

    private Cyrotor.Unity.Game.Orders.Order PendingOrder
    {
        get;
        set;
    }

    private Cyrotor.WeakReference<IOrderPolicyService> OrderPolicyService
    {
        get;
        set;
    }

    /// <summary>
    /// Policy-aware broadcast. For messages with ID 1101, the order policy can stop or postpone the
    /// send. With ignorePendingConnection true, clients flagged as pending are also left out.
    /// </summary>
    public void SendMessageToClients(ref Message message, bool ignorePendingConnection)
    {
        if (this.MessageBox != null)
        {
            SteamID[] steamIDArray = new SteamID[this.GameClientConnections.Count];
            if (message.ID == 1101)
            {
                // The message is read as a GameServerPostOrderMessage so its Order can be checked
                // against the client policy chain.
                GameServerPostOrderMessage value = message as GameServerPostOrderMessage;
                GameServerState currentState = base.FiniteStateMachine.CurrentState as GameServerState;
                Cyrotor.Unity.Game.Orders.OrderPolicy orderPolicy = new Cyrotor.Unity.Game.Orders.OrderPolicy();
                // If the policy service is gone or no policy resolves, the message is sent as
                // normal.
                if (this.OrderPolicyService.IsAlive)
                {
                    Type type = currentState.GetType();
                    if (this.OrderPolicyService.Target.TryResolveOrderPolicy(value.Order, (StaticString)type.ToString(), OrderPolicyChainType.Client, out orderPolicy))
                    {
                        // Pass, Log and Unset fall through to the send. Throw reports the order's
                        // ticket as an Exception response and drops the message. Block drops it
                        // silently. Delay stores it with the same ignorePendingConnection flag to
                        // be sent later.
                        switch (orderPolicy)
                        {
                            case OrderPolicy.Pass:
                                break;
                            case OrderPolicy.Log:
                                Diagnostics.Log("[OrderPolicy.Log] Send '{0}' @ '{1}'.", new object[] { value.Order.GetType(), type.ToString() });
                                break;
                            case OrderPolicy.Throw:
                                this.OnTicketRaised(value.Order.TicketNumber, PostOrderResponse.Exception, value.Order);
                                return;
                            case OrderPolicy.Block:
                                return;
                            case OrderPolicy.Delay:
                                this.messageToClientsQueue.Enqueue(new GameServer.QueuedMessageToClients(message, ignorePendingConnection));
                                return;
                            case OrderPolicy.Unset:
                                Diagnostics.LogError(string.Concat(new object[] { "OrderPolicy.Unset for order '", value.Order.GetType(), "' @ '", type.ToString(), "'." }));
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            // addedCount counts only the clients actually added. Slots left for skipped connections keep
            // their default value.
            int addedCount = 0;
            foreach (KeyValuePair<ulong, GameClientConnection> gameClientConnection in this.GameClientConnections)
            {
                GameClientConnectionState gameClientConnectionState = gameClientConnection.Value.GameClientConnectionState;
                if (gameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
                {
                    continue;
                }
                // A live client is included when pending connections are not being ignored or it
                // lacks the PendingConnection flag. With ignorePendingConnection true, a client
                // flagged PendingConnection gets nothing.
                if ((!ignorePendingConnection || (gameClientConnection.Value.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) == GameClientConnectionFlags.None))
                {
                    int slotIndex = addedCount;
                    addedCount = slotIndex + 1;
                    steamIDArray[slotIndex] = gameClientConnection.Value.SteamIDRemote;
                }
            }
            // The array may end with default entries. For example, with three connections and one
            // disconnected, it holds two IDs and one default slot.
            this.MessageBox.SendMessage(ref message, steamIDArray);
        }
    }

    /// <summary>
    /// Validates an OrderWarnQuestCompetitors and stops at the first failed check, logging a
    /// warning and returning false. The checks run in this order: the quest service exists, the
    /// quest instance has an executable, EmpireIndexes is non-empty, the game service exists, and
    /// every index lies in [0, EmpiresCount). For example, with 4 empires, index 4 or -1 is
    /// rejected.
    /// </summary>
    private bool WarnQuestCompetitorsPreprocessor(OrderWarnQuestCompetitors order)
    {
        IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
        if (questRepositoryService == null)
        {
            global::Game.LogWarning("Order preprocessor failed because the IQuestRepositoryService is not accessible.", new object[0]);
            return false;
        }
        if (questRepositoryService.GetQuestExecutable(order.QuestInstanceId) == null)
        {
            global::Game.LogWarning("Order preprocessor failed because QuestExecutable with quest instance id {0} does not exist.", new object[] { order.QuestInstanceId });
            return false;
        }
        if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
        {
            global::Game.LogWarning("Order preprocessor failed because there are no empire indexes", new object[0]);
            return false;
        }
        Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
        if (gameService == null)
        {
            global::Game.LogWarning("Order preprocessor failed because the game service is not available", new object[0]);
            return false;
        }
        global::Game game = gameService.Game as global::Game;
        global::Game.AssertNotNull(game);
        for (int i = 0; i < order.EmpireIndexes.Length; i++)
        {
            if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= game.EmpiresCount)
            {
                global::Game.LogWarning("Order preprocessor failed because an empire index is invalid", new object[0]);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Public entry point that simply forwards to PostStateChange with the same parameters.
    /// </summary>
    public void RequestStateChange(Type type, params object[] parameters)
    {
        this.PostStateChange(type, parameters);
    }

    /// <summary>
    /// Unfiltered broadcast with no order policy check and no pending-connection filter. Every
    /// connection not in DisconnectedFromServer receives the message. Disconnect uses this overload
    /// for the leave message.
    /// </summary>
    public void SendMessageToClients(ref Message message)
    {
        if (this.MessageBox != null)
        {
            SteamID[] steamIDArray = new SteamID[this.GameClientConnections.Count];
            int addedCount = 0;
            foreach (KeyValuePair<ulong, GameClientConnection> gameClientConnection in this.GameClientConnections)
            {
                GameClientConnectionState gameClientConnectionState = gameClientConnection.Value.GameClientConnectionState;
                if (gameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
                {
                    continue;
                }
                int slotIndex = addedCount;
                addedCount = slotIndex + 1;
                steamIDArray[slotIndex] = gameClientConnection.Value.SteamIDRemote;
            }
            this.MessageBox.SendMessage(ref message, steamIDArray);
        }
    }

    /// <summary>
    /// Sets up networking: a SteamNetworkingProxy over the game server networking interface and a
    /// MessageBox over that proxy. It then resolves the Steam server, synchronization and AI
    /// services, asserts each is alive, and subscribes this server's handlers to their events.
    /// </summary>
    public void OnSteamGameServerCreated()
    {
        this.steamGameServer = SteamAPI.SteamGameServer;
        this.steamNetworkingProxy = new SteamNetworkingProxy(SteamAPI.SteamGameServerNetworking, true);
        this.MessageBox = new Cyrotor.Unity.Messaging.MessageBox(this.steamNetworkingProxy);
        this.steamServerService = Services.GetServiceWeakRef<ISteamServerService>();
        GameServer.Assert(this.steamServerService.IsAlive && this.steamServerService.Target != null);
        this.steamServerService.Target.ServerP2PSessionRequest += new EventHandler<P2PSessionRequestEventArgs>(this.ISteamServersService_P2PSessionRequest);
        this.steamServerService.Target.ServerP2PSessionConnectFail += new EventHandler<P2PSessionConnectFailEventArgs>(this.ISteamServersService_P2PSessionConnectFail);
        this.steamServerService.Target.ValidateAuthTicketResponse += new EventHandler<ValidateAuthTicketResponseEventArgs>(this.ISteamServersService_ValidateAuthTicketResponse);
        this.steamServerService.Target.ServerSteamServerConnectFailure += new EventHandler<SteamServerConnectFailureEventArgs>(this.ISteamServersService_SteamServerConnectFailure);
        this.synchronizationService = Services.GetServiceWeakRef<ISynchronizationService>();
        GameServer.Assert(this.synchronizationService.IsAlive && this.synchronizationService.Target != null);
        this.synchronizationService.Target.SynchronizationStateChanged += new EventHandler<SynchronizationStateChangedArgs>(this.ISynchronizationService_SynchronizationStateChanged);
        // Both timer properties must already be assigned, because Initialize is called on them
        // without a null check.
        this.GlobalGameTimer.Initialize();
        this.EndTurnGameTimer.Initialize();
        this.aiService = Services.GetServiceWeakRef<IAIService>();
        Assert(aiService.IsAlive && aiService.Target != null);
        this.aiService.Target.AIPlayerExecutionModeChanged += new EventHandler<AIPlayerExecutionModeChangedEventArgs>(AIService_AIPlayerExecutionModeChanged);
    }

    /// <summary>
    /// If the Steam game server was never stored, Steam is still shut down, but the leave message,
    /// user removal and lobby reset are all skipped.
    /// </summary>
    public void Disconnect()
    {
        Cyrotor.Unity.Messaging.Message message;
        if (this.steamGameServer == null)
        {
            GameServer.Log("SteamGameServer is null. Forcing shutdown anyway...", new object[0]);
            SteamGameServer.Shutdown();
            return;
        }
        GameServer.Log("Disconnecting...", new object[0]);
        if (this.MessageBox != null)
        {
            message = new GameServerLeaveMessage();
            this.SendMessageToClients(ref message);
            GameServer.Log("Leave message sent.", new object[0]);
        }
        // The host's own connection is skipped, so the host is never removed with HostLeft.
        foreach (KeyValuePair<ulong, GameClientConnection> gameClientConnection in this.GameClientConnections)
        {
            if (gameClientConnection.Key == (ulong)base.SteamIDUser)
            {
                continue;
            }
            // Connections that are connected or anywhere in the connect and authentication process
            // are removed with HostLeft. Failed, timed-out and already disconnected ones need
            // nothing. Any other state throws.
            switch (gameClientConnection.Value.GameClientConnectionState)
            {
                case GameClientConnectionState.ConnectedToServer:
                case GameClientConnectionState.ConnectingToServer:
                case GameClientConnectionState.AuthenticatingToServer:
                case GameClientConnectionState.AuthenticatedToServer:
                case GameClientConnectionState.AuthenticationHasFailed:
                {
                    this.RemoveUserFromServer(gameClientConnection.Key, GameDisconnectionReason.HostLeft);
                    break;
                }
                case GameClientConnectionState.ConnectionToServerHasFailed:
                case GameClientConnectionState.ConnectionToServerHasTimedOut:
                case GameClientConnectionState.DisconnectedFromServer:
                {
                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
        // Cleared only after the loop, since the dictionary is being enumerated above.
        this.GameClientConnections.Clear();
        GameServer.Log("Logging of SteamGameServer...", new object[0]);
        // Heartbeats are stopped and the server logs off before Shutdown. The field is then nulled
        // so a later Disconnect takes the early path.
        this.steamGameServer.EnableHeartbeats(false);
        this.steamGameServer.LogOff();
        GameServer.Log("Shutting down SteamGameServer...", new object[0]);
        SteamGameServer.Shutdown();
        this.steamGameServer = null;
        // Resets the lobby's game server entry to zeros and SteamID.Zero so the lobby no longer
        // points at the server that was just shut down.
        if (base.Session.SteamIDLobby != null && base.Session.SteamIDLobby.IsValid)
        {
            ISteamMatchMakingService service = Services.GetService<ISteamMatchMakingService>();
            service.SteamMatchMaking.SetLobbyGameServer(base.Session.SteamIDLobby, 0, 0, SteamID.Zero);
        }
        GameServer.Log("Disconnected!", new object[0]);
    }

    protected override void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        base.GameService_GameChange(sender, e);
        switch (e.Action)
        {
            // Lobby data changes are watched only in multiplayer sessions. The player repository
            // and victory services are resolved here, and the victory handler is attached.
            case GameChangeAction.GameCreated:
                if (base.Session.SessionMode != SessionMode.Single)
                {
                    base.Session.LobbyDataChange += new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
                }
                this.playerRepositoryService = Services.GetServiceWeakRef<IPlayerRepositoryService>();
                GameServer.Assert(this.playerRepositoryService.IsAlive && this.playerRepositoryService.Target != null);
                this.victoryManagementService = Services.GetServiceWeakRef<IVictoryManagementService>();
                GameServer.Assert(this.victoryManagementService != null && this.victoryManagementService.Target != null);
                this.victoryManagementService.Target.VictoryConditionRaised += new EventHandler<VictoryConditionRaisedEventArgs>(this.IVictoryManagementService_VictoryConditionRaised);
                break;
            // The lobby handler is removed whenever a session exists, whatever the mode. The
            // victory service reference is nulled after unsubscribing, so a later destroy or reset
            // skips that step.
            case GameChangeAction.GameDestroyed:
            case GameChangeAction.Resetting:
                if (base.Session != null)
                {
                    base.Session.LobbyDataChange -= new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
                }
                if (this.victoryManagementService != null && this.victoryManagementService.Target != null)
                {
                    this.victoryManagementService.Target.VictoryConditionRaised -= new EventHandler<VictoryConditionRaisedEventArgs>(this.IVictoryManagementService_VictoryConditionRaised);
                    this.victoryManagementService = null;
                }
                break;
            // Any other game change action throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Does not use the client broadcast. The message goes to PushMessage on the server's own
    /// MessageBox, tagged with the host user's SteamID, and nothing happens while the MessageBox is
    /// null.
    /// </summary>
    public override void SendMessageToServer(ref Message message)
    {
        if (this.MessageBox != null)
        {
            this.MessageBox.PushMessage(ref message, base.SteamIDUser);
        }
    }

    /// <summary>
    /// With forceUnregister, the existing IServerEncounterRepositoryService registration is removed
    /// first and then this server is registered again.
    /// </summary>
    internal void RegisterAncillaries(bool forceUnregister = false)
    {
        if (forceUnregister)
        {
            this.UnregisterAncillaries();
        }
        Services.AddService<IServerEncounterRepositoryService>(this);
    }

    internal void UnregisterAncillaries()
    {
        Services.RemoveService<IServerEncounterRepositoryService>();
    }

    /// <summary>
    /// Only the head save coroutine advances, one Run per frame. Once it finishes it is dequeued,
    /// and the next one starts on the following Update. Each timer runs only when assigned.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (this.saveGameCoroutineQueue.Count > 0)
        {
            this.saveGameCoroutineQueue.Peek().Run();
            if (this.saveGameCoroutineQueue.Peek().IsFinished)
            {
                this.saveGameCoroutineQueue.Dequeue();
            }
        }
        if (this.EndTurnGameTimer != null)
        {
            this.EndTurnGameTimer.Run();
        }
        if (this.GlobalGameTimer != null)
        {
            this.GlobalGameTimer.Run();
        }
    }
}
