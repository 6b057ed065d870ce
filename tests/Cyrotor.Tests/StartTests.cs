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
		// Skipped until the start's files are in the build: the bootloader waits on VideoManager (issue 9), the application
		// and the runtime on Database<T> and Diagnostics.LogFormat (issue 5), the runtime's states on the view and GUI (8, 9).
		const string WaitsOnParts = "the start's files wait on issues 5, 8 and 9";
		const int MaximumFrames = 3000;

		[Fact(Skip = WaitsOnParts)]
		public void TheProgramEndsAtTheSteamLaunchCheckAndQuits()
		{
			Assert.Equal(0, Program.Main(new string[0]));

			// Steam refused the launch in the boot scene, so the loading scene was never built.
			Assert.True(SceneManager.GetSceneByName(Scenes.Boot).IsValid());
			Assert.False(SceneManager.GetSceneByName(Scenes.Loading).IsValid());
		}

		[Fact(Skip = WaitsOnParts)]
		public void BehindTheLaunchCheckTheMainSceneLoadsTheRuntimeAndGoesOutGame()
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
		}
	}
}
