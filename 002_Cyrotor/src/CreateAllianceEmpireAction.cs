/*
 * At client finalization, makes the context's minor empire owned by the context's major empire
 * with the Slavery ownership type.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class CreateAllianceEmpireAction : EmpireDiplomaticAction
{
    public CreateAllianceEmpireAction(ulong entityActionID, CreateAllianceEmpireActionDefinition definition, Empire initiator, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected CreateAllianceEmpireAction()
    {
    }

    protected CreateAllianceEmpireActionDefinition AllyMinorEmpireActionDefinition
    {
        get
        {
            return this.Definition as CreateAllianceEmpireActionDefinition;
        }
    }

    protected override void ClientFinalize()
    {
        // Both empires are read from the context before the base finalizer runs, and the ownership
        // change is applied after it.
        MinorEmpire minorEmpire = this.Context_Empire.MinorEmpire;
        MajorEmpire majorEmpire = this.Context_Empire.MajorEmpire;
        base.ClientFinalize();

        minorEmpire.SetOwner(majorEmpire, MinorEmpireOwnershipType.Slavery);
    }
}
