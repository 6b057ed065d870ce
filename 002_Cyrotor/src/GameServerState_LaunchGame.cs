/*
 * Asks the game service to create the game and waits for its completion event before moving on to
 * GameServerState_LaunchGame's successor. On success, ancillaries are registered and the state
 * changes to GameServerState_GameLaunchedAndReady. On failure, the main menu is given a message to
 * show, the session is marked as failed to launch and the local game client is disconnected. End
 * detaches the completion handler.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using UnityEngine;

public class GameServerState_LaunchGame : GameServerState
{
	private IGameService gameService;

	public GameServerState_LaunchGame(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.gameService = Services.GetService<IGameService>();
		// The handler is attached before CreateGame so a completion raised during that call still
		// reaches it.
		this.gameService.CreateGameComplete += new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
		this.gameService.CreateGame();
	}

	public override void End(bool abort)
	{
		base.End(abort);
		if (this.gameService != null)
		{
			this.gameService.CreateGameComplete -= new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
			// Cleared after detaching so a second End call skips the detach.
			this.gameService = null;
		}
	}

	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		if (e.Exception != null)
		{
			Game.LogError("An exception was raised when executing {0}.", new object[]
			{
				base.GetType()
			});
			Game.LogException(e.Exception);
			MainMenuScreen window = Gui.GuiService.GetWindow<MainMenuScreen>(true);
			Gui.AssertNotNull(window);
			// Stored on the main menu screen and shown when that screen finishes showing, after
			// the client disconnect below returns the player there.
			window.ExceptionShownAtEndShow = AgeLocalizer.Instance.LocalizeString("%WarningGameFailedToStartDescription", null);
			this.GameServer.Session.GameFailedToLaunch = true;
			((GameClient)this.GameServer.Session.GameClient).Disconnect(GameDisconnectionReason.ClientLeft, 0, null, null);
			// Returns without a state change; the disconnect drives what happens next.
			return;
		}
		Game.AssertNotNull(e.Game);
		Game.Log("Game created.", new object[0]);
		this.GameServer.RegisterAncillaries(false);
		this.GameServer.PostStateChange(typeof(GameServerState_GameLaunchedAndReady), new object[0]);
	}
}
