/*
 * Debug window that maps twelve input actions to empire indices 0 to 11 and hands local control to
 * the chosen major empire. The current player empire's player becomes headless, the target's
 * becomes graphical, and the target's client controller becomes the active player controller. The
 * empire is found by its Index value rather than by its position in the array.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System;
using UnityEngine;

public class DebugUIGlobalButtonWindow : GuiWindow, IInputHandler
{
	public bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.DebugSwitchToEmpire0)
		{
			this.DoSwitchToEmpireAction(0);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire1)
		{
			this.DoSwitchToEmpireAction(1);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire2)
		{
			this.DoSwitchToEmpireAction(2);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire3)
		{
			this.DoSwitchToEmpireAction(3);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire4)
		{
			this.DoSwitchToEmpireAction(4);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire5)
		{
			this.DoSwitchToEmpireAction(5);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire6)
		{
			this.DoSwitchToEmpireAction(6);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire7)
		{
			this.DoSwitchToEmpireAction(7);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire8)
		{
			this.DoSwitchToEmpireAction(8);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire9)
		{
			this.DoSwitchToEmpireAction(9);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire10)
		{
			this.DoSwitchToEmpireAction(10);
			return true;
		}
		if (inputAction == InputAction.DebugSwitchToEmpire11)
		{
			this.DoSwitchToEmpireAction(11);
			return true;
		}
		return true;
	}

	/// <summary>
	/// Does nothing if the game is not a Game, has no empires, no empire has this index, the match
	/// is not a MajorEmpire, or it has no client controller. If the target is already the player
	/// empire, the later Graphical assignment wins.
	/// </summary>
	private void DoSwitchToEmpireAction(int empireIndex)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Gui.Assert(gameService != null);
		Game game = gameService.Game as Game;
		if (game != null && game.Empires != null)
		{
			MajorEmpire majorEmpire = Array.Find<Empire>(game.Empires, (Empire match) => match.Index == empireIndex) as MajorEmpire;
			if (majorEmpire != null && majorEmpire.PlayerControllers.Client != null)
			{
				// The cast throws if the current player empire is not a MajorEmpire.
				MajorEmpire playerMajorEmpire = ((MajorEmpire)Gui.PlayerEmpire);
				playerMajorEmpire.Player.Type = PlayerType.Headless;
				majorEmpire.Player.Type = PlayerType.Graphical;
				IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				Gui.Assert(playerControllerRepositoryService != null);
				playerControllerRepositoryService.SetActivePlayerController(majorEmpire.PlayerControllers.Client);
			}
		}
	}
}
