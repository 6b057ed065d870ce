/*
 * Once the base diplomatic setup on the server succeeds, asks the quest management service to
 * handle a quest request from the context's minor empire on behalf of the initiating empire. The
 * third argument is passed as false.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class AskForMinorQuestEmpireAction : EmpireDiplomaticAction
{
    public AskForMinorQuestEmpireAction(ulong entityActionID, AskForMinorQuestEmpireActionDefinition definition, Empire initiator, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected AskForMinorQuestEmpireAction()
    {
    }

    protected AskForMinorQuestEmpireActionDefinition AskForMinorQuestEmpireActionDefinition
    {
        get
        {
            return this.Definition as AskForMinorQuestEmpireActionDefinition;
        }
    }

    public override bool ServerInitialize()
    {
        // If base initialization fails, no quest request is sent and the action reports failure.
        if (!base.ServerInitialize())
        {
            return false;
        }

        IQuestManagementService questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
        Game.AssertNotNull(questManagementService);
        questManagementService.HandleMinorFactionQuestRequest(this.Empire, this.Context_Empire.MinorEmpire, false);

        return true;
    }
}
