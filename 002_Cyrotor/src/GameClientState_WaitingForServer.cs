/*
 * Client state that waits to learn the Steam game server before connecting. Single and Local
 * sessions connect at once; other sessions read the lobby's game server ID and start a 60 second
 * timeout coroutine. Each Run checks the session's server ID; once that ID is valid, Run signals
 * readiness, posts a change to GameClientState_ConnectingToServer and drops the timeout. Otherwise
 * Run advances the timeout, which disconnects with a TimedOut reason when it elapses. End removes
 * the "Loading" cursor key and discards the timeout.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using Steam = Cyrotor.Interop.Steamworks;
using Unity = UnityEngine;

public class GameClientState_WaitingForServer : GameClientState
{
	private const float Timeout = 60f;

	private Coroutine timeoutCoroutine;

	public GameClientState_WaitingForServer(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.AddMouseCursorKey("Loading");
		Diagnostics.Progress.SetProgress(0.1f, "%GameClientStateWaitingForServer", "NETWORKING");
		// Single player and local sessions skip the lobby lookup and connect straight away.
		if (this.GameClient.Session.SessionMode == SessionMode.Single || this.GameClient.Session.SessionMode == SessionMode.Local)
		{
			this.GameClient.OnSteamGameServerReady();
			this.GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer), new object[0]);
		}
		else
		{
			ISteamMatchMakingService steamMatchMakingService = Services.GetService<ISteamMatchMakingService>();
			uint serverIP;
			ushort serverPort;
			Steam.SteamID steamID;
			steamMatchMakingService.SteamMatchMaking.GetLobbyGameServer(this.GameClient.Session.SteamIDLobby, out serverIP, out serverPort, out steamID);
			// The lobby may not yet report a server; an invalid ID leaves SteamIDServer unchanged,
			// so Run keeps polling.
			if (steamID != null && steamID.IsValid)
			{
				this.GameClient.Session.SteamIDServer = steamID;
			}
			this.timeoutCoroutine = Coroutine.StartCoroutine(this.TimeoutAsync(60f), null);
		}
	}

	public override void Run()
	{
		base.Run();
		if (this.GameClient.Session.SteamIDServer != null && this.GameClient.Session.SteamIDServer.IsValid)
		{
			GameClient.Log("SteamGameServer found (0x{0:x}).", new object[]
			{
				(ulong)this.GameClient.Session.SteamIDServer
			});
			this.GameClient.OnSteamGameServerReady();
			this.GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer), new object[0]);
			// Clearing the timeout stops it from advancing, so it cannot disconnect after the
			// server has been found.
			this.timeoutCoroutine = null;
		}
		if (this.timeoutCoroutine != null && !this.timeoutCoroutine.IsFinished)
		{
			this.timeoutCoroutine.Run();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		base.RemoveMouseCursorKey("Loading");
		// Discarding the timeout here means it can never disconnect once the state has been left.
		this.timeoutCoroutine = null;
	}

	public IEnumerator TimeoutAsync(float duration)
	{
		// Control returns here only after the duration elapses, which means no valid server ID was
		// seen in time.
		yield return Coroutine.WaitForSeconds(duration);
		GameClient.LogWarning("Waiting for server timed out. Cannot retrieve game server's SteamID.", new object[0]);
		this.GameClient.Disconnect(GameDisconnectionReason.TimedOut, 0, null, null);
		yield break;
	}
}
