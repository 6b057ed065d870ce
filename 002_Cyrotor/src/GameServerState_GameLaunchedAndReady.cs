/// <summary>
/// The game is created: the server answers the clients' download requests, and once every client
/// has launched the game too, the first turn begins.
/// </summary>
public class GameServerState_GameLaunchedAndReady : GameServerState
{
	public GameServerState_GameLaunchedAndReady(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Run()
	{
		base.Run();
		this.RespondToDownloadGameRequests();
		if (this.VerifyGameClientStateSynchronization<GameClientState_GameLaunchedAndReady>())
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_Begin), new object[0]);
		}
	}
}
