/*
 * Drives one squadron through the ordered tasks of a mission definition, optionally tied to a
 * match against its target and to the target's meta-formation. A mission starts Pending. Start
 * joins or creates the match, joins the formation and starts the first task; each Update then
 * advances any state transition before the current task, and builds the next task by index when
 * one finishes, until none remain. Stop and Cancel request an exit from the match and start a
 * StateTransition coroutine that waits for the squadron to leave, ends the task, leaves the
 * formation and sets Finished. The match's ContenderLeft event flags the exit and stops the
 * mission if no transition is running, and Restore can reverse a cancel in progress.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

public class SquadronMission : IDisposable
{
    protected bool disposed;

    protected BattleSimulationModule_Squadron squadron;

    protected BattleSimulation simulation;

    /// <summary>
    /// Set by the match's ContenderLeft handler when this squadron leaves, polled by
    /// WaitForMatchEscape, and cleared by BuildAssociatedMatch.
    /// </summary>
    private bool hasLeftMatch;

    /// <summary>
    /// Makes RequestMatchEscape send its status change at most once per built match.
    /// </summary>
    private bool matchEscapeRequestHasBeenSent;

    private SquadronMission.MissionState state;

    /// <summary>
    /// Starts in the Invalid state, so IsInStateTransition stays false until Stop or Cancel begins
    /// a transition.
    /// </summary>
    protected SquadronMission.StateTransition currentTransition = new SquadronMission.StateTransition();

    /// <summary>
    /// Index into the definition's task list; -1 means no task yet, because ComputeNextTask
    /// increments before reading.
    /// </summary>
    protected int currentTaskIndex = -1;

    public SquadronTask CurrentTask
    {
        get;
        private set;
    }

    public SquadronMissionAffectationDefinition MissionAffectationDefinition
    {
        get;
        private set;
    }

    public IBattleSimulationTarget Target
    {
        get;
        private set;
    }

    public virtual SquadronMission.MissionState State
    {
        get
        {
            return this.state;
        }
        protected set
        {
            this.state = value;
        }
    }

    public virtual string LogTitle
    {
        get
        {
            return "Mission";
        }
    }

    public bool CanBePaused
    {
        get
        {
            return this.State == SquadronMission.MissionState.Running;
        }
    }

    public virtual bool CanBeInterrupted
    {
        get
        {
            return !this.MissionAffectationDefinition.MissionDefinition.ForbidInterruption;
        }
    }

    public bool CanBeUpdated
    {
        get
        {
            // Tasks keep updating while pausing, finishing or waiting to escape, so a stopped or
            // cancelled task can reach Finished and let the transition end.
            return this.State == SquadronMission.MissionState.Running || this.State == SquadronMission.MissionState.Pausing || this.State == SquadronMission.MissionState.Finishing || this.State == SquadronMission.MissionState.WaitingForMatchEscape;
        }
    }

    public bool IsInStateTransition
    {
        get
        {
            return this.currentTransition.State == SquadronMission.StateTransition.TransitionState.Running;
        }
    }

    public bool IsInFinishingTransition
    {
        get
        {
            // Stop and Cancel both target Finished, so this is true during either transition.
            return this.IsInStateTransition && this.currentTransition.NextMissionState == SquadronMission.MissionState.Finished;
        }
    }

    public bool CanBeRestored
    {
        get
        {
            // Only a cancel, not a stop, can be undone by Restore.
            return this.IsInStateTransition && this.currentTransition.Type == SquadronMission.StateTransition.TransitionType.BeingCancelled;
        }
    }

    public bool CanBeTerminated
    {
        get
        {
            // Allowed before start, or while running unless a transition is already heading to
            // Finished. Once a transition sets WaitingForMatchEscape or Finishing, this is false,
            // so Cancel cannot restart it.
            if (this.State == SquadronMission.MissionState.Pending)
            {
                return true;
            }
            if (this.State == SquadronMission.MissionState.Running)
            {
                return !this.IsInFinishingTransition;
            }
            return false;
        }
    }

    public bool CanComputeNewTask
    {
        get
        {
            // No new task is built while Finishing, so WaitForCurrentTaskEnd can complete once the
            // current task ends.
            return this.State == SquadronMission.MissionState.Running || this.State == SquadronMission.MissionState.WaitingForMatchEscape;
        }
    }

    public SquadronMatch AssociatedMatch
    {
        get;
        private set;
    }

    public SquadronMission(SquadronMissionAffectationDefinition missionAffectationDefinition, BattleSimulationModule_Squadron squadron, IBattleSimulationTarget target, BattleSimulation simulation, int forcedInitialTaskIndex)
    {
        if (missionAffectationDefinition == null)
        {
            throw new ArgumentNullException("missionAffectationDefinition");
        }
        this.MissionAffectationDefinition = missionAffectationDefinition;
        this.Target = target;
        // A target is required only when the definition asks for one.
        if (this.MissionAffectationDefinition.MissionDefinition.TargetIsRequested && this.Target == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The mission {0} needs a target to be executed but the given one is not valid", new object[]
            {
                this.MissionAffectationDefinition.MissionDefinition.Name
            });
        }
        this.squadron = squadron;
        this.simulation = simulation;
        // Stored one below the forced index because ComputeNextTask increments first. Example: a
        // forced value of 0, or any negative one, gives -1 and the first task is index 0; a forced
        // value of 2 gives 1 and the first task is index 2.
        this.currentTaskIndex = Mathf.Max(forcedInitialTaskIndex - 1, -1);
        this.State = SquadronMission.MissionState.Pending;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public virtual bool Start(bool initialMission = false)
    {
        // Only a Pending mission starts. The match and meta-formation are set up before the first
        // task is built; with no task to build the mission goes straight to Finished but still
        // returns true.
        if (this.State != SquadronMission.MissionState.Pending)
        {
            return false;
        }
        this.BuildAssociatedMatch(this.simulation, this.Target as ISquadronMatchContender);
        this.JoinTargetMetaFormation(initialMission);
        if (!this.ComputeNextTask())
        {
            this.State = SquadronMission.MissionState.Finished;
        }
        else
        {
            this.CurrentTask.Start(this.simulation);
            this.State = SquadronMission.MissionState.Running;
        }
        return true;
    }

    public virtual bool Restore()
    {
        // Works only during a cancel transition. Rebuilding the match resets both escape flags,
        // and interrupting the transition drops its coroutine before it can finish the mission.
        if (!this.CanBeRestored)
        {
            return false;
        }
        this.BuildAssociatedMatch(this.simulation, this.Target as ISquadronMatchContender);
        this.JoinTargetMetaFormation(false);
        if (this.CurrentTask != null)
        {
            this.CurrentTask.Restore();
        }
        this.currentTransition.Interrupt();
        this.State = SquadronMission.MissionState.Running;
        return true;
    }

    public virtual bool Stop(bool forceMatchExit = false)
    {
        // Has no state check. It asks to leave the match, forced when requested, and starts a
        // transition that replaces any running one, including a cancel.
        this.RequestMatchEscape(forceMatchExit);
        this.currentTransition.Start(SquadronMission.StateTransition.TransitionType.BeingFinished, this.StopTransitionCoroutine(), SquadronMission.MissionState.Finished);
        return true;
    }

    public virtual bool Cancel()
    {
        // Refused when CanBeTerminated is false; otherwise it asks to leave the match without
        // forcing and starts the cancel transition.
        if (!this.CanBeTerminated)
        {
            return false;
        }
        this.RequestMatchEscape(false);
        this.currentTransition.Start(SquadronMission.StateTransition.TransitionType.BeingCancelled, this.CancelTransitionCoroutine(), SquadronMission.MissionState.Finished);
        return true;
    }

    public virtual void Update()
    {
        // The transition runs first so a state it sets in this call decides whether the task is
        // updated.
        this.UpdateStateTransition();
        if (this.CanBeUpdated)
        {
            this.UpdateTask();
        }
    }

    public virtual bool IsStillValid(PrerequisiteContext prerequisiteContext, bool isInBattlePhase)
    {
        // The target distance and the target sit in the shared context only for this evaluation
        // and are reset afterwards, so later checks do not see them.
        this.RegisterSquadronPrerequisiteContextLocalParameters(prerequisiteContext);
        bool result = this.MissionAffectationDefinition.MissionDefinition.IsStillValid(prerequisiteContext, isInBattlePhase);
        this.UnregisterSquadronPrerequisiteContextLocalParameters(prerequisiteContext);
        return result;
    }

    public virtual double GetEstimatedCancellationDuration(double currentTime)
    {
        if (this.CurrentTask != null)
        {
            return this.CurrentTask.GetEstimatedCancellationDuration(currentTime);
        }
        // With no active task, cancellation is estimated to take no time.
        return 0.0;
    }

    public virtual void RegisterSquadronPrerequisiteContextLocalParameters(PrerequisiteContext prerequisiteContext)
    {
        if (this.Target != null)
        {
            float targetDistance = Vector3.Distance(this.Target.Position, this.squadron.Position);
            prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextTargetDistancePropertyName, targetDistance);
            prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextTargetPropertyName, this.Target);
        }
    }

    public virtual void UnregisterSquadronPrerequisiteContextLocalParameters(PrerequisiteContext prerequisiteContext)
    {
        if (this.Target != null)
        {
            // Resets the entries to 0 and null rather than removing them.
            prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextTargetDistancePropertyName, 0f);
            prerequisiteContext.Register(BattleSimulationModule_Squadron.MissionPrerequisiteContextTargetPropertyName, null);
        }
    }

    public override string ToString()
    {
        if (this.Target != null)
        {
            return string.Format("{0} vs {1}", this.MissionAffectationDefinition.MissionDefinition.Name, this.Target.Name);
        }
        return this.MissionAffectationDefinition.MissionDefinition.Name;
    }

    protected virtual void UpdateStateTransition()
    {
        if (this.currentTransition.State == SquadronMission.StateTransition.TransitionState.Running)
        {
            this.currentTransition.Update();
            if (this.currentTransition.State == SquadronMission.StateTransition.TransitionState.Finished)
            {
            }
        }
    }

    protected virtual void UpdateTask()
    {
        // A finished task is disposed and cleared, and in the same call the next one is built and
        // started when new tasks are allowed; running out of tasks sets Finished.
        if (this.CurrentTask != null)
        {
            this.CurrentTask.Update(this.squadron, this.simulation);
            if (this.CurrentTask.State == SquadronTask.TaskState.Finished)
            {
                this.CurrentTask.Dispose();
                this.CurrentTask = null;
            }
        }
        if (this.CurrentTask == null && this.CanComputeNewTask)
        {
            if (!this.ComputeNextTask())
            {
                this.State = SquadronMission.MissionState.Finished;
            }
            else
            {
                this.CurrentTask.Start(this.simulation);
            }
        }
    }

    protected bool ComputeNextTask()
    {
        this.currentTaskIndex++;
        // Returns false when the list is exhausted, leaving CurrentTask unchanged, or when the
        // task definition builds null.
        if (this.currentTaskIndex >= this.MissionAffectationDefinition.MissionDefinition.Tasks.Length)
        {
            return false;
        }
        this.CurrentTask = this.MissionAffectationDefinition.MissionDefinition.Tasks[this.currentTaskIndex].BuildSquadronTask(this.squadron, this, this.simulation);
        return !(this.CurrentTask == null);
    }

    protected void RequestMatchEscape(bool forceMatchExit = false)
    {
        // Skipped when there is no match, a request was already sent, or the squadron has already
        // left. A forced exit asks for Escaping, and any other for TryingToEscape.
        if (this.AssociatedMatch != null && !this.matchEscapeRequestHasBeenSent && !this.hasLeftMatch)
        {
            if (forceMatchExit)
            {
                this.AssociatedMatch.SetContenderStatus(this.squadron, SquadronMatchGroup.ContenderStatus.Escaping);
            }
            else
            {
                this.AssociatedMatch.SetContenderStatus(this.squadron, SquadronMatchGroup.ContenderStatus.TryingToEscape);
            }
            this.matchEscapeRequestHasBeenSent = true;
        }
    }

    protected virtual IEnumerator CancelTransitionCoroutine()
    {
        // The steps run in order: the match-escape wait, then Finishing, cancelling the task, the
        // task-end wait, leaving the meta-formation, and finally Finished.
        yield return this.WaitForMatchEscape();
        this.State = SquadronMission.MissionState.Finishing;
        if (this.CurrentTask != null)
        {
            this.CurrentTask.Cancel();
        }
        yield return this.WaitForCurrentTaskEnd();
        this.LeaveTargetMetaFormation();
        this.State = SquadronMission.MissionState.Finished;
        yield break;
    }

    protected virtual IEnumerator StopTransitionCoroutine()
    {
        // The same order as the cancel coroutine, except that the task is stopped rather than
        // cancelled.
        yield return this.WaitForMatchEscape();
        this.State = SquadronMission.MissionState.Finishing;
        if (this.CurrentTask != null)
        {
            this.CurrentTask.Stop();
        }
        yield return this.WaitForCurrentTaskEnd();
        this.LeaveTargetMetaFormation();
        this.State = SquadronMission.MissionState.Finished;
        yield break;
    }

    protected IEnumerator WaitForCurrentTaskEnd()
    {
        // The wait ends when the task finishes or is cleared; UpdateTask nulls a finished task, so
        // either condition can end it.
        while (this.CurrentTask != null && this.CurrentTask.State != SquadronTask.TaskState.Finished)
        {
            yield return null;
        }
        yield break;
    }

    protected IEnumerator WaitForMatchEscape()
    {
        // With no match this returns at once and leaves State unchanged. Otherwise it reports
        // WaitingForMatchEscape, polls hasLeftMatch each step, and then drops the match reference.
        if (this.AssociatedMatch != null)
        {
            this.State = SquadronMission.MissionState.WaitingForMatchEscape;
            while (!this.hasLeftMatch)
            {
                yield return null;
            }
            if (this.AssociatedMatch != null)
            {
                this.AssociatedMatch = null;
            }
        }

        yield break;
    }

    protected virtual void Dispose(bool disposing)
    {
        // Drops references and the match subscription; the disposed flag makes further calls do nothing.
        if (!this.disposed && disposing)
        {
            if (this.AssociatedMatch != null)
            {
                // Unsubscribing keeps the handler, which reads the squadron cleared below, from
                // being called after disposal.
                this.AssociatedMatch.ContenderLeft -= this.AssociatedMatch_ContenderLeft;
                this.AssociatedMatch = null;
            }
            this.MissionAffectationDefinition = null;
            this.Target = null;
            this.currentTransition = null;
            this.squadron = null;
            this.simulation = null;
            this.disposed = true;
        }
    }

    protected void BuildAssociatedMatch(BattleSimulation simulation, ISquadronMatchContender target)
    {
        // Returns early when there is no squadron or the target is not a match contender, since
        // the caller's cast then yields null.
        if (this.squadron == null || target == null)
        {
            return;
        }
        SquadronMatch.MatchType matchType = this.MissionAffectationDefinition.MissionDefinition.AssociatedMatchType;
        SquadronMatchGroup.GroupRole groupRole = SquadronMatchGroup.GroupRole.Attacker;
        // Duels put both sides in the Duelist role; other match types make the squadron Attacker
        // and the target Defender.
        if (matchType == SquadronMatch.MatchType.Duel)
        {
            groupRole = SquadronMatchGroup.GroupRole.Duelist;
        }
        SquadronMatchGroup.GroupRole targetRole = SquadronMatchGroup.GroupRole.Defender;
        if (matchType == SquadronMatch.MatchType.Duel)
        {
            targetRole = SquadronMatchGroup.GroupRole.Duelist;
        }
        SquadronMatchGroup.ContenderSetup squadronSetup = new SquadronMatchGroup.ContenderSetup(this.squadron, groupRole);
        SquadronMatchGroup.ContenderSetup targetSetup = new SquadronMatchGroup.ContenderSetup(target, targetRole);
        // Prefers a match already involving both sides, then one to reinforce against the target,
        // and creates a new match only if neither exists.
        SquadronMatch squadronMatch = simulation.GetSquadronMatchInvolvingContenders(squadronSetup, targetSetup);
        if (squadronMatch == null)
        {
            squadronMatch = simulation.GetSquadronMatchToReinforceAgainstContender(matchType, target);
            if (squadronMatch == null)
            {
                squadronMatch = simulation.CreateSquadronMatch(squadronSetup, targetSetup, matchType);
            }
            else
            {
                simulation.JoinSquadronMatch(squadronMatch, squadronSetup);
            }
        }
        else
        {
            simulation.JoinSquadronMatch(squadronMatch, squadronSetup);
        }
        this.AssociatedMatch = squadronMatch;
        if (this.AssociatedMatch != null)
        {
            // The subscription tells this mission when its squadron leaves; the flags are reset
            // for the new match.
            this.AssociatedMatch.ContenderLeft += this.AssociatedMatch_ContenderLeft;
        }
        this.hasLeftMatch = false;
        this.matchEscapeRequestHasBeenSent = false;
    }

    protected void JoinTargetMetaFormation(bool initialMetaFormation = false)
    {
        // Joining and leaving test the same definition flag, so a squadron that joined the
        // formation also leaves it.
        if (this.MissionAffectationDefinition.MissionDefinition.IncludeSquadronInTargetMetaFormation)
        {
            this.simulation.RegisterSquadronInMetaFormation(this.squadron, this.Target, this.MissionAffectationDefinition.MissionDefinition.RoleInTargetMetaFormation, initialMetaFormation);
        }
    }

    protected void LeaveTargetMetaFormation()
    {
        if (this.MissionAffectationDefinition.MissionDefinition.IncludeSquadronInTargetMetaFormation)
        {
            this.simulation.UnregisterSquadronFromMetaFormation(this.squadron, this.Target);
        }
    }

    private void AssociatedMatch_ContenderLeft(object sender, SquadronMatchContenderLeftEventArgs args)
    {
        // Reacts only to this mission's own squadron. It unsubscribes, marks the match as left,
        // and stops the mission unless a transition is already running; that Stop sends no escape
        // request because hasLeftMatch is already set.
        if (args.Contender.EncounterEntityGUID == this.squadron.EncounterEntityGUID)
        {
            this.AssociatedMatch.ContenderLeft -= this.AssociatedMatch_ContenderLeft;
            this.hasLeftMatch = true;
            if (!this.IsInStateTransition)
            {
                this.Stop(false);
            }
        }
    }

    public class StateTransition
    {
        public StateTransition()
        {
            this.Type = SquadronMission.StateTransition.TransitionType.Undefined;
            this.State = SquadronMission.StateTransition.TransitionState.Invalid;
        }

        public SquadronMission.StateTransition.TransitionType Type
        {
            get;
            private set;
        }

        public SquadronMission.StateTransition.TransitionState State
        {
            get;
            private set;
        }

        public SquadronMission.MissionState NextMissionState
        {
            get;
            private set;
        }

        private Cyrotor.Coroutine coroutine { get; set; }

        public void Start(SquadronMission.StateTransition.TransitionType type, IEnumerator coroutineEnumerator, SquadronMission.MissionState nextMissionState)
        {
            // Any previous coroutine is dropped, not run to completion, before the new one starts.
            if (this.coroutine != null)
            {
                this.coroutine = null;
            }
            this.Type = type;
            this.coroutine = Cyrotor.Coroutine.StartCoroutine(coroutineEnumerator, null);
            this.NextMissionState = nextMissionState;
            this.State = SquadronMission.StateTransition.TransitionState.Running;
        }

        /// <summary>
        /// Advances the coroutine through Run on each call and ends the transition when it reports
        /// finished or is missing.
        /// </summary>
        public void Update()
        {
            if (this.State != SquadronMission.StateTransition.TransitionState.Running)
            {
                return;
            }
            if (this.coroutine == null)
            {
                this.End();
                return;
            }
            this.coroutine.Run();
            if (this.coroutine.IsFinished)
            {
                this.End();
            }
        }

        public void Interrupt()
        {
            // Ends at once. The transition never applies NextMissionState itself; the coroutine or
            // the caller sets the mission state.
            this.End();
        }

        private void End()
        {
            this.State = SquadronMission.StateTransition.TransitionState.Finished;
            this.coroutine = null;
        }

        public enum TransitionState
        {
            Invalid,
            Running,
            Finished
        }

        public enum TransitionType
        {
            Undefined,
            BeingPaused,
            BeingCancelled,
            BeingFinished
        }
    }

    public enum MissionState
    {
        Pending,
        Running,
        WaitingForMatchEscape,
        Pausing,
        Paused,
        Finishing,
        Finished
    }

    public delegate void SetStateDelegate(SquadronMission.MissionState state, BattleSimulation simulation);
}
