/*
 * Sends clients into their elections state, waits for every one to reach
 * GameClientState_Turn_ElectionsFinished and finish processing orders, then moves to
 * GameServerState_Turn_End.
 */
using Cyrotor;
using Cyrotor.Unity.Messaging;
using System.Collections;

public class GameServerState_Turn_Elections : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_Elections(GameServer gameServer) : base(gameServer)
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
		// The coroutine is cleared after finishing, so later Run calls do nothing and the state
		// change is posted only once.
		if (this.coroutine != null)
		{
			this.coroutine.Run();
			if (this.coroutine.IsFinished)
			{
				this.coroutine = null;
				this.GameServer.PostStateChange(typeof(GameServerState_Turn_End), new object[0]);
			}
		}
	}

	private IEnumerator RunAsync()
	{
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Elections));
		this.GameServer.SendMessageToClients(ref message, true);
		while (!base.VerifyGameClientStateSynchronization<GameClientState_Turn_ElectionsFinished>())
		{
			yield return null;
		}
		// Order processing is checked only after all clients have finished elections.
		while (!this.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		yield break;
	}
}
