using System;
using UnityEngine;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Duel match: all contenders meet at a speed-weighted centre, and every group both attacks and
/// repositions during the solving phase.
/// </summary>
public class SquadronMatch_Duel : SquadronMatch
{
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
        // Requires at least one involved contender across all groups; the slowest one is
        // dereferenced below.
        this.position = Vector3.zero;
        float num = 0f;
        int num2 = 0;
        // Starts at float max so the first contender becomes the slowest; on ties the earliest one
        // is kept.
        float num3 = 3.40282347E+38f;
        ISquadronMatchContender squadronMatchContender = null;
        float num4 = 0f;
        float num5 = 0f;
        for (int i = 0; i < base.groups.Count; i++)
        {
            SquadronMatchGroup squadronMatchGroup = base.groups[i];
            for (int j = 0; j < squadronMatchGroup.InvolvedContenders.Count; j++)
            {
                SquadronMatchGroup.MatchContender matchContender = squadronMatchGroup.InvolvedContenders[j];
                num2++;
                float propertyValue = matchContender.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed);
                num += propertyValue;
                if (propertyValue < num3)
                {
                    num3 = propertyValue;
                    squadronMatchContender = matchContender.Contender;
                }
                float propertyValue2 = matchContender.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.DuelSequenceDuration);
                if (propertyValue2 > num4)
                {
                    num4 = propertyValue2;
                }
                float propertyValue3 = matchContender.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.DuelAttackDuration);
                if (propertyValue3 > num5)
                {
                    num5 = propertyValue3;
                }
            }
        }
        num /= (float)num2;
        float num6 = 0f;
        for (int k = 0; k < base.groups.Count; k++)
        {
            SquadronMatchGroup squadronMatchGroup2 = base.groups[k];
            for (int l = 0; l < squadronMatchGroup2.InvolvedContenders.Count; l++)
            {
                SquadronMatchGroup.MatchContender matchContender2 = squadronMatchGroup2.InvolvedContenders[l];
                // Weight is speed over mean speed. The final division by the weight sum cancels
                // the mean, so faster squadrons pull the point toward themselves. Speeds 10 and 30
                // at x=0 and x=40: mean 20, weights 0.5 and 1.5, point (0 + 60) / 2 = 30.
                float num7 = matchContender2.Contender.SimulationObject.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Speed) / num;
                Vector3 b = matchContender2.Contender.Position * num7;
                this.position += b;
                num6 += num7;
            }
        }
        this.position /= num6;
        // Setup time is based on the slowest squadron only. In the example that gives 30 / 10 = 3,
        // plus that squadron's availability delay.
        float num8 = Vector3.Distance(this.position, squadronMatchContender.Position);
        base.setupDuration = (double)(num8 / num3);
        base.setupDuration += squadronMatchContender.GetDelayBeforeBeingAvailable(simulation.CurrentTime);
        base.setupDuration = Math.Max(base.setupDuration, (double)SquadronMotionDurationDefinition.MotionMinDuration);
        base.SolvingPhaseDuration = (double)num4;
        base.SolvingPhaseAttackDuration = (double)num5;
        base.Setup(simulation);
    }

    protected override void SetImminent(BattleSimulation simulation)
    {
        for (int i = 0; i < base.groups.Count; i++)
        {
            SquadronMatchGroup squadronMatchGroup = base.groups[i];
            for (int j = 0; j < squadronMatchGroup.InvolvedContenders.Count; j++)
            {
                SquadronMatchGroup.MatchContender matchContender = squadronMatchGroup.InvolvedContenders[j];
                for (int k = 0; k < base.groups.Count; k++)
                {
                    // Each cross-group pair raises two events, one in each direction; squadrons in
                    // the same group raise none.
                    if (i != k)
                    {
                        SquadronMatchGroup squadronMatchGroup2 = base.groups[k];
                        for (int l = 0; l < squadronMatchGroup2.InvolvedContenders.Count; l++)
                        {
                            SquadronMatchGroup.MatchContender matchContender2 = squadronMatchGroup2.InvolvedContenders[l];
                            simulation.RaiseBattleSimulationEvent(EncounterEventType.Squadron_MatchImminent_Duel, matchContender.Contender, matchContender2.Contender, null, false, 0u);
                        }
                    }
                }
            }
        }
        base.SetImminent(simulation);
    }

    protected override void ComputeSolvingPhase(BattleSimulation simulation)
    {
        for (int i = 0; i < base.groups.Count; i++)
        {
            SquadronMatchGroup squadronMatchGroup = base.groups[i];
            if (squadronMatchGroup != null)
            {
                for (int j = 0; j < squadronMatchGroup.InvolvedContenders.Count; j++)
                {
                    // Every group acts, not just one side. Each squadron attacks for its own duel
                    // attack duration, then repositions until the phase end.
                    if (squadronMatchGroup.InvolvedContenders[j].CanTakePartInMatchSolvingPhase)
                    {
                        BattleSimulationModule_Squadron battleSimulationModule_Squadron = squadronMatchGroup.InvolvedContenders[j].Contender as BattleSimulationModule_Squadron;
                        float propertyValue = battleSimulationModule_Squadron.GetPropertyValue(SimulationProperties.ShipModule_Squadron.DuelAttackDuration);
                        base.incomingSquadronMotionIntentionParameters.Add(new SquadronMatch.SquadronMotionIntentionParameters(battleSimulationModule_Squadron, new SquadronMotionIntention_MatchAction(simulation.CurrentTime, simulation.CurrentTime + (double)propertyValue, battleSimulationModule_Squadron, this)));
                        base.incomingSquadronMotionIntentionParameters.Add(new SquadronMatch.SquadronMotionIntentionParameters(battleSimulationModule_Squadron, new SquadronMotionIntention_MatchRepositioning(simulation.CurrentTime + (double)propertyValue, simulation.CurrentTime + this.SolvingPhaseDuration, battleSimulationModule_Squadron, this)));
                    }
                }
            }
        }
        base.ComputeSolvingPhase(simulation);
    }
}
