using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Session;

/// <summary>
/// The game's session: its lobby slots, the local player's readiness, its states from opening to
/// launch, and the game server (on the host) and client that its launch creates and that it runs
/// each frame.
/// </summary>
public class Session : Cyrotor.Unity.Session.Session, ILobbySlotController, IGameServerLauncher, IGameClientLauncher
{
	private readonly List<LobbySlot> lobbySlots = new List<LobbySlot>();

	private GameServer gameServer;

	private GameClient gameClient;

	private bool localPlayerReady;

	public Session()
	{
		this.FiniteStateMachine.RegisterInitialState(new SessionState_Opening(this));
		this.FiniteStateMachine.RegisterState(new SessionState_Opened(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenAndWait(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndReady(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndCounting(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndLaunching(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndLaunched(this));
		this.FiniteStateMachine.RegisterState(new SessionState_Synchronizing(this));
		this.FiniteStateMachine.PostStateChange(this.FiniteStateMachine.InitialStateType);
	}

	public event CollectionChangeEventHandler OnCollectionChange;

	public event Action<bool> OnLocalPlayerReady;

	public int Count
	{
		get { return this.lobbySlots.Count; }
	}

	public bool GameFailedToLaunch { get; set; }

	public IGameClient GameClient
	{
		get { return this.gameClient; }
	}

	public IGameServer GameServer
	{
		get { return this.gameServer; }
	}

	/// <summary>
	/// Each assignment is told to the current state, which moves to Opened or OpenedAndReady.
	/// </summary>
	public bool LocalPlayerReady
	{
		get
		{
			return this.localPlayerReady;
		}

		set
		{
			this.localPlayerReady = value;
			if (this.OnLocalPlayerReady != null)
			{
				this.OnLocalPlayerReady(value);
			}
		}
	}

	public bool ReturnToLobby { get; set; }

	public LobbySlot this[int index]
	{
		get { return this.lobbySlots[index]; }
	}

	/// <summary>
	/// The slot that the member holds: a free slot is held by no one.
	/// </summary>
	public LobbySlot GetBySteamID(SteamID steamID)
	{
		return this.lobbySlots.Find(slot => !slot.IsFree && slot.SteamIDMember == steamID);
	}

	public IEnumerator<LobbySlot> GetEnumerator()
	{
		return this.lobbySlots.GetEnumerator();
	}

	/// <summary>
	/// Adds empty slots, each with the game settings' competitor faction, or drops the last ones until the lobby holds count slots.
	/// </summary>
	public void RefreshLobbySlotCount(int count)
	{
		while (this.lobbySlots.Count < count)
		{
			this.lobbySlots.Add(new LobbySlot(this.lobbySlots.Count) { FactionName = Cyrotor.Unity.Framework.Services.GetService<IGameSettingService>().GetCompetitorFactionName(this.lobbySlots.Count) });
		}

		if (this.lobbySlots.Count > count)
		{
			this.lobbySlots.RemoveRange(count, this.lobbySlots.Count - count);
		}

		this.NotifyCollectionChange(null);
	}

	/// <summary>
	/// The members of the session hear of the slot's change; without a Steam lobby the local user
	/// is the only one.
	/// </summary>
	public void ReplicateLobbySlot(LobbySlot slot)
	{
		this.NotifyCollectionChange(slot);
	}

	/// <summary>
	/// Marks the local user's slots ready or not.
	/// </summary>
	public void SetLocalMemberReady(bool ready)
	{
		foreach (LobbySlot slot in this.lobbySlots)
		{
			if (slot.SteamIDMember == this.SteamIDUser && slot.IsReady != ready)
			{
				slot.IsReady = ready;
				this.ReplicateLobbySlot(slot);
			}
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.gameServer != null)
		{
			this.gameServer.Update();
		}

		if (this.gameClient != null)
		{
			this.gameClient.Update();
		}
	}

	void IGameServerLauncher.Launch()
	{
		this.gameServer = new global::GameServer(this);
	}

	void IGameClientLauncher.Launch()
	{
		this.gameClient = new global::GameClient(this);
	}

	protected override void OnSessionChange(SessionChangeAction action)
	{
		base.OnSessionChange(action);
		switch (action)
		{
			case SessionChangeAction.Opened:
			case SessionChangeAction.Reopened:
				this.PostStateChange(typeof(SessionState_Opened));
				break;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (this.gameClient != null)
		{
			this.gameClient.Dispose();
			this.gameClient = null;
		}

		if (this.gameServer != null)
		{
			this.gameServer.Dispose();
			this.gameServer = null;
		}

		base.Dispose(disposing);
	}

	private void NotifyCollectionChange(LobbySlot slot)
	{
		if (this.OnCollectionChange != null)
		{
			this.OnCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, slot));
		}
	}
}
