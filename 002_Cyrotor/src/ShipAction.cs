/*
 * Base class for actions started by a ship. It passes the ship to EntityAction as the initiator
 * and exposes it typed as Ship, which is null when the initiator is not a Ship.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xna.Simulation;

#endregion

public abstract class ShipAction : EntityAction
{
    #region Constructors and Finalizers
    public ShipAction(ulong entityActionID, ShipActionDefinition definition, Ship ship, EntityActionContext context) : base(entityActionID, definition, ship, context)
    {
    }

    protected ShipAction()
    {
    }
    #endregion

    #region Properties
    public Ship Ship
    {
        get
        {
            return this.Initiator as Ship;
        }
    }
    #endregion
}
