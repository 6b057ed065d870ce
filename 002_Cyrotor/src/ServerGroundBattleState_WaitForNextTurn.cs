/*
 * Checked on each Run until the game turn passes the battle's CurrentTurn, then starts a new round
 * in Setup.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class ServerGroundBattleState_WaitForNextTurn : ServerGroundBattleState
{
	public ServerGroundBattleState_WaitForNextTurn(ServerGroundBattle serverGroundBattle) : base(serverGroundBattle)
	{
	}

	public override void Run()
	{
		base.Run();
		IGameService gameService = Services.GetService<IGameService>();
		Game.Assert(gameService != null);
		Game game = (gameService.Game as Game);
		Game.Assert(game != null);
		// With CurrentTurn 7, the state waits through turn 7 and moves on at turn 8.
		if (game.Turn > this.ServerGroundBattle.CurrentTurn)
		{
			this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_Setup));
		}
	}
}
