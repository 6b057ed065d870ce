/*
 * Holds the encounter until every contender reaches a requested state, then posts the state change
 * described by a NextStateRequest. Each Run it checks all contenders and counts down an optional
 * timeout. It then posts one order forcing the state for contenders not driven by a graphical
 * player, or for all of them on the tick the timeout expires. A bitfield reset in Begin ensures
 * each empire is forced at most once per visit to this state.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;


	public class ServerEncounterState_WaitForContendersState : ServerEncounterState
	{
		public ServerEncounterState_WaitForContendersState(ServerEncounter serverEncounter)
			: base(serverEncounter)
		{ }



		public override void Begin(params object[] parameters)
		{
			// Expects the requested state, a float duration and a NextStateRequest, in that order;
			// anything else raises an error before base.Begin is called.
			if (parameters.Length < 3)
			{
				this.ServerEncounter.RaiseError();
				return;
			}

			if (!(parameters[0] is EncounterContenderState) || !(parameters[1] is float) || !(parameters[2] is ServerEncounterState_WaitForContendersState.NextStateRequest))
			{
				this.ServerEncounter.RaiseError();
				return;
			}

			this.requestedContendersState = (EncounterContenderState)parameters[0];
			this.waitingDuration = (float)parameters[1];
			this.nextStateRequest = (ServerEncounterState_WaitForContendersState.NextStateRequest)parameters[2];
			base.Begin(parameters);

			this.encounter = this.ServerEncounter.GetEncounter();
			if (this.encounter == null)
			{
				this.ServerEncounter.RaiseError();
				return;
			}

			this.autoReponseSentByContenderBitfield = 0L;
		}

		public override void Run()
		{
			base.Run();

			// early out if all contenders have already the requested states
			bool allInRequestedState = true;
			IEnumerable<EncounterContender> contenders = this.encounter.GetContenders();
			foreach (EncounterContender encounterContender in contenders)
			{
				if (encounterContender.State != this.requestedContendersState)
				{
					allInRequestedState = false;
					break;
				}
			}

			if (allInRequestedState)
			{
				this.ServerEncounter.PostStateChange(this.nextStateRequest.StateType, this.nextStateRequest.Parameters);
				return;
			}

			bool timedOut = false;
			// wait for contenders if asked to
			if (this.waitingDuration > 0f)
			{
				// timedOut is true only on the tick the countdown crosses zero; after that,
				// waitingDuration stays at or below zero and is no longer decremented.
				this.waitingDuration -= Time.deltaTime;
				if (this.waitingDuration <= 0f)
				{
					timedOut = true;
				}
			}

			// force validating non player owned contenders that are not ready yet
			IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();

			if (playerRepositoryService == null)
			{
				this.ServerEncounter.RaiseError();
				return;
			}

			List<OrderSetEncounterContendersState.EncounterContenderData> contenderStates = new List<OrderSetEncounterContendersState.EncounterContenderData>();
			contenders = this.encounter.GetContenders();
			foreach (EncounterContender encounterContender in contenders)
			{
				if (encounterContender.State != this.requestedContendersState)
				{
					// Before a timeout, contenders with a Graphical player are left to answer for
					// themselves; contenders with no player or another player type are forced at
					// once.
					if (!timedOut)
					{
						Player player = playerRepositoryService.GetPlayerByEmpireIndex(encounterContender.Empire.Index);
						if (player != null)
						{
							if (player.Type == PlayerType.Graphical)
							{
								continue;
							}
						}
					}

					// sent auto response once and only once per contender
					if ((this.autoReponseSentByContenderBitfield & 1L << encounterContender.Empire.Index) == 0L)
					{
						// One bit per empire index, for example index 3 sets bit 8; a long holds
						// indices 0 to 63.
						contenderStates.Add(new OrderSetEncounterContendersState.EncounterContenderData(encounterContender.Empire.Index, encounterContender.Group.Index));
						this.autoReponseSentByContenderBitfield |= 1L << encounterContender.Empire.Index;
					}
				}
			}

			if (contenderStates.Count > 0)
			{
				OrderSetEncounterContendersState order = new OrderSetEncounterContendersState(this.encounter.GUID, contenderStates, this.requestedContendersState);
				this.ServerEncounter.PostOrder(order, true);
			}
		}

		public override void End(bool abort)
		{
			base.End(abort);

			this.encounter = null;
			this.nextStateRequest = null;
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", base.ToString(), this.requestedContendersState);
		}



		private EncounterContenderState requestedContendersState;

		private float waitingDuration;

		private ServerEncounterState_WaitForContendersState.NextStateRequest nextStateRequest;

		private Encounter encounter;

		private long autoReponseSentByContenderBitfield;



		/// <summary>
		/// Carries the state type and parameters passed to PostStateChange once the wait ends.
		/// </summary>
		public class NextStateRequest
		{
			public NextStateRequest(Type stateType, params object[] parameters)
			{
				this.StateType = stateType;
				this.Parameters = parameters;
			}



			public Type StateType
			{
				get;
				private set;
			}

			public object[] Parameters
			{
				get;
				private set;
			}
		}
	}
