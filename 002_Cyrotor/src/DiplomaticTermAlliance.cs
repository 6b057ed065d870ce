/*
 * Shared base for the three alliance-forming terms. A contract applies the term through the
 * explicit IDiplomaticTermManagement.ApplyEffects, which forwards to the subclass's
 * ApplyEffectInternal; CreateAlliance, InviteToAlliance and JoinAlliance each call
 * ApplyDiplomaticRelationStateChanges there before posting their alliance order. That helper
 * writes the definition's relation state both ways between provider and receiver, and between them
 * and the other members of any alliance passed in. It then aligns every major empire outside that
 * group: the worst relation provider or receiver already has toward it, picked by
 * GetWorstDiplomaticRelation, is copied with its start turn to the whole group. All relation
 * writes go through each empire's DepartmentOfForeignAffairs.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public abstract class DiplomaticTermAlliance : DiplomaticTerm, IDiplomaticTermManagement
{
    /// <summary>
    /// Concrete effect of the term; it is reached only through the explicit ApplyEffects below, so
    /// it never sees the contract or the option.
    /// </summary>
    protected abstract void ApplyEffectInternal();

    protected DiplomaticTermAlliance(DiplomaticTermAllianceDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }

    protected DiplomaticTermAlliance()
    {
    }

    public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
    {
        if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Two terms are equal whenever their runtime classes match, so two CreateAlliance terms for
    /// different empire pairs compare equal; a null argument throws because GetType is called on
    /// it.
    /// </summary>
    public override bool Equals(DiplomaticTerm other)
    {
        return base.GetType() == other.GetType();
    }

    /// <summary>
    /// Explicit implementation, callable only through an IDiplomaticTermManagement reference; both
    /// arguments are ignored.
    /// </summary>
    void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
    {
        ApplyEffectInternal();
    }

    /// <summary>
    /// allianceInvolved is null when a new alliance is created and is the existing alliance when
    /// inviting or joining; its members other than provider and receiver are then brought into the
    /// same state.
    /// </summary>
    protected virtual void ApplyDiplomaticRelationStateChanges(Alliance allianceInvolved = null)
    {
        DiplomaticTermAllianceDefinition definition = base.Definition as DiplomaticTermAllianceDefinition;
        Game.AssertNotNull(definition);
        Game.Assert(EmpireWhichProvides != null && EmpireWhichProvides != null);
        DepartmentOfForeignAffairs providerForeignAffairs = EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
        DepartmentOfForeignAffairs receiverForeignAffairs = EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
        IForeignAffairsManagement providerForeignAffairsManagement = providerForeignAffairs;
        IForeignAffairsManagement receiverForeignAffairsManagement = receiverForeignAffairs;
        Game.Assert(providerForeignAffairsManagement != null && receiverForeignAffairsManagement != null);
        // Each empire's foreign-affairs agency keeps its own relation toward the other, so both
        // directions are written; setting one side only would leave the two views out of step.
        providerForeignAffairsManagement.SetDiplomaticRelationState(EmpireWhichReceives, definition.DiplomaticRelationStateReference, false, null);
        receiverForeignAffairsManagement.SetDiplomaticRelationState(EmpireWhichProvides, definition.DiplomaticRelationStateReference, false, null);
        if (allianceInvolved != null)
        {
            foreach (AllianceEmpire allianceEmpire in allianceInvolved)
            {
                // Provider and receiver are skipped because their pair was already written above.
                if (!(allianceEmpire.Empire == EmpireWhichProvides) && !(allianceEmpire.Empire == EmpireWhichReceives))
                {
                    IForeignAffairsManagement memberForeignAffairsManagement = allianceEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
                    receiverForeignAffairsManagement.SetDiplomaticRelationState(allianceEmpire.Empire, definition.DiplomaticRelationStateReference, false, null);
                    providerForeignAffairsManagement.SetDiplomaticRelationState(allianceEmpire.Empire, definition.DiplomaticRelationStateReference, false, null);
                    memberForeignAffairsManagement.SetDiplomaticRelationState(EmpireWhichReceives, definition.DiplomaticRelationStateReference, false, null);
                    memberForeignAffairsManagement.SetDiplomaticRelationState(EmpireWhichProvides, definition.DiplomaticRelationStateReference, false, null);
                }
            }
        }
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = (Game)gameService.Game;
        // Every major empire that is neither provider, receiver nor a member of allianceInvolved
        // is treated as an outsider here.
        foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
        {
            if (!(majorEmpire == EmpireWhichReceives) && !(majorEmpire == EmpireWhichProvides) && (allianceInvolved == null || !allianceInvolved.Contains(majorEmpire)))
            {
                // Example: if the receiver's relation toward the outsider has StateEvaluation 1
                // and the provider's has 3, the receiver's relation is chosen, and its state and
                // start turn are copied to provider, receiver and the other members.
                DiplomaticRelation worstDiplomaticRelation = this.GetWorstDiplomaticRelation(majorEmpire, new Empire[]
                {
                    EmpireWhichReceives,
                    EmpireWhichProvides
                });
                // Null means neither provider nor receiver holds a relation toward this outsider;
                // the error is logged and this outsider is left unchanged.
                if (worstDiplomaticRelation == null)
                {
                    Game.LogError("Could not define the worst relation to apply to alliance members.", new object[0]);
                }
                else
                {
                    DiplomaticRelationState state = worstDiplomaticRelation.State;
                    if (state == null)
                    {
                        Game.LogError("Could not define the worst relation state to apply to alliance members.", new object[0]);
                    }
                    else
                    {
                        DepartmentOfForeignAffairs outsiderForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
                        IForeignAffairsManagement outsiderForeignAffairsManagement = outsiderForeignAffairs;
                        providerForeignAffairsManagement.SetDiplomaticRelationState(majorEmpire, state.Name, false, null);
                        outsiderForeignAffairsManagement.SetDiplomaticRelationState(EmpireWhichProvides, state.Name, false, null);
                        // The start turn is written after each state write so the relation ends up
                        // carrying the start turn of the chosen worst relation.
                        providerForeignAffairs.GetDiplomaticRelation(majorEmpire).TurnAtTheBeginningOfTheState = worstDiplomaticRelation.TurnAtTheBeginningOfTheState;
                        outsiderForeignAffairs.GetDiplomaticRelation(EmpireWhichProvides).TurnAtTheBeginningOfTheState = worstDiplomaticRelation.TurnAtTheBeginningOfTheState;
                        receiverForeignAffairsManagement.SetDiplomaticRelationState(majorEmpire, state.Name, false, null);
                        outsiderForeignAffairsManagement.SetDiplomaticRelationState(EmpireWhichReceives, state.Name, false, null);
                        receiverForeignAffairs.GetDiplomaticRelation(majorEmpire).TurnAtTheBeginningOfTheState = worstDiplomaticRelation.TurnAtTheBeginningOfTheState;
                        outsiderForeignAffairs.GetDiplomaticRelation(EmpireWhichReceives).TurnAtTheBeginningOfTheState = worstDiplomaticRelation.TurnAtTheBeginningOfTheState;
                        if (allianceInvolved != null)
                        {
                            foreach (AllianceEmpire allianceEmpire in allianceInvolved)
                            {
                                if (!(allianceEmpire.Empire == EmpireWhichProvides) && !(allianceEmpire.Empire == EmpireWhichReceives))
                                {
                                    DepartmentOfForeignAffairs memberForeignAffairs = allianceEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
                                    IForeignAffairsManagement memberForeignAffairsManagement = memberForeignAffairs;
                                    // Other alliance members get true in the third argument,
                                    // whereas the provider and receiver writes above pass false.
                                    memberForeignAffairsManagement.SetDiplomaticRelationState(majorEmpire, state.Name, true, null);
                                    outsiderForeignAffairsManagement.SetDiplomaticRelationState(allianceEmpire.Empire, state.Name, true, null);
                                    memberForeignAffairs.GetDiplomaticRelation(majorEmpire).TurnAtTheBeginningOfTheState = worstDiplomaticRelation.TurnAtTheBeginningOfTheState;
                                    outsiderForeignAffairs.GetDiplomaticRelation(allianceEmpire.Empire).TurnAtTheBeginningOfTheState = worstDiplomaticRelation.TurnAtTheBeginningOfTheState;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the relation each empire in empiresToCompare holds toward targetedEmpire and returns
    /// the worst one, or null when none exists or the array is empty.
    /// </summary>
    protected DiplomaticRelation GetWorstDiplomaticRelation(Empire targetedEmpire, params Empire[] empiresToCompare)
    {
        DiplomaticRelation diplomaticRelation = null;
        for (int i = 0; i < empiresToCompare.Length; i++)
        {
            DepartmentOfForeignAffairs agency = empiresToCompare[i].GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(agency);
            if (agency.GetDiplomaticRelation(targetedEmpire) != null)
            {
                DiplomaticRelation candidateRelation = agency.GetDiplomaticRelation(targetedEmpire);
                if (diplomaticRelation == null)
                {
                    diplomaticRelation = candidateRelation;
                }
                else if (candidateRelation.State.StateEvaluation < diplomaticRelation.State.StateEvaluation)
                {
                    diplomaticRelation = candidateRelation;
                }
                else if (candidateRelation.State.Name == diplomaticRelation.State.Name && candidateRelation.TurnAtTheBeginningOfTheState > diplomaticRelation.TurnAtTheBeginningOfTheState)
                {
                    diplomaticRelation = candidateRelation;
                }
            }
        }
        return diplomaticRelation;
    }
}
