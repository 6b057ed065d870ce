/*
 * Handles an attempt to replace a senator with a fresh one of the same politics. PreProcess draws
 * the outcome against the target's support. On success it records in the order a new GUID, the
 * politics name, the support value and a generation seed. Process charges the costs whatever the
 * outcome, then on success removes the target and creates the replacement from the recorded
 * values.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

public class SenatorInteractionDefinition_Dismiss : SenatorInteractionDefinition
{
    public SenatorInteractionDefinition_Dismiss()
    {
    }

    public override Order CreateOrder(Empire empire, Senator targetedSenator)
    {
        return new OrderExecuteSenatorInteraction_Dismiss(empire.Index, targetedSenator.GUID);
    }

    public override bool PreProcess(Empire empire, Senator targetedSenator, ref Order order)
    {
        Diagnostics.Log("[Interaction] SenatorInteractionDefinition_Dismiss.PreProcess");
        OrderExecuteSenatorInteraction_Dismiss orderExecuteSenatorInteraction_Dismiss = order as OrderExecuteSenatorInteraction_Dismiss;
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        float support = targetedSenator.GetPropertyValue(SimulationProperties.Senator.Support);
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)System.DateTime.Now.Ticks);
        // The chance of dismissal falls as support rises. Example: with support 0.4, the attempt
        // succeeds only when the draw exceeds 0.4.
        orderExecuteSenatorInteraction_Dismiss.Success = (random.NextDouble() > support);
        if (orderExecuteSenatorInteraction_Dismiss.Success)
        {
            orderExecuteSenatorInteraction_Dismiss.NewSenatorGUID = gameEntityRepositoryService.GenerateGUID();
            // An invalid GUID makes PreProcess return false, so no replacement data is left on the
            // order.
            if (!orderExecuteSenatorInteraction_Dismiss.NewSenatorGUID.IsValid)
            {
                Game.LogError("Preprocessor failed because the generated GUID is not valid.", new object[0]);
                return false;
            }
            orderExecuteSenatorInteraction_Dismiss.NewSenatorPolitics = targetedSenator.Politics.Name;
            // The replacement inherits the dismissed senator's current support value.
            orderExecuteSenatorInteraction_Dismiss.NewSenatorSupport = targetedSenator.GetPropertyValue(SimulationProperties.Senator.Support);
            orderExecuteSenatorInteraction_Dismiss.NewSenatorGenerationSeed = (int)System.DateTime.Now.Ticks;
        }
        return true;
    }

    public override bool Process(Empire empire, Senator targetedSenator, Order order)
    {
        Diagnostics.Log("[Interaction] SenatorInteractionDefinition_Dismiss.Process");
        OrderExecuteSenatorInteraction_Dismiss orderExecuteSenatorInteraction_Dismiss = order as OrderExecuteSenatorInteraction_Dismiss;
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        Senate senate = departmentOfDomesticAffairs.Senate;
        IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
        // Costs are charged before Success is checked, so a failed dismissal is still paid for.
        if (!this.TryTransferResources(empire, targetedSenator))
        {
            return false;
        }
        if (orderExecuteSenatorInteraction_Dismiss.Success)
        {
            senate.RemoveSenator(targetedSenator, true);
            // The politics is looked up by the name stored in PreProcess.
            senate.CreateSenator(orderExecuteSenatorInteraction_Dismiss.NewSenatorGUID, database.GetValue(
                orderExecuteSenatorInteraction_Dismiss.NewSenatorPolitics),
                orderExecuteSenatorInteraction_Dismiss.NewSenatorSupport, true);
        }
        else
        {
            Diagnostics.Log("[Interaction] Dismiss failed!");
        }
        return true;
    }
}
