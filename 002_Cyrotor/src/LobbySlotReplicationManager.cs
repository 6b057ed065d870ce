/*
 * Replicates lobby slots between Steam peers. ReplicateLobbySlot wraps a slot and the slot count
 * in a message with ID 402 and sends it reliably over Steam P2P, and received messages with that
 * ID are raised as LobbySlotReplicated events. BindServices must run first. It binds the Steam and
 * session services and, only while Steam is running, creates the networking proxy, accepts
 * incoming P2P session requests and registers the message class. Session changes subscribe to
 * incoming messages when a multiplayer session loads or starts, and on load failure or game end
 * they unsubscribe and close every tracked peer session. The send, accept and disconnect paths
 * share connectedPeers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Messaging;
using Cyrotor.Interop.Steamworks;

/// <summary>
/// Payload of LobbySlotReplicated: the received slot and the slot count the sender passed with it.
/// </summary>
public class LobbySlotReplicatedEventArgs : EventArgs
{
	public LobbySlotReplicatedEventArgs(LobbySlot lobbySlot, int numberOfLobbySlots)
	{
		this.LobbySlot = lobbySlot;
		this.NumberOfLobbySlots = numberOfLobbySlots;
	}

	public LobbySlot LobbySlot { get; private set; }

	public int NumberOfLobbySlots { get; private set; }
}

public class LobbySlotReplicationManager : Manager, ILobbySlotReplicationService, IService
{
	#region Events

	public event EventHandler<LobbySlotReplicatedEventArgs> LobbySlotReplicated;

	#endregion

	#region Variables

	Cyrotor.WeakReference<ISteamService> steamService;
	Cyrotor.WeakReference<ISteamNetworkingService> steamNetworkingService;
	Cyrotor.WeakReference<ISteamClientService> steamClientService;
	Cyrotor.WeakReference<ISessionService> sessionService;
	SteamNetworkingProxy steamNetworkingProxy;
	/// <summary>
	/// Guards against adding or removing the MessageReceived handler twice. It is flipped even when
	/// the services were missing and no handler was attached or removed.
	/// </summary>
	bool bondOnMessageReceived;
	/// <summary>
	/// Steam IDs with a P2P session opened by a send or an accepted request, each listed once, so
	/// DisconnectAllPeers can close them.
	/// </summary>
	List<SteamID> connectedPeers = new List<SteamID>();

	#endregion

	#region IService

	override public System.Collections.IEnumerator BindServices()
	{
		yield return base.BindServices();

		#region Services

		yield return base.BindService<ISteamService>(

			(Cyrotor.WeakReference<ISteamService> service) => this.steamService = service

		);

		yield return base.BindService<ISessionService>(

			(Cyrotor.WeakReference<ISessionService> service) => this.sessionService = service

		);

		#endregion

		#region Steam

		// Without Steam the proxy stays null, so ReplicateLobbySlot sends nothing and
		// DisconnectAllPeers closes nothing.
		if (steamService.Target.IsSteamRunning)
		{
			yield return base.BindService<ISteamNetworkingService>(

				(Cyrotor.WeakReference<ISteamNetworkingService> service) => this.steamNetworkingService = service

			);

			yield return base.BindService<ISteamClientService>(

				(Cyrotor.WeakReference<ISteamClientService> service) => this.steamClientService = service

			);

			this.steamNetworkingProxy = new SteamNetworkingProxy(SteamAPI.SteamNetworking, role: false);

			this.steamClientService.Target.ClientP2PSessionRequest += ISteamClientService_ClientP2PSessionRequest;
			
			this.steamNetworkingService.Target.RegisterMessageClass<LobbySlotReplicationMessage>();
		}

		#endregion

		this.sessionService.Target.SessionChange += this.ISessionService_SessionChange;

		// The manager is offered as the service only after every binding above has completed.
		Services.AddService<ILobbySlotReplicationService>(this);
	}

	#endregion

	#region Events

	void ISessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		switch (e.Action)
		{
			case SessionChangeAction.SessionLoadFailure:
			case SessionChangeAction.GameEndReached:
			#region SessionChangeAction.SessionLoadFailure || SessionChangeAction.GameEndReached

				switch (e.Session.SessionMode)
				{
					case SessionMode.Single:
					#region SessionMode.Single

						// Single and the multiplayer modes run the same teardown.
						if (this.bondOnMessageReceived)
						{
							if (this.steamClientService != null && this.steamNetworkingService.Target != null)
							{
								this.steamNetworkingService.Target.MessageReceived -= this.ISteamNetworkingService_MessageReceived;
							}

							this.bondOnMessageReceived = false;
						}

						this.DisconnectAllPeers();

						break;

					#endregion

					case SessionMode.Private:
					case SessionMode.Protected:
					case SessionMode.Public:
					case SessionMode.Friend:
					#region SessionMode.SkirmishLobby + SessionMode.Multiplayer + SessionMode.MultiplayerLobby

						if (this.bondOnMessageReceived)
						{
							if (this.steamClientService != null && this.steamNetworkingService.Target != null)
							{
								this.steamNetworkingService.Target.MessageReceived -= this.ISteamNetworkingService_MessageReceived;
							}

							this.bondOnMessageReceived = false;
						}

						this.DisconnectAllPeers();

						break;

					#endregion
				}

				break;

			#endregion

			case SessionChangeAction.SessionLoaded:
			case SessionChangeAction.GameStarted:
			case SessionChangeAction.GameRestarted:
			#region SessionChangeAction.SessionLoaded + SessionChangeAction.GameStarted + SessionChangeAction.GameRestarted

				switch (e.Session.SessionMode)
				{
					case SessionMode.Single:
					#region SessionMode.Single

						break;

					#endregion

					case SessionMode.Private:
					case SessionMode.Protected:
					case SessionMode.Public:
					case SessionMode.Friend:
					#region SessionMode.SkirmishLobby + SessionMode.Multiplayer + SessionMode.MultiplayerLobby

						// The flag keeps a repeated SessionLoaded, GameStarted or GameRestarted
						// from attaching the handler a second time.
						if (!this.bondOnMessageReceived)
						{
							if (this.steamClientService != null && this.steamNetworkingService.Target != null)
							{
								this.steamNetworkingService.Target.MessageReceived += this.ISteamNetworkingService_MessageReceived;
							}

							this.bondOnMessageReceived = true;
						}

						break;

					#endregion
				}

				break;

			#endregion
		}
	}

	void ISteamNetworkingService_MessageReceived(object sender, SteamNetworkingMessageReceivedEventArgs e)
	{
		switch (e.Message.ID)
		{
			// 402 is the ID that both LobbySlotReplicationMessage constructors pass to the base,
			// and the cast below skips any other message carrying that ID.
			case 402:
			#region LobbySlotReplicationMessage

				var lobbySlotReplicationMessage = e.Message as LobbySlotReplicationMessage;
				if (lobbySlotReplicationMessage != null)
				{
					this.NotifyLobbySlotReplicated(lobbySlotReplicationMessage.LobbySlot, lobbySlotReplicationMessage.NumberOfLobbySlots);
				}

				break;

			#endregion
		}
	}

	void ISteamClientService_ClientP2PSessionRequest(object sender, P2PSessionRequestEventArgs e)
	{
		SteamID steamIDRemote = new SteamID(e.Message.m_steamIDRemote);
		// Every request is accepted, even from a peer already listed, but the peer is recorded
		// only once.
		this.steamNetworkingProxy.AcceptP2PSessionWithUser(steamIDRemote);
		if (this.connectedPeers.Contains(steamIDRemote)) { return; }

		this.connectedPeers.Add(steamIDRemote);
	}

	private void DisconnectAllPeers()
	{
		if (this.steamNetworkingProxy != null)
		{
			// Walking backwards lets RemoveAt drop each entry without shifting the ones not yet
			// visited, so the list ends empty after every session is closed.
			for (int i = this.connectedPeers.Count - 1; i >= 0; --i)
			{
				this.steamNetworkingProxy.CloseP2PSessionWithUser(this.connectedPeers[i]);
				this.connectedPeers.RemoveAt(i);
			}
		}
	}

	#endregion

	#region Methods

	public void ReplicateLobbySlot(LobbySlot lobbySlot, int numberOfLobbySlots, SteamID steamIDRemote)
	{
		var message = new LobbySlotReplicationMessage(lobbySlot, numberOfLobbySlots);

		if (this.steamNetworkingProxy != null)
		{
			this.steamNetworkingProxy.SendP2PMessage(steamIDRemote, message, SteamNetworking.EP2PSend.k_EP2PSendReliable);
			// After sending, the peer is recorded so a later disconnect can close its session, and
			// a repeat send adds no duplicate.
			if (this.connectedPeers.Contains(steamIDRemote)) { return; }

			this.connectedPeers.Add(steamIDRemote);
		}
	}

	/// <summary>
	/// Sends one message per ID in order, for example three IDs give three reliable sends and up to
	/// three new peers.
	/// </summary>
	public void ReplicateLobbySlot(LobbySlot lobbySlot, int numberOfLobbySlots, SteamID[] steamIDRemote)
	{
		for (int i = 0; i < steamIDRemote.Length; i++)
		{
			ReplicateLobbySlot(lobbySlot, numberOfLobbySlots, steamIDRemote[i]);
		}
	}

	#endregion

	#region Notifications

	private void NotifyLobbySlotReplicated(LobbySlot lobbySlot, int numberOfLobbySlots)
	{
		if (this.LobbySlotReplicated != null)
		{
			this.LobbySlotReplicated(this, new LobbySlotReplicatedEventArgs(lobbySlot, numberOfLobbySlots));
		}
	}

	#endregion

	#region Environment

	protected override void Releasing()
	{
		Services.RemoveService<ILobbySlotReplicationService>();
		// This runs before the proxy reference is cleared below, because DisconnectAllPeers needs
		// the proxy to close the sessions.
		this.DisconnectAllPeers();

		if (this.steamService != null && this.steamService.Target != null)
		{
			if (this.steamNetworkingService != null && this.steamNetworkingService.Target != null)
			{
				this.steamNetworkingService.Target.UnregisterMessageClass<LobbySlotReplicationMessage>();
			}

			if (this.steamService.Target.IsSteamRunning && this.steamClientService != null && this.steamClientService.Target != null)
			{
				this.steamClientService.Target.ClientP2PSessionRequest -= ISteamClientService_ClientP2PSessionRequest;
			}
		}

		if (this.sessionService != null && this.sessionService.Target != null)
		{
			this.sessionService.Target.SessionChange -= this.ISessionService_SessionChange;
		}

		// Drops every subscriber so that no listener outlives the manager.
		this.LobbySlotReplicated = null;
		
		this.steamNetworkingProxy = null;
		this.steamService = null;
		this.steamNetworkingService = null;
		this.steamClientService = null;

		this.sessionService = null;

		base.Releasing();
	}

	#endregion
}

public class LobbySlotReplicationMessage : Message
{
	#region Constructors

	/// <summary>
	/// Used when a message is unpacked: the slot and count are filled by Unpack.
	/// </summary>
	public LobbySlotReplicationMessage()
		: base(402)
	{ }

	public LobbySlotReplicationMessage(LobbySlot lobbySlot, int numberOfLobbySlots) 
		: base(402)
	{
		this.LobbySlot = lobbySlot;
		this.NumberOfLobbySlots = numberOfLobbySlots;
	}

	#endregion

	#region Properties

	public LobbySlot LobbySlot
    {
		get; 
		private set;
	}

	public int NumberOfLobbySlots
	{
		get;
		private set;
	}

	#endregion

	#region Pack & Unpack

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// The write order must match Unpack: base fields, then the slot, then the count as a
		// 32-bit integer.
		LobbySlot.Pack(writer);
        writer.Write(NumberOfLobbySlots);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		// A fresh slot is created here because the parameterless constructor leaves LobbySlot
		// unset before it is read into.
		this.LobbySlot = new LobbySlot();
		LobbySlot.Unpack(reader);
		this.NumberOfLobbySlots = reader.ReadInt32();
	}

	#endregion
}
