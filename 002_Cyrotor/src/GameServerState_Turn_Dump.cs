/*
 * Has clients clear entity actions and waits until every one reports
 * GameClientState_Turn_Dump_Finished. It then refreshes the server's synchronization state and
 * moves to GameServerState_Autosave. Run advances RunAsync once per tick until it finishes.
 */
using Cyrotor;
using Cyrotor.Unity.Messaging;
using System.Collections;

public class GameServerState_Turn_Dump : GameServerState<GameServerState_Turn_Dump>
{
	private Coroutine coroutine;

	public GameServerState_Turn_Dump(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Autosave), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_ClearEntityActions));
		this.GameServer.SendMessageToClients(ref message, true);
		while (!base.VerifyGameClientStateSynchronization<GameClientState_Turn_Dump_Finished>())
		{
			yield return null;
		}
		// Runs only after every client has reached the dump-finished state.
		this.GameServer.RefreshSynchronizationState();
		yield break;
	}
}
