/*
 * Runs the end-of-turn bailiff passes for every empire and then hands the turn over to ending.
 * RunAsync waits for clients to reach GameClientState_Turn_PreResourceCollectionEnded, runs each
 * empire's "GameServerState_Bailiff" passes in index order, then waits until no orders are pending
 * and clients have processed theirs. When it finishes, Run tells clients to enter
 * GameClientState_Turn_End and moves to GameServerState_Turn_Ended. If the coroutine throws,
 * Coroutine_Exception logs it and makes the same two moves without waiting for orders.
 */
using Cyrotor;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections;

public class GameServerState_Turn_Bailiff : GameServerState<GameServerState_Turn_Bailiff>
{
	private Coroutine coroutine;

	public GameServerState_Turn_Bailiff(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), new EventHandler<CoroutineExceptionEventArgs>(this.Coroutine_Exception));
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_End));
			this.GameServer.SendMessageToClients(ref message, true);
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_Ended), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		while (!base.VerifyGameClientStateSynchronization<GameClientState_Turn_PreResourceCollectionEnded>())
		{
			yield return null;
		}
		int index = 0;
		while (index < this.GameServer.Game.Empires.Length)
		{
			Empire empire = this.GameServer.Game.Empires[index];
			// Yielding the result of DoPasses lets the coroutine wait for one empire's passes
			// before the next empire starts.
			yield return empire.DoPasses("GameServerState_Bailiff");
			index++;
		}
		// Runs at least once, so there is always a frame wait before the pending-order and
		// synchronization checks.
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
		}
		while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization(false));
		yield break;
	}

	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}. Skipping to next state (without waiting for orders to be processed).", new object[]
		{
			base.GetType()
		});
		Game.LogException(e.Exception);
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_End));
		this.GameServer.SendMessageToClients(ref message, true);
		this.GameServer.PostStateChange(typeof(GameServerState_Turn_Ended), new object[0]);
	}
}
