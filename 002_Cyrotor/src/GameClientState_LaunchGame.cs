/*
 * Drives the client from lobby to a created game. Begin shows a loading cursor and progress. If
 * the session already failed to launch, it disconnects. Otherwise it sets the dump method from
 * lobby data, clears old dump files and subscribes to the game service's completion event. A
 * hosting client waits for its server to create the game, or moves on at once if a game already
 * exists. A joining client calls CreateGame itself. The completion handler either posts
 * GameClientState_GameLaunched or, for a non-host error, queues a main-menu message and
 * disconnects.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class GameClientState_LaunchGame : GameClientState
{
	#region Fields

	/// <summary>
	/// Held so that End can unsubscribe from the same service instance it subscribed to.
	/// </summary>
	private IGameService gameService;

	#endregion

	public GameClientState_LaunchGame(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members
	
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.AddMouseCursorKey("Loading");

		Cyrotor.Diagnostics.Progress.SetProgress(0.6f, "%GameClientStateLaunchGame", "NETWORKING");

		if (this.GameClient.Session.GameFailedToLaunch)
		{
			this.GameClient.Disconnect(GameDisconnectionReason.ClientLeft);
			return;
		}

		this.gameService = Services.GetService<IGameService>();

		// The lobby string is parsed as a DumpingMethod name, and Binary is the default when the
		// lobby has none. An unrecognised name makes Enum.Parse throw. GameClientState_Turn_Dump
		// later reads this value.
		GameManager.DumpingMethod = (DumpingMethod)Enum.Parse(typeof(DumpingMethod), this.GameClient.Session.GetLobbyData(LobbyData.DumpingMethod, DumpingMethod.Binary.ToString()));
		Network.Log("Dumping method set to '{0}'.", GameManager.DumpingMethod);

		IGameDiagnosticsService gameDiagnosticService = Services.GetService<IGameDiagnosticsService>();
		GameClient.AssertNotNull(gameDiagnosticService);

		gameDiagnosticService.ClearDumpFiles();

		// Subscribing before CreateGame is called ensures a completion raised during the call is
		// not missed.
		this.gameService.CreateGameComplete += new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);

		if (this.GameClient.Session.IsHosting)
		{
			if (this.GameClient.Game != null)
			{
				Cyrotor.Diagnostics.LogWarning("The game was launched already.");
				this.GameClient.PostStateChange(typeof(GameClientState_GameLaunched));
			}
			else
			{
				Cyrotor.Diagnostics.Log("Waiting for the game server to launch the game...");
			}
		}
		else
		{
			this.gameService.CreateGame();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);

		if (this.gameService != null)
		{
			// A new delegate with the same target and method compares equal, so this removes the
			// handler added in Begin.
			this.gameService.CreateGameComplete -= new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
			this.gameService = null;
		}

		this.RemoveMouseCursorKey("Loading");
	}

	#endregion
	
	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		if (e.Exception != null)
		{
			// Only a joining client reacts to the error here. A host returns without disconnecting
			// or changing state.
			if (this.GameClient.Session.IsHosting == false)
			{
				Game.LogError("An exception was raised when executing {0}.", this.GetType());
				Game.LogException(e.Exception);

				MainMenuScreen mainMainuScreen = Gui.GuiService.GetWindow<MainMenuScreen>(true);
				Gui.AssertNotNull(mainMainuScreen);
				mainMainuScreen.ExceptionShownAtEndShow = AgeLocalizer.Instance.LocalizeString("%WarningGameFailedToStartDescription");

				this.GameClient.Disconnect(GameDisconnectionReason.ClientLeft);
			}

			return;
		}

		Game.AssertNotNull(e.Game);

		this.GameClient.PostStateChange(typeof(GameClientState_GameLaunched));
	}
}
