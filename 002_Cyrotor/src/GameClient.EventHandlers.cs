/*
 * Game client event handlers for Steam peer-to-peer events, lobby data changes, editor-only order
 * notifications and one order processor. P2P session requests are accepted unless the state
 * machine is missing or in its disconnected-from-server state. A P2P failure leads to a
 * disconnection only when it comes from the server while the client is connected or
 * authenticating. Changes to the lobby's synchronization keys are forwarded to the synchronization
 * service, with a forced disconnection on a rematch state, and every lobby change then goes on to
 * the game.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Empire;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Steam;

public partial class GameClient : GameInterface, IGameClient
{
	private static readonly StaticString MetaplotEndQuestName = (StaticString)"MetaplotQuest-TeamPlay-Chapter2";

	private void ISteamClientService_P2PSessionRequest(object sender, P2PSessionRequestEventArgs e)
	{
		// Requests are accepted from any remote peer; only the client's own state is checked.
		if (base.FiniteStateMachine != null && base.FiniteStateMachine.CurrentState.GetType() != typeof(GameClientState_DisconnectedFromServer))
		{
			Log("Accepting P2P connection request from 0x{0:x}.", e.Message.m_steamIDRemote);
			SteamAPI.SteamNetworking.AcceptP2PSessionWithUser(e.Message.m_steamIDRemote);
		}
	}

	private void ISteamClientService_P2PSessionConnectFail(object sender, P2PSessionConnectFailEventArgs e)
	{
		Log("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", e.Message.m_steamIDRemote, e.Message.m_eP2PSessionError);
		// While still connecting, a server failure is only logged and the attempt goes on. In the
		// connected and authenticating states a server failure disconnects, passing the Steam
		// error code along. Failures from other peers are only logged, and the failed and
		// disconnected states ignore the event.
		switch (this.GameClientConnectionState)
		{
			case GameClientConnectionState.ConnectingToServer:
				Log("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", e.Message.m_steamIDRemote, e.Message.m_eP2PSessionError);
				if (e.Message.m_steamIDRemote == (ulong)SteamIDServer)
				{
					LogWarning("Not disconnecting just yet, giving it another chance...");
				}
				return;
			case GameClientConnectionState.ConnectedToServer:
			case GameClientConnectionState.AuthenticatingToServer:
			case GameClientConnectionState.AuthenticatedToServer:
				Log("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", e.Message.m_steamIDRemote, e.Message.m_eP2PSessionError);
				if (e.Message.m_steamIDRemote == (ulong)SteamIDServer)
				{
					this.Disconnect(GameDisconnectionReason.P2PFailure, e.Message.m_eP2PSessionError);
				}
				return;
			case GameClientConnectionState.ConnectionToServerHasFailed:
			case GameClientConnectionState.ConnectionToServerHasTimedOut:
			case GameClientConnectionState.AuthenticationHasFailed:
			case GameClientConnectionState.DisconnectedFromServer:
				return;
			default:
				// A connection state without a case here throws.
				throw new ArgumentOutOfRangeException();
		}
	}

	private void Session_LobbyDatachange(object sender, LobbyDataChangeEventArgs e)
	{
		// Whichever of the two keys changed, both are read again, so the notification always
		// carries the current value of each.
		if (e.Key == LobbyData.GameSyncState || e.Key == LobbyData.PlayerInTransition)
		{
			var gameSyncState = this.Session.GetLobbyData<SynchronizationState>(LobbyData.GameSyncState, SynchronizationState.Unset);
			var playerInTransition = this.Session.GetLobbyData(LobbyData.PlayerInTransition, false);
			if (gameSyncState == SynchronizationState.Rematch)
			{
				// After a rematch disconnection, the state is still logged and the synchronization
				// service is still notified.
				this.Disconnect(GameDisconnectionReason.Desync, 0);
			}
			GameClient.Log("SynchronizationState = {0}", gameSyncState);
			GameClient.Log("PlayerInTransition = {0}", playerInTransition);
			var synchronizationService = Services.GetService<ISynchronizationService>();
			synchronizationService.NotifySynchronizationStateChanged(this, new SynchronizationStateChangedArgs(gameSyncState, 0, playerInTransition));
		}
		if (this.Game != null)
		{
			// Runs for every changed key, not only the synchronization keys.
			this.Game.SessionLobbyDataChanged(e);
		}
	}

	public delegate void ProcessingOrderEventHandler(object sender, object order, int? empireIndex);
	public delegate void SendingMessageToServerEventHandler(object sender, object order, int? empireIndex);

	/// <summary>
	/// Because of Conditional, calls to this method are dropped from builds without UNITY_EDITOR,
	/// so the event never fires there.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	private void NotifyProcessingOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		if (OnProcessingOrder != null)
		{
			int? nullable = default(int?);
			// Only orders of the global Order type carry an empire index; any other order reports
			// null.
			if (order is global::Order)
			{
				nullable = (order as global::Order).EmpireIndex;
			}
			OnProcessingOrder(this, order, nullable);
		}
	}

	[Conditional("UNITY_EDITOR")]
	private void NotifySendingOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		if (OnSendingMessageToServer != null)
		{
			int? nullable = default(int?);
			if (order is global::Order)
			{
				nullable = (order as global::Order).EmpireIndex;
			}
			OnSendingMessageToServer(this, order, nullable);
		}
	}

	System.Collections.IEnumerator StandByServerGroundBattleProcessor(OrderStandByServerGroundBattle order)
	{
		// An invalid GUID ends the coroutine at once, with only a log line.
		if (!order.ServerGroundBattleGUID.IsValid)
		{
			Diagnostics.LogError("The serverGroundBattle GUID is not valid");
			yield break;
		}

		IGroundBattleRepositoryService groundBattleRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGroundBattleRepositoryService>();
		global::Game.AssertNotNull(groundBattleRepositoryService);

		GroundBattle groundBattle = null;
		if (!groundBattleRepositoryService.TryGetValue(order.ServerGroundBattleGUID, out groundBattle))
		{
			Diagnostics.LogError("The groundBattle with GUID {0} is not registered", new object[] { order.ServerGroundBattleGUID });
			yield break;
		}

		groundBattle.StandBy();
	}
}
