/*
 * Server-side states of an encounter's finite state machine, each holding the ServerEncounter it
 * drives. States move on by posting orders and state-change requests to it rather than switching
 * directly. Loading waits until every non-spectator group is defined and every group is ready,
 * optionally counting down an auto-start timer, then creates the encounter controller and heads to
 * ServerEncounterState_StartBattlePhase, first passing through
 * ServerEncounterState_WaitForContendersState if any contender is not yet ReadyForFirstPhase.
 * RunBattlePhase runs the controller's current phase and returns to
 * ServerEncounterState_StartBattlePhase. Report, ReportValidated and Finalize form a chain in
 * which each stage posts its order and waits on contenders before the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

public abstract class ServerEncounterState : FiniteState, IDisposable
{
	public ServerEncounterState(ServerEncounter serverEncounter)
	{
		this.ServerEncounter = serverEncounter;
	}

	public ServerEncounter ServerEncounter { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// Logs the runtime type name, because ToString is overridden to return it.
		Encounter.Log("Entering state " + this.ToString(), new object[0]);
	}

	public override string ToString()
	{
		return base.GetType().ToString();
	}

	/// <summary>
	/// Clears only the ServerEncounter reference and marks the state disposed; repeated calls do
	/// nothing.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.ServerEncounter = null;
			this.disposed = true;
		}
	}

	protected bool disposed;
}

public class ServerEncounterState_Finalize : ServerEncounterState
{
	public ServerEncounterState_Finalize(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	/// <summary>
	/// Posts the finalize order on entry and requests no further state.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		OrderFinalizeEncounter order = new OrderFinalizeEncounter(this.ServerEncounter.EncounterGUID);
		this.ServerEncounter.PostOrder(order, true);
	}

	public override void Run()
	{
		base.Run();
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}
}

public class ServerEncounterState_LoadBattle : ServerEncounterState
{
	public ServerEncounterState_LoadBattle(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	/// <summary>
	/// Starts the loading coroutine first. Then, only when the AI service is absent or disabled, it
	/// submits the stored setup for each group whose leader's player is missing or not Graphical.
	/// With the AI service running, no setup is submitted here.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.waitForEncounterControllerCoroutine = Cyrotor.Coroutine.StartCoroutine(this.WaitForEncounterControllerAsync(), null);
		IAIService aiService = Services.GetService<IAIService>();
		if (aiService == null || aiService.CurrentState == AIState.Disabled)
		{
			IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
			if (playerRepositoryService == null)
			{
				this.ServerEncounter.RaiseError();
			}
			else
			{
				Encounter encounter = this.ServerEncounter.GetEncounter();
				if (encounter == null)
				{
					this.ServerEncounter.RaiseError();
					return;
				}
				for (int i = 0; i < encounter.Groups.Length; i++)
				{
					Player player = playerRepositoryService.GetPlayerByEmpireIndex(encounter.Groups[i].Leader.Empire.Index);
					if (player == null || player.Type != PlayerType.Graphical)
					{
						OrderSubmitEncounterGroupSetup order = new OrderSubmitEncounterGroupSetup(encounter.GUID, encounter.Groups[i].Index, encounter.Groups[i].Setup, false);
						this.ServerEncounter.PostOrder(order, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Advances the loading coroutine once per Run. Each Run after the coroutine finishes posts the
	/// Loading state and requests the next state.
	/// </summary>
	public override void Run()
	{
		base.Run();
		if (!this.waitForEncounterControllerCoroutine.IsFinished)
		{
			this.waitForEncounterControllerCoroutine.Run();
		}
		else
		{
			OrderSetEncounterState orderSetEncounterState = new OrderSetEncounterState(this.ServerEncounter.EncounterGUID, EncounterState.Loading);
			this.ServerEncounter.PostOrder(orderSetEncounterState, true);
			Encounter encounter = this.ServerEncounter.GetEncounter();
			if (encounter == null)
			{
				this.ServerEncounter.RaiseError();
			}
			else
			{
				List<OrderSetEncounterContendersState.EncounterContenderData> contenderDatas = new List<OrderSetEncounterContendersState.EncounterContenderData>();
				for (int i = 0; i < encounter.Groups.Length; i++)
				{
					EncounterGroup group = encounter.Groups[i];
					for (int j = 0; j < group.Contenders.Count; j++)
					{
						EncounterContender contender = group.Contenders[j];
						// Contenders not yet ReadyForFirstPhase are set to it by order. The
						// machine then passes through ServerEncounterState_WaitForContendersState
						// for that state before ServerEncounterState_StartBattlePhase. With no
						// such contenders, the battle phase is requested at once.
						if (contender.State != EncounterContenderState.ReadyForFirstPhase)
						{
							contenderDatas.Add(new OrderSetEncounterContendersState.EncounterContenderData(contender.Empire.Index, group.Index));
						}
					}
				}
				if (contenderDatas.Count > 0)
				{
					OrderSetEncounterContendersState orderSetContenderState = new OrderSetEncounterContendersState(this.ServerEncounter.EncounterGUID, contenderDatas, EncounterContenderState.ReadyForFirstPhase);
					this.ServerEncounter.PostOrder(orderSetContenderState, true);
					this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), new object[]
					{
						EncounterContenderState.ReadyForFirstPhase,
						-1f,
						new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_StartBattlePhase), new object[0])
					});
				}
				else
				{
					this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_StartBattlePhase), new object[0]);
				}
			}
		}
	}

	/// <summary>
	/// Dropping the coroutine means Run must not run again until Begin starts a new one.
	/// </summary>
	public override void End(bool abort)
	{
		base.End(abort);
		this.waitForEncounterControllerCoroutine = null;
	}

	/// <summary>
	/// Waits over frames in two stages before creating the encounter controller. The first stage
	/// lasts until every non-spectator group leaves Undefined, raising an error and stopping if one
	/// is Invalid. The second stage, after posting the order to resolve play statuses, lasts until
	/// every group is ready, spectators included.
	/// </summary>
	private IEnumerator WaitForEncounterControllerAsync()
	{
		Encounter encounter = this.ServerEncounter.GetEncounter();
		if (encounter == null)
		{
			this.ServerEncounter.RaiseError();
		}
		else
		{
			bool battleAutoStartEnabled = false;
			float battleAutoStartDuration = 0f;
			ISessionService sessionService = Services.GetService<ISessionService>();
			if (sessionService != null && sessionService.Session != null)
			{
				battleAutoStartEnabled = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.BattleAutoStartTimer, false);
			}
			if (battleAutoStartEnabled)
			{
				// A missing duration reads as -1, which puts the target time in the past and
				// triggers the auto-start on the first check.
				battleAutoStartDuration = sessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.BattleAutoStartTimerDuration, -1f);
			}
			// Example: a duration of 30 read at Game.Time 100 sets the target to 130. From
			// Game.Time 131 the remaining time is negative, and StartAutoBattle is called on every
			// check.
			double targetingBattleAutoStartTime = (!battleAutoStartEnabled) ? 0.0 : ((double)Game.Time + (double)battleAutoStartDuration);
			for (;;)
			{
				if (battleAutoStartEnabled)
				{
					encounter.BattleAutoStartRemainingTime = targetingBattleAutoStartTime - (double)Game.Time;
					if (encounter.BattleAutoStartRemainingTime < 0.0)
					{
						encounter.StartAutoBattle();
					}
				}
				bool groupsAreValid = true;
				for (int i = 0; i < encounter.Groups.Length; i++)
				{
					if (encounter.Groups[i].Role != EncounterGroupRole.Spectator)
					{
						if (encounter.Groups[i].GroupStatus == EncounterGroupStatus.Invalid)
						{
							this.ServerEncounter.RaiseError(string.Format("The group {0} is invalid: all its flotillas are empty", i));
							yield break;
						}
						if (encounter.Groups[i].GroupStatus == EncounterGroupStatus.Undefined)
						{
							groupsAreValid = false;
							break;
						}
					}
				}
				if (groupsAreValid)
				{
					break;
				}
				// The countdown is refreshed again before waiting a frame, so it is checked twice
				// per pass while groups are undefined.
				if (battleAutoStartEnabled)
				{
					encounter.BattleAutoStartRemainingTime = targetingBattleAutoStartTime - (double)Game.Time;
					if (encounter.BattleAutoStartRemainingTime < 0.0)
					{
						encounter.StartAutoBattle();
					}
				}
				yield return null;
			}
			OrderResolveEncounterPlayStatuses orderResolvePlays = new OrderResolveEncounterPlayStatuses(encounter.GUID);
			this.ServerEncounter.PostOrder(orderResolvePlays, true);
			for (;;)
			{
				bool groupsAreValid = true;
				for (int j = 0; j < encounter.Groups.Length; j++)
				{
					if (!encounter.Groups[j].IsReady)
					{
						groupsAreValid = false;
						break;
					}
				}
				if (groupsAreValid)
				{
					break;
				}
				yield return null;
			}
			// The coroutine ends once controller creation finishes, which lets Run move on.
			yield return this.ServerEncounter.CreateEncounterController();
		}
		yield break;
	}

	private Cyrotor.Coroutine waitForEncounterControllerCoroutine;
}

public class ServerEncounterState_Report : ServerEncounterState
{
	public ServerEncounterState_Report(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	/// <summary>
	/// Posts the report order, then waits for contenders to reach ReportAknowledged before
	/// ServerEncounterState_ReportValidated.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		OrderReportEncounter order = new OrderReportEncounter(this.ServerEncounter.EncounterGUID);
		this.ServerEncounter.PostOrder(order, true);
		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), new object[]
		{
			EncounterContenderState.ReportAknowledged,
			-1f,
			new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_ReportValidated), new object[0])
		});
	}

	public override void Run()
	{
		base.Run();
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}
}

public class ServerEncounterState_ReportValidated : ServerEncounterState
{
	public ServerEncounterState_ReportValidated(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	/// <summary>
	/// Follows the same pattern one step later: it waits for ReportValidated, then moves to
	/// ServerEncounterState_Finalize.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		OrderReportValidatedEncounter order = new OrderReportValidatedEncounter(this.ServerEncounter.EncounterGUID);
		this.ServerEncounter.PostOrder(order, true);
		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), new object[]
		{
			EncounterContenderState.ReportValidated,
			-1f,
			new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_Finalize), new object[0])
		});
	}
}

public class ServerEncounterState_RunBattlePhase : ServerEncounterState
{
	public ServerEncounterState_RunBattlePhase(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// Each pass through this state runs exactly one phase, pumped by Run, before returning to
		// ServerEncounterState_StartBattlePhase.
		this.waitForEncounterControllerPhaseCoroutine = Cyrotor.Coroutine.StartCoroutine(this.WaitForEncounterControllerAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		if (!this.waitForEncounterControllerPhaseCoroutine.IsFinished)
		{
			this.waitForEncounterControllerPhaseCoroutine.Run();
		}
		else
		{
			this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_StartBattlePhase), new object[0]);
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.waitForEncounterControllerPhaseCoroutine = null;
	}

	private IEnumerator WaitForEncounterControllerAsync()
	{
		// Requires ServerEncounter.EncounterController to be set, and yields until the controller
		// finishes the phase at its current index.
		yield return this.ServerEncounter.EncounterController.RunEncounterCurrentPhase();
		yield break;
	}

	private Cyrotor.Coroutine waitForEncounterControllerPhaseCoroutine;
}
