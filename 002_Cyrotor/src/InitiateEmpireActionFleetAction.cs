/*
 * Fleet action that starts an empire-level action for the fleet's empire. On the server it looks
 * up the empire action definition named by this definition, and builds that action's context from
 * the target entity and this definition. It checks that the action can be executed, then posts an
 * entity action order for the fleet's empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class InitiateEmpireActionFleetAction : FleetAction
{
    public InitiateEmpireActionFleetAction(ulong entityActionID, InitiateEmpireActionFleetActionDefinition definition, Fleet initiator, EntityActionContext_IGameEntity context)
      : base(entityActionID, definition, initiator, context)
    {
    }

    protected InitiateEmpireActionFleetAction()
    {
    }

    public EntityActionContext_IGameEntity Context_IGameEntity
    {
      get
      {
        return this.Context as EntityActionContext_IGameEntity;
      }
    }

    protected InitiateEmpireActionFleetActionDefinition InitiateEmpireActionFleetActionDefinition
    {
      get
      {
        return this.Definition as InitiateEmpireActionFleetActionDefinition;
      }
    }

    public override bool ServerInitialize()
    {
      if (!base.ServerInitialize())
        return false;
      EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(this.InitiateEmpireActionFleetActionDefinition.EmpireLocalActionReference);
      Game.AssertNotNull(entityActionDefinition);
      // The context builder receives two arguments: the targeted entity first, then this fleet
      // action's definition.
      EntityActionContext _context = entityActionDefinition.BuildEntityActionContext(this.Fleet.Empire, new object[2]
      {
        Context_IGameEntity.IGameEntity,
        this.InitiateEmpireActionFleetActionDefinition
      });
      // A null context or a failed CanBeExecuted check makes initialization fail without posting
      // the order; only the failed check logs a warning.
      if (_context == null)
        return false;
      if (!entityActionDefinition.CanBeExecuted(this.Fleet.Empire, _context, null))
      {
        Game.LogWarning("Could not initiate {0} because CanBeExecuted failed.", new object[1]
        {
          entityActionDefinition.GetType()
        });
        return false;
      }
      Order order = new OrderEntityAction(FleetEmpireIndex, entityActionDefinition, this.Fleet.Empire, _context);
      this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
      return true;
    }

    public override string ToString()
    {
      // Appends the target context's description to the base description.
      return string.Format("{0}, Path: {1}", base.ToString(), this.Context_IGameEntity.ToString());
    }
}
