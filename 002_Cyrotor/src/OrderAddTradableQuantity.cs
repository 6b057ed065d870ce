/*
 * Carries an Int32 quantity for the tradable identified by a 64-bit id. No empire index is set,
 * because the base parameterless constructor is used.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderAddTradableQuantity : Cyrotor.Unity.Game.Orders.Order
{
    
    public static StaticString AuthenticationPath = "GameServer/OrderAddTradableQuantity";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Local)]
    public int Quantity { get; protected set; }

    [Flow(Control.Local)]
    public ulong TradableUID { get; private set; }

    public OrderAddTradableQuantity(ulong tradableUID, int quantity)
    {
        this.Quantity = quantity;
        this.TradableUID = tradableUID;
    }

    /// <summary>
    /// Quantity precedes the tradable id in the stream, which is the reverse of the constructor's
    /// parameter order. Unpack reads them in this same order.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Quantity);
        writer.Write(this.TradableUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.Quantity = reader.ReadInt32();
        this.TradableUID = reader.ReadUInt64();
    }
}
