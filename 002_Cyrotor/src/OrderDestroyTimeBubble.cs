/*
 * Builds, serializes and restores an order that names one time bubble by its GUID, sent under the
 * DepartmentOfTheInterior path. Either constructor stores the GUID for the given empire. Pack
 * appends the GUID as eight bytes after the base order data, and Unpack reads it back from the
 * same position, so the two methods must change together.
 */
using System;
using Cyrotor.Unity.Game.Orders;
using System.IO;
public class OrderDestroyTimeBubble : Order
{
    public OrderDestroyTimeBubble(int empireIndex, GameEntityGUID timeBubbleGUID)
        : base(empireIndex)
    {
        this.TimeBubbleGUID = timeBubbleGUID;
    }

    public OrderDestroyTimeBubble(int empireIndex, ulong timeBubbleGUID)
        : base(empireIndex)
    {
        // The raw ulong is cast to a GameEntityGUID, the same cast Unpack applies to the value it
        // reads.
        this.TimeBubbleGUID = (GameEntityGUID)timeBubbleGUID;
    }


    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    /// <summary>
    /// Gets the GUID of the time bubble.
    /// </summary>
    [Flow(Order.Control.Server)]
    public GameEntityGUID TimeBubbleGUID { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)TimeBubbleGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.TimeBubbleGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    public static Cyrotor.StaticString AuthenticationPath = new Cyrotor.StaticString("DepartmentOfTheInterior/OrderDestroyTimeBubble");
}
