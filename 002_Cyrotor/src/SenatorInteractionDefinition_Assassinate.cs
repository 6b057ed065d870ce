/*
 * Carries out the removal of a senator. PreProcess draws, for each colonized system, whether it
 * rebels, with a chance that grows with the target's local politics share. The chosen system GUIDs
 * are stored on the order. Process charges the costs, removes the senator and shares out its
 * support evenly among those who remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

public class SenatorInteractionDefinition_Assassinate : SenatorInteractionDefinition
{
    public SenatorInteractionDefinition_Assassinate()
    {
    }

    public override Order CreateOrder(Empire empire, Senator targetedSenator)
    {
        return new OrderExecuteSenatorInteraction_Assassinate(empire.Index, targetedSenator.GUID);
    }

    public override bool PreProcess(Empire empire, Senator targetedSenator, ref Order order)
    {
        Diagnostics.Log("[Interaction] SenatorInteractionDefinition_Assassinate.PreProcess");
        OrderExecuteSenatorInteraction_Assassinate orderExecuteSenatorInteraction_Assassinate = order as OrderExecuteSenatorInteraction_Assassinate;
        List<ColonizedStarSystem> list = new List<ColonizedStarSystem>();
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
            // Example: 25 supporters in a population of 100 give a share of 0.25, so the system is
            // added when the draw is at most 0.25.
            float politicsShare = colonizedStarSystem.GetPopulationCountByPolitics(targetedSenator.Politics) / (float)colonizedStarSystem.PopulationCount;
            Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)System.DateTime.Now.Ticks);
            if ((float)random.NextDouble() <= politicsShare)
            {
                list.Add(colonizedStarSystem);
            }
        }
        orderExecuteSenatorInteraction_Assassinate.RebellionStarSystemsGUID = (from s in list
                                                                               select s.GUID).ToArray<GameEntityGUID>();
        return true;
    }

    public override bool Process(Empire empire, Senator targetedSenator, Order order)
    {
        Diagnostics.Log("[Interaction] SenatorInteractionDefinition_Assassinate.Process");
        OrderExecuteSenatorInteraction_Assassinate orderExecuteSenatorInteraction_Assassinate = order as OrderExecuteSenatorInteraction_Assassinate;
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        Senate senate = departmentOfDomesticAffairs.Senate;
        IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
        if (!this.TryTransferResources(empire, targetedSenator))
        {
            return false;
        }
        // Support is read before removal, since afterwards the senator is no longer in the senate.
        float removedSupport = targetedSenator.GetPropertyValue(SimulationProperties.Senator.Support);
        senate.RemoveSenator(targetedSenator, true);
        // Uses the count after removal. Example: support 0.3 with three senators left adds 0.1 to
        // each.
        float supportShare = removedSupport / senate.Senators.Count;
        foreach (Senator senator in senate.Senators)
        {
            senator.SetPropertyBaseValue(SimulationProperties.Senator.Support, senator.GetPropertyValue(SimulationProperties.Senator.Support) + supportShare);
            senator.Refresh(false);
        }
        return true;
    }
}
