/*
 * Runs the introduction phase that follows the first turn start. Begin marks the introduction as
 * passed, records the first-time registry flag, and either plays the player faction's intro video
 * or skips it. It skips the video when a "-novideo" argument is present or the session is not
 * single-player. Begin also hides the galaxy and tells the game service that a new game started.
 * Run does nothing until the video is done. It then sends introduction and new-content events
 * once, steps a coroutine that runs each empire's introduction passes, and finally posts
 * GameClientState_Turn_Main. End restores the galaxy and the video cursor key.
 */
using System;
using System.Collections;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using UnityCoroutine = Cyrotor.Unity.UnityCoroutine;

public class GameClientState_Introduction : GameClientState
{
	/// <summary>
	/// Created lazily by Run, only after the video has finished and the first events have been
	/// sent, so the empire passes never overlap playback.
	/// </summary>
	private Cyrotor.Coroutine coroutine;

	public GameClientState_Introduction(GameClient gameClient)
		: base(gameClient)
	{
	}


	/// <summary>
	/// Gates Run. It is false only while the cutscene window is actually showing the movie.
	/// OnVideoPlaybackComplete sets it back to true.
	/// </summary>
	public bool VideoPlaybackComplete { get; private set; }

	/// <summary>
	/// Run is called repeatedly, so this flag keeps the introduction and content notifications to a
	/// single dispatch.
	/// </summary>
	public bool FirstEventsNotified { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		// GameClientState_Turn_Begin reads this flag. Setting it here means later turn starts go
		// straight to GameClientState_Turn_Main instead of returning to this state.
		this.GameClient.Game.IntroductionPassed = true;

		Cyrotor.Unity.Framework.Application.Registry.SetValue(TutorialManager.FirstTimeRegistryKey, true);

		bool noVideoArgument = false;
		// Any argument exactly equal to "-novideo" turns on the skip. The comparison is
		// case-sensitive, so "-NoVideo" does not count.
		string[] commandLineParameters = System.Environment.GetCommandLineArgs();
		foreach (string commandLineParameter in commandLineParameters)
		{
			noVideoArgument |= commandLineParameter.Equals("-novideo");
		}

		// Multiplayer sessions always skip the video, whatever the command line says.
		if (this.GameClient.Session.SessionMode != SessionMode.Single)
		{
			noVideoArgument = true;
		}

		if (noVideoArgument)
		{
			this.VideoPlaybackComplete = true;
		}
		else
		{
			this.PlayIntroductionVideo();
		}

		// Paired with ShowGalaxyForOptimization in End.
		Gui.HideGalaxyForOptimization();

		IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
		Game.AssertNotNull(prismGameService);
		prismGameService.OnNewGameStarted();
	}

	/// <summary>
	/// Static, so it is shared by every instance. PlayIntroductionVideo sets it when it takes the
	/// video path, and End uses it to know whether the cutscene cursor key must be removed.
	/// </summary>
	public static bool VideoInProgress = false;

	public override void Run()
	{
		base.Run();

		if (this.VideoPlaybackComplete == false)
		{
			return;
		}

		if (this.FirstEventsNotified == false)
		{
			this.FirstEventsNotified = true;

			IEventService eventService = Services.GetService<IEventService>();
			Game.AssertNotNull(eventService);

			// One EventEmpireIntroduction per empire, in the order of the Empires array.
			for (int i = 0; i < this.GameClient.Game.Empires.Length; i++)
			{
				Empire empire = this.GameClient.Game.Empires[i];
				eventService.Notify(new EventEmpireIntroduction(empire));
			}

			IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
			Game.AssertNotNull(downloadableContentService);

			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			Game.AssertNotNull(playerControllerRepositoryService);

			Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController);

			Empire empireForPlayerController = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			Game.AssertNotNull(empireForPlayerController);

			foreach (DownloadableContent downloadableContent in downloadableContentService.EnumerableDownloadableContents)
			{
				// A content pack qualifies if either the Activated or the Shared flag bit is set.
				if ((downloadableContent.Accessibility & DownloadableContentAccessibility.Activated) == DownloadableContentAccessibility.Activated
					|| ((downloadableContent.Accessibility & DownloadableContentAccessibility.Shared) == DownloadableContentAccessibility.Shared))
				{
					DownloadableContentGuiElement downloadableContentGuiElement = Gui.GetGuiElement(downloadableContent.Name) as DownloadableContentGuiElement;
					if (downloadableContentGuiElement != null)
					{
						if (downloadableContentGuiElement.Notify)
						{
							// The key is made from the prefix plus the content name, so each pack
							// is acknowledged separately. The key is written before the event is
							// sent, which means a pack produces at most one notification across
							// runs.
							StaticString registryKey = new StaticString(EndlessSpace2Application.Registers.NewDLCNotificationAcknowledgedPrefix + downloadableContent.Name);
							bool acknowledged = Cyrotor.Unity.Framework.Application.Registry.GetValue(registryKey, false);
							if (acknowledged == false)
							{
								Cyrotor.Unity.Framework.Application.Registry.SetValue(registryKey, true);
								eventService.Notify(new EventNewDownloadableContent(empireForPlayerController, downloadableContent));
							}
						}
					}
				}
			}
		}

