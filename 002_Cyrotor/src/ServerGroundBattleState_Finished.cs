/// <summary>
/// Terminal state: it adds no behaviour and posts no further state change.
/// </summary>
public class ServerGroundBattleState_Finished : ServerGroundBattleState
{
	public ServerGroundBattleState_Finished(ServerGroundBattle serverGroundBattle) : base(serverGroundBattle)
	{
	}
}
