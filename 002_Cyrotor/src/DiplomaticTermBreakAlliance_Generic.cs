/*
 * Removes the provider from its alliance. CanApply requires the provider to be in an alliance that
 * is not a team alliance. The effect resets the relation between the provider and each other
 * member to the definition's state, in both directions, and then posts OrderLeaveAlliance for the
 * provider when the proposer has a server controller.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class DiplomaticTermBreakAlliance_Generic : DiplomaticTermBreakAlliance
{
    public DiplomaticTermBreakAlliance_Generic(DiplomaticTermBreakAllianceDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }

    protected DiplomaticTermBreakAlliance_Generic()
    {
    }

    /// <summary>
    /// The provider is always the leaver; the receiver plays no part in the checks or the effects.
    /// </summary>
    private Empire EmpireThatLeavesTheAlliance
    {
        get
        {
            return this.EmpireWhichProvides;
        }
    }

    public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
    {
        if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
        {
            return false;
        }
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Alliance alliance = allianceRepositoryService.FindAllianceOf(this.EmpireThatLeavesTheAlliance);
        // A provider in no alliance has nothing to leave, so the term is marked Discard.
        if (alliance == null)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }
        // Team alliances (IsTeam) cannot be left; this records AllianceIsPremade.
        if (alliance.IsTeam)
        {
            FailureInfo.Add(FailureFlags.AllianceIsPremade, failureInfos);
            return false;
        }
        return true;
    }

    protected override void ApplyEffectInternal()
    {
        DiplomaticTermBreakAllianceDefinition definition = base.Definition as DiplomaticTermBreakAllianceDefinition;
        Game.AssertNotNull(definition);
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Alliance alliance = allianceRepositoryService.FindAllianceOf(this.EmpireThatLeavesTheAlliance);
        Game.AssertNotNull(alliance);
        this.LeaveAlliance(definition, alliance);
    }

    /// <summary>
    /// Rewrites relations with every other member before the order is posted, so local states
    /// change even when no server controller is present.
    /// </summary>
    private void LeaveAlliance(DiplomaticTermBreakAllianceDefinition diplomaticTermAllianceDefinition, Alliance alliance)
    {
        IForeignAffairsManagement foreignAffairsManagement = this.EmpireThatLeavesTheAlliance.GetAgency<DepartmentOfForeignAffairs>();
        foreach (AllianceEmpire allianceEmpire in alliance)
        {
            // Members are matched by Index, which skips the leaver itself.
            if (this.EmpireThatLeavesTheAlliance.Index != allianceEmpire.Empire.Index)
            {
                IForeignAffairsManagement memberForeignAffairsManagement = allianceEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
                Game.Assert(foreignAffairsManagement != null && memberForeignAffairsManagement != null);
                // Written both ways for each remaining member; with 4 members that makes 3 pairs
                // and 6 writes.
                foreignAffairsManagement.SetDiplomaticRelationState(allianceEmpire.Empire, diplomaticTermAllianceDefinition.DiplomaticRelationStateReference, false, null);
                memberForeignAffairsManagement.SetDiplomaticRelationState(this.EmpireThatLeavesTheAlliance, diplomaticTermAllianceDefinition.DiplomaticRelationStateReference, false, null);
            }
        }
        if (this.EmpireWhichProposes.PlayerControllers.Server != null)
        {
            // The order carries a one-element index array holding only the leaver.
            Cyrotor.Unity.Game.Orders.Order order = new OrderLeaveAlliance(true, new int[]
            {
                this.EmpireThatLeavesTheAlliance.Index
            });
            base.EmpireWhichProposes.PlayerControllers.Server.PostOrder(order);
        }
    }
}
