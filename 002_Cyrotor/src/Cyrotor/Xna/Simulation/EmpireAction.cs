/*
 * Narrows the generic entity action to one started by an empire, and exposes the initiator as an
 * Empire, or null when the initiator is some other kind.
 */
namespace Cyrotor.Xna.Simulation
{
  public abstract class EmpireAction : EntityAction
  {
    public EmpireAction(ulong entityActionID, EmpireActionDefinition definition, Empire empire, EntityActionContext context)
      : base(entityActionID, definition, empire, context)
    {
    }

    protected EmpireAction()
    {
    }

    public Empire Empire
    {
      get
      {
        return this.Initiator as Empire;
      }
    }
  }
}
