/*
 * Asks defense to wreck a mothership, identified by GUID, and carries a second GUID for the
 * wrecked result. Both GUIDs are packed and unpacked in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderWreckMothership : Order
{
    public static new StaticString AuthenticationPath = "DepartmentOfDefense/OrderWreckMothership";

    /// <summary>
    /// Only the mothership's GUID is kept, passed through the GUID constructor.
    /// </summary>
    public OrderWreckMothership(int empireIndex, Mothership mothership)
        : this(empireIndex, mothership.GUID)
    {
    }

    public OrderWreckMothership(int empireIndex, GameEntityGUID mothershipGUID)
        : base(empireIndex)
    {
        this.MothershipGUID = mothershipGUID;
    }

    public override StaticString Path
    {
        get { return OrderWreckMothership.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory)]
    public GameEntityGUID MothershipGUID { get; set; }

    /// <summary>
    /// Neither constructor sets this GUID, yet it is still packed and read back on every round
    /// trip.
    /// </summary>
    [Order.Flow(Order.Control.Optional)]
    public GameEntityGUID WreckedMothershipGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.MothershipGUID);
        writer.Write((ulong)this.WreckedMothershipGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.MothershipGUID = (GameEntityGUID)reader.ReadUInt64();
        this.WreckedMothershipGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
