/*
 * Returns the server's verdict on a posted order and can echo the order back. On the wire come a
 * type-name string (empty when there is no order), then the order's own fields if a name was
 * written, then the response as a 32-bit int. If unpacking fails, Order is cleared and the error
 * is rethrown.
 */
using System;
using System.Runtime.Serialization;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerPostOrderResponseMessage : GameServerMessage
{
    public Cyrotor.Unity.Game.Orders.Order Order
    {
        get;
        private set;
    }

    public PostOrderResponse Response
    {
        get;
        private set;
    }

    public GameServerPostOrderResponseMessage() : base(GameServerMessageID.PostOrderResponse)
    {
    }

    public GameServerPostOrderResponseMessage(Cyrotor.Unity.Game.Orders.Order order, PostOrderResponse result) : base(GameServerMessageID.PostOrderResponse)
    {
        this.Order = order;
        this.Response = result;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        if (this.Order != null)
        {
            string assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
            writer.Write(assemblyQualifiedName);
            // Mirrors Unpack, which reads order fields only after a non-empty name.
            if (!string.IsNullOrEmpty(assemblyQualifiedName))
            {
                this.Order.Pack(writer);
            }
        }
        else
        {
            // An empty string marks "no order", so Unpack goes straight to reading the response.
            writer.Write(string.Empty);
        }
        writer.Write((int)this.Response);
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        string text = reader.ReadString();
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                Type type = Type.GetType(text);
                // A name that resolves to no type, or to a type that is not an order, leaves Order
                // null and raises no error.
                if (type != null && typeof(Cyrotor.Unity.Game.Orders.Order).IsAssignableFrom(type))
                {
                    this.Order = (FormatterServices.GetUninitializedObject(type) as Cyrotor.Unity.Game.Orders.Order);
                    if (this.Order != null)
                    {
                        this.Order.Unpack(reader);
                    }
                }
            }
            catch
            {
                // Clears the partly built order before the exception leaves, so callers never see
                // a half-read object.
                this.Order = null;
                throw;
            }
        }
        // Read last because Pack writes the response after any order data.
        this.Response = (PostOrderResponse)reader.ReadInt32();
    }
}
