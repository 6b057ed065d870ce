using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Cyrotor.Tests
{
	// The start as the Host joins it. The frame loop, the scenes and the services are the engine's and the program's statics.
	[Collection("Unity frame loop")]
	public class StartTests
	{
		const int MaximumFrames = 3000;

		[Fact]
		public void TheProgramEndsAtTheSteamLaunchCheckAndQuits()
		{
			Assert.Equal(0, Program.Main(new string[0]));

			// Steam refused the launch in the boot scene, so the loading scene was never built.
			Assert.True(SceneManager.GetSceneByName(Scenes.Boot).IsValid());
			Assert.False(SceneManager.GetSceneByName(Scenes.Loading).IsValid());
		}

		[Fact]
		public void BehindTheLaunchCheckTheMainSceneLoadsTheRuntimeAndShowsTheMainMenu()
		{
			var errors = new List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			try
			{
				using (new Definitions.ProgramRun())
				{
					int frames = 0;
					Func<bool> mainMenuShown = () => Services.GetService<Cyrotor.Unity.Gui.IGuiService>()?.GetWindow<MainMenuScreen>(false)?.Visible == true;
					PlayerLoop.Run(() => mainMenuShown() || ++frames > MaximumFrames);

					Assert.True(Services.GetService<IRuntimeService>().Runtime.HasBeenLoaded);
					Assert.True(mainMenuShown());
					// On the way only GamesightManager logs an error: the scene holds no API key for the ad service.
					Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
				}
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}
	}
}
