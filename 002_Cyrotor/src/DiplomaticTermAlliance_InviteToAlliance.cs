/*
 * Brings the receiver into the provider's existing alliance. CanApply requires the provider to be
 * in an alliance that is not full and the receiver to be in none. The effect looks up the
 * provider's alliance again, passes it to the base helper so the current members also take the
 * alliance state with the receiver, and then posts OrderJoinAlliance for the receiver when the
 * proposer has a server controller.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class DiplomaticTermAlliance_InviteToAlliance : DiplomaticTermAlliance
{
    public DiplomaticTermAlliance_InviteToAlliance(DiplomaticTermAllianceDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }

    protected DiplomaticTermAlliance_InviteToAlliance()
    {
    }

    public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
    {
        if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
        {
            return false;
        }
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Alliance alliance = allianceRepositoryService.FindAllianceOf(EmpireWhichProvides);
        // Without a provider alliance the invite case does not apply, so the term is marked
        // Discard instead of being given a failure reason.
        if (alliance == null)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }
        Alliance receiverAlliance = allianceRepositoryService.FindAllianceOf(EmpireWhichReceives);
        if (receiverAlliance != null)
        {
            FailureInfo.Add(FailureFlags.EmpireAlreadyInAnAlliance, failureInfos);
            return false;
        }
        // The check is for equality, so the term fails only when the count has reached the
        // maximum: 3 of 3 fails and 2 of 3 passes. The service-wide limit is attached to the
        // failure.
        if (alliance.EmpireCount == alliance.MaxEmpireCount)
        {
            FailureInfo.Add(FailureFlags.AllianceIsFull, allianceRepositoryService.MaxEmpiresPerAlliance, failureInfos);
            return false;
        }
        return true;
    }

    protected override void ApplyEffectInternal()
    {
        DiplomaticTermAllianceDefinition definition = base.Definition as DiplomaticTermAllianceDefinition;
        Game.AssertNotNull(definition);
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Alliance alliance = allianceRepositoryService.FindAllianceOf(EmpireWhichProvides);
        Game.AssertNotNull(alliance);
        // Passing the alliance makes its existing members take the alliance state toward the
        // receiver, and copies outsiders' worst relations onto them.
        base.ApplyDiplomaticRelationStateChanges(alliance);
        if (EmpireWhichProposes.PlayerControllers.Server != null)
        {
            // The alliance is identified by its GUID and the receiver by its index.
            Cyrotor.Unity.Game.Orders.Order order = new OrderJoinAlliance(alliance.GUID, EmpireWhichReceives.Index);
            EmpireWhichProposes.PlayerControllers.Server.PostOrder(order);
        }
    }
}
