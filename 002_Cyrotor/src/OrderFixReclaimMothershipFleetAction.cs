/*
 * Carries an entity action id and a fleet GUID on the DepartmentOfLabour path. The constructor
 * sets only the action id, so FleetGUID stays at its default until assigned. Pack writes both as
 * unsigned 64-bit values, id first, and Unpack reads them in the same order, 16 bytes after the
 * base data.
 */
using System.IO;

public class OrderFixReclaimMothershipFleetAction : Order
{
    public static Cyrotor.StaticString AuthenticationPath = new Cyrotor.StaticString("DepartmentOfLabour/OrderFixReclaimMothershipFleetAction");
    
    public OrderFixReclaimMothershipFleetAction(int empireIndex, ulong entityActionId)
        : base(empireIndex)
    {
        EntityActionId = entityActionId;
    }

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.Manual)]
    public ulong EntityActionId { get; set; }

    [Flow(Order.Control.DataBase)]
    public GameEntityGUID FleetGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(EntityActionId);
        writer.Write((ulong)FleetGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        EntityActionId = reader.ReadUInt64();
        FleetGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
