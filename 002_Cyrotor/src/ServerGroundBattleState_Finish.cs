/*
 * Final processing of a ground battle, entered with the outcome as the first parameter, which is
 * asserted to be a GroundBattleState.
 */
using Cyrotor.Unity.Game.Orders;

public class ServerGroundBattleState_Finish : ServerGroundBattleState
{
	public ServerGroundBattleState_Finish(ServerGroundBattle serverGroundBattle) : base(serverGroundBattle)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Game.Assert(parameters.Length > 0 && parameters[0] is GroundBattleState);
		GroundBattleState groundBattleState = (GroundBattleState)parameters[0];
		this.ServerGroundBattle.ClearDefenderColonizedStarSystem();
		// Only attacker victory and defender victory call a victory handler; any other outcome
		// goes straight to the finish order.
		switch (groundBattleState)
		{
			case GroundBattleState.AttackerVictory:
				this.ServerGroundBattle.OnAttackerVictory();
				break;
			case GroundBattleState.DefenderVictory:
				this.ServerGroundBattle.OnDefenderVictory();
				break;
		}

		// The finish order carries the outcome and is posted before the move to the Finished
		// state.
		OrderFinishGroundBattle orderFinishGroundBattle = new OrderFinishGroundBattle(this.ServerGroundBattle.GUID, groundBattleState);
		this.ServerGroundBattle.PostOrder(orderFinishGroundBattle, true);
		this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_Finished));
	}
}
