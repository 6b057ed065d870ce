/*
 * On server initialization, gives resource rewards to the major empire and removes population from
 * the minor empire's home system, as the action definition sets them. Each reward cost is
 * evaluated against the major empire's simulation object. When the result is non-zero, it is
 * posted to that empire as a resource transfer order. Population removal is posted as a negative
 * population transfer on the minor's home system, using its faction's major population affinity.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;

public class EmpireDiplomacyGiveResourcesAction : EmpireDiplomaticAction
{
    public EmpireDiplomacyGiveResourcesAction()
    {
    }

    public EmpireDiplomacyGiveResourcesAction(ulong entityActionID, EmpireDiplomacyGiveResourcesActionDefinition definition,
        Empire empire, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, empire, context)
    {
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        EmpireDiplomacyGiveResourcesActionDefinition actionDefinition = this.Definition as EmpireDiplomacyGiveResourcesActionDefinition;
        if (actionDefinition.ResourceRewards != null && actionDefinition.ResourceRewards.Length > 0)
        {
            // The major empire is registered under the context name, so the reward formulas
            // resolve against that empire.
            InterpreterContext interpreterContext = new InterpreterContext();
            interpreterContext.Register(InterpreterContext.ContextName, this.Context_Empire.MajorEmpire.SimulationObject);
            for (int i = 0; i < actionDefinition.ResourceRewards.Length; i++)
            {
                ICost cost = actionDefinition.ResourceRewards[i];
                float rewardAmount = cost.GetValue(interpreterContext);
                // Zero amounts are skipped so that no empty transfer is posted; negative values
                // are sent as they are.
                if (rewardAmount != 0f)
                {
                    OrderTransferResource orderTransferResource = new OrderTransferResource(this.Context_Empire.MajorEmpire.Index,
                        cost.ResourceName, rewardAmount);
                    this.Context_Empire.MajorEmpire.PlayerControllers.Server.PostOrder(orderTransferResource);
                }
            }
        }

        if (actionDefinition.PopulationToDestroyCount != 0)
        {
            DepartmentOfTheInterior departmentOfTheInterior = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
            // The count is negated, so a PopulationToDestroyCount of 3 becomes a transfer of -3
            // and removes three population from the home system.
            OrderTransferPopulationOnSystem orderTransferPopulationOnSystem = new OrderTransferPopulationOnSystem(
                this.Context_Empire.MinorEmpire.Index,
                departmentOfTheInterior.HomeSystem.GUID,
                this.Context_Empire.MinorEmpire.Faction.MajorPopulationAffinity.Affinity,
                -actionDefinition.PopulationToDestroyCount);
            this.Context_Empire.MinorEmpire.PlayerControllers.Server.PostOrder(orderTransferPopulationOnSystem);
        }

        return true;
    }
}
