/*
 * Shows the active player's empire together with a diplomatic relation tool for it. Initialize
 * builds the tool from the current game and every diplomatic relation state, then subscribes to
 * game changes. A Release event frees the tool and clears initialized, so the next BuildContext
 * builds it again for the new game.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DebugUIWindow_Diplomacy : DebugUIWindow_Draggable
{
	private IGameService gameService;

	private Empire empire;

	private GUILayoutDiplomacyTool guiLayoutDiplomacyTool;

	private bool initialized;

	private Vector2 scrollPosition;

	public override bool BuildContext()
	{
		// Initialization runs before the base check and is tried again on each call until it
		// succeeds.
		if (!this.initialized)
		{
			this.initialized = this.Initialize();
			if (!this.initialized)
			{
				return false;
			}
		}
		if (!base.BuildContext())
		{
			return false;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return false;
		}
		// The empire is read again on each build, so the window follows the active player
		// controller.
		this.empire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		return !(this.empire == null);
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(360f, 500f);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		// The empire's name banner, in the empire's color, is drawn only when the window is not
		// pinned.
		if (!this.IsPinned)
		{
			Color color = GUI.color;
			GUI.color = this.empire.Color;
			GUILayout.Box(this.empire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"), new GUILayoutOption[0]);
			GUI.color = color;
		}
		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
		this.guiLayoutDiplomacyTool.DrawEmpireDiplomaticRelationTool(this.empire, true, true);
		GUILayout.EndScrollView();
		GUI.skin = null;
	}

	private bool Initialize()
	{
		this.gameService = Services.GetService<IGameService>();
		if (this.gameService == null || this.gameService.Game == null)
		{
			return false;
		}
		Game game = this.gameService.Game as Game;
		if (game == null || game.Empires == null)
		{
			return false;
		}
		IDatabase<DiplomaticRelationState> database = Databases.GetDatabase<DiplomaticRelationState>(false);
		// Fails when the relation state database is missing or empty, because the tool is built
		// from those states.
		if (database == null || database.GetValues().Length == 0)
		{
			return false;
		}
		this.guiLayoutDiplomacyTool = new GUILayoutDiplomacyTool(game, database.GetValues(), false);
		this.gameService.GameChange += this.IGameService_GameChanged;
		return true;
	}

	private void IGameService_GameChanged(object sender, GameChangeEventArgs e)
	{
		if (!this.initialized)
		{
			return;
		}
		// Only Release tears the tool down; other game change actions are ignored.
		if (e.Action == GameChangeAction.Release)
		{
			if (this.guiLayoutDiplomacyTool != null)
			{
				this.guiLayoutDiplomacyTool.Release();
				this.guiLayoutDiplomacyTool = null;
			}
			this.gameService.GameChange -= this.IGameService_GameChanged;
			this.initialized = false;
		}
	}
}
