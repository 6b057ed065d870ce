/*
 * Tears down a game session and sends the player somewhere else. Begin takes the required
 * GuiRedirection from the first parameter and an optional save descriptor or Steam ID from any
 * parameter. It then unloads the current AI and starts a coroutine that waits until the AI service
 * reports AIState.None. Run steps that coroutine for up to about 10 ms of wall-clock time per
 * call. Once the coroutine is finished, ReleaseAndRedirect plays the release audio and posts the
 * runtime state change, save load or lobby return for the chosen redirection.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class GameClientState_Release : GameClientState
{
	private Cyrotor.Coroutine coroutine;
	private GameClientState_DisconnectedFromServer.GuiRedirection guiRedirection;
	private GameSaveDescriptor gameSaveDescriptor;
	private SteamID steamIdToJoin;
	private IAIService aiService;

	public GameClientState_Release(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.aiService = Services.GetService<IAIService>();
		GameServer.Assert(this.aiService != null);

		// The first parameter must be the redirection. The save descriptor and Steam ID are
		// optional and may sit at any position.
		GameClient.Assert(parameters.Length > 0 && parameters[0] is GameClientState_DisconnectedFromServer.GuiRedirection);

		this.guiRedirection = (GameClientState_DisconnectedFromServer.GuiRedirection)parameters[0];
		this.gameSaveDescriptor = null;
		this.steamIdToJoin = null;

		// Every parameter is checked by type. If one type appears more than once, the last
		// occurrence wins.
		for (int i = 0; i < parameters.Length; i++)
		{
			object param = parameters[i];
			if (param is GameSaveDescriptor)
			{
				this.gameSaveDescriptor = (GameSaveDescriptor)param;
			}

			if (param is SteamID)
			{
				this.steamIdToJoin = (SteamID)param;
			}
		}

		// The AI is unloaded before the coroutine starts polling, so the wait below ends once
		// unloading has reached AIState.None.
		aiService.UnloadCurrentAI();

		this.coroutine = Cyrotor.Unity.UnityCoroutine.StartCoroutine(this.RunAsync());
	}

	public override void Run()
	{
		base.Run();

		// The budget is checked before each step. With steps of about 3 ms, four steps run (3, 6,
		// 9, then 12 ms) before the loop stops for this call.
		DateTime startTime = DateTime.Now;
		while ((this.coroutine.IsFinished == false) && ((DateTime.Now - startTime).TotalMilliseconds < 10.0))
		{
			this.coroutine.Run();
		}
		
		if (this.coroutine.IsFinished)
		{
			this.ReleaseAndRedirect();
		}
	}

	private IEnumerator RunAsync()
	{
		// Yields once per step until the AI reports no state.
		while (aiService.CurrentState != AIState.None)
		{
			yield return null;
		}
	}

	private void ReleaseAndRedirect()
	{
		switch (this.guiRedirection)
		{
			// Stay plays no audio and posts no change.
			case GameClientState_DisconnectedFromServer.GuiRedirection.Stay:
				break;
			case GameClientState_DisconnectedFromServer.GuiRedirection.EndGameMenu:
				this.PlayAudioFeedback();
				IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
				// The end-game menu opens the out-game runtime state with the VictoryScreen and
				// closes every modal window.
				runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), typeof(VictoryScreen));

				Gui.GuiService.HideAllModalWindows(true);
				break;
			case GameClientState_DisconnectedFromServer.GuiRedirection.MainMenu:
				{
					this.PlayAudioFeedback();
					runtimeService = Services.GetService<IRuntimeService>();
					runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), typeof(MainMenuScreen));
					Gui.GuiService.HideWindow<LoadingWindow>(false);
					Gui.GuiService.HideWindow<BattleLoadingWindow>(false);
					break;
				}
			case GameClientState_DisconnectedFromServer.GuiRedirection.Lobby:
				this.PlayAudioFeedback();
				// Returning to the lobby sets a session flag instead of posting a runtime state
				// change.
				this.GameClient.Session.ReturnToLobby = true;
				Gui.GuiService.HideWindow<LoadingWindow>(false);
				Gui.GuiService.HideWindow<BattleLoadingWindow>(false);
				break;
			case GameClientState_DisconnectedFromServer.GuiRedirection.LoadSave:
				this.PlayAudioFeedback();
				// Without a save descriptor, the code logs an error and falls back to the main
				// menu.
				if (this.gameSaveDescriptor != null)
				{
					IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
					gameSerializationService.LoadGame(this.gameSaveDescriptor);
				}
				else
				{
					GameClient.LogError("Game save descriptor not found in parameters. Going back to main menu.");
					IRuntimeService runtimeService2 = Services.GetService<IRuntimeService>();
					runtimeService2.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), typeof(MainMenuScreen));
				}
				break;
			case GameClientState_DisconnectedFromServer.GuiRedirection.JoinGame:
				{
					this.PlayAudioFeedback();
					IRuntimeService runtimeService3 = Services.GetService<IRuntimeService>();
					if (this.steamIdToJoin != null)
					{
						// The Steam ID is passed as an extra parameter to the out-game state along
						// with NewGameScreen. If it is missing, the main menu is used instead.
						runtimeService3.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), typeof(NewGameScreen), this.steamIdToJoin);
					}
					else
					{
						GameClient.LogError("steamIDToJoin not found in parameters. Going back to main menu.");
						runtimeService3.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), typeof(MainMenuScreen));
					}
					Gui.GuiService.HideWindow<LoadingWindow>(false);
					Gui.GuiService.HideWindow<BattleLoadingWindow>(false);
					break;
				}
			default:
				// Any redirection value not listed above throws.
				throw new ArgumentOutOfRangeException();
		}
	}

	private void PlayAudioFeedback()
	{
		IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
		audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.GameRelease);
	}
}
