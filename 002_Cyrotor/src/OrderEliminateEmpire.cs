/*
 * Tells the GameServer to eliminate the empire at the given index. The index goes out in network
 * (big-endian) byte order and Unpack converts it back. On a little-endian host, empire 1 becomes
 * 0x01000000 before writing and lands as bytes 00 00 00 01, so both sides must apply the matching
 * conversion.
 */
using System.Net;
using System.IO;
using Cyrotor;

public class OrderEliminateEmpire : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderEliminateEmpire");

    public OrderEliminateEmpire(int empireIndex)
    {
        this.EmpireIndex = empireIndex;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.Manual)]
    public int EmpireIndex { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(IPAddress.HostToNetworkOrder(this.EmpireIndex));
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.EmpireIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
    }
}
