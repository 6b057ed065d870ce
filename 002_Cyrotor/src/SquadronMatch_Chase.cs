using System;
using UnityEngine;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Chase match: attackers converge on the defender group's leader. Each defender holds one targeter
/// per attacker, and reinforcements are refused.
/// </summary>
public class SquadronMatch_Chase : SquadronMatch
{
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
        // Base registration runs first, so the contender is in its own group, but not in the
        // opposite group counted below.
        base.RegisterContender(contender, role);
        if (contender == null)
        {
            return;
        }
        if (role == SquadronMatchGroup.GroupRole.Attacker)
        {
            SquadronMatchGroup groupByRole = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (groupByRole != null)
            {
                int i = 0;
                int count = groupByRole.InvolvedContenders.Count;
                while (i < count)
                {
                    // A new attacker adds one targeter to every defender already present.
                    groupByRole.InvolvedContenders[i].Contender.AddTargeters(1);
                    i++;
                }
            }
        }
        else if (role == SquadronMatchGroup.GroupRole.Defender)
        {
            SquadronMatchGroup groupByRole2 = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
            if (groupByRole2 != null)
            {
                // A defender joining late takes the whole current attacker count, e.g. 4 attackers
                // gives it 4.
                contender.AddTargeters(groupByRole2.InvolvedContenders.Count);
            }
        }
    }

    public override bool Update(BattleSimulation simulation)
    {
        if (this.Leader != null)
        {
            // The meeting point follows the leader; with no leader it keeps its last value.
            this.position = this.Leader.Position;
        }
        return base.Update(simulation);
    }

    protected override void Setup(BattleSimulation simulation)
    {
        if (this.Leader != null)
        {
            this.position = this.Leader.Position;
        }
        else
        {
            this.position = Vector3.zero;
        }
        // Setup time is the slowest attacker arrival: delay plus distance over speed, e.g. 1 +
        // 20/5 = 5.
        SquadronMatchGroup groupByRole = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
        float num = 0f;
        if (groupByRole != null)
        {
            double num2 = 0.0;
            int i = 0;
            int count = groupByRole.InvolvedContenders.Count;
            while (i < count)
            {
                ISquadronMatchContender contender = groupByRole.InvolvedContenders[i].Contender;
                float propertyValue = contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed);
                double delayBeforeBeingAvailable = contender.GetDelayBeforeBeingAvailable(simulation.CurrentTime);
                float num3 = Vector3.Distance(this.position, contender.Position);
                double num4 = delayBeforeBeingAvailable + (double)(num3 / propertyValue);
                if (num4 > num2)
                {
                    num2 = num4;
                }
                // The solving phase lasts as long as the largest chase sequence duration among
                // attackers, or 0 if there are none. No attack duration is set in this match.
                float propertyValue2 = contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.ChaseSequenceDuration);
                if (propertyValue2 > num)
                {
                    num = propertyValue2;
                }
                i++;
            }
            // With no attacker group, setupDuration keeps its previous value until the clamp.
            base.setupDuration = num2;
        }
        SquadronMatchGroup groupByRole2 = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
        if (groupByRole2 != null)
        {
            for (int j = 0; j < groupByRole2.InvolvedContenders.Count; j++)
            {
                // All defenders become Active at setup.
                groupByRole2.SetContenderStatus(j, SquadronMatchGroup.ContenderStatus.Active);
            }
        }
        // Clamped up to the minimum motion duration.
        base.setupDuration = Math.Max(base.setupDuration, (double)SquadronMotionDurationDefinition.MotionMinDuration);
        base.SolvingPhaseDuration = (double)num;
        base.Setup(simulation);
    }

    protected override void SetImminent(BattleSimulation simulation)
    {
        SquadronMatchGroup groupByRole = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
        if (groupByRole != null)
        {
            SquadronMatchGroup groupByRole2 = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (groupByRole2 != null)
            {
                int i = 0;
                int count = groupByRole.InvolvedContenders.Count;
                while (i < count)
                {
                    SquadronMatchGroup.MatchContender matchContender = groupByRole.InvolvedContenders[i];
                    int j = 0;
                    int count2 = groupByRole2.InvolvedContenders.Count;
                    while (j < count2)
                    {
                        SquadronMatchGroup.MatchContender matchContender2 = groupByRole2.InvolvedContenders[j];
                        // One event per attacker–defender pair.
                        simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchImminent_Chase, matchContender.Contender, matchContender2.Contender, null, false, 0u);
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
        // Must mirror RegisterContender exactly, or defenders keep stale targeter counts.
        if (args.GroupRole == SquadronMatchGroup.GroupRole.Attacker)
        {
            SquadronMatchGroup groupByRole = GetGroupByRole(SquadronMatchGroup.GroupRole.Defender);
            if (groupByRole != null)
            {
                int i = 0;
                int count = groupByRole.InvolvedContenders.Count;
                while (i < count)
                {
                    groupByRole.InvolvedContenders[i].Contender.RemoveTargeters(1);
                    i++;
                }
            }
        }
        else if (args.GroupRole == SquadronMatchGroup.GroupRole.Defender)
        {
            SquadronMatchGroup groupByRole2 = GetGroupByRole(SquadronMatchGroup.GroupRole.Attacker);
            if (groupByRole2 != null)
            {
                args.Contender.RemoveTargeters(groupByRole2.InvolvedContenders.Count);
            }
        }
        base.SquadronMatchGroup_ContenderLeft(sender, args);
    }
}
