/*
 * Base class for actions a major empire performs toward a minor empire, with both empires taken
 * from the relation context. Costs come from the definition, evaluated for the minor empire. On
 * ClientStart it applies the definition's temporary effect to the minor relation simulation and
 * sets the resulting diplomatic relation state on both sides. It can also re-apply the minor's
 * relation points. It then raises one diplomatic-action-executed event for the initiator and one
 * for the minor empire, each with its own population and score events.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xna.Simulation;

public class EmpireDiplomaticAction : EmpireAction
{
    public EmpireDiplomaticAction(ulong entityActionID, EmpireDiplomaticActionDefinition definition, Empire empire, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, empire, context)
    {
        // The initiator is asserted to be a major empire, because subclasses read both a
        // MajorEmpire and a MinorEmpire from the context.
        Game.Assert(empire is MajorEmpire, "Only MajorEmpires can do diplomacy with MinorEmpires.");
    }

    protected EmpireDiplomaticAction()
    {
    }

    public EmpireDiplomaticActionDefinition EmpireDiplomaticActionDefinition
    {
        get
        {
            return this.Definition as EmpireDiplomaticActionDefinition;
        }
    }

    public EntityActionContext_EmpireWithRelation Context_Empire
    {
        get
        {
            return this.Context as EntityActionContext_EmpireWithRelation;
        }
    }

    public override List<ICost> GetCosts()
    {
        List<ICost> costs = new List<ICost>();
        // Each call builds a new list and fills it with all of the definition's costs, computed
        // for the minor empire.
        costs.AddRange(EmpireDiplomaticActionDefinition.GetAllCosts(this.Context_Empire.MinorEmpire));
        return costs;
    }

    protected override void ClientStart()
    {
        base.ClientStart();

        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);

        EmpireDiplomaticActionDefinition empireDiplomaticActionDefinition = this.Definition as EmpireDiplomaticActionDefinition;
        Game.AssertNotNull(empireDiplomaticActionDefinition);

        if (!string.IsNullOrEmpty(empireDiplomaticActionDefinition.TemporaryEffect))
        {
            // The major empire is passed as the effect's argument, and the relation simulation is
            // refreshed right after so that the effect shows at once.
            this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfDevelopment>().StartTemporaryEffect(empireDiplomaticActionDefinition.TemporaryEffect, this.Context_Empire.MinorRelationSimulation, new object[]
            {
                Context_Empire.MajorEmpire
            });
            Context_Empire.MinorRelationSimulation.Refresh();
        }

        if (!string.IsNullOrEmpty(empireDiplomaticActionDefinition.ResultingDiplomaticRelationState))
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            departmentOfForeignAffairs.SetDiplomaticRelationState(this.Context_Empire.MajorEmpire, empireDiplomaticActionDefinition.ResultingDiplomaticRelationState);
            departmentOfForeignAffairs.RefreshMinorRelationsSimulation(this.Context_Empire.MajorEmpire);
            // When enabled, the minor's current relation points are read and written back, so they
            // are applied again under the new state.
            if (empireDiplomaticActionDefinition.RefreshRelationPoint)
            {
                float minorRelationPoints = departmentOfForeignAffairs.GetMinorRelationPoints(this.Context_Empire.MajorEmpire);
                departmentOfForeignAffairs.SetMinorRelationPoint(minorRelationPoints, this.Context_Empire.MajorEmpire, true, null, null);
            }

            // The same state is then set on the major empire's side, so both departments hold
            // matching relation states.
            departmentOfForeignAffairs = this.Context_Empire.MajorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            departmentOfForeignAffairs.SetDiplomaticRelationState(this.Context_Empire.MinorEmpire, empireDiplomaticActionDefinition.ResultingDiplomaticRelationState);
        }

        eventService.Notify(new EventDiplomaticActionExecuted(this.Empire, empireDiplomaticActionDefinition.PopulationEventsOnSelf, empireDiplomaticActionDefinition.ScoreProviderEventOnSelf));
        eventService.Notify(new EventDiplomaticActionExecuted(this.Context_Empire.MinorEmpire, empireDiplomaticActionDefinition.PopulationEventsOnTarget, empireDiplomaticActionDefinition.ScoreProviderEventOnTarget));
    }
}
