using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Cyrotor.Tests
{
	// The start as the Host joins it. The frame loop, the scenes and the services are the engine's and the program's statics.
	public class StartTests
	{
		// The application's ignition waits on every manager, and two wait on services that files still listed provide: CameraManager
		// on IVideoOptionsService (the game's VideoManager) and LipSyncManager on IAudioDialogueService (the framework's AudioManager).
		// Past them the runtime loads the vanilla module, whose AIPlugin registers the AI module with AIManager (IAILoaderService); its
		// state machine is the game's Runtime with RuntimeState_Bootstrapper, RuntimeState_OutGame, OutGameView, GuiManager and
		// MainMenuScreen. All of these are listed in the knot.
		const string WaitsOnTheKnot = "waits on the knot: VideoManager, AudioManager, AIManager, the game's Runtime and its states, OutGameView, GuiManager, MainMenuScreen";
		const int MaximumFrames = 3000;

		[Fact]
		public void TheProgramEndsAtTheSteamLaunchCheckAndQuits()
		{
			Assert.Equal(0, Program.Main(new string[0]));

			// Steam refused the launch in the boot scene, so the loading scene was never built.
			Assert.True(SceneManager.GetSceneByName(Scenes.Boot).IsValid());
			Assert.False(SceneManager.GetSceneByName(Scenes.Loading).IsValid());
		}

		[Fact(Skip = WaitsOnTheKnot)]
		public void BehindTheLaunchCheckTheMainSceneLoadsTheRuntimeAndShowsTheMainMenu()
		{
			Scenes.Install();
			SceneManager.LoadScene(Scenes.Main);
			Type runtimeServiceType = Type.GetType("Cyrotor.Unity.Runtime.IRuntimeService, Cyrotor", true);
			int frames = 0;
			Func<dynamic> runtime = () => ((dynamic)Services.GetService(runtimeServiceType))?.Runtime;

			PlayerLoop.Run(() => (runtime() != null && runtime().HasBeenLoaded) || ++frames > MaximumFrames);
			Assert.True(runtime().HasBeenLoaded);
			Assert.Equal("Cyrotor", runtime().RuntimeModules[0].Name.ToString());
			// The project's Steam services were there for the managers that wait on them, and answer that Steam is not running.
			Assert.False(Services.GetService<ISteamService>().IsSteamRunning);
			Assert.Null(Services.GetService<ISteamMatchMakingService>().SteamMatchMaking);

			PlayerLoop.Run(() => runtime().FiniteStateMachine.CurrentState?.GetType().Name == "RuntimeState_OutGame" || ++frames > MaximumFrames);
			Assert.Equal("RuntimeState_OutGame", runtime().FiniteStateMachine.CurrentState.GetType().Name);

			// The out-game view shows the main menu.
			dynamic gui = Services.GetService(Type.GetType("IGuiService, Cyrotor.Game", true));
			Type mainMenuScreen = Type.GetType("MainMenuScreen, Cyrotor.Game", true);
			Func<bool> mainMenuShown = () => gui.GetWindow(mainMenuScreen, false)?.Visible == true;
			PlayerLoop.Run(() => mainMenuShown() || ++frames > MaximumFrames);
			Assert.True(mainMenuShown());
		}
	}
}
