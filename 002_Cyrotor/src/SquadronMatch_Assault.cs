/*
 * Runs an assault match in which attacking squadrons converge on the leader of the defending
 * group. Setup places the match at that leader and sets the setup phase to the latest attacker
 * arrival. It sets the solving phase to the longest attacker assault sequence and attack
 * durations. SetImminent raises one imminent-assault event per attacker–defender pair, and
 * ComputeSolvingPhase queues an attack motion and then a repositioning motion for each eligible
 * attacker. RegisterContender and the ContenderLeft handler raise and lower the defenders'
 * targeter counts as attackers come and go, and Update keeps the match position on the leader.
 */
using System;
using UnityEngine;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class SquadronMatch_Assault : SquadronMatch
{
    /// <summary>
    /// Meeting point reported by Position. Setup sets it, and each Update moves it to the leader;
    /// it keeps its last value whenever there is no leader.
    /// </summary>
    private Vector3 position;

    public override MatchType Type
    {
        get
        {
            return MatchType.Assault;
        }
    }

    public override bool AcceptReinforcements
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// The match is anchored on the defenders. This returns the defender group's leader, or null
    /// when there is no defender group; Setup and Update check for null before reading a position.
    /// </summary>
    public override ISquadronMatchContender Leader
    {
        get
        {
            SquadronMatchGroup groupByRole = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (groupByRole != null)
            {
                return groupByRole.Leader;
            }
            return null;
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
            return EncounterEventType.Squadron_MatchImminent_Assault;
        }
    }

    public SquadronMatch_Assault(GameEntityGUID matchGUID) 
        : base(matchGUID)
    {
    }


    public override void RegisterContender(ISquadronMatchContender contender, SquadronMatchGroup.GroupRole role)
    {
        // The base registration runs first, even for a null contender; only the targeter
        // bookkeeping below is skipped for null.
        base.RegisterContender(contender, role);
        if (contender == null)
        {
            return;
        }
        // An arriving attacker adds one targeter to each current defender, and an arriving
        // defender takes one per attacker already present, so either order of arrival gives the
        // same totals. Example: with 3 attackers registered, a new defender gets 3, and a fourth
        // attacker then raises it to 4.
        if (role == SquadronMatchGroup.GroupRole.Attacker)
        {
            SquadronMatchGroup defenderGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (defenderGroup != null)
            {
                int i = 0;
                int count = defenderGroup.InvolvedContenders.Count;
                while (i < count)
                {
                    defenderGroup.InvolvedContenders[i].Contender.AddTargeters(1);
                    i++;
                }
            }
        }
        else if (role == SquadronMatchGroup.GroupRole.Defender)
        {
            SquadronMatchGroup attackerGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
            if (attackerGroup != null)
            {
                contender.AddTargeters(attackerGroup.InvolvedContenders.Count);
            }
        }
    }

    public override bool Update(BattleSimulation simulation)
    {
        // Refreshes the position from the leader before the base update, so Position is current
        // while the base update runs.
        if (this.Leader != null)
        {
            this.position = this.Leader.Position;
        }
        return base.Update(simulation);
    }

    protected override void Setup(BattleSimulation simulation)
    {
        // Position must be fixed first because each attacker's arrival time below is measured to
        // it; with no leader the origin is used.
        if (this.Leader != null)
        {
            this.position = this.Leader.Position;
        }
        else
        {
            this.position = Vector3.zero;
        }
        SquadronMatchGroup attackerGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
        float sequenceDuration = 0f;
        float attackDuration = 0f;
        if (attackerGroup != null)
        {
            // Arrival is the contender's availability delay plus its straight-line travel time at
            // its own speed, and the latest arrival becomes the setup duration. Example: 100 units
            // at speed 20 after a delay of 1 gives 6, and 30 units at speed 10 with no delay gives
            // 3, so setupDuration is 6.
            double latestArrival = 0.0;
            int i = 0;
            int count = attackerGroup.InvolvedContenders.Count;
            while (i < count)
            {
                ISquadronMatchContender contender = attackerGroup.InvolvedContenders[i].Contender;
                float contenderSpeed = contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed);
                double delayBeforeBeingAvailable = contender.GetDelayBeforeBeingAvailable(simulation.CurrentTime);
                float travelDistance = Vector3.Distance(this.position, contender.Position);
                double arrivalTime = delayBeforeBeingAvailable + (double)(travelDistance / contenderSpeed);
                if (arrivalTime > latestArrival)
                {
                    latestArrival = arrivalTime;
                }
                // Sequence and attack durations each take the maximum over all attackers, starting
                // from zero, so an empty attacker group leaves both at zero.
                float contenderSequenceDuration = contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.AssaultSequenceDuration);
                if (contenderSequenceDuration > sequenceDuration)
                {
                    sequenceDuration = contenderSequenceDuration;
                }
                float contenderAttackDuration = contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.AssaultAttackDuration);
                if (contenderAttackDuration > attackDuration)
                {
                    attackDuration = contenderAttackDuration;
                }
                i++;
            }
            base.setupDuration = latestArrival;
        }
        SquadronMatchGroup defenderGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
        if (defenderGroup != null)
        {
            // Every defender is marked Active before the base setup runs.
            for (int j = 0; j < defenderGroup.InvolvedContenders.Count; j++)
            {
                defenderGroup.SetContenderStatus(j, SquadronMatchGroup.ContenderStatus.Active);
            }
        }
        // Clamps setupDuration to at least the minimum motion duration. With no attacker group,
        // setupDuration is not assigned above, so this clamps whatever value it already held.
        base.setupDuration = Math.Max(base.setupDuration, SquadronMotionDurationDefinition.MotionMinDuration);
        base.SolvingPhaseDuration = (double)sequenceDuration;
        base.SolvingPhaseAttackDuration = (double)attackDuration;
        // The base setup runs last, after the position and all three durations are in place.
        base.Setup(simulation);
    }

    protected override void SetImminent(BattleSimulation simulation)
    {
        // Raises one event per ordered attacker–defender pair, attacker first; 2 attackers and 3
        // defenders give 6 events. Nothing is raised when either group is missing.
        SquadronMatchGroup attackerGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
        if (attackerGroup != null)
        {
            SquadronMatchGroup defenderGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (defenderGroup != null)
            {
                int i = 0;
                int attackerCount = attackerGroup.InvolvedContenders.Count;
                while (i < attackerCount)
                {
                    SquadronMatchGroup.MatchContender attackerContender = attackerGroup.InvolvedContenders[i];
                    int j = 0;
                    int defenderCount = defenderGroup.InvolvedContenders.Count;
                    while (j < defenderCount)
                    {
                        SquadronMatchGroup.MatchContender defenderContender = defenderGroup.InvolvedContenders[j];
                        simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchImminent_Assault, attackerContender.Contender, defenderContender.Contender, null, false, 0u);
                        j++;
                    }
                    i++;
                }
            }
        }
        base.SetImminent(simulation);
    }

    protected override void ComputeSolvingPhase(BattleSimulation simulation)
    {
        SquadronMatchGroup attackerGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
        if (attackerGroup != null)
        {
            for (int i = 0; i < attackerGroup.InvolvedContenders.Count; i++)
            {
                // Only contenders flagged as able to take part get motions. Each attacks from now
                // until now plus its own attack duration, then repositions until now plus
                // SolvingPhaseDuration, so every repositioning ends at the same time. Example: at
                // time 100 with attack 2 and phase 5, the action covers 100–102 and the
                // repositioning 102–105.
                if (attackerGroup.InvolvedContenders[i].CanTakePartInMatchSolvingPhase)
                {
                    BattleSimulationModule_Squadron battleSimulationModule_Squadron = attackerGroup.InvolvedContenders[i].Contender as BattleSimulationModule_Squadron;
                    float attackDuration = battleSimulationModule_Squadron.GetPropertyValue(SimulationProperties.ShipModule_Squadron.AssaultAttackDuration);
                    base.incomingSquadronMotionIntentionParameters.Add(new SquadronMatch.SquadronMotionIntentionParameters(battleSimulationModule_Squadron, new SquadronMotionIntention_MatchAction(simulation.CurrentTime, simulation.CurrentTime + (double)attackDuration, battleSimulationModule_Squadron, this)));
                    base.incomingSquadronMotionIntentionParameters.Add(new SquadronMatch.SquadronMotionIntentionParameters(battleSimulationModule_Squadron, new SquadronMotionIntention_MatchRepositioning(simulation.CurrentTime + (double)attackDuration, simulation.CurrentTime + this.SolvingPhaseDuration, battleSimulationModule_Squadron, this)));
                }
            }
        }
        base.ComputeSolvingPhase(simulation);
    }

    protected override void SquadronMatchGroup_ContenderLeft(object sender, SquadronMatchContenderLeftEventArgs args)
    {
        // Undoes the counts added in RegisterContender. A leaving attacker removes one targeter
        // from each defender, and a leaving defender drops as many as there are attackers
        // currently in the match.
        if (args.GroupRole == SquadronMatchGroup.GroupRole.Attacker)
        {
            SquadronMatchGroup defenderGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (defenderGroup != null)
            {
                int i = 0;
                int count = defenderGroup.InvolvedContenders.Count;
                while (i < count)
                {
                    defenderGroup.InvolvedContenders[i].Contender.RemoveTargeters(1);
                    i++;
                }
            }
        }
        else if (args.GroupRole == SquadronMatchGroup.GroupRole.Defender)
        {
            SquadronMatchGroup attackerGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
            if (attackerGroup != null)
            {
                args.Contender.RemoveTargeters(attackerGroup.InvolvedContenders.Count);
            }
        }
        // The base handler runs only after the targeter counts have been adjusted.
        base.SquadronMatchGroup_ContenderLeft(sender, args);
    }
}
