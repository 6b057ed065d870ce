/*
 * Drives the client side of the connection to the game server and runs queued orders one at a
 * time. Connect takes the server id from the session, or uses the local user when hosting. When
 * hosting it also links the message box to the in-process server's pipe, then sends an
 * initiate-connection message and moves to ConnectingToServer. Authentify proceeds only once
 * ConnectedToServer: it sends a Steam auth ticket and moves to AuthenticatingToServer.
 * ProcessOrders is called repeatedly and either starts one dequeued order as a coroutine according
 * to its resolved policy or advances the running one.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class GameClient : GameInterface, IGameClient
{
    internal void Connect()
    {
        // Reset to Zero first so that an id from an earlier session is not kept when the current
        // session has no valid server id.
        this.SteamIDServer = SteamID.Zero;
        if ((this.Session.SteamIDServer != null) && this.Session.SteamIDServer.IsValid)
        {
            this.SteamIDServer = this.Session.SteamIDServer;
        }
        switch (this.GameClientConnectionState)
        {
            // Already connected: the server id above is still refreshed, but no message is sent
            // and the state is unchanged.
            case GameClientConnectionState.ConnectedToServer:
                break;

            // Already connecting: the initiate message is sent again and the state stays
            // ConnectingToServer.
            case GameClientConnectionState.ConnectingToServer:
            {
                Message message = new GameClientInitiateConnectionMessage();
                this.SendMessageToServer(ref message);
                break;
            }
            case GameClientConnectionState.ConnectionToServerHasFailed:
            case GameClientConnectionState.ConnectionToServerHasTimedOut:
            case GameClientConnectionState.DisconnectedFromServer:
            case GameClientConnectionState.ConnectingToServerRetry:
            {
                // When hosting, the server id becomes the local user and the client's message box
                // is connected straight to the server object's message pipe.
                if (this.Session.IsHosting)
                {
                    this.SteamIDServer = this.SteamIDUser;
                    GameServer gameServer = this.Session.GameServer as GameServer;
                    if (gameServer == null)
                    {
                        Diagnostics.LogError("The game server is null.", new object[0]);
                        this.GameClientConnectionState = GameClientConnectionState.ConnectionToServerHasFailed;
                        break;
                    }
                    // The server exists but has no message box yet, so no message is sent and the
                    // state becomes ConnectingToServerRetry, which a later Connect call handles
                    // again.
                    if (gameServer.MessageBox == null)
                    {
                        this.GameClientConnectionState = GameClientConnectionState.ConnectingToServerRetry;
                        break;
                    }
                    this.MessageBox.Connect(this.SteamIDUser, gameServer.MessageBox.MessagePipe);
                }
                // For a remote server this goes to the id copied from the session, or to Zero if
                // the session had none.
                Message initiateConnectionMessage = new GameClientInitiateConnectionMessage();
                this.SendMessageToServer(ref initiateConnectionMessage);
                this.GameClientConnectionState = GameClientConnectionState.ConnectingToServer;
                break;
            }
            default:
                // Authentication states are not listed here, so calling Connect while
                // authenticating or authenticated throws.
                throw new ArgumentOutOfRangeException(this.GameClientConnectionState.ToString());
        }
    }

    internal void Authentify()
    {
        // Only ConnectedToServer proceeds; ConnectingToServerRetry is not listed among the logged
        // states, so it falls to the default and throws.
        switch (this.GameClientConnectionState)
        {
            case GameClientConnectionState.ConnectingToServer:
            case GameClientConnectionState.ConnectionToServerHasFailed:
            case GameClientConnectionState.ConnectionToServerHasTimedOut:
            case GameClientConnectionState.AuthenticatingToServer:
            case GameClientConnectionState.AuthenticatedToServer:
            case GameClientConnectionState.AuthenticationHasFailed:
            case GameClientConnectionState.DisconnectedFromServer:
                LogError("[Auth]  Wrong state to authentify.", new object[0]);
                break;

            case GameClientConnectionState.ConnectedToServer:
            {
                // The buffer holds up to 1024 bytes. pcbTicket receives the ticket's real length,
                // and only that many bytes are meaningful in the buffer passed to the message.
                byte[] buffer = new byte[0x400];
                uint pcbTicket = 0;
                Cyrotor.Interop.Steamworks.SteamUser steamUser = SteamAPI.SteamUser;
                // The returned handle is kept in authTicketHandle.
                this.authTicketHandle = steamUser.GetAuthSessionTicket(ref buffer, (uint) buffer.Length, ref pcbTicket);
                Diagnostics.Log("[Auth] TicketHandle={2}, TicketLength = {0}, Ticket={1}", new object[] { pcbTicket, GameClientState_Authentication.TicketToString(buffer, pcbTicket), this.authTicketHandle });
                Message message = new GameClientAuthTicketMessage(buffer, pcbTicket);
                this.SendMessageToServer(ref message);
                this.GameClientConnectionState = GameClientConnectionState.AuthenticatingToServer;
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                // Disconnect runs with reason ClientLeft before any event handler is detached.
                this.Disconnect(GameDisconnectionReason.ClientLeft, 0, null, null);
                // Handlers are detached only while the referenced service is still alive, and the
                // field is cleared only in that case.
                if ((this.clientService != null) && this.clientService.IsAlive)
                {
                    this.clientService.Target.ClientP2PSessionRequest -= new EventHandler<P2PSessionRequestEventArgs>(this.ISteamClientService_P2PSessionRequest);
                    this.clientService.Target.ClientP2PSessionConnectFail -= new EventHandler<P2PSessionConnectFailEventArgs>(this.ISteamClientService_P2PSessionConnectFail);
                    this.clientService = null;
                }
                if ((this.endTurnService != null) && this.endTurnService.IsAlive)
                {
                    this.endTurnService.Target.EndTurnValidated -= new EventHandler(this.EndTurnService_EndTurnValidated);
                    this.endTurnService.Target.UnregisterCanExecuteValidator(new Func<bool>(this.CanExecuteEndTurn));
                    this.endTurnService = null;
                }
                if (this.Session != null)
                {
                    this.Session.LobbyDataChange -= new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDatachange);
                }
                IGameService gameService = Services.GetService<IGameService>();
                if (gameService != null)
                {
                    gameService.ReleaseGame();
                }
                this.PlayerRepository = null;
            }
            // The flag is set whether or not disposing is true, so the managed cleanup above runs
            // at most once. The base Dispose is called on every call.
            this.disposed = true;
        }
        base.Dispose(disposing);
    }

    protected override void ProcessOrders()
    {
        // Only one order runs at a time: while a coroutine exists, the queue is left untouched.
        if (this.orderProcessing == null)
        {
            if (this.orderQueue.Count > 0)
            {
                Cyrotor.Unity.Game.Orders.Order order = this.orderQueue.Dequeue();
                Game.AssertNotNull(order);
                Game.AssertNotNull(this);
                // The serial is recorded as soon as the order is dequeued, even if its policy then
                // ignores or discards it.
                this.lastOrderSerial = order.Serial;
                GameClientState state = FiniteStateMachine.CurrentState as GameClientState;
                OrderPolicy policy = OrderPolicy.Unset;
                // If the policy service is gone or no policy resolves, the dequeued order is
                // dropped without a ticket or a log.
                if (this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target.TryResolveOrderPolicy(order, state.GetType().ToString(), OrderPolicyChainType.Client, out policy))
                {
                    switch (policy)
                    {
                        case OrderPolicy.Process:
                            this.orderProcessing = Coroutine.StartCoroutine(this.ProcessOrder(order), null);
                            break;

                        case OrderPolicy.Log:
                            this.orderProcessing = Coroutine.StartCoroutine(this.ProcessOrder(order), null);
                            Diagnostics.Log("[OrderPolicy.Log] Process '{0}' @ '{1}'.", new object[] { order.GetType(), state.GetType().ToString() });
                            break;

                        case OrderPolicy.Discard:
                            // The order is not run, but its ticket is raised as Processed.
                            this.OnTicketRaised(order.TicketNumber, PostOrderResponse.Processed, order);
                            break;

                        // The order is dropped and no ticket is raised.
                        case OrderPolicy.Ignore:
                            break;

                        case OrderPolicy.Queue:
                            throw new NotImplementedException("OrderPolicy.Queue");

                        case OrderPolicy.Unset:
                            Diagnostics.LogError("OrderPolicy.Unset for order '{0}' @ '{1}'.", new object[] { order.GetType(), state.GetType().ToString() });
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
        else
        {
            // Each call advances the running order's coroutine by one step.
            this.orderProcessing.Run();
        }
        // This check also runs in the same call that started a coroutine. On an exception the
        // error is logged and the slot is cleared without raising a ticket, so the next call
        // dequeues the following order.
        if (this.orderProcessing != null)
        {
            if (this.orderProcessing.LastException != null)
            {
                Diagnostics.LogError("The order processing has raised an exception. Exception: {0}.", new object[] { this.orderProcessing.LastException.ToString() });
                this.orderProcessing = null;
            }
            else if (this.orderProcessing.IsFinished)
            {
                this.orderProcessing = null;
            }
        }
    }
}
