/*
 * Lets players who are still joining catch up with a running game before the next turn begins.
 * Begin posts a join chat message for each connection flagged PendingConnection and, if any exist,
 * sets the lobby's PlayerInTransition data. Run answers game download requests each tick and, once
 * CheckClientsSync accepts every connection, clears that lobby data and moves to
 * GameServerState_Turn_Begin with true as its parameter. End then runs ProcessPendingConnection
 * for each connection still pending, which announces the player's empire and clears the flag.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameServerState_Transition : GameServerState
{
	public GameServerState_Transition(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		IChatClientService chatClientService = Services.GetService<IChatClientService>();
		bool anyClientJoining = false;
		foreach (KeyValuePair<ulong, GameClientConnection> keyValuePair in this.GameServer.GameClientConnections)
		{
			if ((keyValuePair.Value.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != 0)
			{
				// Stays empty when Steam is not running, so the chat message then shows no name.
				string arg = string.Empty;
				if (SteamAPI.IsSteamRunning)
				{
					arg = LobbySlot.FindUsername(this.GameServer.Session, keyValuePair.Value.SteamIDRemote);
				}
				string mValue = Gui.Localize("%PlayerJoinChatMessage", new object[]
				{
					arg
				});
				chatClientService.PostMessage(new ChatMessage(mValue, ChatMessageOption.TypeSystem));
				anyClientJoining = true;
			}
		}
		if (anyClientJoining)
		{
			// Set only when at least one connection is pending; Run clears it once clients are in
			// sync.
			this.GameServer.Session.SetLobbyData(LobbyData.PlayerInTransition, true);
		}
	}

	public override void Run()
	{
		base.Run();
		this.RespondToDownloadGameRequests();
		if (this.CheckClientsSync())
		{
			GameServer.Log("Transition is synced.", new object[0]);
			this.GameServer.Session.SetLobbyData(LobbyData.PlayerInTransition, false);
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_Begin), new object[]
			{
				true
			});
		}
	}

	public override void End(bool abort)
	{
		foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
		{
			if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != 0)
			{
				this.ProcessPendingConnection(gameClientConnection);
			}
		}
		// Pending connections are processed before the base End so their messages go out while
		// this state is still ending.
		base.End(abort);
	}

	/// <summary>
	/// Returns true only when no connection blocks the transition; an empty connection set also
	/// gives true. A connection in ConnectedToServer always blocks. An AuthenticatedToServer
	/// connection passes if its client state starts with GameClientState_Turn_Dump_Finished, or if
	/// it is pending and its state starts with GameClientState_GameLaunchedAndReady. Example: a
	/// pending client in GameClientState_Turn_Main fails both tests and yields false. Connections
	/// in any other state are skipped.
	/// </summary>
	private bool CheckClientsSync()
	{
		foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
		{
			switch (gameClientConnection.GameClientConnectionState)
			{
			case GameClientConnectionState.AuthenticatedToServer:
				if (!gameClientConnection.GameClientState.StartsWith("GameClientState_Turn_Dump_Finished"))
				{
					if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) == 0 || !gameClientConnection.GameClientState.StartsWith("GameClientState_GameLaunchedAndReady"))
					{
						return false;
					}
				}
				break;
			case GameClientConnectionState.ConnectedToServer:
				return false;
			}
		}
		return true;
	}

	private void ProcessPendingConnection(GameClientConnection gameClientConnection)
	{
		IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
		IChatClientService chatClientService = Services.GetService<IChatClientService>();
		LobbySlot bySteamID = this.GameServer.Session.GetBySteamID(gameClientConnection.SteamIDRemote);
		// With no lobby slot the player cannot be matched to an empire, so the flag is left set
		// and nothing is sent.
		if (bySteamID == null)
		{
			GameServer.LogWarning("User 0x{0:x} is no longer associated to a lobby slot. This could happen is the connection is being lost.", new object[]
			{
				gameClientConnection.SteamIDRemote.AccountID
			});
			return;
		}
		// The lobby slot index is used as the index into the game's empire array.
		MajorEmpire majorEmpire = this.GameServer.Game.Empires[bySteamID.Index] as MajorEmpire;
		GameServer.AssertNotNull(majorEmpire);
		GameServer.LogWarning("PlayerTransition: Need to change the AI state here!", new object[0]);
		Message message = new GameServerPlayerUpdateMessage(gameClientConnection.SteamIDRemote, GameServerPlayerUpdateMessage.PlayerAction.Joined)
		{
			EmpireIndex = majorEmpire.Index,
			Name = bySteamID.Username
		};
		this.GameServer.SendMessageToClients(ref message);
		if (this.GameServer.Game != null)
		{
			// Only the joining client receives the AI execution mode of each major empire,
			// addressed by its SteamID.
			foreach (MajorEmpire empireToSend in this.GameServer.Game.EnumerableMajorEmpires)
			{
				Message aiModeMessage = new GameServerAIExecutionModeMessage(empireToSend.Index, empireToSend.Player.AiExecutionMode);
				this.GameServer.SendMessage(ref aiModeMessage, new SteamID[]
				{
					gameClientConnection.SteamIDRemote
				});
			}
		}
		string mValue = Gui.Localize("%PlayerAffectedToEmpireChatMessage", new object[]
		{
			bySteamID.Username,
			majorEmpire.LocalizedName
		});
		chatClientService.PostMessage(new ChatMessage(mValue, ChatMessageOption.TypeSystem));
		// XOR clears the flag here because this method runs only for connections that have it set;
		// on a connection without it, XOR would set it instead.
		gameClientConnection.GameClientConnectionFlags ^= GameClientConnectionFlags.PendingConnection;
	}
}
