/*
 * Client state that runs before resource collection. Begin starts a coroutine that calls DoPasses
 * for each empire in order and shows the "Turn_End" cursor key. Run advances the coroutine and,
 * once it is finished, posts a change to GameClientState_Turn_PreResourceCollectionEnded. An
 * exception inside the coroutine is logged and posts the same state change, so the turn moves on
 * either way.
 */
using Cyrotor;
using Cyrotor.Unity.Session;
using System;
using System.Collections;

public class GameClientState_Turn_PreResourceCollection : GameClientState
{
	private Coroutine coroutine;

	public GameClientState_Turn_PreResourceCollection(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), new EventHandler<CoroutineExceptionEventArgs>(this.Coroutine_Exception));
		base.AddMouseCursorKey("Turn_End");
	}

	public override void End(bool abort)
	{
		base.End(abort);
		base.RemoveMouseCursorKey("Turn_End");
	}

	public override void Run()
	{
		base.Run();
		// The coroutine is used without a null check, so Begin must run first.
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			// Posted on every Run call that finds the coroutine finished.
			this.GameClient.PostStateChange(typeof(GameClientState_Turn_PreResourceCollectionEnded), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		int empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			yield return empire.DoPasses("GameClientState_Turn_PreResourceCollection");
			empireIndex++;
		}
	}

	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		// Logs the state's type and then the exception itself before moving on.
		Game.LogError("An exception was raised when executing {0}. Skipping to next state.", new object[]
		{
			base.GetType()
		});
		Game.LogException(e.Exception);
		this.GameClient.PostStateChange(typeof(GameClientState_Turn_PreResourceCollectionEnded), new object[0]);
	}
}
