/*
 * Runs each empire's election passes through a coroutine that Run steps once per call. It then
 * drives one election coroutine per major empire, taking turns between them until all have
 * finished. When the whole coroutine is done, Run clears it and posts
 * GameClientState_Turn_ElectionsFinished.
 */
using System.Collections;

using Cyrotor;

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GameClientState_Turn_Elections : GameClientState
{
	private Coroutine coroutine;

	public GameClientState_Turn_Elections(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.coroutine = Cyrotor.Unity.UnityCoroutine.StartCoroutine(this.RunAsync());
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine != null)
		{
			this.coroutine.Run();
			if (this.coroutine.IsFinished)
			{
				// Nulling the coroutine ensures the state change is posted only once, even if Run
				// is called again.
				this.coroutine = null;
				this.GameClient.PostStateChange(typeof(GameClientState_Turn_ElectionsFinished));
			}
		}
	}

	private IEnumerator RunAsync()
	{
		int empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			yield return empire.DoPasses("GameClientState_Turn_Elections");
			++empireIndex;
		}

		int freeIndex = 0;
		// Slots are filled in enumeration order, one per major empire, from each empire's domestic
		// affairs agency.
		Coroutine[] electionCoroutines = new Coroutine[this.GameClient.Game.MajorEmpiresCount];
		foreach (MajorEmpire majorEmpire in this.GameClient.Game.EnumerableMajorEmpires)
		{
			DepartmentOfDomesticAffairs ministerOfDomesticAffairs = majorEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			GameClient.AssertNotNull(ministerOfDomesticAffairs);

			electionCoroutines[freeIndex++] = new Cyrotor.Unity.UnityCoroutine(ministerOfDomesticAffairs.ProcessElections());
		}

		bool allFinished = false;
		// Each pass steps every unfinished election once and yields after each slot, including
		// finished ones. With two empires, a pass yields twice. The loop ends after a pass in
		// which every election stepped has finished.
		while (allFinished == false)
		{
			allFinished = true;
			for (int i = 0; i < electionCoroutines.Length; ++i)
			{
				if (!electionCoroutines[i].IsFinished)
				{
					electionCoroutines[i].Run();
					allFinished &= electionCoroutines[i].IsFinished;
				}

				yield return null;
			}
		}
	}
}
