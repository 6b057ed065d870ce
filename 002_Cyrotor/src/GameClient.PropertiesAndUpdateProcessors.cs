/*
 * Covers the game client's server connection and its handling of incoming orders.
 * OnSteamGameServerReady builds the Steam networking proxy and MessageBox and subscribes to P2P
 * session events, and SendMessageToServer and Disconnect then send and close through them.
 * Outgoing post-order messages first pass a client order policy that can log, reject or drop them.
 * Disconnect steps the connection state down through cancelled authentication and a closed P2P
 * session, then posts a change to the disconnected client state. Each frame the order queue is
 * drained in a bounded number of steps, and coroutine processors apply quest, visibility and
 * competitor-warning orders and raise game events.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	private Cyrotor.WeakReference<IPlayerRepositoryService> PlayerRepository
	{
		get
		{
			// The weak reference is resolved again whenever it is unset or its target has been
			// collected, so callers always get a live reference or hit the assert.
			if (this.playerRepository == null || !this.playerRepository.IsAlive)
			{
				this.playerRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerRepositoryService>();
				GameClient.Assert(this.playerRepository.IsAlive && this.playerRepository.Target != null);
			}
			return this.playerRepository;
		}
		set
		{
			// An assigned reference is kept only while alive; if it is null or dead, the next get
			// replaces it with a fresh lookup.
			this.playerRepository = value;
		}
	}

	public SteamID SteamIDServer
	{
		get;
		private set;
	}

	public GlobalClientGameTimer GlobalGameTimer
	{
		get;
		private set;
	}

	public EndTurnClientGameTimer EndTurnTimer
	{
		get;
		private set;
	}

	public bool HasPendingOrders
	{
		get
		{
			// This count drives the loop in UpdateMessageBoxAndProcessOrders, which keeps
			// processing while any order remains queued.
			return this.orderQueue.Count > 0;
		}
	}

	public bool Disconnecting
	{
		get;
		private set;
	}

	public GameClientConnectionState GameClientConnectionState
	{
		get
		{
			return this.connectionState;
		}
		protected set
		{
			// Assigning the current value again raises no event, so listeners see each real
			// transition exactly once.
			if (this.connectionState != value)
			{
				this.connectionState = value;
				this.OnGameClientConnectionStateChange(new GameClientConnectionStateChangeEventArgs(this.connectionState));
			}
		}
	}

	public ReadOnlyCollection<Cyrotor.Unity.Game.Orders.Order> ReadOnlyOrderHistory
	{
		get;
		private set;
	}

	public event GameClient.ProcessingOrderEventHandler OnProcessingOrder;

	public event GameClient.SendingMessageToServerEventHandler OnSendingMessageToServer;

	public event EventHandler<GameClientConnectionStateChangeEventArgs> GameClientConnectionStateChange;

	public void OnSteamGameServerReady()
	{
		// Creates the proxy and MessageBox that SendMessageToServer and Disconnect use; until this
		// runs, MessageBox is not assigned here, and SendMessageToServer sends nothing while it is
		// null.
		this.steamNetworkingProxy = new Cyrotor.Unity.Steam.SteamNetworkingProxy(SteamAPI.SteamNetworking, false);
		this.MessageBox = new Cyrotor.Unity.Messaging.MessageBox(this.steamNetworkingProxy);
		this.clientService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<Cyrotor.Unity.Steam.ISteamClientService>();
		GameClient.Assert(this.clientService.IsAlive && this.clientService.Target != null);
		this.clientService.Target.ClientP2PSessionRequest += new EventHandler<Cyrotor.Unity.Steam.P2PSessionRequestEventArgs>(this.ISteamClientService_P2PSessionRequest);
		this.clientService.Target.ClientP2PSessionConnectFail += new EventHandler<Cyrotor.Unity.Steam.P2PSessionConnectFailEventArgs>(this.ISteamClientService_P2PSessionConnectFail);
	}

	public void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0, GameSaveDescriptor gameSaveDescriptor = null, SteamID sessionToJoin = null)
	{
		this.Disconnecting = true;
		// Only the hosting client marks the lobby as migrating, and only when the reason is
		// HostLeft.
		if (reason == GameDisconnectionReason.HostLeft && this.Session.IsHosting)
		{
			this.Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.GameIsMigrating, true);
		}
		// Single and local modes have no P2P session or auth ticket, so they go straight to the
		// disconnected state.
		if (this.Session.SessionMode == SessionMode.Single || this.Session.SessionMode == SessionMode.Local)
		{
			this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
			base.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[] { this.GameClientConnectionState, reason, errorCode, gameSaveDescriptor, sessionToJoin });
			return;
		}
		// An already disconnected client returns here unless the reason is TimedOut; in that case
		// neither block below matches, but the disconnected state change is still posted again.
		if (this.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer && reason != GameDisconnectionReason.TimedOut)
		{
			return;
		}
		GameClient.Log("Disconnecting...", new object[0]);
		// A zero handle means no ticket is held. After cancelling, the state is lowered to
		// ConnectedToServer on purpose so the next block closes the P2P session. For example,
		// AuthenticatedToServer with ticket 7 is cancelled, becomes ConnectedToServer, and then
		// becomes DisconnectedFromServer.
		if ((this.GameClientConnectionState == GameClientConnectionState.AuthenticatingToServer || this.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer) && this.authTicketHandle != (ulong)0)
		{
			GameClient.Log("[Auth] Cancelling auth ticket #{0}...", new object[] { this.authTicketHandle });
			SteamUser steamUser = SteamAPI.SteamUser;
			steamUser.CancelAuthTicket(this.authTicketHandle);
			this.authTicketHandle = 0u;
			this.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
		}
		if (this.GameClientConnectionState == GameClientConnectionState.ConnectedToServer || this.GameClientConnectionState == GameClientConnectionState.ConnectingToServer || this.GameClientConnectionState == GameClientConnectionState.AuthenticationHasFailed)
		{
			if (this.SteamIDServer != null && this.SteamIDServer.IsValid)
			{
				GameClient.Log("Closing P2PSession with server...", new object[0]);
				// Only a client-initiated leave tells the server before the session is closed;
				// other reasons just close it.
				if (reason == GameDisconnectionReason.ClientLeft)
				{
					Message message = new GameClientLeaveMessage();
					this.MessageBox.SendMessage(ref message, new SteamID[0]);
				}
				this.steamNetworkingProxy.CloseP2PSessionWithUser(this.SteamIDServer);
			}
			this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
		}
		if (this.SteamIDServer != null)
		{
			// The server's ID is stored in the static Session field whenever one exists, even when
			// it is invalid or the session was never opened.
			Cyrotor.Unity.Session.Session.IgnoreP2PSessionConnectFail = this.SteamIDServer;
		}
		GameClient.Log("Disconnected!", new object[0]);
		// The state, reason, error code, save descriptor and session to join are passed to the
		// disconnected state in this order.
		base.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[] { this.GameClientConnectionState, reason, errorCode, gameSaveDescriptor, sessionToJoin });
	}

	public void ClearOrderHistory()
	{
		this.ordersHistory.Clear();
		GameClient.Log("Order history flushed.", new object[0]);
	}

	public override void SendMessageToServer(ref Message message)
	{
		// Messages with ID 2101 are cast to GameClientPostOrderMessage and checked against the
		// client order policy before sending; all other messages skip straight to the send.
		if (message.ID == 2101)
		{
			GameClientPostOrderMessage gameClientPostOrderMessage = message as GameClientPostOrderMessage;
			switch (this.Session.SessionMode)
			{
				case SessionMode.Private:
				case SessionMode.Protected:
				case SessionMode.Public:
				case SessionMode.Friend:
				case SessionMode.Local:
				case SessionMode.Single:
				{
					GameClientState currentState = FiniteStateMachine.CurrentState as GameClientState;
					OrderPolicy orderPolicy = 0;
					// The policy is keyed by the order and the type name of the current client
					// state. If the policy service is gone or no policy resolves, the order is
					// sent unchecked.
					if (this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target.TryResolveOrderPolicy(gameClientPostOrderMessage.Order, currentState.GetType().ToString(), OrderPolicyChainType.Client, out orderPolicy))
					{
						switch (orderPolicy)
						{
							// Pass, Log and Unset all fall through to the send below; only Reject
							// and Drop stop it.
							case OrderPolicy.Pass:
							{
								break;
							}
							case OrderPolicy.Log:
							{
								Diagnostics.Log("[OrderPolicy.Log] Send '{0}' @ '{1}'.", new object[] { gameClientPostOrderMessage.Order.GetType(), currentState.GetType().ToString() });
								break;
							}
							case OrderPolicy.Reject:
							{
								Diagnostics.LogWarning("OrderPolicy.Reject for order '{0}' @ '{1}'.", new object[] { gameClientPostOrderMessage.Order.GetType(), currentState.GetType().ToString() });
								// Unlike Drop, Reject reports back through the order's ticket with
								// OrderPolicyRejected, so the caller waiting on that ticket learns
								// the outcome.
								base.OnTicketRaised(gameClientPostOrderMessage.Order.TicketNumber, PostOrderResponse.OrderPolicyRejected, gameClientPostOrderMessage.Order);
								return;
							}
							case OrderPolicy.Drop:
							{
								Diagnostics.LogWarning("OrderPolicy.Drop for order '{0}' @ '{1}'.", new object[] { gameClientPostOrderMessage.Order.GetType(), currentState.GetType().ToString() });
								return;
							}
							case OrderPolicy.Queue:
							{
								throw new NotImplementedException("OrderPolicy.Queue");
							}
							case OrderPolicy.Unset:
							{
								Diagnostics.LogError("OrderPolicy.Unset for order '{0}' @ '{1}'.", new object[] { gameClientPostOrderMessage.Order.GetType(), currentState.GetType().ToString() });
								break;
							}
							default:
							{
								throw new ArgumentOutOfRangeException();
							}
						}
					}
					break;
				}
				default:
				{
					throw new ArgumentOutOfRangeException();
				}
			}
		}
		// Without a server ID or MessageBox the message is not sent and no error is raised.
		if (this.SteamIDServer != null && this.MessageBox != null)
		{
			this.MessageBox.SendMessage(ref message, new SteamID[] { this.SteamIDServer });
		}
	}

	public override void UpdateMessageBoxAndProcessOrders()
	{
		base.UpdateMessageBoxAndProcessOrders();
		// The post-decrement caps ProcessOrders at MaxOrderProcessingTicksPerFrame calls per
		// frame; with a cap of 3, the loop runs at most three times even if more orders stay
		// queued, and the rest wait for later frames.
		int remainingTicks = MaxOrderProcessingTicksPerFrame;
		while (this.HasPendingOrders && remainingTicks-- > 0)
		{
			this.ProcessOrders();
		}
	}

	private IEnumerator UpdateQuestsProcessor(OrderUpdateQuests order)
	{
		order.Log();
		// Each quest's step state and participant flag are captured before any instruction runs,
		// so the second pass can compare before and after.
		Dictionary<GameEntityGUID, Cyrotor.Collections.Pair<QuestStepState, bool>> previousStatesByGUID = new Dictionary<GameEntityGUID, Cyrotor.Collections.Pair<QuestStepState, bool>>();
		IQuestRepositoryService questRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
		if (questRepositoryService != null)
		{
			for (int i = 0; i < order.QuestGUIDs.Length; i++)
			{
				GameEntityGUID questGUID = order.QuestGUIDs[i];
				if (questGUID.IsValid)
				{
					Quest quest = null;
					if (questRepositoryService != null && questRepositoryService.TryGetValue(questGUID, out quest))
					{
						QuestStepState currentStep = quest.GetCurrentStep().StepState;
						bool participantActive = quest.IsParticipantActive;
						previousStatesByGUID.Add(questGUID, new Cyrotor.Collections.Pair<QuestStepState, bool>(currentStep, participantActive));
						for (int j = 0; j < order.QuestInstructions.Length; j++)
						{
							QuestInstruction questInstruction = order.QuestInstructions[j];
							// An instruction runs on a quest only if the quest's empire index is
							// in the instruction's EmpireIndexes; every matching instruction runs,
							// in array order.
							if (!Array.Exists<int>(questInstruction.EmpireIndexes, (int empireIndex) => empireIndex == quest.EmpireIndex))
							{
								continue;
							}
							questInstruction.Execute(quest);
						}
					}
				}
				else
				{
					// Invalid GUIDs are logged here and skipped silently in the second pass.
					Diagnostics.LogError("The quest entity guid should be valid.");
				}
			}
			Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
			IGuiNotificationService guiNotificationService = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationService>();
			if (eventService != null)
			{
				for (int k = 0; k < order.QuestGUIDs.Length; k++)
				{
					GameEntityGUID gameEntityGUID = order.QuestGUIDs[k];
					Quest updatedQuest = null;
					if (gameEntityGUID.IsValid && questRepositoryService != null && questRepositoryService.TryGetValue(gameEntityGUID, out updatedQuest))
					{
						QuestStepState previousStepState = previousStatesByGUID[gameEntityGUID].First;
						bool wasParticipantActive = previousStatesByGUID[gameEntityGUID].Second;
						QuestStepState newStepState = updatedQuest.GetCurrentStep().StepState;
						bool isParticipantActive = updatedQuest.IsParticipantActive;
						Empire item = this.Game.Empires[updatedQuest.EmpireIndex];
						// Every found quest gets EventQuestUpdated and NotifyQuestUpdated, whether
						// or not anything changed.
						eventService.Notify(new EventQuestUpdated(item, updatedQuest));
						updatedQuest.NotifyQuestUpdated();
						// Activation takes precedence. A quest whose participant just became
						// active gets the activation event and never the choice-ended event in the
						// same update. Narrative-event quests get neither.
						if (!wasParticipantActive && isParticipantActive && updatedQuest.Category != QuestDefinition.CategoryNarrativeEvent)
						{
							eventService.Notify(new EventQuestParticipantActivated(item, updatedQuest, updatedQuest.GetCurrentStep()));
						}
						else if ((newStepState == QuestStepState.ExecutingObjectives || newStepState == QuestStepState.Finished) && (previousStepState == QuestStepState.WaitingForChoice || previousStepState == QuestStepState.ChoiceValidated) && guiNotificationService != null)
						{
							bool hasBegunNotification = false;
							List<GuiNotification> playerEmpireGuiNotifications = guiNotificationService.GetPlayerEmpireGuiNotifications();
							int notificationIndex = 0;
							while (notificationIndex < playerEmpireGuiNotifications.Count && !hasBegunNotification)
							{
								NotificationQuestBegun notificationQuestBegun = playerEmpireGuiNotifications[notificationIndex] as NotificationQuestBegun;
								if (notificationQuestBegun != null && notificationQuestBegun.Quest == updatedQuest)
								{
									hasBegunNotification = true;
								}
								notificationIndex++;
							}
							if (!hasBegunNotification && updatedQuest.Category != QuestDefinition.CategoryNarrativeEvent)
							{
								eventService.Notify(new EventQuestChoiceEnded(item, updatedQuest, updatedQuest.GetCurrentStep()));
							}
						}
					}
				}
			}
		}
		// The processor yields nothing, so all of its work happens on the first MoveNext.
		yield break;
	}

	private IEnumerator UpdateVisibilityProcessor(OrderUpdateVisibility order)
	{
		// Because this is an iterator, the null check throws on the first MoveNext, not when the
		// method is called.
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		if (order.Operations == null || order.Operations.Count == 0)
		{
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			GameClient.LogError("UpdateVisibilityProcessor failed because the IGameEntityRepositoryService is null.", new object[0]);
			yield break;
		}
		for (int i = 0; i < order.Operations.Count; i++)
		{
			OrderUpdateVisibility.VisibilityOperation operation = order.Operations[i];
			IGameEntity gameEntity = null;
			// Operations for entities that are unknown or not IVisibleEntity are skipped without
			// logging, and the remaining operations still apply.
			if (!gameEntityRepositoryService.TryGetValue(operation.GUID, out gameEntity))
			{
				continue;
			}
			IVisibleEntity visibleEntity = gameEntity as IVisibleEntity;
			if (visibleEntity == null)
			{
				continue;
			}
			// Each operation sets one empire's layer on one entity; later operations on the same
			// entity and empire run after earlier ones.
			visibleEntity.Visibility.SetLayer(operation.EmpireIndex, operation.Layer, false);
		}
	}

	private IEnumerator WarnQuestCompetitorsProcessor(OrderWarnQuestCompetitors order)
	{
		IQuestManagementService questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
		if (questManagementService != null)
		{
			Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
			if (eventService == null)
			{
				global::Game.LogError("Order processor failed because there are no empire indexes", new object[0]);
			}
			else if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
			{
				global::Game.LogError("Order processor failed because there are no empire indexes", new object[0]);
			}
			else
			{
				Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
				if (gameService == null)
				{
					global::Game.LogError("Order processor failed because the game service is not available", new object[0]);
				}
				else
				{
					global::Game game = gameService.Game as global::Game;
					global::Game.AssertNotNull(game);
					// All indexes are checked before any event is sent, so one bad index cancels
					// every warning. With EmpiresCount 4 and indexes {0, 5}, index 5 fails and
					// empire 0 is not warned either.
					for (int i = 0; i < order.EmpireIndexes.Length; i++)
					{
						if (order.EmpireIndexes[i] >= 0 && order.EmpireIndexes[i] < game.EmpiresCount)
						{
							continue;
						}
						global::Game.LogError("Order processor failed because an empire index is invalid", new object[0]);
						yield break;
					}
					for (int j = 0; j < order.EmpireIndexes.Length; j++)
					{
						Empire item = game.Empires[order.EmpireIndexes[j]];
						// Each empire's own copy of the quest is found by the shared instance ID,
						// and the warning carries the order's remaining turns.
						Quest questByInstanceIdAndEmpire = questManagementService.GetQuestByInstanceIdAndEmpire(order.QuestInstanceId, item.Index);
						eventService.Notify(new EventCompetitiveQuestWarning(item, questByInstanceIdAndEmpire, order.RemainingTurns));
					}
				}
			}
		}
		else
		{
			global::Game.LogError("Order processor failed because the IQuestManagementService is not accessible.", new object[0]);
		}
		yield break;
	}
}
