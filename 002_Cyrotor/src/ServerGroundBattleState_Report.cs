/// <summary>
/// Computes and posts the battle report. Replayable battles then stay in this state; otherwise the
/// battle goes to Finish with the report's outcome when the report says it is over, or to
/// WaitForNextTurn.
/// </summary>
public class ServerGroundBattleState_Report : ServerGroundBattleState
{
	public ServerGroundBattleState_Report(ServerGroundBattle serverGroundBattle) : base(serverGroundBattle)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.ServerGroundBattle.ComputeBattleReport();
		this.ServerGroundBattle.ClearDefenderColonizedStarSystem();
		this.ServerGroundBattle.PostReportOrder();
		if (this.ServerGroundBattle.CanBeReplayed)
		{
			return;
		}

		if (this.ServerGroundBattle.BattleReport.IsFinished)
		{
			GroundBattleState groundBattleState = this.ServerGroundBattle.BattleReport.GetStateFromReport();
			this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_Finish), new object[]
			{
				groundBattleState
			});
		}
		else
		{
			this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_WaitForNextTurn));
		}
	}
}
