/// <summary>
/// The game is created: the server's player controller (id "server", which the server's own orders go through) serves every
/// empire, the server answers the clients' download requests, and once every client has launched the game too, the first turn begins.
/// </summary>
public class GameServerState_GameLaunchedAndReady : GameServerState
{
	public GameServerState_GameLaunchedAndReady(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		PlayerController playerController = new PlayerController(this.GameServer) { PlayerID = "server" };
		Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>().Register(playerController);
		for (int index = 0; index < this.GameServer.Game.Empires.Length; index++)
		{
			this.GameServer.Game.Empires[index].PlayerControllers.Server = playerController;
		}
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
