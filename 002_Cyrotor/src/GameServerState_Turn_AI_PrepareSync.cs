/*
 * Drains pending orders before the AI sync phase while keeping encounters and ground battles
 * running. Run updates every server encounter and ground battle on each tick, then advances
 * RunAsync; once it finishes, the state changes to GameServerState_Turn_AI_Sync. RunAsync waits
 * for clients to finish order processing, then repeats a short frame wait until the server has no
 * pending orders, then waits for client order processing again. The repository services are held
 * weakly and fetched in Begin, and each update is skipped when its service is gone.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameServerState_Turn_AI_PrepareSync : GameServerState<GameServerState_Turn_AI_PrepareSync>
{
	private Coroutine coroutine;

	[Ancillary]
	private Cyrotor.WeakReference<IServerEncounterRepositoryService> ServerEncounterRepositoryService { get; set; }

	[Ancillary]
	private Cyrotor.WeakReference<IServerGroundBattleRepositoryService> ServerGroundBattleRepositoryService { get; set; }

	public GameServerState_Turn_AI_PrepareSync(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.ServerEncounterRepositoryService = Services.GetServiceWeakRef<IServerEncounterRepositoryService>();
		this.ServerGroundBattleRepositoryService = Services.GetServiceWeakRef<IServerGroundBattleRepositoryService>();
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		// These updates run every tick, including ticks where the coroutine is still waiting.
		this.UpdateEncounters();
		this.UpdateGroundBattles();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_AI_Sync), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		while (!base.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		// Runs at least once, so even with no pending orders the coroutine waits before
		// rechecking.
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
			yield return null;
		}
		while (this.GameServer.HasPendingOrders);
		// Checked again because orders processed during the loop above may have left clients busy.
		while (!base.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		yield break;
	}

	private void UpdateEncounters()
	{
		if (!this.ServerEncounterRepositoryService.IsAlive)
		{
			return;
		}
		// The count check skips creating an enumerator when the repository is empty.
		if (this.ServerEncounterRepositoryService.Target.ServerEncountersCount > 0)
		{
			IEnumerator<ServerEncounter> encounterEnumerator = this.ServerEncounterRepositoryService.Target.GetEnumerator();
			while (encounterEnumerator.MoveNext())
			{
				ServerEncounter serverEncounter = encounterEnumerator.Current;
				serverEncounter.Update();
			}
		}
	}

	private void UpdateGroundBattles()
	{
		if (!this.ServerGroundBattleRepositoryService.IsAlive)
		{
			return;
		}
		if (this.ServerGroundBattleRepositoryService.Target.ServerGroundBattlesCount > 0)
		{
			IEnumerator<ServerGroundBattle> groundBattleEnumerator = this.ServerGroundBattleRepositoryService.Target.GetEnumerator();
			while (groundBattleEnumerator.MoveNext())
			{
				ServerGroundBattle serverGroundBattle = groundBattleEnumerator.Current;
				serverGroundBattle.Update();
			}
		}
	}
}
