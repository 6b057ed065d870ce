/*
 * Brings up the Steam game server for a networked session and moves the server state machine on to
 * launching the game once Steam reports a connection. Local and single-player sessions skip Steam
 * entirely and advance at once. For other modes, Begin calls InitializeServer, which attaches
 * three handlers to the server service, starts and configures SteamGameServer, and logs on
 * anonymously. The connected handler links the lobby to the server's SteamID and sets connected,
 * which Run polls each tick to post the change to GameServerState_LaunchGame. The bond flag
 * records whether the handlers were attached, so End detaches them only in that case.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Steam;
using System;

public class GameServerState_InitializeServer : GameServerState
{
	/// <summary>
	/// Held weakly so this state does not keep the service alive; InitializeServer asserts the
	/// target is present before using it.
	/// </summary>
	private Cyrotor.WeakReference<ISteamServerService> serverService;

	private SteamGameServer steamGameServer;

	/// <summary>
	/// Set by Begin for local or single-player sessions, or by the connected handler; Run advances
	/// only once it is true.
	/// </summary>
	private bool connected;

	/// <summary>
	/// True only between attaching and detaching the service handlers, so End never detaches
	/// handlers that were never attached.
	/// </summary>
	private bool bond;

	public GameServerState_InitializeServer(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// Reset on every Begin so a reused state object does not carry an earlier connection into
		// the new attempt.
		this.connected = false;
		// Local and single-player sessions have no Steam server, so the game server counts as
		// created right away.
		if (this.GameServer.Session.SessionMode == SessionMode.Local || this.GameServer.Session.SessionMode == SessionMode.Single)
		{
			this.GameServer.OnSteamGameServerCreated();
			this.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
			this.connected = true;
		}
		else
		{
			this.InitializeServer();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		// Local and single-player sessions never reach InitializeServer, so bond stays false for
		// them and End does nothing here.
		if (this.bond)
		{
			this.serverService.Target.ServerSteamServersConnected -= new EventHandler<SteamServersConnectedEventArgs>(this.ISteamServerService_SteamServersConnected);
			this.serverService.Target.ServerSteamServerConnectFailure -= new EventHandler<SteamServerConnectFailureEventArgs>(this.ISteamServerService_SteamServerConnectFailure);
			this.serverService.Target.ServerSteamServersDisconnected -= new EventHandler<SteamServersDisconnectedEventArgs>(this.ISteamServerService_SteamServersDisconnected);
			this.bond = false;
		}
	}

	public override void Run()
	{
		base.Run();
		if (this.connected)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
		}
	}

	private void InitializeServer()
	{
		// An existing Steam game server is disconnected first so Init below starts from a fresh
		// instance.
		if (SteamAPI.SteamGameServer != null)
		{
			this.GameServer.Disconnect();
		}
		this.serverService = Services.GetServiceWeakRef<ISteamServerService>();
		GameServer.Assert(this.serverService.IsAlive && this.serverService.Target != null);
		// Handlers are attached before Init and LogOnAnonymous so a connection result reported
		// after logon reaches them.
		this.serverService.Target.ServerSteamServersConnected += new EventHandler<SteamServersConnectedEventArgs>(this.ISteamServerService_SteamServersConnected);
		this.serverService.Target.ServerSteamServerConnectFailure += new EventHandler<SteamServerConnectFailureEventArgs>(this.ISteamServerService_SteamServerConnectFailure);
		this.serverService.Target.ServerSteamServersDisconnected += new EventHandler<SteamServersDisconnectedEventArgs>(this.ISteamServerService_SteamServersDisconnected);
		this.bond = true;
		EServerMode server_MODE = EServerMode.EServerModeAuthenticationAndSecure;
		bool flag = SteamGameServer.Init(0u, Runtime.SteamPort, Runtime.GamePort, Runtime.QueryPort, server_MODE, Runtime.Version);
		// On failure the server is shut down and connected stays false, so Run does not advance
		// out of this state.
		if (!flag)
		{
			GameServer.LogError("SteamGameServer initialization failed.", new object[0]);
			SteamGameServer.Shutdown();
			return;
		}
		this.steamGameServer = SteamAPI.SteamGameServer;
		GameServer.AssertNotNull(this.steamGameServer);
		GameServer.Log("SteamGameServer initialized.", new object[0]);
		this.steamGameServer.SetProduct(Application.Name);
		this.steamGameServer.SetModDir(Runtime.ModDir);
		// Heartbeats are enabled only for public servers.
		this.steamGameServer.EnableHeartbeats(this.GameServer.IsPublic);
		this.steamGameServer.LogOnAnonymous();
	}

	private void ISteamServerService_SteamServersConnected(object sender, SteamServersConnectedEventArgs e)
	{
		// The SteamID must be valid here because it is passed to SetLobbyGameServer just below.
		GameServer.Assert(this.steamGameServer.SteamID.IsValid);
		GameServer.Log("SteamGameSever successfully connected.", new object[0]);
		ISteamMatchMakingService service = Services.GetService<ISteamMatchMakingService>();
		// Links the session's lobby to this server so lobby members can find it by its SteamID.
		service.SteamMatchMaking.SetLobbyGameServer(this.GameServer.Session.SteamIDLobby, 0u, 0, this.steamGameServer.SteamID);
		this.GameServer.OnSteamGameServerCreated();
		this.connected = true;
	}

	/// <summary>
	/// Only logs the result code; connected is left unchanged.
	/// </summary>
	private void ISteamServerService_SteamServerConnectFailure(object sender, SteamServerConnectFailureEventArgs e)
	{
		GameServer.LogError("SteamGameServer connection failure. ({0})", new object[]
		{
			e.Message.m_eResult
		});
	}

	private void ISteamServerService_SteamServersDisconnected(object sender, SteamServersDisconnectedEventArgs e)
	{
		GameServer.LogError("SteamGameServer disconnected. ({0})", new object[]
		{
			e.Message.m_eResult
		});
	}
}
