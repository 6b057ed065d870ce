/*
 * Carries the GUID of one war instance to the GameServer path. Pack writes it as an unsigned
 * 64-bit value after the base data, and Unpack reads it back in that order. Unlike the empire
 * orders here, the constructor takes no empire index and relies on the parameterless base
 * constructor.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderDestroyWarInstance : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderDestroyWarInstance");

    public OrderDestroyWarInstance(GameEntityGUID warInstanceGuid)
    {
        this.WarInstanceGUID = warInstanceGuid;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.Manual)]
    public GameEntityGUID WarInstanceGUID { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.WarInstanceGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.WarInstanceGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    public override string ToString()
    {
        return string.Format("{0}: WarInstance#{1}", base.ToString(), this.WarInstanceGUID);
    }
}
