/*
 * Main turn state of the client. On its first Begin only, it hides the loading window, drops the
 * "Loading" cursor key, moves the galaxy view to the local empire's main system, sends the
 * game-start event to the audio modules and shows the galaxy. Every Begin refreshes the weak
 * reference to the ground-battle repository, and each Run updates the ground battles through it.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using System;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;

public class GameClientState_Turn_Main : GameClientState<GameClientState_Turn_Main>
{
	public bool RunOnce { get; private set; }

	[global::Cyrotor.Unity.Framework.Ancillary]
	private global::Cyrotor.WeakReference<IGroundBattleRepositoryService> GroundBattleRepositoryService { get; set; }

	public GameClientState_Turn_Main(GameClient gameClient) : base(gameClient)
	{
		// Starts true so the first Begin performs the one-time setup and then clears the flag.
		this.RunOnce = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.GroundBattleRepositoryService = Services.GetServiceWeakRef<IGroundBattleRepositoryService>();
		if (this.RunOnce)
		{
			this.RunOnce = false;
			Gui.GuiService.HideWindow<LoadingWindow>(false);
			base.RemoveMouseCursorKey("Loading");
			IViewService viewService = Services.GetService<IViewService>();
			if (viewService != null)
			{
				GalaxyView galaxyView = (GalaxyView)viewService.FindByType(typeof(GalaxyView));
				if (galaxyView != null)
				{
					// Requests the current target level again, passing false and the local
					// empire's main system position as the level parameters.
					galaxyView.RequestGalaxyViewLevelChange(galaxyView.TargetGalaxyViewLevel.GetType(), new object[]
					{
						false,
						GalaxyView.GetLocalEmpireMainSystemPosition()
					});
				}
			}
			IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
			audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.GameStart);
			Gui.ShowGalaxyForOptimization();
		}
	}

	public override void Run()
	{
		base.Run();
		this.UpdateGroundBattles();
	}

	private void UpdateGroundBattles()
	{
		if (!this.GroundBattleRepositoryService.IsAlive)
		{
			return;
		}
		// Iteration is skipped when the repository reports no battles.
		if (this.GroundBattleRepositoryService.Target.GroundBattlesCount > 0)
		{
			foreach (GroundBattle groundBattle in this.GroundBattleRepositoryService.Target)
			{
				groundBattle.Update();
			}
		}
	}
}
