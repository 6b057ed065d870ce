/*
 * Wraps an entity action order so that it is submitted under its own authentication path, while
 * every field and the Pack/Unpack behaviour stay those inherited from OrderEntityAction. Each of
 * the four constructors forwards its arguments unchanged to the matching base constructor, so the
 * class adds no data of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.IO;

/// <summary>
///  Order to execute an entity action without constraint.
/// </summary>
public class OrderForceEntityAction : OrderEntityAction
{
    /// <summary>
    /// Shared by every instance; Path returns it in place of the base class path, which is the only
    /// behaviour this class changes.
    /// </summary>
    private static StaticString overridedAuthenticationPath = "DeparmentOfLabour/OrderForceEntityAction";

    public OrderForceEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context, ulong linkedEntityActionId)
        : base(empireIndex, entityActionDefinition, initiator, context, linkedEntityActionId)
    {
    }

    public OrderForceEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context)
        : base(empireIndex, entityActionDefinition, initiator, context)
    {
    }

    public OrderForceEntityAction(int empireIndex, StaticString actionDefinitionName, IEntityActionInitiator initiator, EntityActionContext context)
        : base(empireIndex, actionDefinitionName, initiator, context)
    {
    }

    public OrderForceEntityAction(int empireIndex, StaticString actionDefinitionName, GameEntityGUID initiatorGUID)
        : base(empireIndex, actionDefinitionName, initiatorGUID)
    {
    }

    public override StaticString Path
    {
        get { return overridedAuthenticationPath; }
    }
}
