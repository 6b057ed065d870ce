/*
 * Runs a duel match between groups of duelists, with no attacker or defender roles. Setup computes
 * a meeting point as a speed-weighted average of all contenders' positions and times the setup
 * phase by the slowest contender's trip to it. It sizes the solving phase by the longest duel
 * sequence and attack durations. SetImminent raises an event from each contender toward every
 * contender in another group, and ComputeSolvingPhase gives each eligible contender an attack
 * motion followed by a repositioning motion.
 */
using System;
using UnityEngine;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class SquadronMatch_Duel : SquadronMatch
{
    /// <summary>
    /// Meeting point computed in Setup; nothing here refreshes it afterwards.
    /// </summary>
    private Vector3 position;

    public override MatchType Type
    {
        get
        {
            return MatchType.Duel;
        }
    }

    public override Vector3 Position
    {
        get
        {
            return this.position;
        }
    }

    public override EncounterEventType StateImminentAssociatedEvent
    {
        get
        {
            return EncounterEventType.Squadron_MatchImminent_Duel;
        }
    }

    public SquadronMatch_Duel(GameEntityGUID matchGUID) 
        : base(matchGUID)
    {
    }

    protected override void Setup(BattleSimulation simulation)
    {
        this.position = Vector3.zero;
        // The first pass over every contender in every group sums speeds for the mean and keeps
        // the longest sequence and attack durations. It also keeps the slowest contender, the
        // first one found on ties because the test is strict.
        float meanSpeed = 0f;
        int contenderCount = 0;
        float slowestSpeed = float.MaxValue;
        ISquadronMatchContender slowestContender = null;
        float longestSequenceDuration = 0f;
        float longestAttackDuration = 0f;
        for (int i = 0; i < base.groups.Count; i++)
        {
            SquadronMatchGroup squadronMatchGroup = base.groups[i];
            for (int j = 0; j < squadronMatchGroup.InvolvedContenders.Count; j++)
            {
                SquadronMatchGroup.MatchContender matchContender = squadronMatchGroup.InvolvedContenders[j];
                contenderCount++;
                float speed = matchContender.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed);
                meanSpeed += speed;
                if (speed < slowestSpeed)
                {
                    slowestSpeed = speed;
                    slowestContender = matchContender.Contender;
                }
                float sequenceDuration = matchContender.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.DuelSequenceDuration);
                if (sequenceDuration > longestSequenceDuration)
                {
                    longestSequenceDuration = sequenceDuration;
                }
                float attackDuration = matchContender.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.DuelAttackDuration);
                if (attackDuration > longestAttackDuration)
                {
                    longestAttackDuration = attackDuration;
                }
            }
        }
        meanSpeed /= contenderCount;
        float weightSum = 0f;
        for (int k = 0; k < base.groups.Count; k++)
        {
            SquadronMatchGroup squadronMatchGroup = base.groups[k];
            for (int l = 0; l < squadronMatchGroup.InvolvedContenders.Count; l++)
            {
                SquadronMatchGroup.MatchContender matchContender = squadronMatchGroup.InvolvedContenders[l];
                // In the second pass each position is weighted by speed over mean speed, so faster
                // contenders pull the point toward themselves, and the weights sum to the
                // contender count. Example: speeds 10 and 30 give a mean of 20 and weights of 0.5
                // and 1.5. With positions at x=0 and x=8 the sum is 12, divided by 2, so the point
                // lies at x=6.
                float weight = matchContender.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed) / meanSpeed;
                Vector3 b = matchContender.Contender.Position * weight;
                this.position += b;
                weightSum += weight;
            }
        }
        this.position /= weightSum;
        // Setup time is the slowest contender's travel time to the point plus its availability
        // delay, clamped to the minimum motion duration. In the example above, the speed-10
        // contender travels 6 units, which takes 0.6 plus its delay.
        float distance = Vector3.Distance(this.position, slowestContender.Position);
        base.setupDuration = distance / slowestSpeed;
        base.setupDuration += slowestContender.GetDelayBeforeBeingAvailable(simulation.CurrentTime);
        base.setupDuration = Math.Max(base.setupDuration, SquadronMotionDurationDefinition.MotionMinDuration);
        base.SolvingPhaseDuration = (double)longestSequenceDuration;
        base.SolvingPhaseAttackDuration = (double)longestAttackDuration;
        base.Setup(simulation);
    }

    protected override void SetImminent(BattleSimulation simulation)
    {
        // For each contender, raises one event against every contender of each other group; the i
        // != k test skips its own group. A pair in different groups therefore gets two events, one
        // from each side, so groups of 2 and 1 give 4 events.
        for (int i = 0; i < base.groups.Count; i++)
        {
            SquadronMatchGroup squadronMatchGroup = base.groups[i];
            for (int j = 0; j < squadronMatchGroup.InvolvedContenders.Count; j++)
            {
                SquadronMatchGroup.MatchContender matchContender = squadronMatchGroup.InvolvedContenders[j];
                for (int k = 0; k < base.groups.Count; k++)
                {
                    if (i != k)
                    {
                        SquadronMatchGroup otherGroup = base.groups[k];
                        for (int l = 0; l < otherGroup.InvolvedContenders.Count; l++)
                        {
                            SquadronMatchGroup.MatchContender otherContender = otherGroup.InvolvedContenders[l];
                            simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchImminent_Duel, matchContender.Contender, otherContender.Contender, null, false, 0u);
                        }
                    }
                }
            }
        }
        base.SetImminent(simulation);
    }

    protected override void ComputeSolvingPhase(BattleSimulation simulation)
    {
        // Null groups are skipped. Each eligible contender attacks from now for its own duel
        // attack duration, then repositions until now plus SolvingPhaseDuration, which is the
        // longest duel sequence found in Setup.
        for (int i = 0; i < base.groups.Count; i++)
        {
            SquadronMatchGroup squadronMatchGroup = base.groups[i];
            if (squadronMatchGroup != null)
            {
                for (int j = 0; j < squadronMatchGroup.InvolvedContenders.Count; j++)
                {
                    if (squadronMatchGroup.InvolvedContenders[j].CanTakePartInMatchSolvingPhase)
                    {
                        BattleSimulationModule_Squadron battleSimulationModule_Squadron = squadronMatchGroup.InvolvedContenders[j].Contender as BattleSimulationModule_Squadron;
                        float duelAttackDuration = battleSimulationModule_Squadron.GetPropertyValue(SimulationProperties.ShipModule_Squadron.DuelAttackDuration);
                        base.incomingSquadronMotionIntentionParameters.Add(new SquadronMatch.SquadronMotionIntentionParameters(battleSimulationModule_Squadron, new SquadronMotionIntention_MatchAction(simulation.CurrentTime, simulation.CurrentTime + (double)duelAttackDuration, battleSimulationModule_Squadron, this)));
                        base.incomingSquadronMotionIntentionParameters.Add(new SquadronMatch.SquadronMotionIntentionParameters(battleSimulationModule_Squadron, new SquadronMotionIntention_MatchRepositioning(simulation.CurrentTime + (double)duelAttackDuration, simulation.CurrentTime + this.SolvingPhaseDuration, battleSimulationModule_Squadron, this)));
                    }
                }
            }
        }
        base.ComputeSolvingPhase(simulation);
    }
}
