/// <summary>
/// Starts each battle round: computes the spawn report, posts the setup order, then moves on to
/// wait for both sides' strategies.
/// </summary>
public class ServerGroundBattleState_Setup : ServerGroundBattleState
{
	public ServerGroundBattleState_Setup(ServerGroundBattle serverGroundBattle) : base(serverGroundBattle)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.ServerGroundBattle.ComputeSpawnReport();
		this.ServerGroundBattle.PostSetupOrder();
		this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_WaitForStrategies));
	}
}
