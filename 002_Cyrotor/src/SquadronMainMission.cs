/*
 * A main mission that hands control to side missions. Battle events can build a pending side
 * mission, limited by a priority threshold. Each Update, while the mission is running or paused,
 * the current and pending side missions are run through the squadron's MissionLoop. The main
 * mission then pauses while a side mission exists and unpauses when none remains. Pausing runs a
 * coroutine that escapes the match, cancels the current task, waits for it to end and leaves the
 * target meta formation. Reaching Paused starts the side mission. Cancel, Stop, Restore and
 * Dispose are passed on to the side missions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;




public class SquadronMainMission : SquadronMission
{
	private SquadronMission currentSideMission;

	private SquadronMission pendingSideMission;

	private SquadronMainMissionAffectationDefinition mainMissionAffectationDefinition;

	/// <summary>
	/// The base constructor has already run when a null definition is rejected with
	/// ArgumentOutOfRangeException.
	/// </summary>
	public SquadronMainMission(SquadronMainMissionAffectationDefinition missionAffectationDefinition, BattleSimulationModule_Squadron squadron, IBattleSimulationTarget target, BattleSimulation simulation, int forcedInitialTaskIndex) : base(missionAffectationDefinition, squadron, target, simulation, forcedInitialTaskIndex)
	{
		this.mainMissionAffectationDefinition = missionAffectationDefinition;
		if (this.mainMissionAffectationDefinition == null)
		{
			throw new ArgumentOutOfRangeException("missionAffectationDefinition should be an instance of the type SquadronMainMissionAffectationDefinition");
		}
	}

	public override string LogTitle
	{
		get
		{
			return "Main Mission";
		}
	}

	public override MissionState State
	{
		get
		{
			return base.State;
		}
		// Entering Paused is what starts the current side mission, so a side mission only begins
		// once the main mission has fully paused.
		protected set
		{
			base.State = value;
			if (value == MissionState.Paused && this.currentSideMission != null)
			{
				this.currentSideMission.Start(false);
			}
		}
	}

	public override bool CanBeInterrupted
	{
		get
		{
			// Interruptible only if the main mission, the current side mission and the pending
			// side mission all allow it; a missing side mission does not block.
			return base.CanBeInterrupted && (this.currentSideMission == null || this.currentSideMission.CanBeInterrupted) && (this.pendingSideMission == null || this.pendingSideMission.CanBeInterrupted);
		}
	}

	public bool CanUpdateSideMissions
	{
		get
		{
			// Side missions are evaluated only in these two states; in any other state Update goes
			// straight to the base update.
			return this.State == MissionState.Running || this.State == MissionState.Paused;
		}
	}

	public override bool Cancel()
	{
		if (base.Cancel())
		{
			if (this.currentSideMission != null)
			{
				this.currentSideMission.Cancel();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// If the side mission restores, the main mission pauses again so the side mission can resume.
	/// Otherwise the side mission is disposed and dropped, and the main mission resumes on its own.
	/// </summary>
	public override bool Restore()
	{
		if (base.Restore())
		{
			if (this.currentSideMission != null)
			{
				if (this.currentSideMission.Restore())
				{
					this.Pause();
				}
				else
				{
					this.currentSideMission.Dispose();
					this.currentSideMission = null;
				}
			}
			return true;
		}
		return false;
	}

	public override bool Stop(bool forceMatchExit = false)
	{
		if (base.Stop(forceMatchExit))
		{
			if (this.currentSideMission != null)
			{
				this.currentSideMission.Stop(forceMatchExit);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Does nothing unless CanBePaused. Otherwise it asks to leave the match and runs
	/// PauseTransitionCoroutine, with Paused as the target state.
	/// </summary>
	public bool Pause()
	{
		if (this.CanBePaused)
		{
			base.RequestMatchEscape(false);
			this.currentTransition.Start(SquadronMission.StateTransition.TransitionType.BeingPaused, this.PauseTransitionCoroutine(), MissionState.Paused);
			return true;
		}
		return false;
	}

	public bool Unpause()
	{
		// Fully paused: the match and the formation are rebuilt and the task index is reset to -1
		// before running again.
		if (this.State == MissionState.Paused)
		{
			base.BuildAssociatedMatch(this.simulation, this.Target as ISquadronMatchContender);
			this.JoinTargetMetaFormation(false);
			this.currentTaskIndex = -1;
			this.State = MissionState.Running;
			return true;
		}
		// Still pausing: the same rebuild happens, the current task is restored and the pause
		// transition is interrupted, so the mission never reaches Paused.
		if (this.State == MissionState.Running && this.IsInStateTransition && this.currentTransition.Type == SquadronMission.StateTransition.TransitionType.BeingPaused)
		{
			base.BuildAssociatedMatch(this.simulation, this.Target as ISquadronMatchContender);
			this.JoinTargetMetaFormation(false);
			if (this.CurrentTask != null)
			{
				this.CurrentTask.Restore();
			}
			this.currentTransition.Interrupt();
			this.State = MissionState.Running;
			return true;
		}
		return false;
	}

	public override void Update()
	{
		// Side missions are handled before base.Update, so pause or unpause requests are in place
		// when the base mission updates.
		if (this.CanUpdateSideMissions)
		{
			this.UpdateSideMission();
			if (this.currentSideMission == null)
			{
				this.Unpause();
			}
		}
		base.Update();
	}

	public void OnBattleSimulationEventRaised(BattleSimulationEvent battleSimulationEvent)
	{
		// Threshold example: with a pending side mission of priority 3, the event is checked
		// against 3. With no side mission at all, int.MaxValue is used. A newly built mission
		// replaces the pending one, which is disposed.
		int priorityThreshold = int.MaxValue;
		if (this.pendingSideMission != null)
		{
			priorityThreshold = this.pendingSideMission.MissionAffectationDefinition.Priority;
		}
		else if (this.currentSideMission != null)
		{
			priorityThreshold = this.currentSideMission.MissionAffectationDefinition.Priority;
		}
		SquadronMission squadronMission = this.squadron.BuildMissionFromEvent(this.mainMissionAffectationDefinition.SideMissions, this.simulation, battleSimulationEvent, priorityThreshold);
		if (squadronMission != null)
		{
			if (this.pendingSideMission != null)
			{
				this.pendingSideMission.Dispose();
			}
			this.pendingSideMission = squadronMission;
		}
	}

	public override double GetEstimatedCancellationDuration(double currentTime)
	{
		// While a side mission runs, its estimate replaces the main mission's.
		if (this.currentSideMission != null)
		{
			return this.currentSideMission.GetEstimatedCancellationDuration(currentTime);
		}
		return base.GetEstimatedCancellationDuration(currentTime);
	}

	public override void RegisterSquadronPrerequisiteContextLocalParameters(PrerequisiteContext prerequisiteContext)
	{
		if (this.Target != null)
		{
			float distance = Vector3.Distance(this.Target.Position, this.squadron.Position);
			// The distance is divided by Encounter.BattleScale; for example, 500 units with a
			// scale of 100 registers 5.
			prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextMainTargetDistancePropertyName, distance / Encounter.BattleScale);
			prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextMainTargetPropertyName, this.Target);
		}
		base.RegisterSquadronPrerequisiteContextLocalParameters(prerequisiteContext);
	}

	public override void UnregisterSquadronPrerequisiteContextLocalParameters(PrerequisiteContext prerequisiteContext)
	{
		if (this.Target != null)
		{
			// Unregistering writes 0 and null over the two values rather than removing them.
			prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextMainTargetDistancePropertyName, 0f);
			prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextMainTargetPropertyName, null);
		}
		base.UnregisterSquadronPrerequisiteContextLocalParameters(prerequisiteContext);
	}

	protected IEnumerator PauseTransitionCoroutine()
	{
		// Order matters: the match is escaped first, the task is cancelled, then the coroutine
		// waits for the task to end before leaving the formation. Paused is set last, which starts
		// the side mission.
		yield return base.WaitForMatchEscape();
		this.State = MissionState.Pausing;
		if (this.CurrentTask != null)
		{
			this.CurrentTask.Cancel();
		}
		yield return base.WaitForCurrentTaskEnd();
		this.LeaveTargetMetaFormation();
		this.State = MissionState.Paused;
		yield break;
	}

	protected override IEnumerator CancelTransitionCoroutine()
	{
		// Waits frame by frame until the side mission is Finished before running the base cancel
		// transition.
		while (this.currentSideMission != null && this.currentSideMission.State != MissionState.Finished)
		{
			yield return null;
		}
		yield return base.CancelTransitionCoroutine();
		yield break;
	}

	protected override IEnumerator StopTransitionCoroutine()
	{
		// Same wait as for cancellation, here before the base stop transition.
		while (this.currentSideMission != null && this.currentSideMission.State != MissionState.Finished)
		{
			yield return null;
		}
		yield return base.StopTransitionCoroutine();
		yield break;
	}

	protected override void Dispose(bool disposing)
	{
		// The base disposal runs first. Side missions are disposed only when disposing is true.
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.mainMissionAffectationDefinition = null;
			if (this.currentSideMission != null)
			{
				this.currentSideMission.Dispose();
				this.currentSideMission = null;
			}
			if (this.pendingSideMission != null)
			{
				this.pendingSideMission.Dispose();
				this.pendingSideMission = null;
			}
		}
	}

	/// <summary>
	/// Returns false as soon as any cancellation prerequisite passes. A null or empty list allows
	/// side missions.
	/// </summary>
	private bool CanLaunchSideMission(PrerequisiteContext prerequisiteContext)
	{
		if (this.mainMissionAffectationDefinition.SideMissionCancellationPrerequisites == null)
		{
			return true;
		}
		bool result = true;
		for (int i = 0; i < this.mainMissionAffectationDefinition.SideMissionCancellationPrerequisites.Length; i++)
		{
			if (this.mainMissionAffectationDefinition.SideMissionCancellationPrerequisites[i].Check(prerequisiteContext))
			{
				result = false;
				break;
			}
		}
		return result;
	}

	private void UpdateSideMission()
	{
		// The target parameters are registered only for this evaluation and unregistered at the
		// end.
		this.RegisterSquadronPrerequisiteContextLocalParameters(this.squadron.MissionPrerequisiteContext);
		bool canLaunchSideMission = this.CanLaunchSideMission(this.squadron.MissionPrerequisiteContext);
		if (!canLaunchSideMission)
		{
			// When side missions are blocked, the running one is stopped and the pending one is
			// discarded before the loop runs.
			if (this.currentSideMission != null)
			{
				this.currentSideMission.Stop(false);
			}
			if (this.pendingSideMission != null)
			{
				this.pendingSideMission.Dispose();
				this.pendingSideMission = null;
			}
		}
		bool sideMissionChanged;
		// MissionLoop may replace either side mission through the ref fields. It reports through
		// sideMissionChanged whether the current one changed.
		this.squadron.MissionLoop(this.mainMissionAffectationDefinition.SideMissions, this.simulation, false, !canLaunchSideMission, ref this.currentSideMission, ref this.pendingSideMission, out sideMissionChanged);
		if (this.currentSideMission != null)
		{
			// If a new side mission arrived while already paused, the setter will not fire again,
			// so the mission is started here. Otherwise a pause is requested, which the side
			// mission's start follows once Paused is reached.
			if (sideMissionChanged && this.State == MissionState.Paused)
			{
				this.currentSideMission.Start(false);
			}
			else
			{
				this.Pause();
			}
		}
		else
		{
			this.Unpause();
		}
		this.UnregisterSquadronPrerequisiteContextLocalParameters(this.squadron.MissionPrerequisiteContext);
	}
}