		if (this.coroutine == null)
		{
			this.coroutine = UnityCoroutine.StartCoroutine(this.RunAsync());
		}

		// Each Run advances the coroutine by one step. The turn state is posted only after every
		// empire's passes have completed.
		if (this.coroutine.IsFinished == false)
		{
			this.coroutine.Run();
			return;
		}

		this.GameClient.PostStateChange(typeof(GameClientState_Turn_Main));
	}

	public override void End(bool abort)
	{
		base.End(abort);

		if (VideoInProgress)
		{
			VideoInProgress = false;
			CutsceneModalWindow.RemoveCursorKeyVideo();
		}

		Gui.ShowGalaxyForOptimization();
	}

	private IEnumerator RunAsync()
	{
		// Empires are processed one after another. Each empire's passes must finish before it is
		// refreshed and the next empire starts.
		int empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			yield return empire.DoPasses("GameClientState_Introduction");

			empire.Refresh(true);
			++empireIndex;
		}
	}

	private void PlayIntroductionVideo()
	{
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		// If the options service is missing, the options check is skipped and the code still tries
		// to play the video.
		if (gameplayOptionsService != null)
		{
			if (gameplayOptionsService.EnableFactionIntroductionVideos == false || EndlessSpace2Application.CommandLineArguments.NoVideo)
			{
				Cyrotor.Diagnostics.Log("GameClientState_IntroductionVideo, skipped.");
				this.VideoPlaybackComplete = true;
				VideoInProgress = false;
				return;
			}
		}

		Cyrotor.Diagnostics.Log("GameClientState_IntroductionVideo.");
		// Completion is set to true up front, so that a missing player, affinity, movie list, GUI
		// service or window leaves Run free to continue. Only a successful ShowWindow clears it
		// again.
		this.VideoPlaybackComplete = true;
		VideoInProgress = true;

		// End removes this key, because VideoInProgress is true from here on.
		CutsceneModalWindow.AddCursorKeyVideo();

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
		{
			Empire empireForPlayerController = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			if (empireForPlayerController != null && empireForPlayerController.Faction != null && string.IsNullOrEmpty(empireForPlayerController.Faction.Affinity) == false)
			{
				GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(empireForPlayerController.Faction.Name);
				AffinityGuiElement affinityGuiElement = guiFaction.AffinityVisualGuiElement;
				if (affinityGuiElement.Movies != null)
				{
					// The movie path is the streaming assets folder combined with the affinity's
					// Intro movie entry.
					string movie = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, affinityGuiElement.Movies[Gui.MovieType.Intro]);
					Cyrotor.Diagnostics.Log("Playing introduction video '{0}'...", movie);
					IGuiService guiService = Services.GetService<IGuiService>();
					if (guiService != null)
					{
						CutsceneModalWindow cutsceneModalWindow = guiService.GetWindow<CutsceneModalWindow>(true);
						if (cutsceneModalWindow != null)
						{
							this.VideoPlaybackComplete = false;
							// The window calls OnVideoPlaybackComplete when playback ends, which
							// lets Run proceed.
							cutsceneModalWindow.ShowWindow(movie, this.OnVideoPlaybackComplete, true);
						}
					}
				}
			}
		}
	}

	private void OnVideoPlaybackComplete()
	{
		this.VideoPlaybackComplete = true;
	}
}
