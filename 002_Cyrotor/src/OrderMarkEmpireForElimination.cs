/*
 * Asks for the empire at a given index to be marked for elimination. The index is the only payload
 * and is kept in its own property rather than passed to the base constructor.
 */
#region Using Directives

using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Net;

#endregion

public class OrderMarkEmpireForElimination : Cyrotor.Unity.Game.Orders.Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"GameServer/OrderMarkEmpireForElimination";

    #endregion

    #region Constructors and Destructors

    public OrderMarkEmpireForElimination(int empireIndex)
    {
        this.EmpireIndex = empireIndex;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public int EmpireIndex { get; private set; }

    #endregion

    #region Public Methods and Operators

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The index is converted to network (big-endian) byte order before writing, so on a
        // little-endian host index 1 goes out as bytes 00 00 00 01. Unpack reverses this with
        // NetworkToHostOrder.
        writer.Write(IPAddress.HostToNetworkOrder(this.EmpireIndex));
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
    }

    #endregion
}
