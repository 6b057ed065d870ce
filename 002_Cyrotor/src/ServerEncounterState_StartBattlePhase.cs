/*
 * Starts the next battle phase when the encounter controller allows it, and otherwise moves the
 * encounter toward its report. In either case, contenders not already in the target state are
 * switched by a single order, and the state machine waits for them before going on. When every
 * contender already holds that state, it skips the wait and goes straight to the next state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;


	public class ServerEncounterState_StartBattlePhase : ServerEncounterState
	{
		public ServerEncounterState_StartBattlePhase(ServerEncounter serverEncounter)
			: base(serverEncounter)
		{ }



		public override void Begin(params object[] parameters)
		{
			base.Begin(parameters);

			if (this.ServerEncounter.EncounterController == null)
			{
				this.ServerEncounter.RaiseError();
				return;
			}

			Encounter encounter = this.ServerEncounter.GetEncounter();

			if (encounter == null)
			{
				this.ServerEncounter.RaiseError();
				return;
			}

			// A false return means no further phase starts, so contenders are moved to
			// ReadyForReport and the report comes next.
			if (!this.ServerEncounter.EncounterController.StartEncounterNextPhase())
			{
				List<OrderSetEncounterContendersState.EncounterContenderData> contendersData = this.BuildContendersDataForState(encounter, EncounterContenderState.ReadyForReport);
				// An empty list means every contender already holds the target state, so there is
				// nothing to order or wait for. A duration of -1 makes the wait run with no
				// timeout.
				if (contendersData.Count > 0)
				{
					OrderSetEncounterContendersState order = new OrderSetEncounterContendersState(this.ServerEncounter.EncounterGUID, contendersData, EncounterContenderState.ReadyForReport);
					this.ServerEncounter.PostOrder(order, true);
					this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), EncounterContenderState.ReadyForReport, -1f, new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_Report)));
				}
				else
				{
					this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_Report));
				}
			}
			else
			{
				List<OrderSetEncounterContendersState.EncounterContenderData> battleContendersData = this.BuildContendersDataForState(encounter, EncounterContenderState.BattlePhaseInProgress);
				// Same pattern as the report branch, but it targets BattlePhaseInProgress and
				// continues into ServerEncounterState_RunBattlePhase.
				if (battleContendersData.Count > 0)
				{
					OrderSetEncounterContendersState battleStateOrder = new OrderSetEncounterContendersState(this.ServerEncounter.EncounterGUID, battleContendersData, EncounterContenderState.BattlePhaseInProgress);
					this.ServerEncounter.PostOrder(battleStateOrder, true);
					this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), EncounterContenderState.BattlePhaseInProgress, -1f, new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_RunBattlePhase)));
				}
				else
				{
					this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_RunBattlePhase));
				}
			}
		}

		public override void Run()
		{
			base.Run();
		}

		public override void End(bool abort)
		{
			base.End(abort);
		}



		/// <summary>
		/// Collects the empire index and group index of every contender, across all groups, whose
		/// state differs from contenderState; contenders already in that state are left out.
		/// </summary>
		private List<OrderSetEncounterContendersState.EncounterContenderData> BuildContendersDataForState(Encounter encounter, EncounterContenderState contenderState)
		{
			List<OrderSetEncounterContendersState.EncounterContenderData> result = new List<OrderSetEncounterContendersState.EncounterContenderData>();
			for (int i = 0; i < encounter.Groups.Length; i++)
			{
				EncounterGroup encounterGroup = encounter.Groups[i];
				for (int j = 0; j < encounterGroup.Contenders.Count; j++)
				{
					EncounterContender encounterContender = encounterGroup.Contenders[j];
					if (encounterContender.State != contenderState)
					{
						result.Add(new OrderSetEncounterContendersState.EncounterContenderData(encounterContender.Empire.Index, encounterGroup.Index));
					}
				}
			}

			return result;
		}
	}
