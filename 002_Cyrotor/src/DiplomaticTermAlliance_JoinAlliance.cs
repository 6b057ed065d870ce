/*
 * Mirrors the invite term with the roles reversed: the provider joins the receiver's alliance.
 * CanApply requires the provider to be in no alliance and the receiver's alliance to have room.
 * The effect passes the receiver's alliance to the base helper, then posts OrderJoinAlliance for
 * the provider when the proposer has a server controller.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class DiplomaticTermAlliance_JoinAlliance : DiplomaticTermAlliance
{
    public DiplomaticTermAlliance_JoinAlliance(DiplomaticTermAllianceDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }

    protected DiplomaticTermAlliance_JoinAlliance()
    {
    }

    public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
    {
        if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
        {
            return false;
        }
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Alliance providerAlliance = allianceRepositoryService.FindAllianceOf(EmpireWhichProvides);
        // Both membership mismatches are recorded with Discard. Only a full providerAlliance gets a
        // failure reason, and unlike the invite term it carries no limit.
        if (providerAlliance != null)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }
        Alliance receiverAlliance = allianceRepositoryService.FindAllianceOf(EmpireWhichReceives);
        if (receiverAlliance == null)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }
        // Equality test: the term fails only when EmpireCount has reached MaxEmpireCount exactly.
        if (receiverAlliance.EmpireCount == receiverAlliance.MaxEmpireCount)
        {
            FailureInfo.Add(FailureFlags.AllianceIsFull, failureInfos);
            return false;
        }
        return true;
    }

    protected override void ApplyEffectInternal()
    {
        DiplomaticTermAllianceDefinition definition = base.Definition as DiplomaticTermAllianceDefinition;
        Game.AssertNotNull(definition);
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        // Looked up again at apply time rather than kept from CanApply; the assert expects the
        // receiver to still belong to an alliance.
        Alliance alliance = allianceRepositoryService.FindAllianceOf(EmpireWhichReceives);
        Game.AssertNotNull(alliance);
        // The receiver's alliance members take the alliance state toward the joining provider.
        base.ApplyDiplomaticRelationStateChanges(alliance);
        if (EmpireWhichProposes.PlayerControllers.Server != null)
        {
            // The provider's index goes into the order because the provider is the empire that
            // joins.
            Cyrotor.Unity.Game.Orders.Order order = new OrderJoinAlliance(alliance.GUID, EmpireWhichProvides.Index);
            EmpireWhichProposes.PlayerControllers.Server.PostOrder(order);
        }
    }
}
