/*
 * Runs the "GameClientState_Turn_ClearEntityActions" passes for each empire in array order through
 * a coroutine that Run advances one step per call. When the coroutine finishes, Run posts
 * GameClientState_Turn_Dump.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

using System.Collections;
using UnityEngine;
   
using UnityCoroutine = Cyrotor.Unity.UnityCoroutine;

public class GameClientState_Turn_ClearEntityActions : GameClientState
{
	#region Fields

	private Cyrotor.Coroutine coroutine;

	#endregion

	public GameClientState_Turn_ClearEntityActions(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.coroutine = UnityCoroutine.StartCoroutine(this.RunAsync());
	}

	public override void Run()
	{
		base.Run();

		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_Turn_Dump));
		}
	}

	#endregion

	private IEnumerator RunAsync()
	{
		int empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			// Unlike the turn-begin and introduction passes, no empire refresh follows these
			// passes.
			yield return empire.DoPasses("GameClientState_Turn_ClearEntityActions");
			++empireIndex;
		}
	}
}
