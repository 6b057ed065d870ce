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
				string message2 = Gui.Localize("%PlayerIsJoiningChatMessage", new object[]
				{
					text
				});
				this.chatClientService.Target.PostMessage(new ChatMessage(message2, ChatMessageOption.TypeSystem));
			}
			Message message3 = new GameServerInitiateConnectionResponseMessage(this.GameInProgress);
			base.MessageBox.SendMessage(ref message3, new SteamID[]
			{
				steamIDRemote
			});
			foreach (GameClientConnection gameClientConnection2 in this.GameClientConnections.Values)
			{
				Message message4 = new GameServerPlayerUpdateMessage(gameClientConnection2.SteamIDRemote, gameClientConnection2.GameClientState, GameServerPlayerUpdateMessage.PlayerAction.Joined);
				this.SendMessageToClients(ref message4);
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
			this.PendingOrders.Enqueue(message as GameClientPostOrderMessage);
			break;
		case 2102:
		{
			if (steamIDRemote == base.SteamIDUser)
			{
				base.OnTicketRaised(this.PendingOrder.TicketNumber, PostOrderResponse.Processed, this.PendingOrder);
				this.PendingOrder = null;
			}
			GameClientConnection gameClientConnection3;
			if (this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out gameClientConnection3))
			{
				GameClientPostOrderResponseMessage gameClientPostOrderResponseMessage = message as GameClientPostOrderResponseMessage;
				gameClientConnection3.LastAcknowledgedOrderSerial = gameClientPostOrderResponseMessage.OrderSerial;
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
					GameClientConnection gameClientConnection4;
					if (this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out gameClientConnection4))
					{
						gameClientConnection4.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestReceived;
						gameClientConnection4.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestAcknowledged;
						Message message5 = new GameServerDownloadGameResponseMessage();
						base.MessageBox.SendMessage(ref message5, new SteamID[]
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
				this.dumpFilesToGather--;
				this.OnUserDumpSaved(null);
			}
			break;
		}
		case 2103:
		{
			GameClientConnection gameClientConnection5;
			if (this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out gameClientConnection5))
			{
				string text2 = ((GameClientStateMessage)message).AssemblyQualifiedName;
				Assert(!string.IsNullOrEmpty(text2));
				gameClientConnection5.GameClientState = text2;
				Message message6 = new GameServerPlayerUpdateMessage(steamIDRemote, text2, GameServerPlayerUpdateMessage.PlayerAction.StateUpdate);
				this.SendMessageToClients(ref message6);
				if (this.OnGameClientStateChange != null)
				{
					this.OnGameClientStateChange(this, new ServerGameClientStateChangeEventArgs(gameClientConnection5));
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
			GameClientPostOrderMessage gameClientPostOrderMessage = this.PendingOrders.Dequeue();
			Cyrotor.Unity.Game.Orders.Order order = gameClientPostOrderMessage.Order;
			if (order != null)
			{
				PostOrderResponse postOrderResponse = PostOrderResponse.Processed;
				GameServerState gameServerState = base.FiniteStateMachine.CurrentState as GameServerState;
				OrderPolicy orderPolicy = OrderPolicy.Unset;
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
					bool flag = true;
					if (order is Order)
					{
						Empire empire = this.Game.Empires[(order as Order).EmpireIndex];
						try
						{
							flag = empire.PreprocessOrder(order);
						}
						catch (Exception exception)
						{
							Diagnostics.LogException(Diagnostics.Flags.Game, exception);
							flag = false;
						}
					}
					else
					{
						OrderProcessorInfo orderProcessorInfo;
						if (this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
						{
							flag = orderProcessorInfo.Preprocess(order);
						}
					}
					if (flag)
					{
						this.PendingOrder = order;
						this.PendingOrder.Serial = this.nextPendingOrderSerial++;
						Message message = new GameServerPostOrderMessage(this.PendingOrder);
						this.SendMessageToClients(ref message, true);
						break;
					}
					postOrderResponse = PostOrderResponse.PreprocessingFailure;
				}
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
			int num = this.messageToClientsQueue.Count;
			if (num > 0)
			{
				if (num > 100)
				{
					Diagnostics.LogWarning(string.Format("There is {0} messages queued (to send to clients).", num));
				}
				while (num-- > 0)
				{
					GameServer.QueuedMessageToClients queuedMessageToClients = this.messageToClientsQueue.Dequeue();
					this.SendMessageToClients(ref queuedMessageToClients.Message, queuedMessageToClients.IgnorePendingConnection);
				}
			}
		}
		base.FiniteStateMachine_StateChange(sender, eventArgs);
	}
}
