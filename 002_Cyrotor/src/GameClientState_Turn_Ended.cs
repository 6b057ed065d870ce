/*
 * On entering, adds the "Turn_End" cursor key, clears encounters for the previous turn and
 * finished ground battles, then advances the game turn by one. End removes the cursor key.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


using Cyrotor.Unity.Game;
using UnityCoroutine = Cyrotor.Unity.UnityCoroutine;

public class GameClientState_Turn_Ended : GameClientState
{
	public GameClientState_Turn_Ended(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.AddMouseCursorKey("Turn_End");

		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService != null)
		{
			// Turn is still the value of the turn just ended, so the argument is one less. After
			// turn 0, this passes -1.
			encounterRepositoryService.ClearEncounters(this.GameClient.Game.Turn - 1);
		}

		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		if (groundBattleRepositoryService != null)
		{
			groundBattleRepositoryService.ClearFinishedGroundBattles();
		}

		// The increment comes last, so both cleanups above use the turn number from before the
		// increment.
		this.GameClient.Game.Turn++;
	}

	public override void End(bool abort)
	{
		base.End(abort);

		this.RemoveMouseCursorKey("Turn_End");
	}

	#endregion
}
