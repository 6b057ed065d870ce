/// <summary>
/// The game is created: each empire has its server's player controller (id "server", which the server's own orders for that
/// empire go through), the server answers the clients' download requests, and once every client has launched the game too, the first turn begins.
/// </summary>
public class GameServerState_GameLaunchedAndReady : GameServerState
{
	public GameServerState_GameLaunchedAndReady(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		for (int index = 0; index < this.GameServer.Game.Empires.Length; index++)
		{
			Empire empire = this.GameServer.Game.Empires[index];
			PlayerController playerController = new PlayerController(this.GameServer) { PlayerID = "server", Empire = empire };
			Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>().Register(playerController);
			empire.PlayerControllers.Server = playerController;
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
