/*
 * Carries one game order, tagged with the assembly-qualified name of its concrete type so the
 * receiver can rebuild the right subclass. Pack writes that name and then lets the order write its
 * own fields. Unpack resolves the type, creates an instance without running any constructor, and
 * lets the order read its own fields.
 */
using System;
using System.Runtime.Serialization;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerPostOrderMessage : GameServerMessage
{
    public Cyrotor.Unity.Game.Orders.Order Order
    {
        get;
        private set;
    }

    public GameServerPostOrderMessage() : base(GameServerMessageID.PostOrder)
    {
    }

    public GameServerPostOrderMessage(Cyrotor.Unity.Game.Orders.Order order) : base(GameServerMessageID.PostOrder)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        this.Order = order;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        string assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
        writer.Write(assemblyQualifiedName);
        this.Order.Pack(writer);
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        string text = reader.ReadString();
        try
        {
            Type type = Type.GetType(text);
            // A name that resolves to no type, or to a type that is not an order, is rejected
            // before any object is created.
            if (type == null || !typeof(Cyrotor.Unity.Game.Orders.Order).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("The type is not an order type.");
            }
            // GetUninitializedObject skips all constructors, so Order.Unpack must set every field
            // that the order relies on.
            this.Order = (FormatterServices.GetUninitializedObject(type) as Cyrotor.Unity.Game.Orders.Order);
            this.Order.Unpack(reader);
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so after Unpack the Order may still be null.
            Game.LogError("An exception was raised when unpacking a '{0}'", new object[]
            {
                text
            });
            Game.LogException(ex);
        }
    }
}
