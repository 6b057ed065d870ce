/*
 * Transfers ownership of a minor empire's home system to the initiating empire, then ends itself.
 * On the server, ServerInitialize posts an order that swaps the home system's owner, followed by
 * an order that terminates this action, so the swap is queued first. On clients, the minor empire
 * is flagged as being integrated from initialization until finalization. On termination, an
 * assimilation colonization event is raised if the home system is still set.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class AssimilateEmpireAction : EmpireDiplomaticAction
{
    public AssimilateEmpireAction(ulong entityActionID, AssimilateEmpireActionDefinition definition, Empire initiator, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected AssimilateEmpireAction()
    {
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        DepartmentOfTheInterior departmentOfTheInterior = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        // Without a home system there is nothing to transfer, so initialization fails and no
        // orders are posted.
        if (departmentOfTheInterior.HomeSystem == null)
        {
            return false;
        }

        Order order = new OrderSwapColonizedStarSystemOwner(this.Context_Empire.MinorEmpire.Index, departmentOfTheInterior.HomeSystem, this.Empire, this.Empire, true, false, true, false);
        this.Empire.PlayerControllers.Server.PostOrder(order);

        // The action terminates itself at once and has no lasting phase.
        Order orderTerminateThisAction = new OrderTerminateEntityAction(this.Empire.Index, this.Id);
        this.Empire.PlayerControllers.Server.PostOrder(orderTerminateThisAction);

        return true;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        this.Context_Empire.MinorEmpire.IsBeingIntegrated = true;
    }

    protected override void ClientTerminate()
    {
        base.ClientTerminate();
        DepartmentOfTheInterior departmentOfTheInterior = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        if (departmentOfTheInterior.HomeSystem != null)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventColonizationByAssimilation(this.Empire, departmentOfTheInterior.HomeSystem));
        }
    }

    protected override void ClientFinalize()
    {
        this.Context_Empire.MinorEmpire.IsBeingIntegrated = false;

        base.ClientFinalize();
    }
}
