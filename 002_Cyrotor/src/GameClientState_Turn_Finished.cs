/*
 * Runs the client's work after a turn is finished. Begin starts a coroutine that calls DoPasses
 * for each empire in order, looks up the repository services, and then submits or auto-starts
 * pending encounter and ground-battle setups that belong to the active player's empire. Each Run
 * advances the coroutine until it finishes and then drops it, and updates every ground battle
 * whether or not the passes are done. Begin must run before Run, because Run dereferences the
 * ground-battle weak reference that Begin assigns.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections;

public class GameClientState_Turn_Finished : GameClientState<GameClientState_Turn_Finished>
{
	/// <summary>
	/// Set to null once the per-empire passes have completed, so Run stops advancing it.
	/// </summary>
	private Coroutine coroutine;

	private IEncounterRepositoryService encounterRepositoryService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public GameClientState_Turn_Finished(GameClient gameClient) : base(gameClient)
	{
	}

	[global::Cyrotor.Unity.Framework.Ancillary]
	private global::Cyrotor.WeakReference<IGroundBattleRepositoryService> GroundBattleRepositoryService { get; set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// The coroutine is advanced only from Run; the setup validations below do not wait for it.
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
		this.GroundBattleRepositoryService = Services.GetServiceWeakRef<IGroundBattleRepositoryService>();
		this.encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		// Both validations need the services fetched just above, and each returns early when a
		// needed service or the active player's empire is missing.
		this.ValidateWaitingEncounterSetups();
		this.ValidateWaitingGroundBattleSetups();
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine != null)

		{
			this.coroutine.Run();
			if (this.coroutine.IsFinished)
			{

				// Dropping the finished coroutine keeps later Run calls from advancing it again.
				this.coroutine = null;
			}
		}

		// Ground battles keep updating on every call, both before and after the passes finish.
		this.UpdateGroundBattles();
	}

	/// <summary>
	/// Walks the empires in index order and yields each empire's DoPasses result, tagged with this
	/// state's name; with three empires it yields three times.
	/// </summary>
	private IEnumerator RunAsync()
	{
		int empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			yield return empire.DoPasses("GameClientState_Turn_Finished");
			empireIndex++;
		}
	}

	private void UpdateGroundBattles()
	{

		// The weak reference may no longer hold the repository, and in that case nothing is
		// updated.
		if (!this.GroundBattleRepositoryService.IsAlive)
		{
			return;
		}
		foreach (GroundBattle groundBattle in this.GroundBattleRepositoryService.Target)
		{
			groundBattle.Update();
		}

	}

	private void ValidateWaitingEncounterSetups()
	{
		if (this.encounterRepositoryService == null || this.playerControllerRepositoryService == null || this.playerControllerRepositoryService.ActivePlayerController == null || this.playerControllerRepositoryService.ActivePlayerController.Empire == null)
		{
			return;
		}
		// Contenders and groups are matched by the index of the active player's empire.
		int empireIndex = this.playerControllerRepositoryService.ActivePlayerController.Empire.Index;
		foreach (Encounter encounter in this.encounterRepositoryService.Encounters)
		{
			// A setup is submitted only for encounters still in setup where the local contender
			// is ready for battle but its group is neither ready nor given a status.
			if (encounter != null && encounter.State == EncounterState.Setup)
			{
				EncounterContender contenderByEmpireIndex = encounter.GetContenderByEmpireIndex(empireIndex);
				EncounterGroup groupByEmpireIndex = encounter.GetGroupByEmpireIndex(empireIndex);
				if (contenderByEmpireIndex != null && groupByEmpireIndex != null && contenderByEmpireIndex.State == EncounterContenderState.ReadyForBattle && !groupByEmpireIndex.IsReady && groupByEmpireIndex.GroupStatus == EncounterGroupStatus.Undefined)
				{
					// Posts the group's existing setup unchanged through the active player
					// controller.
					OrderSubmitEncounterGroupSetup order = new OrderSubmitEncounterGroupSetup(encounter.GUID, groupByEmpireIndex.Index, groupByEmpireIndex.Setup, false);
					this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
				}
			}
		}
	}

	private void ValidateWaitingGroundBattleSetups()
	{
		if (!this.GroundBattleRepositoryService.IsAlive || this.playerControllerRepositoryService == null || this.playerControllerRepositoryService.ActivePlayerController == null || this.playerControllerRepositoryService.ActivePlayerController.Empire == null)
		{
			return;
		}
		// The controller's empire is cast to the concrete Empire type to reach its GUID; any other
		// implementation makes the method return.
		Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (empire == null)
		{
			return;
		}
		foreach (GroundBattle groundBattle in this.GroundBattleRepositoryService.Target.GroundBattles)
		{
			// Auto-start applies only to battles that have spawned, are not finished and have no
			// battle report, and where the local empire is either the attacker or the defender and
			// has not yet set its strategy.
			if (groundBattle != null && !groundBattle.Finished && groundBattle.SpawnReport != null && groundBattle.BattleReport == null && ((!groundBattle.IsAttackerStrategySet && empire.GUID == groundBattle.AttackerEmpireGUID) || (!groundBattle.IsDefenderStrategySet && empire.GUID == groundBattle.DefenderEmpireGUID)))
			{
				groundBattle.AutoStart();
			}
		}
	}
}
