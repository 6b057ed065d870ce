/*
 * Forms a new alliance from two empires that are both outside any alliance. CanApply requires
 * that, and also that the alliance service allows creation with a limit of at least two empires.
 * The effect first aligns relation states through the base helper with no existing alliance, then
 * posts OrderCreateAlliance with the provider and receiver indices when the proposer has a server
 * controller.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class DiplomaticTermAlliance_CreateAlliance : DiplomaticTermAlliance
{
    public DiplomaticTermAlliance_CreateAlliance(DiplomaticTermAllianceDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }

    protected DiplomaticTermAlliance_CreateAlliance()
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
        Alliance receiverAlliance = allianceRepositoryService.FindAllianceOf(EmpireWhichReceives);
        // A provider already in an alliance fails without recording any reason, while a receiver
        // in one records EmpireAlreadyInAnAlliance.
        if (alliance != null)
        {
            return false;
        }
        if (receiverAlliance != null)
        {
            FailureInfo.Add(FailureFlags.EmpireAlreadyInAnAlliance, failureInfos);
            return false;
        }
        // A limit below 2 leaves no room for the founding pair; for example, a
        // MaxEmpiresPerAlliance of 1 fails here.
        if (!allianceRepositoryService.CanCreateAlliance || allianceRepositoryService.MaxEmpiresPerAlliance < 2)
        {
            FailureInfo.Add(FailureFlags.NotEnoughPlayersForAlliance, failureInfos);
            return false;
        }
        return true;
    }

    protected override void ApplyEffectInternal()
    {
        // Relation states are set before the order and regardless of it; the order itself is
        // posted only when a server controller exists.
        base.ApplyDiplomaticRelationStateChanges(null);
        if (EmpireWhichProposes.PlayerControllers.Server != null)
        {
            Cyrotor.Unity.Game.Orders.Order order = new OrderCreateAlliance(new int[]
            {
                EmpireWhichProvides.Index,
                EmpireWhichReceives.Index
            });
            EmpireWhichProposes.PlayerControllers.Server.PostOrder(order);
        }
    }
}
