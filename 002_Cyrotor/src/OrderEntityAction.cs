/*
 * Requests that an entity perform a named action on the DeparmentOfLabour path, optionally with a
 * context and a link to another action. The public constructors chain down to the one that stores
 * the definition name and initiator GUID. Serialization has two shapes, chosen by a leading flag.
 * While EntityAction is null the order carries the request fields. Once EntityAction is set it
 * carries only that action, written as its type name plus its own data and rebuilt by reflection
 * in Unpack.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.UI;
using Cyrotor.Unity.Gui;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Cyrotor.Xna.Simulation;

public class OrderEntityAction : Order
{
    public static StaticString AuthenticationPath = new StaticString("DeparmentOfLabour/OrderEntityAction");

    /// <summary>
    /// Only this constructor sets HasALinkedEntityAction; the other paths leave it false and
    /// LinkedEntityActionId at 0.
    /// </summary>
    public OrderEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context, UInt64 linkedEntityActionId)
        : this(empireIndex, entityActionDefinition, initiator, context)
    {
        this.HasALinkedEntityAction = true;
        this.LinkedEntityActionId = linkedEntityActionId;
    }

    public OrderEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context)
        : this(empireIndex, entityActionDefinition.Name, initiator, context)
    { }

    /// <summary>
    /// Reads initiator.GUID while chaining, so a null initiator throws before the body runs. Only
    /// the GUID is kept, not the initiator object.
    /// </summary>
    public OrderEntityAction(int empireIndex, StaticString actionDefinitionName, IEntityActionInitiator initiator, EntityActionContext context)
        : this(empireIndex, actionDefinitionName, initiator.GUID)
    {
        this.Context = context;
    }

    public OrderEntityAction(int empireIndex, StaticString actionDefinitionName, GameEntityGUID initiatorGUID)
        : base(empireIndex)
    {
        this.ActionDefinitionName = actionDefinitionName;
        this.InitiatorGUID = initiatorGUID;
        // Every public constructor passes through here, so each one logs when the
        // EntityActionsCompleteLogs preference is on.
        if (GameManager.Preferences.EntityActionsCompleteLogs)
            Game.Log("[EntityActions] {0}.Order()", actionDefinitionName);
    }

    /// <summary>
    /// Sets only the empire index and leaves every other property at its default.
    /// </summary>
    protected OrderEntityAction(int empireIndex)
        : base(empireIndex)
    { }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    /// <summary>
    /// Gets the action that has been launched.
    /// </summary>
    [JsonIgnore]
    [Flow(Order.Control.DataBase)]
    public EntityAction EntityAction { get; set; }

    [Flow(Order.Control.Server)]
    public StaticString ActionDefinitionName { get; private set; }

    [Flow(Order.Control.Server)]
    public GameEntityGUID InitiatorGUID { get; private set; }

    [JsonIgnore]
    [Flow(Order.Control.Custom)]
    public EntityActionContext Context { get; set; }

    /// <summary>
    /// Gets a value indicating if the order contains a LinkedEntityActionId.
    /// </summary>
    [Flow(Order.Control.Server)]
    public bool HasALinkedEntityAction { get; private set; }

    /// <summary>
    /// Gets a linked entity action unique identifier.
    /// </summary>
    [Flow(Order.Control.Server)]
    public ulong LinkedEntityActionId { get; private set; }

    #region IOrder Members
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // The request shape is a false flag, the initiator GUID, the definition name, a context
        // flag with the context's type name and data, then the link flag and id.
        if (this.EntityAction == null)
        {
            writer.Write(false);

            writer.Write((ulong)this.InitiatorGUID);
            writer.Write((string)this.ActionDefinitionName);
            if (this.Context != null)
            {
                writer.Write(true);

                // Unpack passes this full type name to Type.GetType, so the context type must be
                // resolvable from that name alone.
                writer.Write(this.Context.GetType().FullName);
                this.Context.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            writer.Write(this.HasALinkedEntityAction);
            writer.Write(this.LinkedEntityActionId);
        }
        else
        {
            // The action shape is a true flag, the action's type name, then its own data.
            // Initiator, name, context and link fields are not written, so they stay at their
            // defaults on the receiving side.
            writer.Write(true);

            writer.Write(this.EntityAction.GetType().FullName);
            this.EntityAction.Serialize(writer);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        bool isEntityAction = reader.ReadBoolean();
        if (isEntityAction == false)
        {
            this.InitiatorGUID = (GameEntityGUID)reader.ReadUInt64();
            this.ActionDefinitionName = (StaticString)reader.ReadString();
            
            bool hasAContext = reader.ReadBoolean();
            if (hasAContext)
            {
                string typeName = reader.ReadString();
                Type type = Type.GetType(typeName);
                Game.AssertNotNull(type);
                // Rejects a name that resolves to no type, or to a type that is not an
                // EntityActionContext, before any object is created.
                if (type == null || !typeof(EntityActionContext).IsAssignableFrom(type))
                    throw new Cyrotor.Diagnostics.Exception("Invalid entity action context type {0}.", typeName);
                // GetUninitializedObject runs no constructor, so Deserialize alone must set up the
                // context's state.
                this.Context = FormatterServices.GetUninitializedObject(type) as EntityActionContext;
                Game.AssertNotNull(this.Context);
                this.Context.Deserialize(reader);
            }
            this.HasALinkedEntityAction = reader.ReadBoolean();
            this.LinkedEntityActionId = reader.ReadUInt64();
        }
        else
        {
            string typeName = reader.ReadString();
            if (string.IsNullOrEmpty(typeName))
                throw new Cyrotor.Diagnostics.Exception("Invalid entity action type.");
            Type type = Type.GetType(typeName);
            if (type == null)
                throw new Cyrotor.Diagnostics.Exception("Can't retrieve the entity action type {0}.", typeName);
            if (!typeof(EntityAction).IsAssignableFrom(type))
                throw new Cyrotor.Diagnostics.Exception("Invalid entity action type {0}.", typeName);
            
            // The true argument allows a non-public parameterless constructor; the checks above
            // ensure the type derives from EntityAction.
            this.EntityAction = Activator.CreateInstance(type, true) as EntityAction;
            if (this.EntityAction == null)
                throw new Cyrotor.Diagnostics.Exception("Can't instantiate entity action of type {0}.", typeName);

            this.EntityAction.Deserialize(reader);
        }
    }

    public override string ToString()
    {
        // Prints the action once it exists, otherwise the requested definition name.
        return string.Format("{0}, {1}", base.ToString(), this.EntityAction != null ? this.EntityAction : this.ActionDefinitionName);
    }
    #endregion
}
