/*
 * Runs the host's side of a network session. Each incoming client message is dispatched by its
 * numeric ID. Client orders are queued here and released one at a time by ProcessOrders, which
 * checks each against the order policy for the current server state, preprocesses it, stamps it
 * with a serial and broadcasts it. No further order leaves the queue until the host's own client
 * acknowledges it, which clears PendingOrder. Per-client GameClientConnection records, keyed by
 * remote Steam ID, carry state, flags and the last acknowledged serial. Messages held in
 * messageToClientsQueue are flushed whenever the state machine enters a state.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Game.Orders;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer
{
	protected override void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
	{
		// A null message is logged and dropped; message IDs not listed in the switch are ignored
		// without a log.
		if (message == null)
		{
			GameServer.LogError("GameServer.ProcessMessage(): message is null. Trying to ignore it.", new object[0]);
			return;
		}
		switch (message.ID)
		{
		case 2001:
		{
			GameServer.Log("Initiate connection to server with steamIDRemote: 0x{0:x}, steamIDUser: 0x{1:x}.", new object[]
			{
				(ulong)steamIDRemote,
				(ulong)base.SteamIDUser
			});
			GameClientConnection gameClientConnection;
			// A new sender gets a fresh connection record. A sender already known is reset in
			// place, with flags, state and last acknowledged serial back to zero, so a
			// reconnecting client starts over.
			if (!this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out gameClientConnection))
			{
				gameClientConnection = new GameClientConnection
				{
					GameClientConnectionFlags = GameClientConnectionFlags.Zero,
					GameClientConnectionState = GameClientConnectionState.ConnectedToServer,
					GameClientState = string.Empty,
					SteamIDRemote = steamIDRemote
				};
				this.GameClientConnections.Add((ulong)steamIDRemote, gameClientConnection);
				// The host's own client is joined through its local message pipe and marked
				// authenticated at once, with no auth ticket. If that client is missing, the case
				// ends here: the connection stays registered, but no response or player updates
				// are sent.
				if (steamIDRemote == base.SteamIDUser)
				{
					GameClient gameClient = base.Session.GameClient as GameClient;
					if (gameClient == null)
					{
						GameServer.LogError("The game client is null.", new object[0]);
						break;
					}
					base.MessageBox.Connect(steamIDRemote, gameClient.MessageBox.MessagePipe);
					gameClientConnection.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
				}
			}
			else
			{
				gameClientConnection.GameClientConnectionFlags = GameClientConnectionFlags.Zero;
				gameClientConnection.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
				gameClientConnection.GameClientState = string.Empty;
				gameClientConnection.LastAcknowledgedOrderSerial = 0UL;
			}
			// Joining mid-game marks the connection PendingConnection, flags the lobby as having a
			// player in transition and posts a system chat line. The user name is left empty when
			// Steam is not running.
			if (this.GameInProgress)
			{
				GameServer.Log("Client 0x{0:x} is flagged as PendingConnection.", new object[]
				{
					steamIDRemote.AccountID
				});
				gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.PendingConnection;
				base.Session.SetLobbyData(LobbyData.PlayerInTransition, true);
				string text = string.Empty;
				if (SteamAPI.IsSteamRunning)
				{
					text = LobbySlot.FindUsername(base.Session, steamIDRemote);
				}
				string joiningChatMessage = Gui.Localize("%PlayerIsJoiningChatMessage", new object[]
				{
					text
				});
				this.chatClientService.Target.PostMessage(new ChatMessage(joiningChatMessage, ChatMessageOption.TypeSystem));
			}
			Message connectionResponse = new GameServerInitiateConnectionResponseMessage(this.GameInProgress);
			base.MessageBox.SendMessage(ref connectionResponse, new SteamID[]
			{
				steamIDRemote
			});
			// A Joined update is broadcast for every connection, not only the new one, so the
			// newcomer also learns about players already present.
			foreach (GameClientConnection connectedClient in this.GameClientConnections.Values)
			{
				Message playerUpdate = new GameServerPlayerUpdateMessage(connectedClient.SteamIDRemote, connectedClient.GameClientState, GameServerPlayerUpdateMessage.PlayerAction.Joined);
				this.SendMessageToClients(ref playerUpdate);
			}
			break;
		}
		case 2010:
		{
			GameClientAuthTicketMessage gameClientAuthTicketMessage = message as GameClientAuthTicketMessage;
			Assert(gameClientAuthTicketMessage != null, "Invalid message type. Expected GameClientAuthTicketMessage.", new object[0]);
			GameServer.Log("[Auth] Received auth ticket from 0x{0:x}, with length: {1}.", new object[]
			{
				(ulong)steamIDRemote,
				gameClientAuthTicketMessage.Length
			});
			byte[] ticket = gameClientAuthTicketMessage.Ticket;
			// The ticket goes to Steam's game-server authentication. Only the start result is
			// handled here; the five known failures are logged, and any other result throws.
			EBeginAuthSessionResult eBeginAuthSessionResult = SteamAPI.SteamGameServer.BeginAuthSession(ref ticket, (int)gameClientAuthTicketMessage.Length, (ulong)steamIDRemote);
			switch (eBeginAuthSessionResult)
			{
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultOK:
				GameServer.Log("[Auth] BeginAuthSession succeeded for member 0x{0:x}.", new object[]
				{
					(ulong)steamIDRemote
				});
				break;
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidVersion:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultGameMismatch:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultExpiredTicket:
				GameServer.LogError("[Auth]  BeginAuthSession failed with error: 0x{0:x4}, for member 0x{1:x}.", new object[]
				{
					(int)eBeginAuthSessionResult,
					(ulong)steamIDRemote
				});
				break;
			default:
				throw new ArgumentOutOfRangeException(eBeginAuthSessionResult.ToString());
			}
			break;
		}
		case 2101:
			// Orders are only queued here; ProcessOrders releases them later.
			this.PendingOrders.Enqueue(message as GameClientPostOrderMessage);
			break;
		case 2102:
		{
			// Only the host's own acknowledgement completes the pending order's ticket and clears
			// PendingOrder, which lets ProcessOrders release the next one. Acknowledgements from
			// other clients only record their serial.
			if (steamIDRemote == base.SteamIDUser)
			{
				base.OnTicketRaised(this.PendingOrder.TicketNumber, PostOrderResponse.Processed, this.PendingOrder);
				this.PendingOrder = null;
			}
			GameClientConnection acknowledgingConnection;
			if (this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out acknowledgingConnection))
			{
				GameClientPostOrderResponseMessage gameClientPostOrderResponseMessage = message as GameClientPostOrderResponseMessage;
				acknowledgingConnection.LastAcknowledgedOrderSerial = gameClientPostOrderResponseMessage.OrderSerial;
			}
			break;
		}
		case 2301:
		{
			GameServer.Log("Download game request received from 0x{0:x}.", new object[]
			{
				(ulong)steamIDRemote
			});
			GameClientDownloadGameMessage gameClientDownloadGameMessage = message as GameClientDownloadGameMessage;
			if (gameClientDownloadGameMessage != null)
			{
				GameClientDownloadGameMessage.SaveType requestedSaveType = gameClientDownloadGameMessage.RequestedSaveType;
				// Only InitialGameState and OnUserRequest start work here. Any value outside the
				// four known save types throws.
				if (requestedSaveType != GameClientDownloadGameMessage.SaveType.InitialGameState)
				{
					if (requestedSaveType != GameClientDownloadGameMessage.SaveType.LastAutoSave)
					{
						if (requestedSaveType == GameClientDownloadGameMessage.SaveType.OnUserRequest)
						{
							this.saveGameCoroutineQueue.Enqueue(Coroutine.StartCoroutine(this.SaveGameOnUserDemandAsync(gameClientDownloadGameMessage.Title, steamIDRemote), null));
						}
						else if (requestedSaveType != GameClientDownloadGameMessage.SaveType.Victory)
						{
							throw new ArgumentOutOfRangeException("SaveType");
						}
					}
				}
				else
				{
					GameClientConnection downloadingConnection;
					// The download request is marked both received and acknowledged in one step,
					// and the reply is sent at once to the requesting client only.
					if (this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out downloadingConnection))
					{
						downloadingConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestReceived;
						downloadingConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestAcknowledged;
						Message downloadResponse = new GameServerDownloadGameResponseMessage();
						base.MessageBox.SendMessage(ref downloadResponse, new SteamID[]
						{
							steamIDRemote
						});
						GameServer.Log("Download game request received from 0x{0:x}, and acknowledged.", new object[]
						{
							(ulong)steamIDRemote
						});
					}
				}
			}
			break;
		}
		case 2901:
			this.ProcessClientDiagnosticsInfoMessage(message as GameClientDiagnosticsInfoMessage, steamIDRemote);
			break;
		case 2902:
		{
			GameClientDownloadDumpResponseMessage gameClientDownloadDumpResponseMessage = message as GameClientDownloadDumpResponseMessage;
			if (gameClientDownloadDumpResponseMessage != null)
			{
				Network.Log("Dump download response received: '{0}'.", new object[]
				{
					gameClientDownloadDumpResponseMessage.Filename
				});
				this.SaveUserDump(gameClientDownloadDumpResponseMessage.Filename, gameClientDownloadDumpResponseMessage.UncompressedLength, gameClientDownloadDumpResponseMessage.Buffer);
			}
			break;
		}
		case 2903:
		{
			GameClientDownloadDumpFailureMessage gameClientDownloadDumpFailureMessage = message as GameClientDownloadDumpFailureMessage;
			if (gameClientDownloadDumpFailureMessage != null)
			{
				Network.Log("Dump download failure received: '{0}'.", new object[]
				{
					gameClientDownloadDumpFailureMessage.ID
				});
				// A failed dump still counts toward the dumps being gathered. OnUserDumpSaved is
				// called with null in place of a file name.
				this.dumpFilesToGather--;
				this.OnUserDumpSaved(null);
			}
			break;
		}
		case 2103:
		{
			GameClientConnection updatedConnection;
			// A state report from an unknown sender is ignored. Otherwise the state is stored,
			// broadcast to all clients as a StateUpdate, and then OnGameClientStateChange is
			// raised.
			if (this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out updatedConnection))
			{
				string clientState = ((GameClientStateMessage)message).AssemblyQualifiedName;
				Assert(!string.IsNullOrEmpty(clientState));
				updatedConnection.GameClientState = clientState;
				Message stateUpdate = new GameServerPlayerUpdateMessage(steamIDRemote, clientState, GameServerPlayerUpdateMessage.PlayerAction.StateUpdate);
				this.SendMessageToClients(ref stateUpdate);
				if (this.OnGameClientStateChange != null)
				{
					this.OnGameClientStateChange(this, new ServerGameClientStateChangeEventArgs(updatedConnection));
				}
			}
			break;
		}
		case 2002:
			GameServer.Log("User '{0}' has left the game.", new object[]
			{
				steamIDRemote.ToString()
			});
			this.RemoveUserFromServer(steamIDRemote, GameDisconnectionReason.ClientLeft);
			break;
		}
	}

	protected override void ProcessOrders()
	{
		// Nothing is released while an order is still awaiting the host's acknowledgement, since
		// PendingOrder is set until message 2102 from the host clears it.
		if (this.DebugHaltOrderProcessing)
		{
			return;
		}
		if (this.PendingOrder != null)
		{
			return;
		}
		while (this.PendingOrders.Count > 0)
		{
			// Orders with a null Order are dequeued and dropped with no response.
			GameClientPostOrderMessage gameClientPostOrderMessage = this.PendingOrders.Dequeue();
			Cyrotor.Unity.Game.Orders.Order order = gameClientPostOrderMessage.Order;
			if (order != null)
			{
				PostOrderResponse postOrderResponse = PostOrderResponse.Processed;
				GameServerState gameServerState = base.FiniteStateMachine.CurrentState as GameServerState;
				OrderPolicy orderPolicy = OrderPolicy.Unset;
				// The policy is only applied when the service is alive and resolves one. Block and
				// Deny reject the order, Log and Unset only write a log line and let it through,
				// and Queue throws.
				if (this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target.TryResolveOrderPolicy(order, gameServerState.GetType().ToString(), OrderPolicyChainType.Executing, out orderPolicy))
				{
					switch (orderPolicy)
					{
					case OrderPolicy.Allowed:
						break;
					case OrderPolicy.Log:
						Diagnostics.Log(string.Format("[OrderPolicy.Log] Process '{0}' @ '{1}'.", gameClientPostOrderMessage.Order.GetType(), gameServerState.GetType().ToString()));
						break;
					case OrderPolicy.Block:
					case OrderPolicy.Deny:
						postOrderResponse = PostOrderResponse.IllegalRequest;
						break;
					case OrderPolicy.Queue:
						throw new NotImplementedException("OrderPolicy.Queue");
					case OrderPolicy.Unset:
						Diagnostics.LogError(string.Format("OrderPolicy.Unset for order '{0}' @ '{1}'.", gameClientPostOrderMessage.Order.GetType(), gameServerState.GetType().ToString()));
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
				}
				if (postOrderResponse != PostOrderResponse.IllegalRequest)
				{
					bool preprocessed = true;
					// Orders of type Order are preprocessed by the empire at their EmpireIndex,
					// and an exception there counts as a failure. Other types go to a processor
					// registered for their type; with none registered, the order passes as
					// preprocessed.
					if (order is Order)
					{
						Empire empire = this.Game.Empires[(order as Order).EmpireIndex];
						try
						{
							preprocessed = empire.PreprocessOrder(order);
						}
						catch (Exception exception)
						{
							Diagnostics.LogException(Diagnostics.Flags.Game, exception);
							preprocessed = false;
						}
					}
					else
					{
						OrderProcessorInfo orderProcessorInfo;
						if (this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
						{
							preprocessed = orderProcessorInfo.Preprocess(order);
						}
					}
					if (preprocessed)
					{
						// The accepted order takes the next serial (0, 1, 2 and so on) and is
						// broadcast. The break then leaves the loop, so at most one order is
						// released per call and the rest wait in the queue.
						this.PendingOrder = order;
						this.PendingOrder.Serial = this.nextPendingOrderSerial++;
						Message message = new GameServerPostOrderMessage(this.PendingOrder);
						this.SendMessageToClients(ref message, true);
						break;
					}
					postOrderResponse = PostOrderResponse.PreprocessingFailure;
				}
				// Rejected or failed orders get a response only when they carry a ticket. One with
				// TicketNumber 0 is dropped without notice.
				if (order.TicketNumber != 0UL)
				{
					Message message = new GameServerPostOrderResponseMessage(order, postOrderResponse);
					this.SendMessageToClients(ref message, true);
					base.OnTicketRaised(order.TicketNumber, postOrderResponse, order);
				}
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		// The disposed flag makes a second call skip all cleanup, while base.Dispose still runs
		// every time.
		if (!this.disposed)
		{
			if (disposing)
			{
				this.ClearServerEncounters();
				this.Disconnect();
				if (this.EndTurnGameTimer != null)
				{
					this.EndTurnGameTimer.Release();
					this.EndTurnGameTimer = null;
				}
				if (this.GlobalGameTimer != null)
				{
					this.GlobalGameTimer.Release();
					this.GlobalGameTimer = null;
				}
				// Event handlers are detached before the service references are dropped, so these
				// services stop calling back into this server.
				if (this.steamServerService != null && this.steamServerService.Target != null)
				{
					this.steamServerService.Target.ServerP2PSessionRequest -= new EventHandler<P2PSessionRequestEventArgs>(this.ISteamServersService_P2PSessionRequest);
					this.steamServerService.Target.ServerP2PSessionConnectFail -= new EventHandler<P2PSessionConnectFailEventArgs>(this.ISteamServersService_P2PSessionConnectFail);
					this.steamServerService.Target.ValidateAuthTicketResponse -= new EventHandler<ValidateAuthTicketResponseEventArgs>(this.ISteamServersService_ValidateAuthTicketResponse);
					this.steamServerService.Target.ServerSteamServerConnectFailure -= new EventHandler<SteamServerConnectFailureEventArgs>(this.ISteamServersService_SteamServerConnectFailure);
					this.steamServerService = null;
				}
				if (this.playerRepositoryService != null && this.playerRepositoryService.Target != null)
				{
					this.playerRepositoryService = null;
				}
				this.chatClientService = null;
				if (this.synchronizationService != null && this.synchronizationService.Target != null)
				{
					this.synchronizationService.Target.SynchronizationStateChanged -= new EventHandler<SynchronizationStateChangedArgs>(this.ISynchronizationService_SynchronizationStateChanged);
					this.synchronizationService = null;
				}
				if (this.aiService != null && this.aiService.Target != null)
				{
					this.aiService.Target.AIPlayerExecutionModeChanged -= this.AIService_AIPlayerExecutionModeChanged;
					this.aiService = null;
				}
				// Queued and pending orders are discarded without any ticket response.
				this.PendingOrders.Clear();
				this.PendingOrder = null;
				this.UnregisterAncillaries();
			}
			this.disposed = true;
		}
		base.Dispose(disposing);
	}

	protected override void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs eventArgs)
	{
		if (eventArgs.Action == FiniteStateChangeAction.Enter)
		{
			// The count is taken before the loop, so the loop sends exactly that many messages. A
			// message queued again while flushing waits for the next state entry instead of being
			// picked up in this pass.
			int queuedCount = this.messageToClientsQueue.Count;
			if (queuedCount > 0)
			{
				if (queuedCount > 100)
				{
					Diagnostics.LogWarning(string.Format("There is {0} messages queued (to send to clients).", queuedCount));
				}
				while (queuedCount-- > 0)
				{
					GameServer.QueuedMessageToClients queuedMessageToClients = this.messageToClientsQueue.Dequeue();
					this.SendMessageToClients(ref queuedMessageToClients.Message, queuedMessageToClients.IgnorePendingConnection);
				}
			}
		}
		base.FiniteStateMachine_StateChange(sender, eventArgs);
	}
}
