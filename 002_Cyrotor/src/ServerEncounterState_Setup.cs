/*
 * Waits each tick until the encounter exists and its group leaders have joined, then sends it down
 * the matching battle path. Simple encounters go straight to ServerEncounterState_RunSimpleBattle.
 * Others wait for every contender to be ReadyForBattle before ServerEncounterState_LoadBattle.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;


	public class ServerEncounterState_Setup : ServerEncounterState
	{
		public ServerEncounterState_Setup(ServerEncounter serverEncounter)
			: base(serverEncounter)
		{ }



		public override void Begin(params object[] parameters)
		{
			base.Begin(parameters);
			this.waitForEncounterCoroutine = Coroutine.StartCoroutine(this.WaitForEncounterAsync(), null);
		}

		public override void Run()
		{
			base.Run();

			// The coroutine advances once per Run, and the state change below happens only after
			// it reports finished.
			if (!this.waitForEncounterCoroutine.IsFinished)
			{
				this.waitForEncounterCoroutine.Run();
				return;
			}

			Encounter encounter = this.ServerEncounter.GetEncounter();

			if (!encounter.IsSimpleEncounter) {
				this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), EncounterContenderState.ReadyForBattle, this.setupDurationMax, new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_LoadBattle)));
			} else {
				this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_RunSimpleBattle));
			}
		}

		public override void End(bool abort)
		{
			base.End(abort);

			this.waitForEncounterCoroutine = null;
		}



		private IEnumerator WaitForEncounterAsync()
		{
			Encounter encounter = this.ServerEncounter.GetEncounter();

			while (encounter == null)
			{
				yield return null;
				encounter = this.ServerEncounter.GetEncounter();
			}

			yield return this.WaitForEncounterGroupLeadersAsync(encounter);
		}

		private IEnumerator WaitForEncounterGroupLeadersAsync(Encounter encounter)
		{
			while (!encounter.HaveGroupLeadersJoined())
			{
				yield return null;
			}

			yield break;
		}



		private Coroutine waitForEncounterCoroutine;

		/// <summary>
		/// Passed as the waiting duration; the wait state counts down only positive values, so -1
		/// waits with no timeout.
		/// </summary>
		private float setupDurationMax = -1f;
	}
