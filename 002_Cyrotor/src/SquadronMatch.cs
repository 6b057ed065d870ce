/*
 * Runs one squadron fight between two or more groups of contenders inside a BattleSimulation. Each
 * call to Update moves it through Pending, WaitingForFirstSolvingPhase, Imminent, Running and
 * Finished. Ignite must be called first; it schedules the setup window, and after it solving
 * phases recur every SolvingPhaseDuration seconds. In each phase, every contender of a group that
 * can attack picks a target in another group, rolls critical and dodge, and queues a hit. The hit
 * lands when its projectile arrives or when the attack window closes, whichever comes first.
 * Escaping contenders are dropped between attacks, and the match terminates once fewer than two
 * groups remain or any group is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;


public abstract class SquadronMatch : IDisposable
{
    //
    // Enums
    //

    public enum State
    {
        Pending,
        WaitingForFirstSolvingPhase,
        Imminent,
        Running,
        Cancelling,
        Finished
    }


    public enum MatchType
    {
        Undefined,
        Chase,
        Assault,
        Duel
    }

    //
    // Structures
    //

    protected struct HitParameters
    {
        public ISquadronMatchContender Attacker;
        public ISquadronMatchContender Target;
        public double HitTime;

        public HitParameters(ISquadronMatchContender attacker, ISquadronMatchContender target, double hitTime)
        {
            this.Attacker = attacker;
            this.Target = target;
            this.HitTime = hitTime;
        }
    }


    /// <summary>
    /// Pairs a squadron with a motion intention that becomes its current one once the intention's
    /// StartTime is reached.
    /// </summary>
    protected struct SquadronMotionIntentionParameters
    {
        public BattleSimulationModule_Squadron Squadron;
        public SquadronMotionIntention MotionIntention;

        public SquadronMotionIntentionParameters(BattleSimulationModule_Squadron squadron, SquadronMotionIntention motionIntention)
        {
            this.Squadron = squadron;
            this.MotionIntention = motionIntention;
        }
    }

    //
    // Fields
    //

    protected bool disposed;

    /// <summary>
    /// Groups are matched by GroupEncounterGUID. The match is valid only while it has at least two
    /// groups and each group holds a contender.
    /// </summary>
    protected List<SquadronMatchGroup> groups = new List<SquadronMatchGroup>(capacity: 2);

    protected State currentState;

    /// <summary>
    /// Setup overrides set this value, and it stays 0 otherwise. With 0, imminent time and first
    /// phase time both equal the ignition time, so a single Update moves the match from waiting to
    /// running.
    /// </summary>
    protected double setupDuration;
    protected double setupStartTime;

    protected double imminentStateStartTime;
    protected double nextSolvingPhaseStartTime;

    /// <summary>
    /// End of the current attack window. Hit times computed in ComputeSolvingPhase are clamped to
    /// it, and attackInProgress clears once simulation time passes it.
    /// </summary>
    protected double currentAttackEndTime;
    protected bool attackInProgress;
    protected bool solvingPhaseAttackEndHasBeenPerformed;
    protected GameEntityGUID matchGUID;
    /// <summary>
    /// Hits wait here for their HitTime and motion intentions for their StartTime; Update drains
    /// both queues while the match is running.
    /// </summary>
    protected List<HitParameters> incomingHitParameters = new List<HitParameters>();
    protected List<SquadronMotionIntentionParameters> incomingSquadronMotionIntentionParameters = new List<SquadronMotionIntentionParameters>();

    //
    // Events
    //

    public event EventHandler<SquadronMatchContenderLeftEventArgs> ContenderLeft;
    public event EventHandler<SquadronMatchStateChangedEventArgs> StateChanged;

    //
    // Properties
    //

    public GameEntityGUID MatchGUID
    {
        get
        {
            return this.matchGUID;
        }
    }


    public abstract Vector3 Position
    {
        get;
    }


    public virtual ISquadronMatchContender Leader
    {
        get
        {
            return null;
        }
    }


    public bool IsValid
    {
        get
        {
            // A match cancelled at ignition is never valid, whatever its groups hold.
            if (this.currentState == SquadronMatch.State.Cancelling)
            {
                return false;
            }
            // Validity needs at least two groups and every group non-empty. For example, two
            // groups where one has lost all its contenders make the match invalid.
            if (this.groups.Count >= 2)
            {
                bool isValid = true;
                for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
                {
                    isValid &= this.groups[groupIndex].IsValid;
                }
                return isValid;
            }
            return false;
        }
    }


    public State CurrentState
    {
        get
        {
            return this.currentState;
        }

        private set
        {
            // StateChanged fires only on a real change, so setting the same state twice raises it
            // once.
            if (this.currentState == value)
            {
                return;
            }

            this.currentState = value;

            if (this.StateChanged != null)
            {
                this.StateChanged(this, new SquadronMatchStateChangedEventArgs(this, this.currentState));
            }
        }
    }


    public virtual SquadronMatch.MatchType Type
    {
        get
        {
            return MatchType.Undefined;
        }
    }


    public abstract EncounterEventType StateImminentAssociatedEvent { get; }


    public double NextSolvingPhaseStartTime
    {
        get
        {
            return this.nextSolvingPhaseStartTime;
        }
    }


    public double CurrentAttackEndTime
    {
        get
        {
            return this.currentAttackEndTime;
        }
    }


    public bool AttackInProgress
    {
        get
        {
            return this.attackInProgress;
        }
    }


    public virtual bool AcceptReinforcements
    {
        get
        {
            return true;
        }
    }


    public double SolvingPhaseDuration { get; protected set; }
    public double SolvingPhaseAttackDuration { get; protected set; }

    //
    // Constructor
    //

    public SquadronMatch(GameEntityGUID matchGUID)
    {
        this.currentState = SquadronMatch.State.Pending;
        this.matchGUID = matchGUID;
        this.SolvingPhaseDuration = 5.0;
        this.SolvingPhaseAttackDuration = 1.0;
    }

    //
    // Methods
    //

    public void Dispose()
    {
        this.Dispose(true);
    }


    /// <summary>
    /// Returns a time synchronized with the contenders when the next solving phase start time lags too far behind the reference time.
    /// </summary>
    public double GetNextContenderSynchronizationTime(double referenceTime)
    {
        // The time moves forward only when the next phase start is more than 20% below the
        // reference time, and then by whole phases. With next start 10, duration 5 and reference
        // 13: 12 < 13, delta 3, steps = ceil(0.6) = 1, result 15. With reference 11, the test 12 <
        // 11 fails and 10 is returned.
        double time = this.nextSolvingPhaseStartTime;
        if (time * 1.2 < referenceTime)
        {
            double delta = referenceTime - time;
            int steps = Mathf.CeilToInt((float)(delta / this.SolvingPhaseDuration));

            time += steps * SolvingPhaseDuration;
        }
        return time;
    }


    public bool ContainsContender(ISquadronMatchContender contender)
    {
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            if (this.groups[groupIndex].ContainsContender(contender))
            {
                return true;
            }
        }
        return false;
    }


    public bool ContainsContenderWithRole(ISquadronMatchContender contender, SquadronMatchGroup.GroupRole role)
    {
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            if (this.groups[groupIndex].Role != role)
            {
                continue;
            }
            if (this.groups[groupIndex].ContainsContender(contender))
            {
                return true;
            }
        }
        return false;
    }


    public virtual void RegisterContender(ISquadronMatchContender contender, SquadronMatchGroup.GroupRole role)
    {
        if (contender == null)
        {
            return;
        }

        // Groups are keyed by the contender's GroupEncounterGUID. The first contender of a group
        // creates it with the given role, and the match subscribes to its ContenderLeft so it can
        // re-raise it.
        SquadronMatchGroup contenderGroup = this.GetGroupByGUID(contender.GroupEncounterGUID);
        if (contenderGroup == null)
        {
            contenderGroup = new SquadronMatchGroup(contender.GroupEncounterGUID, role);
            contenderGroup.ContenderLeft += this.SquadronMatchGroup_ContenderLeft;
            this.groups.Add(contenderGroup);
        }
        else if (role != contenderGroup.Role)
        {
            // The contender still joins the existing group, which keeps its original role; only a
            // warning is logged.
            Encounter.LogWarning("Trying to register a contender in a match with a role that is not its group's", new object[0]);
        }
        contenderGroup.RegisterContender(contender);
    }


    public void SetContenderStatus(ISquadronMatchContender contender, SquadronMatchGroup.ContenderStatus status)
    {
        int contenderIndexInGroup = -1;
        // A contender that is in no group gives a null group, and the call does nothing.
        SquadronMatchGroup contenderGroup = this.GetContenderGroup(contender, out contenderIndexInGroup);
        if (contenderGroup != null)
        {
            contenderGroup.SetContenderStatus(contenderIndexInGroup, status);
        }
    }


    public SquadronMatchGroup.ContenderStatus GetContenderStatus(ISquadronMatchContender contender)
    {
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            int contenderIndex = this.groups[groupIndex].GetContenderIndex(contender);

            if (contenderIndex >= 0)
            {
                return this.groups[groupIndex].InvolvedContenders[contenderIndex].Status;
            }
        }

        // Undefined means the contender is in none of the groups.
        return SquadronMatchGroup.ContenderStatus.Undefined;
    }


    public SquadronMatchGroup GetGroupByRole(SquadronMatchGroup.GroupRole role)
    {
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            // The first group with the role wins; any later group with the same role is never
            // returned here.
            if (this.groups[groupIndex].Role == role)
            {
                return this.groups[groupIndex];
            }
        }
        return null;
    }


    public virtual bool Update(BattleSimulation simulation)
    {
        // Returning false signals that the match is over; a finished match does no further work.
        if (this.CurrentState == SquadronMatch.State.Finished)
        {
            return false;
        }

        // Check contenders for escape
        for (int i = 0; i < this.groups.Count; i++)
        {
            SquadronMatchGroup group = this.groups[i];
            for (int contenderIndex = 0; contenderIndex < group.InvolvedContenders.Count; contenderIndex++)
            {
                // Any contender whose entity is no longer Alive is marked Escaping on every tick.
                // This is on top of the StatusChanged handler in its group.
                if (group.InvolvedContenders[contenderIndex].Contender.Status != EncounterEntityStatus.Alive)
                {
                    group.SetContenderStatus(contenderIndex, SquadronMatchGroup.ContenderStatus.Escaping);
                }
            }
        }

        // If the battle has ended we just finish the match
        if (!simulation.IsBattlePhase)
        {
            this.Terminate(simulation);
            return false;
        }

        // The state checks run in sequence, so one call can pass through several states. With zero
        // setup duration, the match goes from waiting to running in a single tick.
        if (CurrentState == SquadronMatch.State.WaitingForFirstSolvingPhase)
        {
            if (simulation.CurrentTime >= this.imminentStateStartTime)
            {
                this.SetImminent(simulation);
            }
        }

        if (CurrentState == SquadronMatch.State.Imminent)
        {
            // Setup end equals the first nextSolvingPhaseStartTime, so the first phase runs in the
            // same tick the match starts running.
            if (simulation.CurrentTime >= (this.setupStartTime + this.setupDuration))
            {
                this.CurrentState = SquadronMatch.State.Running;
            }
        }

        if (CurrentState == SquadronMatch.State.Running)
        {
            // Performing a round of PhaseSolving
            if (simulation.CurrentTime >= this.nextSolvingPhaseStartTime && this.CanPerformPhaseSolving())
            {
                // Hits still in flight from the previous phase land now, before new ones are
                // queued. Pending motion intentions are dropped rather than applied.
                this.ApplyAndClearAllIncomingHits(simulation);
                this.ClearAllIncomingSquadronMotionIntentions(simulation);

                double newSolvingPhaseAttackEndTime = this.nextSolvingPhaseStartTime + this.SolvingPhaseAttackDuration;
                // StartAttack runs before ComputeSolvingPhase because hit times computed there are
                // clamped to the new attack end. The window is measured from the scheduled phase
                // start, not the current time: with start 20 and attack duration 1, it ends at 21
                // even if this tick is at 20.3.
                this.StartAttack(newSolvingPhaseAttackEndTime);

                this.PrepareSolvingPhase(simulation);
                this.ComputeSolvingPhase(simulation);
                // Advancing from the scheduled time rather than the current time keeps phases on a
                // fixed grid of SolvingPhaseDuration steps.
                this.nextSolvingPhaseStartTime += this.SolvingPhaseDuration;
            }

            // Escaping contenders are removed only when no attack window is open, so a contender
            // leaving mid-attack still counts until the window closes. EndAttack, reached from
            // here, turns TryingToEscape into Escaping, so those contenders are removed in the
            // same tick the window closes.
            this.UpdateAttack(simulation);
            if (!this.attackInProgress)
            {
                // ignore Escaping contenders and check the validity of the match
                this.UnregisterContendersByStatus(SquadronMatchGroup.ContenderStatus.Escaping, simulation);
                if (!this.IsValid)
                {
                    this.Terminate(simulation);
                    return false;
                }
            }
            // Queued intentions and hits are processed after the phase step, so a hit whose time
            // has already arrived lands in this same tick.
            this.UpdateIncomingSquadronMotionIntentions(simulation);
            this.UpdateIncomingHits(simulation);
        }
        // If we are not running, we unregister contenders based on their status
        else
        {
            // Unregister TryingToEscape contenders
            this.UnregisterContendersByStatus(SquadronMatchGroup.ContenderStatus.TryingToEscape, simulation);

            // And also Escaping contenders
            this.UnregisterContendersByStatus(SquadronMatchGroup.ContenderStatus.Escaping, simulation);
        }


        // This check runs in every state, so a non-running match also terminates here when
        // removing escaping contenders emptied a group.
        if (!this.IsValid)
        {
            this.Terminate(simulation);
            return false;
        }

        return true;
    }


    public override string ToString()
    {
        return this.Type.ToString();
    }


    public void Ignite(BattleSimulation simulation)
    {
        if (!this.IsValid)
        {
            // An invalid match is marked Cancelling and never scheduled, and IsValid stays false
            // for it from then on.
            this.CurrentState = SquadronMatch.State.Cancelling;
            return;
        }

        this.CurrentState = SquadronMatch.State.WaitingForFirstSolvingPhase;
        this.setupStartTime = simulation.CurrentTime;
        // Setup runs before the two times are derived, so any setupDuration an override assigns is
        // the one used. With setup starting at 100 and a duration of 5, the match becomes imminent
        // at 103 and the first solving phase is due at 105. A duration of 1 makes it imminent at
        // 100.
        this.Setup(simulation);
        this.imminentStateStartTime = this.setupStartTime + System.Math.Max(0.0, this.setupDuration - 2.0);
        this.nextSolvingPhaseStartTime = this.setupStartTime + this.setupDuration;
    }


    protected bool CanPerformPhaseSolving()
    {
        // Every group needs at least one Active or TryingToEscape contender. A group holding only
        // Registered or Escaping contenders blocks the phase.
        for (int i = 0; i < this.groups.Count; i++)
        {
            SquadronMatchGroup group = this.groups[i];
            bool atLeastOneActiveContender = false;
            for (int j = 0; j < group.InvolvedContenders.Count; j++)
            {
                if (group.InvolvedContenders[j].CanTakePartInMatchSolvingPhase)
                {
                    atLeastOneActiveContender = true;
                    break;
                }
            }
            if (!atLeastOneActiveContender)
            {
                return false;
            }
        }
        return true;
    }


    protected virtual void Setup(BattleSimulation simulation)
    {
    }


    protected virtual void SetImminent(BattleSimulation simulation)
    {
        this.CurrentState = SquadronMatch.State.Imminent;
    }


    protected virtual void PrepareSolvingPhase(BattleSimulation simulation)
    {
    }


    protected virtual void ComputeSolvingPhase(BattleSimulation simulation)
    {
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            SquadronMatchGroup group = this.groups[groupIndex];
            // Defender groups never attack, but their contenders can still be chosen as targets.
            if (!group.CanAttack)
            {
                continue;
            }

            for (int contenderIndex = 0; contenderIndex < group.InvolvedContenders.Count; contenderIndex++)
            {
                // Every contender of an attacking group is visited whatever its own status; only
                // the target must be able to take part.
                ISquadronMatchContender contender = group.InvolvedContenders[contenderIndex].Contender;
                ISquadronMatchContender target = this.GetTargetForContender(contender, group);
                if (target != null)
                {
                    simulation.RaiseBattleSimulationEvent(this.StateImminentAssociatedEvent, contender, target, null, false, 0u);
                    simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchAction_PrepareAttack, contender, target);

                    // Each roll succeeds when it is at or below the chance property. A roll of 0.2
                    // against a CriticalAttackChance of 0.25 is critical; a roll of 0.3 is not.
                    float attackerCriticalRandom = simulation.RandomRange(0.0f, 1.0f);
                    float targetDodgeRandom = simulation.RandomRange(0.0f, 1.0f);

                    bool isCritical = attackerCriticalRandom <= contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.CriticalAttackChance);
                    bool isDodging = targetDodgeRandom <= target.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.DodgeChance);

                    // Both flags are written on every attack, as 1 or 0, so they describe this
                    // attack rather than an earlier one.
                    if (isCritical)
                    {
                        contender.SetPropertyBaseValue(SimulationProperties.EncounterModule_Squadron.LastAttackCriticalAttack, 1, simulation);
                    }
                    else
                    {
                        contender.SetPropertyBaseValue(SimulationProperties.EncounterModule_Squadron.LastAttackCriticalAttack, 0, simulation);
                    }

                    if (isDodging)
                    {
                        target.SetPropertyBaseValue(SimulationProperties.EncounterTarget.LastSquadronAttackCriticalDodge, 1, simulation);
                    }
                    else
                    {
                        target.SetPropertyBaseValue(SimulationProperties.EncounterTarget.LastSquadronAttackCriticalDodge, 0, simulation);
                    }
                    simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchAction_Attack, contender, target);

                    double hitTime = simulation.CurrentTime + contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.ProjectilesFlyingDuration);
                    // A hit never lands after the attack window. At time 20 with a 1.5 second
                    // flight and a window ending at 21, the hit time becomes 21.
                    hitTime = System.Math.Min(hitTime, this.currentAttackEndTime);

                    this.incomingHitParameters.Add(new HitParameters(contender, target, hitTime));
                    simulation.AddInstruction(new EncounterReportInstruction_SquadronAttack(simulation.CurrentTime, contender.EncounterEntityGUID, target.EncounterEntityGUID, hitTime));
                }
            }
        }
    }


    protected void UpdateIncomingHits(BattleSimulation simulation)
    {
        double currentTime = simulation.CurrentTime;
        for (int i = 0; i < this.incomingHitParameters.Count; i++)
        {
            if (this.incomingHitParameters[i].HitTime <= currentTime)
            {
                simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchAction_Hit, this.incomingHitParameters[i].Attacker, this.incomingHitParameters[i].Target);
                simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchAction_PostAttack, this.incomingHitParameters[i].Attacker, this.incomingHitParameters[i].Target);
                // Removing an entry shifts the rest down, so the index steps back to visit the
                // element that moved into this slot.
                this.incomingHitParameters.RemoveAt(i);
                i--;
            }
        }
    }


    protected void UpdateIncomingSquadronMotionIntentions(BattleSimulation simulation)
    {
        double currentTime = simulation.CurrentTime;
        for (int i = 0; i < this.incomingSquadronMotionIntentionParameters.Count; i++)
        {
            if (this.incomingSquadronMotionIntentionParameters[i].MotionIntention.StartTime <= currentTime)
            {
                var squadron = this.incomingSquadronMotionIntentionParameters[i].Squadron;

                if (squadron.CurrentMotionIntention != null)
                {
                    squadron.CurrentMotionIntention.Interrupt(squadron);
                }
                squadron.CurrentMotionIntention = this.incomingSquadronMotionIntentionParameters[i].MotionIntention;
                this.incomingSquadronMotionIntentionParameters.RemoveAt(i);
                i--;
            }
        }
    }


    protected void UpdateAttack(BattleSimulation simulation)
    {
        if (!this.attackInProgress)
        {
            return;
        }

        // The comparison is strict, so the window is still open on the tick whose time equals its
        // end.
        if (simulation.CurrentTime > this.currentAttackEndTime)
        {
            this.EndAttack();
        }
    }


    protected virtual void StartAttack(double attackEndTime)
    {
        this.currentAttackEndTime = attackEndTime;
        this.attackInProgress = true;
    }


    /// <summary>
    /// Contenders that asked to escape during the attack become Escaping only once it ends, which
    /// lets Update remove them.
    /// </summary>
    protected virtual void EndAttack()
    {
        // Change TryingToEscape to Escaping
        for (int i = 0; i < this.groups.Count; i++)
        {
            SquadronMatchGroup group = this.groups[i];
            for (int contenderIndex = 0; contenderIndex < group.InvolvedContenders.Count; contenderIndex++)
            {
                if (group.InvolvedContenders[contenderIndex].Status == SquadronMatchGroup.ContenderStatus.TryingToEscape)
                {
                    group.SetContenderStatus(contenderIndex, SquadronMatchGroup.ContenderStatus.Escaping);
                }
            }
        }

        this.attackInProgress = false;
    }


    protected void ApplyAndClearAllIncomingHits(BattleSimulation simulation)
    {
        for (int incomingHitIndex = 0; incomingHitIndex < this.incomingHitParameters.Count; incomingHitIndex++)
        {
            // Unlike UpdateIncomingHits, every queued hit lands now regardless of its HitTime,
            // raising Hit then PostAttack.
            simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchAction_Hit, this.incomingHitParameters[incomingHitIndex].Attacker, this.incomingHitParameters[incomingHitIndex].Target);
            simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchAction_PostAttack, this.incomingHitParameters[incomingHitIndex].Attacker, this.incomingHitParameters[incomingHitIndex].Target);
        }
        this.incomingHitParameters.Clear();
    }


    protected void ClearAllIncomingSquadronMotionIntentions(BattleSimulation simulation)
    {
        this.incomingSquadronMotionIntentionParameters.Clear();
    }


    protected void Terminate(BattleSimulation simulation)
    {
        // Each contender is unregistered through its group, which raises ContenderLeft and adds a
        // report instruction, before the match is marked Finished.
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            this.groups[groupIndex].UnregisterAllContenders(this, simulation);
        }

        CurrentState = SquadronMatch.State.Finished;
    }


    protected void UnregisterContendersByStatus(SquadronMatchGroup.ContenderStatus contenderStatus, IEncounterReportInstructionsContainer instructionsContainer)
    {
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            this.groups[groupIndex].UnregisterContendersByStatus(contenderStatus, this, instructionsContainer);
        }
    }


    protected SquadronMatchGroup GetContenderGroup(ISquadronMatchContender contender, out int contenderIndexInGroup)
    {
        // The out index stays -1 when no group holds the contender, matching the null return.
        contenderIndexInGroup = -1;
        for (int g = 0; g < this.groups.Count; g++)
        {
            int index = this.groups[g].GetContenderIndex(contender);
            if (index >= 0)
            {
                contenderIndexInGroup = index;
                return this.groups[g];
            }
        }
        return null;
    }


    protected SquadronMatchGroup GetGroupByGUID(GameEntityGUID groupEncounterGUID)
    {
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            if (this.groups[groupIndex].GroupEncounterGUID == groupEncounterGUID)
            {
                return this.groups[groupIndex];
            }
        }
        return null;
    }


    protected ISquadronMatchContender GetTargetForContender(ISquadronMatchContender contender, SquadronMatchGroup contenderGroup)
    {
        if (contenderGroup == null)
        {
            contenderGroup = this.GetGroupByGUID(contender.GroupEncounterGUID);
        }

        // The target comes from the first other group in list order, and within it the first
        // contender that is Active or TryingToEscape. Null means no such contender exists.
        for (int groupIndex = 0; groupIndex < this.groups.Count; groupIndex++)
        {
            if (this.groups[groupIndex].GroupEncounterGUID != contenderGroup.GroupEncounterGUID)
            {
                List<SquadronMatchGroup.MatchContender> contenders = this.groups[groupIndex].InvolvedContenders;
                for (int contenderIndex = 0; contenderIndex < contenders.Count; contenderIndex++)
                {
                    if (contenders[contenderIndex].CanTakePartInMatchSolvingPhase)
                    {
                        return contenders[contenderIndex].Contender;
                    }
                }
            }
        }

        return null;
    }


    protected virtual void SquadronMatchGroup_ContenderLeft(object sender, SquadronMatchContenderLeftEventArgs args)
    {
        if (ContenderLeft != null)
        {
            // The event is re-raised with the match as sender and the group's arguments unchanged,
            // so listeners of the match see departures from every group.
            ContenderLeft(this, args);
        }
    }

    //
    // Protected methods
    //

    protected void DisposeGroups()
    {
        for (int group = 0; group < this.groups.Count; group++)
        {
            // Unsubscribing before disposal stops the match from relaying events from a group it
            // no longer holds.
            this.groups[group].ContenderLeft -= this.SquadronMatchGroup_ContenderLeft;
            this.groups[group].Dispose();
        }
        this.groups.Clear();
    }


    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            this.DisposeGroups();
            this.disposed = true;
        }
    }
}
