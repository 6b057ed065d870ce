/*
 * Runs a chase match in which attacking squadrons pursue the leader of the defending group. Setup
 * places the match at that leader, sets the setup phase to the slowest attacker arrival and the
 * solving phase to the longest attacker chase sequence, and then marks the defenders Active.
 * SetImminent raises an imminent-chase event for every attacker–defender pair. RegisterContender
 * raises the defenders' targeter counts and the ContenderLeft handler lowers them, so each
 * defender's count follows the number of attackers. Update keeps the position on the leader.
 */
using System;
using UnityEngine;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class SquadronMatch_Chase : SquadronMatch
{
    /// <summary>
    /// Meeting point reported by Position. It follows the defender leader in Setup and Update and
    /// stays put when there is no leader.
    /// </summary>
    private Vector3 position;

    public override MatchType Type
    {
        get
        {
            return MatchType.Chase;
        }
    }

    public override bool AcceptReinforcements
    {
        get
        {
            return false;
        }
    }

    public override ISquadronMatchContender Leader
    {
        get
        {
            // Returns the defender group's leader, or null without a defender group; callers here
            // test for null before using its position.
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
            return EncounterEventType.Squadron_MatchImminent_Chase;
        }
    }

    public SquadronMatch_Chase(GameEntityGUID matchGUID) 
        : base(matchGUID)
    {
    }

    public override void RegisterContender(ISquadronMatchContender contender, SquadronMatchGroup.GroupRole role)
    {
        // The base call runs even for a null contender; the targeter counting after it needs a
        // real contender.
        base.RegisterContender(contender, role);
        if (contender == null)
        {
            return;
        }
        // A new attacker adds one to each defender's targeter count, and a new defender starts
        // with the current number of attackers. Example: 2 defenders and 1 attacker, then a second
        // attacker, leaves each defender at 2.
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
        // Position is moved to the leader before the base update so it is current during that
        // update.
        if (this.Leader != null)
        {
            this.position = this.Leader.Position;
        }
        return base.Update(simulation);
    }

    protected override void Setup(BattleSimulation simulation)
    {
        // Set first, since each arrival distance below is measured from this point; the origin
        // stands in when there is no leader.
        if (this.Leader != null)
        {
            this.position = this.Leader.Position;
        }
        else
        {
            this.position = Vector3.zero;
        }
        SquadronMatchGroup attackerGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
        float longestChaseDuration = 0f;
        if (attackerGroup != null)
        {
            // The setup duration is the largest value of availability delay plus distance over
            // speed. Example: 60 units at speed 15 with a delay of 2 gives 6.
            double slowestArrival = 0.0;
            int i = 0;
            int count = attackerGroup.InvolvedContenders.Count;
            while (i < count)
            {
                ISquadronMatchContender contender = attackerGroup.InvolvedContenders[i].Contender;
                float speed = contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed);
                double delayBeforeBeingAvailable = contender.GetDelayBeforeBeingAvailable(simulation.CurrentTime);
                float distance = Vector3.Distance(this.position, contender.Position);
                double arrival = delayBeforeBeingAvailable + (double)(distance / speed);
                if (arrival > slowestArrival)
                {
                    slowestArrival = arrival;
                }
                // The chase sequence takes the maximum across attackers from a zero start, so
                // without attackers the solving phase is zero.
                float chaseDuration = contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.ChaseSequenceDuration);
                if (chaseDuration > longestChaseDuration)
                {
                    longestChaseDuration = chaseDuration;
                }
                i++;
            }
            base.setupDuration = slowestArrival;
        }
        SquadronMatchGroup defenderGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
        if (defenderGroup != null)
        {
            for (int j = 0; j < defenderGroup.InvolvedContenders.Count; j++)
            {
                defenderGroup.SetContenderStatus(j, SquadronMatchGroup.ContenderStatus.Active);
            }
        }
        // The minimum motion duration is a floor; without an attacker group this clamps the setup
        // duration already held.
        base.setupDuration = Math.Max(base.setupDuration, SquadronMotionDurationDefinition.MotionMinDuration);
        // Only the solving phase duration is assigned here; this Setup derives no attack duration.
        base.SolvingPhaseDuration = (double)longestChaseDuration;
        base.Setup(simulation);
    }

    protected override void SetImminent(BattleSimulation simulation)
    {
        SquadronMatchGroup attackerGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
        if (attackerGroup != null)
        {
            SquadronMatchGroup defenderGroup = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (defenderGroup != null)
            {
                // One imminent-chase event per ordered attacker–defender pair, so 3 attackers and
                // 2 defenders raise 6. No events are raised if either group is absent.
                int i = 0;
                int attackerCount = attackerGroup.InvolvedContenders.Count;
                while (i < attackerCount)
                {
                    SquadronMatchGroup.MatchContender attacker = attackerGroup.InvolvedContenders[i];
                    int j = 0;
                    int defenderCount = defenderGroup.InvolvedContenders.Count;
                    while (j < defenderCount)
                    {
                        SquadronMatchGroup.MatchContender defender = defenderGroup.InvolvedContenders[j];
                        simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchImminent_Chase, attacker.Contender, defender.Contender, null, false, 0u);
                        j++;
                    }
                    i++;
                }
            }
        }
        base.SetImminent(simulation);
    }

    protected override void SquadronMatchGroup_ContenderLeft(object sender, SquadronMatchContenderLeftEventArgs args)
    {
        // Reverses RegisterContender. Each defender loses one targeter when an attacker leaves,
        // and a leaving defender loses one per attacker still in the match.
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
        base.SquadronMatchGroup_ContenderLeft(sender, args);
    }
}
