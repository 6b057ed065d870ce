/*
 * Schedules a colonized star system for decolonization. Clients flag the system as scheduled while
 * the action lives and cancel the action at the end of the client turn. The server posts an
 * OrderDecolonize for the system at its end of turn.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DecolonizeStarSystemAction : StarSystemAction
{
    public static readonly StaticString ActionDefinitionReference = "DecolonizeStarSystemAction";

    public DecolonizeStarSystemAction(ulong entityActionID, DecolonizeStarSystemActionDefinition definition, ColonizedStarSystem initiator) : base(entityActionID, definition, initiator, null)
    {
    }

    protected DecolonizeStarSystemAction()
    {
    }

    public DecolonizeStarSystemActionDefinition DecolonizeStarSystemActionDefinition => Definition as DecolonizeStarSystemActionDefinition;
    public override bool SkipSerialization => false;

    public override void ServerEndTurn()
    {
        base.ServerEndTurn();
        Game.AssertNotNull(ColonizedStarSystem.Empire.PlayerControllers.Server);
        DepartmentOfTheInterior departmentOfTheInterior = ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        // With no interior department both options count as unavailable. The third order argument
        // is true only when neither buying outposts nor using roots is possible; the fourth passes
        // whether outposts can be bought.
        bool canBuyOutposts = departmentOfTheInterior != null && departmentOfTheInterior.CanBuyOutposts;
        bool canUseRoots = departmentOfTheInterior != null && departmentOfTheInterior.CanUseRoots();
        OrderDecolonize order = new OrderDecolonize(ColonizedStarSystem.Empire.Index, ColonizedStarSystem.GUID, !canBuyOutposts && !canUseRoots, canBuyOutposts);
        ColonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(order);
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        CancelAction();
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        // Set here and cleared in ClientFinalize, so the flag lasts exactly as long as the action.
        ColonizedStarSystem.IsScheduledForDecolonization = true;
    }

    protected override void ClientFinalize()
    {
        ColonizedStarSystem.IsScheduledForDecolonization = false;
        base.ClientFinalize();
    }
}
