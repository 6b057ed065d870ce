/*
 * Carries out the overthrow of the prime senator in favour of the targeted senator. PreProcess
 * draws rebelling systems, weighting each by the prime senator's local politics share, and stores
 * their GUIDs on the order. Process charges the costs and removes the prime senator. It then adds
 * that support to the target and asks the senate to choose a new prime senator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

public class SenatorInteractionDefinition_MakeACoup : SenatorInteractionDefinition
{
    public SenatorInteractionDefinition_MakeACoup()
    {
    }

    public override Order CreateOrder(Empire empire, Senator targetedSenator)
    {
        return new OrderExecuteSenatorInteraction_MakeACoup(empire.Index, targetedSenator.GUID);
    }

    public override bool PreProcess(Empire empire, Senator targetedSenator, ref Order order)
    {
        Diagnostics.Log("[Interaction] SenatorInteractionDefinition_MakeACoup.PreProcess");
        OrderExecuteSenatorInteraction_MakeACoup orderExecuteSenatorInteraction_MakeACoup = order as OrderExecuteSenatorInteraction_MakeACoup;
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        Senate senate = departmentOfDomesticAffairs.Senate;
        List<ColonizedStarSystem> list = new List<ColonizedStarSystem>();
        for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
            // Same draw as in Assassinate, but the share belongs to the prime senator's politics,
            // not the target's.
            float primeSenatorShare = colonizedStarSystem.GetPopulationCountByPolitics(senate.PrimeSenator.Politics) / (float)colonizedStarSystem.PopulationCount;
            Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)System.DateTime.Now.Ticks);
            if ((float)random.NextDouble() <= primeSenatorShare)
            {
                list.Add(colonizedStarSystem);
            }
        }
        orderExecuteSenatorInteraction_MakeACoup.RebellionStarSystemsGUID = (from s in list
                                                                             select s.GUID).ToArray<GameEntityGUID>();
        return true;
    }

    public override bool Process(Empire empire, Senator targetedSenator, Order order)
    {
        Diagnostics.Log("[Interaction] SenatorInteractionDefinition_Seduce.Process");
        OrderExecuteSenatorInteraction_MakeACoup orderExecuteSenatorInteraction_MakeACoup = order as OrderExecuteSenatorInteraction_MakeACoup;
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        Senate senate = departmentOfDomesticAffairs.Senate;
        if (!this.TryTransferResources(empire, targetedSenator))
        {
            return false;
        }
        // Captured before removal, because after it senate.PrimeSenator no longer refers to the
        // old prime senator.
        float primeSenatorSupport = senate.PrimeSenator.GetPropertyValue(SimulationProperties.Senator.Support);
        senate.RemoveSenator(senate.PrimeSenator, true);
        float targetSupport = targetedSenator.GetPropertyValue(SimulationProperties.Senator.Support);
        // Example: a prime senator support of 0.5 moved onto a target at 0.2 leaves the target at
        // 0.7.
        targetedSenator.SetPropertyBaseValue(SimulationProperties.Senator.Support, targetSupport + primeSenatorSupport);
        targetedSenator.Refresh(false);
        // Runs after the target's support is raised and refreshed, so the choice of the new prime
        // senator sees the new value.
        senate.UpdatePrimeSenator();
        return true;
    }
}
