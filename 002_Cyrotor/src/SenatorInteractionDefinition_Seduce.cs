/*
 * Builds a seduction order aimed at the targeted senator, carrying the empire index and senator
 * GUID. PreProcess only logs and returns true, writing nothing into the order.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

public class SenatorInteractionDefinition_Seduce : SenatorInteractionDefinition
{
    public SenatorInteractionDefinition_Seduce()
    {
    }

    public override Order CreateOrder(Empire empire, Senator targetedSenator)
    {
        return new OrderExecuteSenatorInteraction_Seduce(empire.Index, targetedSenator.GUID);
    }

    public override bool PreProcess(Empire empire, Senator targetedSenator, ref Order order)
    {
        Diagnostics.Log("[Interaction] SenatorInteractionDefinition_Seduce.PreProcess");
        return true;
    }

    public override bool Process(Empire empire, Senator targetedSenator, Order order)
    {
        throw new NotImplementedException("SenatorInteractionDefinition_Seduce");
    }
}
