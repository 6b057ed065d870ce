/// <summary>
/// Checked on each Run; moves to Report only once both the attacker and the defender have selected
/// a strategy, and otherwise keeps waiting.
/// </summary>
public class ServerGroundBattleState_WaitForStrategies : ServerGroundBattleState
{
	public ServerGroundBattleState_WaitForStrategies(ServerGroundBattle serverGroundBattle) : base(serverGroundBattle)
	{
	}

	public override void Run()
	{
		base.Run();
		if (this.ServerGroundBattle.IsAttackerStrategySelected && this.ServerGroundBattle.IsDefenderStrategySelected)
		{
			this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_Report));
		}
	}
}
