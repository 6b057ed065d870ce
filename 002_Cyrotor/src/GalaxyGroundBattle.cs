/*
 * Connects a ground battle game entity to its view on the galaxy map. When the battle asks to be
 * shown, the active player's other running encounters and ground battles are shut down, the battle
 * screen is bound, a viewer is created from the prefab or reused and prepared, and the galaxy view
 * switches to the ground battle level. Ignite stores the entity, subscribes to its display request
 * and to end-turn client state changes, and records the turn it started on. When the viewer exits,
 * a stop audio event carries the player's result, the viewer is destroyed, the galaxy view returns
 * to the overview and the battle is told it finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class GalaxyGroundBattle : GalaxyEntity
{
	[SerializeField]
	private GameObject viewerPrefab;

	private GroundBattle groundBattle;

	private GroundBattleBattleReport battleReport;

	private GroundBattleViewer viewer;

	private IEndTurnService endTurnService;

	/// <summary>
	/// Stays -1 if no end-turn service is found in Ignite; otherwise holds the turn the battle was
	/// ignited on.
	/// </summary>
	private int startingTurn = -1;

	public GroundBattleViewer Viewer
	{
		get
		{
			return this.viewer;
		}
	}

	public GroundBattle GroundBattle
	{
		get
		{
			return this.groundBattle;
		}
	}

	/// <summary>
	/// Asks the viewer of each ground battle in which the empire is attacker or defender to exit
	/// with true. It returns silently if either service is not registered, and skips battles that
	/// have no spawned object, component or viewer.
	/// </summary>
	public static void ShutdownRunningGalaxyGroundBattle(Empire empire)
	{
		IGalaxyEntityFactoryService entityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		if (entityFactoryService == null)
		{
			return;
		}
		IGroundBattleRepositoryService groundBattleRepository = Services.GetService<IGroundBattleRepositoryService>();
		if (groundBattleRepository == null)
		{
			return;
		}
		foreach (GroundBattle groundBattle in groundBattleRepository.GroundBattles)
		{
			if (groundBattle.AttackerEmpire == empire || groundBattle.DefenderEmpire == empire)
			{
				GameObject gameObject = null;
				if (entityFactoryService.TryGetValue(groundBattle.GUID, out gameObject))
				{
					GalaxyGroundBattle component = gameObject.GetComponent<GalaxyGroundBattle>();
					if (component != null && component.Viewer != null)
					{
						component.Viewer.Exit(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// The shutdowns run before this battle's screen and viewer are set up.
	/// </summary>
	public void AskTransitionToBattle()
	{
		IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = playerControllerRepository.ActivePlayerController.Empire as Empire;
		GalaxyEncounter.ShutdownRunningGalaxyEncounters(empire);
		GalaxyGroundBattle.ShutdownRunningGalaxyGroundBattle(empire);
		IViewService viewService = Services.GetService<IViewService>();
		this.battleReport = this.groundBattle.BattleReport;
		Gui.GuiService.GetWindow<GroundBattleScreen>(true).Bind(this.groundBattle, this.battleReport);
		IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
		audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.GroundBattleStart, new object[0]);
		// Only an exact match with AttackerEmpire counts as the attacker; every other empire is
		// treated as the defender.
		GroundBattleOpponent opponent = (empire == this.groundBattle.AttackerEmpire) ? GroundBattleOpponent.Attacker : GroundBattleOpponent.Defender;
		// The viewer is created and the exit handler subscribed only when no viewer exists. The
		// handler unsubscribes itself and HideViewer nulls the field, so the next call builds a
		// fresh viewer and subscribes again.
		if (this.Viewer == null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.viewerPrefab, base.transform);
			this.viewer = gameObject.GetComponent<GroundBattleViewer>();
			this.Viewer.OnExited += this.GroundBattleViewer_OnExited;
		}
		this.Viewer.PrepareBattle(this.battleReport, opponent, this.GroundBattle);
		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		// The battle object itself is passed as the argument of the level change.
		galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GroundBattle), new object[]
		{
			this
		});
	}

	/// <summary>
	/// AskTransitionToBattle must have created the viewer first; otherwise only a warning is logged
	/// and nothing runs.
	/// </summary>
	public void DisplayViewer(bool playTransition)
	{
		if (this.Viewer == null)
		{
			Diagnostics.LogWarning("GalaxyGroundBattle.DisplayViewer: the viewer isn't already been instantiated!");
			return;
		}
		this.Viewer.RunBattle(playTransition);
	}

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		// GameEntity is read only after the base Ignite has finished.
		this.groundBattle = (base.GameEntity as GroundBattle);
		this.groundBattle.OnViewerDisplayRequested += this.GroundBattle_OnViewerDisplayRequested;
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService != null)
		{
			this.startingTurn = this.endTurnService.Turn;
			this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
		}
		yield break;
	}

	/// <summary>
	/// The base release runs before Unload drops this object's subscriptions and references.
	/// </summary>
	public override void Release(GalaxyEntity.UnbindType unbindType)
	{
		base.Release(unbindType);
		this.Unload();
	}

	/// <summary>
	/// Unsubscribes first, then picks the player's side the same way as AskTransitionToBattle. It
	/// reads that side's result from the report stored there and sends it with the stop audio event
	/// before hiding the viewer.
	/// </summary>
	private void GroundBattleViewer_OnExited(object sender, GroundBattleViewerExitedEventArgs args)
	{
		this.Viewer.OnExited -= this.GroundBattleViewer_OnExited;
		IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
		GroundBattleOpponent opponent = (playerControllerRepository.ActivePlayerController.Empire != this.groundBattle.AttackerEmpire) ? GroundBattleOpponent.Defender : GroundBattleOpponent.Attacker;
		GroundBattleResult opponentResult = this.battleReport.GetOpponentResult(opponent);
		IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
		audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.GroundBattleStop, new object[]
		{
			opponentResult
		});
		this.HideViewer();
	}

	private void GroundBattle_OnViewerDisplayRequested(object sender, GroundBattleViewerDisplayRequestedEventArgs args)
	{
		this.AskTransitionToBattle();
	}

	private void HideViewer()
	{
		if (this.Viewer == null)
		{
			Diagnostics.LogWarning("GalaxyGroundBattle.HideViewer: the viewer has already been destroyed!");
			return;
		}
		// The field is cleared after destruction, so later calls see no viewer.
		UnityEngine.Object.Destroy(this.Viewer.gameObject);
		this.viewer = null;
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			if (viewService.CurrentView is GalaxyView)
			{
				Gui.ShowGalaxyForOptimization();
				(viewService.CurrentView as GalaxyView).RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[0]);
			}
			if (Gui.GuiGameWindowService.IsInScanView)
			{
				Gui.GuiGameWindowService.ToggleScanView();
			}
		}
		// Called whenever a viewer existed, even if no view service is registered.
		this.groundBattle.OnBattleFinished();
	}

	private void Unload()
	{
		// Undoes the subscription made in Ignite and clears the references.
		this.groundBattle.OnViewerDisplayRequested -= this.GroundBattle_OnViewerDisplayRequested;
		this.groundBattle = null;
		this.battleReport = null;
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			this.endTurnService = null;
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// The viewer exits once the client reaches the finished-and-locked turn state at least one
		// turn after the start. For example, a battle started on turn 5 exits at that state on
		// turn 6 or later. The service is non-null here because the subscription is only made when
		// it exists.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) && this.endTurnService.Turn >= this.startingTurn + 1 && this.Viewer != null)
		{
			this.Viewer.Exit(false);
		}
	}
}
