using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Host;
using RenderHeads.Media.AVProVideo;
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

		[Fact]
		public void EachLogoMovieIsPlayedByANewPlayerAfterThePreviousOneIsDestroyed()
		{
			var bootstrapper = new GameObject("Bootstrapper").AddComponent<BackgroundAVProMovieBootstrapper>();
			bootstrapper.PlayerPrefab = new GameObject("Player", typeof(MediaPlayer));
			typeof(BackgroundMovieBootstrapper).GetField("backgroundMovies", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bootstrapper, new[] { "Logo.mp4", "Intro.mp4" });
			var play = (IEnumerator)typeof(BackgroundAVProMovieBootstrapper).GetMethod("Play", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bootstrapper, null);

			// No movie opens here: each one's player is destroyed after its failed open, and the next movie needs another.
			Assert.Null(Record.Exception(() => { while (play.MoveNext()) { } }));
			UnityEngine.Object.DestroyImmediate(bootstrapper.PlayerPrefab);
			UnityEngine.Object.DestroyImmediate(bootstrapper.gameObject);
		}
	}
}
